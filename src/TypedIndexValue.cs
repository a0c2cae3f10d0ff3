/*
 * Represents one typed index key and converts it between .NET values, the native BlobValue record
 * and the fixed-size SydavanIndexValue byte form. Each instance holds three fields: a type code
 * whose low byte names the base type and whose higher bits mark nullable or enum values, the
 * payload as a boxed primitive or a byte array, and the payload's byte length. Values come in
 * through the typed constructors, through Create or ConvertTo (which look the requested Type up in
 * a static type-to-code map), or through the BlobValue constructor (which checks lengths per
 * type). They go out through CopyTo(BlobValue), CopyTo(SydavanIndexValue), Bytes and Value. All
 * instances share two locked static dictionaries: the type map, seeded with primitives, strings,
 * byte arrays, Guids and their nullable forms, and a factory map filled by
 * RegisterIndexValueTypeFactory, which Value needs before it can rebuild an object for a runtime
 * code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sydavan.Client
{
    /// <summary>
    /// Only the instance fields travel with a serialized copy; the static type and factory maps
    /// belong to each process, so a value with a registered runtime code still needs its factory
    /// registered wherever Value is read.
    /// </summary>
    [Serializable()]
    internal class TypedIndexValue : IndexValue, IBlobValueWriter
    {
        /// <summary>
        /// Modifier bits sit above the low byte that holds the base code, so Int32 |
        /// NULLABLE_TC_MODIFIER keeps Int32 recoverable through GetEffectiveTypeCode yet compares
        /// unequal to plain Int32. CopyTo(BlobValue) moves these bits into BlobValue flags, and the
        /// BlobValue constructor moves them back.
        /// </summary>
        private const BlobValueTypeCode NULLABLE_TC_MODIFIER  = (BlobValueTypeCode)0x010000;
        /// <summary>
        /// In this class the enum bit is set only by the BlobValue constructor, from the Enum flag.
        /// </summary>
        private const BlobValueTypeCode ENUM_TC_MODIFIER = (BlobValueTypeCode)0x020000;
        /// <summary>
        /// Full code with modifier bits; equality, ConvertTo and the factory lookup in Value all
        /// compare this full form rather than the effective one.
        /// </summary>
        private BlobValueTypeCode _typeCode;
        /// <summary>
        /// A boxed primitive, decimal or DateTime for the fixed-size types; a byte array for String
        /// (UTF-8), Guid (reordered), Buffer, SydavanIndexValue, SparseBitmap, TypeSignature and
        /// codes folded into FirstRuntimeReserved; null for a null value.
        /// </summary>
        private object            _value;
        /// <summary>
        /// Byte count written to BlobValue.length; it is 0 for a null value and also for an empty
        /// string or buffer.
        /// </summary>
        private int               _valueLength;

        /// <summary>
        /// Keeps only the low byte, which drops the modifier bits, then folds every code above
        /// FirstRuntimeReserved into FirstRuntimeReserved so switches need one case for all
        /// registered codes. For example, Int32 | 0x010000 yields Int32, and FirstRuntimeReserved +
        /// 3 yields FirstRuntimeReserved.
        /// </summary>
        private static BlobValueTypeCode GetEffectiveTypeCode(BlobValueTypeCode typeCode)
        {
            typeCode &= (BlobValueTypeCode)0xFF;
            return ((typeCode > BlobValueTypeCode.FirstRuntimeReserved) ? BlobValueTypeCode.FirstRuntimeReserved : typeCode);
        }
        /// <summary>
        /// Lets callers pass the byte type_code of a BlobValue; the same masking and folding apply.
        /// </summary>
        private static BlobValueTypeCode GetEffectiveTypeCode(int typeCode)
        {
            return GetEffectiveTypeCode((BlobValueTypeCode)typeCode);
        }

        /// <summary>
        /// CopyTo(BlobValue) multiplies every non-zero decimal by this constant before splitting
        /// its bits, so the stored sign, exponent and words describe the product, not the value as
        /// given.
        /// </summary>
        private static decimal decimalNormalizer = new decimal(0x10000000, 0x3E250261, 0x204FCE5E, false, 28);

        /// <summary>
        /// Its output is the byte order that is stored, hashed and compared for Guid values;
        /// ULongComparableToGuid reverses it exactly.
        /// </summary>
        private static byte[] GuidToULongComparable(Guid value)
        {
            // Guid bytes need to be reordered because the internal comparison
            // method only knows about longs.
            byte[] byteValue = value.ToByteArray();
            // With the Guid.ToByteArray layout (a 4-byte field, then two 2-byte fields, all
            // little-endian, then 8 single bytes), the first eight output bytes are the third,
            // second and first fields, each kept little-endian, and the last eight are bytes 15
            // down to 8.
            return new byte[] { byteValue[6], byteValue[7], byteValue[4], byteValue[5],
                            byteValue[0], byteValue[1], byteValue[2], byteValue[3],
                            byteValue[15], byteValue[14], byteValue[13], byteValue[12],
                            byteValue[11], byteValue[10], byteValue[9], byteValue[8] };
        }


        /// <summary>
        /// Exact inverse of GuidToULongComparable: each assignment writes back to the index the
        /// forward mapping read from. For example, output byte 0 came from input byte 6, so it
        /// returns to index 6.
        /// </summary>
        private static Guid ULongComparableToGuid(byte[] ulongBytes)
        {
            // Guid bytes need to be reordered because the internal comparison
            // method only knows about longs.
            byte[] guidBytes = new byte[16];
            guidBytes[6] = ulongBytes[0];
            guidBytes[7] = ulongBytes[1];
            guidBytes[4] = ulongBytes[2];
            guidBytes[5] = ulongBytes[3];
            guidBytes[0] = ulongBytes[4];
            guidBytes[1] = ulongBytes[5];
            guidBytes[2] = ulongBytes[6];
            guidBytes[3] = ulongBytes[7];
            guidBytes[15] = ulongBytes[8];
            guidBytes[14] = ulongBytes[9];
            guidBytes[13] = ulongBytes[10];
            guidBytes[12] = ulongBytes[11];
            guidBytes[11] = ulongBytes[12];
            guidBytes[10] = ulongBytes[13];
            guidBytes[9] = ulongBytes[14];
            guidBytes[8] = ulongBytes[15];

            // The Guid(byte[]) constructor reads the same layout that ToByteArray writes, so a
            // Guid survives the round trip unchanged.
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Lookups elsewhere match the exact Type, so any type not seeded here, enums included,
        /// must first be added by RegisterIndexValueTypeFactory or GetTypeCode throws.
        /// </summary>
        private static void InitializeTypeToTypeCodeMap()
        {
            // By adding the type mappings here, we don't need
            // to rely on the static constructors of native typed
            // index values to ensure they are registered.
            typeToTypeCodeMap[typeof(bool)] = BlobValueTypeCode.Boolean;
            typeToTypeCodeMap[typeof(byte)] = BlobValueTypeCode.Byte;
            typeToTypeCodeMap[typeof(char)] = BlobValueTypeCode.Char;
            typeToTypeCodeMap[typeof(DateTime)] = BlobValueTypeCode.DateTime;
            typeToTypeCodeMap[typeof(decimal)] = BlobValueTypeCode.Decimal;
            typeToTypeCodeMap[typeof(double)] = BlobValueTypeCode.Double;
            typeToTypeCodeMap[typeof(short)] = BlobValueTypeCode.Int16;
            typeToTypeCodeMap[typeof(int)] = BlobValueTypeCode.Int32;
            typeToTypeCodeMap[typeof(long)] = BlobValueTypeCode.Int64;
            typeToTypeCodeMap[typeof(sbyte)] = BlobValueTypeCode.Int8;
            typeToTypeCodeMap[typeof(float)] = BlobValueTypeCode.Single;
            typeToTypeCodeMap[typeof(string)] = BlobValueTypeCode.String;
            typeToTypeCodeMap[typeof(ushort)] = BlobValueTypeCode.UInt16;
            typeToTypeCodeMap[typeof(uint)] = BlobValueTypeCode.UInt32;
            typeToTypeCodeMap[typeof(ulong)] = BlobValueTypeCode.UInt64;

            // byte[] and Guid are not primitives but get codes too; a Guid is kept as reordered
            // bytes rather than as a boxed Guid.
            typeToTypeCodeMap[typeof(byte[])] = BlobValueTypeCode.Buffer;
            typeToTypeCodeMap[typeof(Guid)] = BlobValueTypeCode.Guid;

            // Each nullable entry reads its base entry and ORs in the nullable bit, so these lines
            // must stay after the base entries or the indexer throws KeyNotFoundException. string
            // and byte[] are reference types and get no nullable entry; a null payload carries
            // their null.
            typeToTypeCodeMap[typeof(bool?)] = typeToTypeCodeMap[typeof(bool)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(byte?)] = typeToTypeCodeMap[typeof(byte)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(char?)] = typeToTypeCodeMap[typeof(char)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(DateTime?)] = typeToTypeCodeMap[typeof(DateTime)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(decimal?)] = typeToTypeCodeMap[typeof(decimal)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(double?)] = typeToTypeCodeMap[typeof(double)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(short?)] = typeToTypeCodeMap[typeof(short)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(int?)] = typeToTypeCodeMap[typeof(int)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(long?)] = typeToTypeCodeMap[typeof(long)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(sbyte?)] = typeToTypeCodeMap[typeof(sbyte)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(float?)] = typeToTypeCodeMap[typeof(float)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(ushort?)] = typeToTypeCodeMap[typeof(ushort)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(uint?)] = typeToTypeCodeMap[typeof(uint)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(ulong?)] = typeToTypeCodeMap[typeof(ulong)] | NULLABLE_TC_MODIFIER;
            typeToTypeCodeMap[typeof(Guid?)] = typeToTypeCodeMap[typeof(Guid)] | NULLABLE_TC_MODIFIER;
        }

        /// <summary>
        /// The dictionaries are created here because their declarations have no initializers, and
        /// seeding must come after creation. The capacities only size the first storage; the type
        /// map grows past 20 as seeding proceeds.
        /// </summary>
        static TypedIndexValue()
        {
            typeCodeToFactoryMap = new Dictionary<BlobValueTypeCode, IndexValueTypeFactory>(3);
            typeToTypeCodeMap = new Dictionary<System.Type, BlobValueTypeCode>(20);
            InitializeTypeToTypeCodeMap();
        } // static TypedIndexValue()

        /// <summary>
        /// Reads under the same lock that RegisterIndexValueTypeFactory takes for writes.
        /// </summary>
        private static IndexValueTypeFactory GetTypeCodeFactory(BlobValueTypeCode typeCode)
        {
            lock (typeCodeToFactoryMap)
            {
                // The Dictionary indexer throws KeyNotFoundException when no factory was
                // registered for this full code.
                return typeCodeToFactoryMap[typeCode];
            }
        }

        /// <summary>
        /// Maps a Type to its full code, including the nullable bit for Nullable&lt;T&gt; entries.
        /// A null type throws ArgumentNullException, and an unmapped type throws
        /// NotSupportedException naming it.
        /// </summary>
        private static BlobValueTypeCode GetTypeCode(System.Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            BlobValueTypeCode typeCode;

            lock (typeToTypeCodeMap)
            {
                // Lookup is by exact Type: a subclass or interface of a mapped type does not match
                // unless it was registered itself.
                if (!typeToTypeCodeMap.TryGetValue(type, out typeCode))
                {
                    throw new NotSupportedException(string.Format(DAStringResources.ERR_TypeNotSupportedAsTypedIndexValue, type.FullName));
                }
            }

            return typeCode;
        } // static BlobValueTypeCode GetTypeCode(System.Type type)

        /// <summary>
        /// Create sends only types whose code carries the nullable bit, so
        /// Nullable.GetUnderlyingType returns the T of Nullable&lt;T&gt;. Each case unboxes value
        /// to that exact nullable type: null gives a null-valued instance, and a boxed value of
        /// another type, such as a boxed long for int?, throws InvalidCastException.
        /// </summary>
        private static TypedIndexValue CreateNullable(System.Type type, object value)
        {
            System.Type underlyingType = Nullable.GetUnderlyingType(type);
            BlobValueTypeCode typeCode = GetTypeCode(underlyingType);
            switch (typeCode)
            {
                case BlobValueTypeCode.Boolean: return new TypedIndexValue((bool?)value);
                case BlobValueTypeCode.Char: return new TypedIndexValue((char?)value);
                case BlobValueTypeCode.Int8: return new TypedIndexValue((sbyte?)value);
                case BlobValueTypeCode.Byte: return new TypedIndexValue((byte?)value);
                case BlobValueTypeCode.Int16: return new TypedIndexValue((short?)value);
                case BlobValueTypeCode.UInt16: return new TypedIndexValue((ushort?)value);
                case BlobValueTypeCode.Int32: return new TypedIndexValue((int?)value);
                case BlobValueTypeCode.UInt32: return new TypedIndexValue((uint?)value);
                case BlobValueTypeCode.Int64: return new TypedIndexValue((long?)value);
                case BlobValueTypeCode.UInt64: return new TypedIndexValue((ulong?)value);
                case BlobValueTypeCode.Single: return new TypedIndexValue((float?)value);
                case BlobValueTypeCode.Double: return new TypedIndexValue((double?)value);
                case BlobValueTypeCode.Decimal: return new TypedIndexValue((decimal?)value);
                case BlobValueTypeCode.DateTime: return new TypedIndexValue((DateTime?)value);
                case BlobValueTypeCode.Guid: return new TypedIndexValue((Guid?)value);
                // string and byte[] have no nullable map entries, so their codes, like any code
                // without a case, end here.
                default: throw new NotSupportedException(string.Format(DAStringResources.ERR_NullableTypeNotSupported, underlyingType.FullName));
            }
        }

        /// <summary>
        /// Rejects a BlobValue whose length differs from the fixed size of its type; the
        /// ArgumentException reports both the length and the raw type code.
        /// </summary>
        private void CheckLength(BlobValue blobValue, uint expectedLength)
        {
            if (blobValue.length != expectedLength)
            {
                throw new ArgumentException(string.Format(DAStringResources.ERR_UnexpectedLength, blobValue.length, (int)blobValue.type_code));
            }
        }

        /// <summary>
        /// Used for the codes stored as raw bytes; the callers run any length check before this
        /// call.
        /// </summary>
        private void CopyBytesAsValue(BlobValue blobValue)
        {
            _value = blobValue.GetValueBytes();
        }

        /// <summary>
        /// Builds a base IndexValue for Bytes and the obsolete CopyTo(Array, int). Most cases read
        /// Value, so a Guid is restored from its reordered bytes and a String is decoded from UTF-8
        /// first; byte-array codes pass the stored array directly.
        /// </summary>
        private IndexValue AsIndexValue
        {
            get
            {
                switch (GetEffectiveTypeCode(_typeCode))
                {
                    case BlobValueTypeCode.Boolean: return new IndexValue((bool)Value);
                    // Char and the 8- and 16-bit integers widen to int, so 'A' becomes 65 and
                    // (sbyte)-1 stays -1.
                    case BlobValueTypeCode.Char: return new IndexValue((int)(char)Value);
                    case BlobValueTypeCode.Int8: return new IndexValue((int)(sbyte)Value);
                    case BlobValueTypeCode.Byte: return new IndexValue((int)(byte)Value);
                    case BlobValueTypeCode.Int16: return new IndexValue((int)(short)Value);
                    case BlobValueTypeCode.UInt16: return new IndexValue((int)(ushort)Value);
                    case BlobValueTypeCode.Int32: return new IndexValue((int)Value);
                    // uint is reinterpreted as int, so in an unchecked context 4294967295 becomes
                    // -1. The ulong-to-long cast below behaves the same way: 18446744073709551615
                    // becomes -1.
                    case BlobValueTypeCode.UInt32: return new IndexValue((int)(uint)Value);
                    case BlobValueTypeCode.Int64: return new IndexValue((long)Value);
                    case BlobValueTypeCode.UInt64: return new IndexValue((long)(ulong)Value);
                    case BlobValueTypeCode.Decimal: return new IndexValue((decimal)Value);
                    case BlobValueTypeCode.DateTime: return new IndexValue((DateTime)Value);
                    case BlobValueTypeCode.Guid: return new IndexValue((Guid)Value);
                    case BlobValueTypeCode.String: return new IndexValue((string)Value);
                    case BlobValueTypeCode.SydavanIndexValue:
                    case BlobValueTypeCode.Buffer:
                    // Runtime codes reach this case through GetEffectiveTypeCode folding; their
                    // bytes are used as stored, and no factory is involved.
                    case BlobValueTypeCode.FirstRuntimeReserved: return new IndexValue((byte[])_value);
                    case BlobValueTypeCode.Single:
                    // Single and Double cannot be turned into an IndexValue. Bytes, the CopyTo
                    // overloads that rely on AsIndexValue, and Equals against a SydavanIndexValue all
                    // throw for them.
                    case BlobValueTypeCode.Double: throw new NotSupportedException(DAStringResources.ERR_SinglesAndDoublesNotSupportedInIndexValues);
                    // The message reports the full code, modifier bits included.
                    default: throw new NotSupportedException(string.Format(DAStringResources.ERR_UnknownTypeIndexValueType, (int)_typeCode));
                } // switch (GetEffectiveTypeCode(_typeCode))
            } // get
        } // private IndexValue AsIndexValue

        /// <summary>
        /// Links a CLR type to the code from an IndexValueTypeCodeAttribute on one of its
        /// interfaces and stores the factory that Value uses to rebuild objects of that code from
        /// bytes. A null factory removes the code's factory but still records the type mapping.
        /// </summary>
        internal static void RegisterIndexValueTypeFactory(System.Type type, IndexValueTypeFactory factory)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            IndexValueTypeCodeAttribute typeCodeAttribute = null;
            BlobValueTypeCode typeCode;

            // Look through all the classes and their interfaces reflectively until
            // we find the first interface carrying an IndexValueTypeCodeAttribute.
            for (System.Type t = type; t != null; t = t.BaseType)
            {
                // GetInterfaces already includes interfaces inherited from base classes. Only
                // interfaces are inspected, never the class itself, and attributes are read
                // without inheritance, so the attribute must be declared directly on an interface.
                foreach (System.Type i in t.GetInterfaces())
                {
                    typeCodeAttribute = (IndexValueTypeCodeAttribute)Attribute.GetCustomAttribute(i, typeof(IndexValueTypeCodeAttribute), false);
                    if (typeCodeAttribute != null)
                        break;
                }
                if (typeCodeAttribute != null)
                    break;
            }

            // No interface anywhere in the hierarchy carried the attribute.
            if (typeCodeAttribute == null)
            {
                throw new ArgumentException(string.Format(DAStringResources.ERR_InvalidTypeForTypeFactory, typeof(IConvertibleToIndexValue).FullName));
            }

            typeCode = typeCodeAttribute.TypeCode;

            // Accepted codes run from FirstRuntimeReserved through 255 inclusive, since a
            // BlobValue carries its type_code in one byte.
            if (typeCode < BlobValueTypeCode.FirstRuntimeReserved || (int)typeCode > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("typeCode", typeCode, string.Format(DAStringResources.ERR_InvalidTypeCodeValue, BlobValueTypeCode.FirstRuntimeReserved + 1, byte.MaxValue));
            }

            // The two maps are updated under separate locks, one after the other, so a reader can
            // see the new factory before the type mapping exists.
            lock (typeCodeToFactoryMap)
            {
                if (factory == null)
                {
                    typeCodeToFactoryMap.Remove(typeCode);
                }
                else
                {
                    typeCodeToFactoryMap[typeCode] = factory;
                }
            }

            lock (typeToTypeCodeMap)
            {
                // Registering a type again replaces its code here, and registering another type
                // with the same code has already replaced the shared factory above.
                typeToTypeCodeMap[type] = typeCode;
            }
        }

        /// <summary>
        /// Returns its argument so it can sit inside a cast. Without it, unboxing null to a value
        /// type would throw NullReferenceException instead of ArgumentNullException.
        /// </summary>
        private static object CheckNotNull(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return value;
        }

        /// <summary>
        /// Builds an instance from a Type and a boxed value using the Type's full code. Most cases
        /// unbox with an exact cast, so the boxed type must match: Create(typeof(short), 5) throws
        /// InvalidCastException because 5 is a boxed int.
        /// </summary>
        internal static TypedIndexValue Create(System.Type type, object value)
        {
            BlobValueTypeCode typeCode = GetTypeCode(type);

            switch (typeCode)
            {
                case BlobValueTypeCode.Boolean: return new TypedIndexValue((bool)CheckNotNull(value));
                case BlobValueTypeCode.Char: return new TypedIndexValue((char)CheckNotNull(value));
                case BlobValueTypeCode.Int8: return new TypedIndexValue((sbyte)CheckNotNull(value));
                case BlobValueTypeCode.Byte: return new TypedIndexValue((byte)CheckNotNull(value));
                case BlobValueTypeCode.Int16: return new TypedIndexValue((short)CheckNotNull(value));
                case BlobValueTypeCode.UInt16: return new TypedIndexValue((ushort)CheckNotNull(value));
                // Only Int32 converts rather than unboxes, so any IConvertible works here. A boxed
                // long 42 or the string "42" both give Int32 42, and an out-of-range long throws
                // OverflowException.
                case BlobValueTypeCode.Int32: return new TypedIndexValue(Convert.ToInt32(CheckNotNull(value)));
                case BlobValueTypeCode.UInt32: return new TypedIndexValue((uint)CheckNotNull(value));
                case BlobValueTypeCode.Int64: return new TypedIndexValue((long)CheckNotNull(value));
                case BlobValueTypeCode.UInt64: return new TypedIndexValue((ulong)CheckNotNull(value));
                case BlobValueTypeCode.Single: return new TypedIndexValue((float)CheckNotNull(value));
                case BlobValueTypeCode.Double: return new TypedIndexValue((double)CheckNotNull(value));
                case BlobValueTypeCode.Decimal: return new TypedIndexValue((decimal)CheckNotNull(value));
                case BlobValueTypeCode.DateTime: return new TypedIndexValue((DateTime)CheckNotNull(value));
                // String, Buffer, SparseBitmap and TypeSignature skip CheckNotNull; their
                // constructors turn null into a null value of length 0.
                case BlobValueTypeCode.String: return new TypedIndexValue((string)value);
                case BlobValueTypeCode.Guid: return new TypedIndexValue((System.Guid)CheckNotNull(value));
                case BlobValueTypeCode.Buffer: return new TypedIndexValue((byte[])value);
                case BlobValueTypeCode.SparseBitmap: return new TypedIndexValue((ISparseBitmapIndexValueType)value);
                case BlobValueTypeCode.TypeSignature: return new TypedIndexValue((ITypeSignatureIndexValueType)value);
                default:
                    {
                        // Nullable codes never match the plain labels above. typeof(int?) maps to
                        // Int32 | NULLABLE_TC_MODIFIER, lands here, and CreateNullable rebuilds it
                        // as an int?.
                        if ((typeCode & NULLABLE_TC_MODIFIER) != 0)
                        {
                            return CreateNullable(type, value);
                        }

                        // Registered runtime codes without a case above also end here.
                        throw new NotSupportedException(string.Format("Unknown TypedIndexValue type: {0}", (int)typeCode));
                    }
            }
        }

        /// <summary>
        /// A SydavanIndexValue always occupies 32 bytes, matching MaxValueByteLength.
        /// </summary>
        internal TypedIndexValue(SydavanIndexValue sydavanIndexValue)
        {
            // Keeps the bytes as GetBytes returns them; Equals uses this constructor to compare
            // values whose type codes differ.
            _value = sydavanIndexValue.GetBytes();
            _typeCode = BlobValueTypeCode.SydavanIndexValue;
            _valueLength = NativeLayout.IndexValueSize;
        }

        /// <summary>
        /// Clearing first means a null value leaves the SydavanIndexValue cleared rather than holding
        /// stale bytes.
        /// </summary>
        internal override void CopyTo(SydavanIndexValue sydavanIndexValue)
        {
            sydavanIndexValue.Clear();

            if (_value == null)
            {
                return;
            }

            byte[] bytes;

            // Every branch reads Bytes, which goes through AsIndexValue, so the outcome does not
            // depend on which case matches.
            switch (GetEffectiveTypeCode(_typeCode))
            {
                case BlobValueTypeCode.Buffer:
                    {
                        bytes = this.Bytes;
                        break;
                    }

                case BlobValueTypeCode.String:
                case BlobValueTypeCode.FirstRuntimeReserved:
                    {
                        bytes = this.Bytes; // All the other bytes conversions work in this case also
                        break;
                    }

                default:
                    {
                        bytes = this.Bytes;
                        break;
                    }
            }

            // CopyFrom receives the base IndexValue byte form, not the BlobValue layout.
            sydavanIndexValue.CopyFrom(bytes);
        }

        /// <summary>
        /// Decodes a native BlobValue. The byte type_code plus modifier bits from the flags form
        /// the full code, and the payload is read from the union field for the effective code once
        /// its length is checked.
        /// </summary>
        internal TypedIndexValue(BlobValue blobValue)
        {
            _typeCode = (BlobValueTypeCode)blobValue.type_code;
            _valueLength = (int)blobValue.length;

            // Nullable wins over Enum: when both flags are set, only the nullable bit is kept.
            if ((blobValue.flags & (int)BlobValueFlags.Nullable) != 0)
            {
                _typeCode |= NULLABLE_TC_MODIFIER;
            }
            else if ((blobValue.flags & (int)BlobValueFlags.Enum) != 0)
            {
                _typeCode |= ENUM_TC_MODIFIER;
            }

            // Masking with IsNullValue leaves either that flag or 0, so the first case handles a
            // null record and the default handles every non-null one.
            switch (blobValue.flags & (int)BlobValueFlags.IsNullValue)
            {
                case (int)BlobValueFlags.IsNullValue:
                    // A null is accepted only for codes at or above FirstRuntimeReserved, for
                    // Buffer and String, or when the Nullable flag is set; an Int32 record flagged
                    // null without Nullable throws here.
                    if (blobValue.type_code < (byte)BlobValueTypeCode.FirstRuntimeReserved &&
                        blobValue.type_code != (byte)BlobValueTypeCode.Buffer &&
                        blobValue.type_code != (byte)BlobValueTypeCode.String &&
                        (blobValue.flags & (int)BlobValueFlags.Nullable) == 0
                        )
                    {
                        throw new ArgumentException(string.Format(DAStringResources.ERR_InvalidTypeForNull, (int)blobValue.type_code));
                    }

                    // A null record carries no payload, so any non-zero length is rejected.
                    CheckLength(blobValue, 0);

                    _value = null;
                    break;

                default:
                    // Each fixed-size type checks its exact byte length before reading the union:
                    // Int64 and DateTime need 8, Int32 and Single need 4, Char and Int16 need 2.
                    switch (GetEffectiveTypeCode(blobValue.type_code))
                    {
                        case BlobValueTypeCode.Boolean:
                            CheckLength(blobValue, 1);
                            _value = blobValue.value.boolean_value;
                            break;

                        case BlobValueTypeCode.Char:
                            CheckLength(blobValue, 2);
                            // The stored UTF-16 code unit is cast back to char, which matches the
                            // (ushort) cast in CopyTo(BlobValue).
                            _value = (char)blobValue.value.char_value;
                            break;

                        case BlobValueTypeCode.Int8:
                            CheckLength(blobValue, 1);
                            _value = blobValue.value.sbyte_value;
                            break;

                        case BlobValueTypeCode.Byte:
                            CheckLength(blobValue, 1);
                            _value = blobValue.value.byte_value;
                            break;

                        case BlobValueTypeCode.Int16:
                            CheckLength(blobValue, 2);
                            _value = blobValue.value.int16_value;
                            break;

                        case BlobValueTypeCode.UInt16:
                            CheckLength(blobValue, 2);
                            _value = blobValue.value.uint16_value;
                            break;

                        case BlobValueTypeCode.Int32:
                            CheckLength(blobValue, 4);
                            _value = blobValue.value.int32_value;
                            break;

                        case BlobValueTypeCode.UInt32:
                            CheckLength(blobValue, 4);
                            _value = blobValue.value.uint32_value;
                            break;

                        case BlobValueTypeCode.Int64:
                            CheckLength(blobValue, 8);
                            _value = blobValue.value.int64_value;
                            break;

                        case BlobValueTypeCode.UInt64:
                            CheckLength(blobValue, 8);
                            _value = blobValue.value.uint64_value;
                            break;

                        case BlobValueTypeCode.Single:
                            CheckLength(blobValue, 4);
                            _value = blobValue.value.single_value;
                            break;

                        case BlobValueTypeCode.Double:
                            CheckLength(blobValue, 8);
                            _value = blobValue.value.double_value;
                            break;

                        case BlobValueTypeCode.Decimal:
                            // DecimalValue.NativeSize is also the length the decimal constructors
                            // record, so values built in memory pass this check after a round
                            // trip.
                            CheckLength(blobValue, (uint)DecimalValue.NativeSize);
                            // Any negative sign field makes the result negative, and exponent
                            // becomes the scale; the decimal constructor throws
                            // ArgumentOutOfRangeException for a scale above 28.
                            _value = new decimal(
                                    (int)blobValue.value.decimal_value.lo,
                                    (int)blobValue.value.decimal_value.m,
                                    (int)blobValue.value.decimal_value.hi,
                                    (blobValue.value.decimal_value.sign < 0),
                                    (byte)blobValue.value.decimal_value.exponent
                                    );
                            break;

                        case BlobValueTypeCode.DateTime:
                            CheckLength(blobValue, 8);
                            // Only ticks are carried, so the DateTime comes back with Kind
                            // Unspecified.
                            _value = new DateTime(blobValue.value.datetime_value);
                            break;

                        // Guid and SydavanIndexValue keep their raw stored bytes. Guid bytes stay in
                        // comparable order until Value reverses them.
                        case BlobValueTypeCode.Guid:
                            CheckLength(blobValue, 16);
                            CopyBytesAsValue(blobValue);
                            break;

                        case BlobValueTypeCode.SydavanIndexValue:
                            CheckLength(blobValue, NativeLayout.IndexValueSize);
                            CopyBytesAsValue(blobValue);
                            break;

                        // Variable-length codes get no length check; whatever length the BlobValue
                        // reports is accepted.
                        case BlobValueTypeCode.String:
                        case BlobValueTypeCode.Buffer:
                        case BlobValueTypeCode.FirstRuntimeReserved: // Comparable to bytes, cast as TypeSignature is opaque.
                            CopyBytesAsValue(blobValue);
                            break;

                        default:
                            // Reports the raw byte type_code, without modifier bits.
                            throw new NotSupportedException(string.Format(DAStringResources.ERR_UnknownTypeIndexValueType, (int)blobValue.type_code));
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes this value into a native BlobValue, the reverse of the BlobValue constructor:
        /// first the header fields, then the modifier bits moved into flags, then the payload
        /// chosen by the effective code.
        /// </summary>
        public void CopyTo(BlobValue blobValue)
        {
            blobValue.reserved = 0;
            blobValue.length = (uint)_valueLength;
            // IsNullValue is set exactly when _value is null; the Nullable or Enum flag is ORed in
            // below from the modifier bits.
            blobValue.flags = (ushort)((_value == null) ? (uint)BlobValueFlags.IsNullValue : 0);

            BlobValueTypeCode typeCode = _typeCode;

            // Clearing the modifier bit leaves a code that fits the one-byte type_code. For
            // example, Int32 | 0x010000 is written as type_code Int32 with the Nullable flag.
            if ((typeCode & NULLABLE_TC_MODIFIER) != 0)
            {
                blobValue.flags |= (ushort)BlobValueFlags.Nullable;
                typeCode &= ~NULLABLE_TC_MODIFIER;
            }
            else if ((typeCode & ENUM_TC_MODIFIER) != 0)
            {
                blobValue.flags |= (ushort)BlobValueFlags.Enum;
                typeCode &= ~ENUM_TC_MODIFIER;
            }

            blobValue.type_code = (byte)typeCode;

            // Nothing is written to the union for null values or zero-length strings and buffers.
            // An empty string therefore has length 0 but no IsNullValue flag.
            if (_valueLength == 0)
                return;

            // Switches on the effective code, so nullable and enum values write the same fields as
            // their base types.
            switch (GetEffectiveTypeCode(_typeCode))
            {
                case BlobValueTypeCode.Boolean:
                    blobValue.value.boolean_value = (bool)_value;
                    break;

                case BlobValueTypeCode.Char:
                    blobValue.value.char_value = (ushort)(char)_value;
                    break;

                case BlobValueTypeCode.Int8:
                    blobValue.value.sbyte_value = (sbyte)_value;
                    break;

                case BlobValueTypeCode.Byte:
                    blobValue.value.byte_value = (byte)_value;
                    break;

                case BlobValueTypeCode.Int16:
                    blobValue.value.int16_value = (short)_value;
                    break;

                case BlobValueTypeCode.UInt16:
                    blobValue.value.uint16_value = (ushort)_value;
                    break;

                case BlobValueTypeCode.Int32:
                    blobValue.value.int32_value = (int)_value;
                    break;

                case BlobValueTypeCode.UInt32:
                    blobValue.value.uint32_value = (uint)_value;
                    break;

                case BlobValueTypeCode.Int64:
                    blobValue.value.int64_value = (long)_value;
                    break;

                case BlobValueTypeCode.UInt64:
                    blobValue.value.uint64_value = (ulong)_value;
                    break;

                case BlobValueTypeCode.Single:
                    blobValue.value.single_value = (Single)_value;
                    break;

                case BlobValueTypeCode.Double:
                    blobValue.value.double_value = (double)_value;
                    break;

                case BlobValueTypeCode.Decimal:
                    if ((decimal)_value == 0)
                    {
                        // Need to treat decimal 0 as a special case to avoid overflow errors.
                        blobValue.value.decimal_value.sign = 1;
                        blobValue.value.decimal_value.exponent = 28;
                        blobValue.value.decimal_value.hi = 0;
                        blobValue.value.decimal_value.m = 0;
                        blobValue.value.decimal_value.lo = 0;
                        return;
                     } // if ((decimal)_value == 0)

                    // The product's bits are what gets stored; decimal multiplication throws
                    // OverflowException if the product leaves the decimal range.
                    int[] bits = decimal.GetBits((decimal)_value * decimalNormalizer);

                    // decimal.GetBits keeps the sign in bit 31 and the scale in bits 16 to 23 of
                    // bits[3]. A product with bits[3] of 0x80050000 writes sign -1 and exponent 5.
                    blobValue.value.decimal_value.sign = (short)(bits[3] < 0 ? -1 : 1);
                    blobValue.value.decimal_value.exponent = (short)((bits[3] & 0x7fffffff) >> 16);
                    // hi, m and lo take the high, middle and low 32-bit words of the 96-bit
                    // integer; the BlobValue constructor passes them back to the decimal
                    // constructor in lo, m, hi order.
                    blobValue.value.decimal_value.hi = (uint)bits[2];
                    blobValue.value.decimal_value.m = (uint)bits[1];
                    blobValue.value.decimal_value.lo = (uint)bits[0];
                    break;

                case BlobValueTypeCode.DateTime:
                    blobValue.value.datetime_value = ((DateTime)_value).Ticks;
                    break;

                // Guid bytes are already in comparable order and String bytes are UTF-8, so both
                // are copied out as stored.
                case BlobValueTypeCode.Guid:
                case BlobValueTypeCode.String:
                    blobValue.SetValueBytes((byte[])_value);
                    break;

                case BlobValueTypeCode.Buffer:
                case BlobValueTypeCode.SydavanIndexValue:
                case BlobValueTypeCode.FirstRuntimeReserved:
                    blobValue.SetValueBytes((byte[])_value);
                    break;

                default:
                    // The message reports the full code, modifier bits included.
                    throw new NotSupportedException(string.Format(DAStringResources.ERR_UnknownTypeIndexValueType, (int)_typeCode));
            }
        }

        /// <summary>
        /// Payload byte count, equal to the length that CopyTo(BlobValue) writes.
        /// </summary>
        public int ValueLength
        {
            get { return _valueLength; }
        }
        /// <summary>
        /// Returns the full code, so an int? value reports Int32 | 0x010000, not Int32.
        /// </summary>
        internal BlobValueTypeCode TypeCode
        {
            get { return _typeCode; }
        }

        /// <summary>
        /// Returns this when the full type code, modifiers included, already matches. Otherwise it
        /// converts the caller-facing Value with Convert.ChangeType, to the underlying type of a
        /// nullable target, and builds a new instance.
        /// </summary>
        internal TypedIndexValue ConvertTo(System.Type type)
        {
            if (GetTypeCode(type) == _typeCode)
            {
                return this;
            }

            // Example: converting an Int32 value 5 to typeof(long?) looks up Int64 plus the
            // nullable bit, which differs, so 5 is changed to a long and Create wraps it as a
            // long? 5. If Value is null and the target is a value type, Convert.ChangeType throws
            // InvalidCastException.
            return Create(type, Convert.ChangeType(Value, Nullable.GetUnderlyingType(type) ?? type));
        }

        /// <summary>
        /// Stores the ToByteArray output as the payload; a null argument gives a null SparseBitmap
        /// value of length 0.
        /// </summary>
        internal TypedIndexValue(ISparseBitmapIndexValueType value)
        {
            _typeCode = BlobValueTypeCode.SparseBitmap;

            if (value == null)
            {
                _value = null;
                _valueLength = 0;
                return;
            }

            byte[] byteValue = value.ToByteArray();
            _value = byteValue;
            _valueLength = byteValue.Length;
        }

        /// <summary>
        /// Same shape as the SparseBitmap constructor, with the TypeSignature code.
        /// </summary>
        internal TypedIndexValue(ITypeSignatureIndexValueType value)
        {
            _typeCode = BlobValueTypeCode.TypeSignature;

            if (value == null)
            {
                _value = null;
                _valueLength = 0;
                return;
            }

            byte[] byteValue = value.ToByteArray();
            _value = byteValue;
            _valueLength = byteValue.Length;
        }

        /// <summary>
        /// Fixed upper bound of 32 bytes, the size of a SydavanIndexValue.
        /// </summary>
        public static int MaxValueByteLength
        {
            get { return NativeLayout.IndexValueSize; }
        }

        public TypedIndexValue(byte[] value)
        {
            _typeCode = BlobValueTypeCode.Buffer;

            if (value == null)
            {
                _value = null;
                _valueLength = 0;
                return;
            }

            // Array.Clone copies the caller's array, so later changes to that array do not alter
            // this value.
            _value = value.Clone();
            _valueLength = value.Length;
        }

        public TypedIndexValue(string value)
        {
            _typeCode = BlobValueTypeCode.String;

            if (value == null)
            {
                _value = null;
                _valueLength = 0;
                return;
            }

            // ValueLength counts UTF-8 bytes, not characters: "é" is one char but two bytes, so
            // its length is 2. Value decodes the bytes back.
            byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(value);
            _value = byteValue;
            _valueLength = byteValue.Length;
        }

        public TypedIndexValue(Guid value)
        {
            _typeCode = BlobValueTypeCode.Guid;
            // Stored reordered so that BlobValue output, hashing and byte comparison all see the
            // comparable order; Value reverses it.
            _value = GuidToULongComparable(value);
            _valueLength = 16;
        }

        public TypedIndexValue(bool value)
        {
            _typeCode = BlobValueTypeCode.Boolean;
            _value = value;
            _valueLength = 1;
        }

        public TypedIndexValue(int value)
        {
            _typeCode = BlobValueTypeCode.Int32;
            _value = value;
            _valueLength = sizeof(int);
        }

        public TypedIndexValue(DateTime value)
        {
            _typeCode = BlobValueTypeCode.DateTime;
            _value = value;
            _valueLength = 8;
        }

        public TypedIndexValue(long value)
        {
            _typeCode = BlobValueTypeCode.Int64;
            _value = value;
            _valueLength = 8;
        }

        public TypedIndexValue(decimal value)
        {
            _typeCode = BlobValueTypeCode.Decimal;
            _value = value;

            // Decoding a Decimal BlobValue demands this same length through CheckLength.
            _valueLength = DecimalValue.NativeSize;
        }

        public TypedIndexValue(char value)
        {
            _typeCode = BlobValueTypeCode.Char;
            _value = value;
            _valueLength = 2;
        }

        public TypedIndexValue(uint value)
        {
            _typeCode = BlobValueTypeCode.UInt32;
            _value = value;
            _valueLength = sizeof(int);
        }

        public TypedIndexValue(ulong value)
        {
            _typeCode = BlobValueTypeCode.UInt64;
            _value = value;
            _valueLength = 8;
        }

        public TypedIndexValue(byte value)
        {
            _typeCode = BlobValueTypeCode.Byte;
            _value = value;
            _valueLength = 1;
        }

        public TypedIndexValue(sbyte value)
        {
            _typeCode = BlobValueTypeCode.Int8;
            _value = value;
            _valueLength = 1;
        }

        public TypedIndexValue(short value)
        {
            _typeCode = BlobValueTypeCode.Int16;
            _value = value;
            _valueLength = 2;
        }

        public TypedIndexValue(ushort value)
        {
            _typeCode = BlobValueTypeCode.UInt16;
            _value = value;
            _valueLength = 2;
        }

        public TypedIndexValue(Single value)
        {
            _typeCode = BlobValueTypeCode.Single;
            _value = value;
            _valueLength = sizeof(Single);
        }

        public TypedIndexValue(double value)
        {
            _typeCode = BlobValueTypeCode.Double;
            _value = value;
            _valueLength = sizeof(double);
        }

        public TypedIndexValue(Enum value)
        {
            // The code comes from the type map, so the enum type must have been registered
            // beforehand or GetTypeCode throws NotSupportedException; a null argument fails at
            // GetType.
            _typeCode = GetTypeCode(value.GetType());

            // Enum.GetTypeCode reports the underlying integral type, and Convert.ChangeType turns
            // the enum into a boxed value of that type, so an int-based member becomes a boxed
            // int.
            _value = Convert.ChangeType(value, value.GetTypeCode());
            // Marshal.SizeOf of the boxed underlying value gives its unmanaged size: 4 for an
            // int-based enum, 1 for a byte-based one.
            _valueLength = System.Runtime.InteropServices.Marshal.SizeOf(_value);
        }

        public TypedIndexValue(Guid? value)
        {
            // Each nullable constructor adds NULLABLE_TC_MODIFIER to the base code. Without a
            // value it stores null with length 0; with a value it stores the same payload and
            // length as the plain constructor.
            _typeCode = BlobValueTypeCode.Guid | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = GuidToULongComparable(value.Value);
                _valueLength = 16;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(bool? value)
        {
            _typeCode = BlobValueTypeCode.Boolean | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value.Value;
                _valueLength = 1;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(int? value)
        {
            _typeCode = BlobValueTypeCode.Int32 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value.Value;
                _valueLength = sizeof(int);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(DateTime? value)
        {
            _typeCode = BlobValueTypeCode.DateTime | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                // Boxing a DateTime? that has a value stores a boxed DateTime, not a boxed
                // nullable, so _value takes the same form as in the plain constructor; this holds
                // for every constructor here that stores value directly.
                _value = value;
                _valueLength = 8;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(long? value)
        {
            _typeCode = BlobValueTypeCode.Int64 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = sizeof(long);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(decimal? value)
        {
            _typeCode = BlobValueTypeCode.Decimal | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = DecimalValue.NativeSize;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(char? value)
        {
            _typeCode = BlobValueTypeCode.Char | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = 2;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(uint? value)
        {
            _typeCode = BlobValueTypeCode.UInt32 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = sizeof(uint);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(ulong? value)
        {
            _typeCode = BlobValueTypeCode.UInt64 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = sizeof(ulong);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(byte? value)
        {
            _typeCode = BlobValueTypeCode.Byte | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = 1;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(sbyte? value)
        {
            _typeCode = BlobValueTypeCode.Int8 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = 1;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(short? value)
        {
            _typeCode = BlobValueTypeCode.Int16 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = 2;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(ushort? value)
        {
            _typeCode = BlobValueTypeCode.UInt16 | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = 2;
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(Single? value)
        {
            _typeCode = BlobValueTypeCode.Single | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = sizeof(Single);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        public TypedIndexValue(double? value)
        {
            _typeCode = BlobValueTypeCode.Double | NULLABLE_TC_MODIFIER;

            if (value.HasValue)
            {
                _value = value;
                _valueLength = sizeof(double);
            }
            else
            {
                _value = null;
                _valueLength = 0;
            }
        }

        [Obsolete("For backwards compatibility with IndexValue only")]
        public override void CopyTo(System.Array array, int index)
        {
            // Delegates to a base IndexValue built fresh on each call, which does the copying.
            this.AsIndexValue.CopyTo(array, index);
        }

        public override byte[] Bytes
        {
            get
            {
                // Builds a new base IndexValue on each read and returns its byte form, the form
                // that CopyTo(SydavanIndexValue) stores.
                return AsIndexValue.Bytes;
            }
        }

        public object Value
        {
            get
            {
                // The effective code picks the case, and the full code decides which switch runs.
                // Nullable values come back boxed or as null, Guid and String bytes are turned
                // back into a Guid and a string, runtime codes go through their factory, and
                // everything else returns the stored object.
                BlobValueTypeCode typeCode = GetEffectiveTypeCode(_typeCode);

                // The nullable bit is tested before anything else, so a nullable null returns from
                // this branch and never reaches the plain null check below.
                if ((_typeCode & NULLABLE_TC_MODIFIER) != 0)
                {
                    switch (typeCode)
                    {
                        case BlobValueTypeCode.Boolean:
                        {
                            if (_value == null)
                            {
                                // Boxing a nullable gives either null or a boxed underlying value,
                                // so callers see the same object a plain Boolean would give.
                                return (bool?)null;
                            }
                            else
                            {
                                return (bool?)(bool)_value;
                            }
                        }

                        case BlobValueTypeCode.Int32:
                        {
                            if (_value == null)
                            {
                                return (int?)null;
                            }
                            else
                            {
                                return (int?)(int)_value;
                            }
                        }

                        case BlobValueTypeCode.DateTime:
                        {
                            if (_value == null)
                            {
                                return (DateTime?)null;
                            }
                            else
                            {
                                return (DateTime?)(DateTime)_value;
                            }
                        }

                        case BlobValueTypeCode.Int64:
                        {
                            if (_value == null)
                            {
                                return (long?)null;
                            }
                            else
                            {
                                return (long?)(long)_value;
                            }
                        }


                        case BlobValueTypeCode.Decimal:
                        {
                            if (_value == null)
                            {
                                return (decimal?)null;
                            }
                            else
                            {
                                return (decimal?)(decimal)_value;
                            }
                        }


                        case BlobValueTypeCode.Char:
                        {
                            if (_value == null)
                            {
                                return (char?)null;
                            }
                            else
                            {
                                return (char?)(char)_value;
                            }
                        }

                        case BlobValueTypeCode.UInt32:
                        {
                            if (_value == null)
                            {
                                return (uint?)null;
                            }
                            else
                            {
                                return (uint?)(uint)_value;
                            }
                        }

                        case BlobValueTypeCode.UInt64:
                        {
                            if (_value == null)
                            {
                                return (ulong?)null;
                            }
                            else
                            {
                                return (ulong?)(ulong)_value;
                            }
                        }

                        case BlobValueTypeCode.Byte:
                        {
                            if (_value == null)
                            {
                                return (byte?)null;
                            }
                            else
                            {
                                return (byte?)(byte)_value;
                            }
                        }

                        case BlobValueTypeCode.Int8:
                        {
                            if (_value == null)
                            {
                                return (sbyte?)null;
                            }
                            else
                            {
                                return (sbyte?)(sbyte)_value;
                            }
                        }

                        case BlobValueTypeCode.Int16:
                        {
                            if (_value == null)
                            {
                                return (short?)null;
                            }
                            else
                            {
                                return (short?)(short)_value;
                            }
                        }

                        case BlobValueTypeCode.UInt16:
                        {
                            if (_value == null)
                            {
                                return (ushort?)null;
                            }
                            else
                            {
                                return (ushort?)(ushort)_value;
                            }
                        }

                        case BlobValueTypeCode.Single:
                        {
                            if (_value == null)
                            {
                                return (Single?)null;
                            }
                            else
                            {
                                return (Single?)(Single)_value;
                            }
                        }

                        case BlobValueTypeCode.Double:
                        {
                            if (_value == null)
                            {
                                return (double?)null;
                            }
                            else
                            {
                                return (double?)(double)_value;
                            }
                        }

                        case BlobValueTypeCode.Guid:
                        {
                            if (_value == null)
                            {
                                return (Guid?)null;
                            }
                            else
                            {
                                // Nullable Guid bytes are reordered back the same way as a plain
                                // Guid.
                                return (Guid?)ULongComparableToGuid((byte[])_value);
                            }
                        }

                        default:
                            // Nullable codes without a case throw here, for example a String or
                            // Buffer record that carried the Nullable flag.
                            throw new NotSupportedException(string.Format("Nullables with TypeCode {0} are not supported.", (int)typeCode));
                    } // switch (typeCode)
                } // if ((_typeCode & NULLABLE_TC_MODIFIER) != 0)

                // For non-nullable codes, a null payload is returned as null whatever the type.
                if (_value == null)
                {
                    return null;
                }

                switch (typeCode)
                {
                    case BlobValueTypeCode.String:
                    {
                        // Decodes the stored UTF-8 bytes, producing a new string on each read.
                        return System.Text.Encoding.UTF8.GetString((byte[])_value);
                    }

                    case BlobValueTypeCode.Guid:
                    {
                        return ULongComparableToGuid((byte[])_value);
                    }
                    case BlobValueTypeCode.FirstRuntimeReserved:
                    {
                        // Covers every code folded into FirstRuntimeReserved; the factory is
                        // looked up by the full code, modifier bits included.
                        IndexValueTypeFactory indexValueTypeFactory = GetTypeCodeFactory(_typeCode);
                        if (indexValueTypeFactory == null)
                        {
                            throw new InvalidOperationException(string.Format("Value requested for type {0} before TypeCodeFactory has been registered.", (int)_typeCode));
                        }
                        // The factory receives the stored byte array, and its result is returned
                        // as the value.
                        return indexValueTypeFactory((byte[])_value);
                    }
                    default:
                    {
                        // Fixed-size types return their boxed value, enum-flagged ones as the
                        // underlying number; Buffer and SydavanIndexValue return the byte array
                        // held in _value.
                        return _value;
                    }
                } // switch (typeCode)
            } // get {...}
        } // public object Value

        /// <summary>
        /// Null hashes to 0. Byte arrays are hashed by content, so equal arrays, which Equals
        /// compares byte by byte, get equal hashes; other payloads use their own GetHashCode. The
        /// type code is not mixed in.
        /// </summary>
        public override int GetHashCode()
        {
            if (_value == null)
                return 0;

            if (_value.GetType() == typeof(byte[]))
            {
                byte[] bytes = (byte[])_value;
                int result = 0;
                // Walks from the last byte to the first and shifts left one bit before each odd
                // index. For {1, 2, 3}: index 2 gives 3; index 1 shifts to 6 and XORs 2, giving 4;
                // index 0 XORs 1, giving 5.
                for (int i = bytes.Length - 1; i >= 0; i--)
                {
                    if ((i & 1) != 0)
                    {
                        result <<= 1;
                    }
                    result ^= bytes[i];
                }
                return result;
            }

            return _value.GetHashCode();
        }

        /// <summary>
        /// Equality needs the same full type code, modifiers included. So int and int? values are
        /// never equal unless one side is a SydavanIndexValue.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            // Only the exact TypedIndexValue type can compare equal; a subclass instance returns
            // false.
            if (other.GetType() != typeof(TypedIndexValue))
                return false;

            TypedIndexValue otherValue = (TypedIndexValue)other;

            // Different full codes are unequal unless one side is a SydavanIndexValue. In that
            // case the other side is converted to Sydavan bytes and both are compared as
            // SydavanIndexValue payloads.
            if (_typeCode != otherValue._typeCode)
            {
                // We might be arguing about nulls - bodge these to SydavanIndexValue type for comparison.
                if (_typeCode == BlobValueTypeCode.SydavanIndexValue)
                {
                    SydavanIndexValue sydavan = new SydavanIndexValue();
                    // CopyTo clears the target first, so a null on the other side compares as a
                    // cleared SydavanIndexValue.
                    otherValue.CopyTo(sydavan);
                    return Equals(new TypedIndexValue(sydavan));
                }
                else if (otherValue._typeCode == BlobValueTypeCode.SydavanIndexValue)
                {
                    SydavanIndexValue sydavan = new SydavanIndexValue();
                    this.CopyTo(sydavan);
                    return new TypedIndexValue(sydavan).Equals(otherValue);
                }
                else
                {
                    return false;
                }
            }

            // With matching codes, two null payloads are equal, and a null never equals a
            // non-null.
            if (_value == null)
                return otherValue._value == null;

            if (otherValue._value == null)
                return false;

            // Byte-array payloads compare by length and then byte by byte, because array Equals
            // would compare references.
            if (_value.GetType() == typeof(byte[]))
            {
                byte[] myBytes = (byte[])_value;
                byte[] otherBytes = (byte[])otherValue._value;

                if (myBytes.Length != otherBytes.Length)
                    return false;

                for (int i = 0; i < myBytes.Length; ++i)
                {
                    if (myBytes[i] != otherBytes[i])
                        return false;
                }

                return true;
            }

            // Other payloads use the boxed value's Equals, so two boxed ints of 7 compare equal.
            return _value.Equals(otherValue._value);
        }

        /// <summary>
        /// Maps the full code of a registered type to the factory that rebuilds its object from
        /// bytes; outside the static constructor it is read and written only under a lock on the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<BlobValueTypeCode, IndexValueTypeFactory> typeCodeToFactoryMap;

        /// <summary>
        /// Maps an exact CLR Type to its full code. InitializeTypeToTypeCodeMap seeds it and
        /// RegisterIndexValueTypeFactory extends it; outside the static constructor it is used only
        /// under a lock on the dictionary itself.
        /// </summary>
        private static Dictionary<System.Type, BlobValueTypeCode> typeToTypeCodeMap;
    }
} // namespace Sydavan.Client

using System;

namespace Sydavan.Client
{
    /// <summary>
    /// The one-byte wire type code of a blob value. The type is int-sized because TypedIndexValue
    /// keeps its in-memory modifier bits (0x010000, 0x020000) above the byte. Custom types take
    /// codes from FirstRuntimeReserved up to 255.
    /// </summary>
    internal enum BlobValueTypeCode
    {
        Boolean = 1,
        Char = 2,
        Int8 = 3,
        Byte = 4,
        Int16 = 5,
        UInt16 = 6,
        Int32 = 7,
        UInt32 = 8,
        Int64 = 9,
        UInt64 = 10,
        Single = 11,
        Double = 12,
        Decimal = 13,
        DateTime = 14,
        String = 15,
        Guid = 16,
        Buffer = 17,
        SydavanIndexValue = 18,
        FirstRuntimeReserved = 128,
        SparseBitmap = 129,
        TypeSignature = 130,
    }

    /// <summary>
    /// Flags of a blob value; BlobValue.IS_HASHED (8) is the next bit.
    /// </summary>
    [Flags]
    internal enum BlobValueFlags : ushort
    {
        IsNullValue = 1,
        Nullable = 2,
        Enum = 4,
    }

    /// <summary>
    /// Writes one value into a BlobValue of a BlobValueCollection.
    /// </summary>
    internal interface IBlobValueWriter
    {
        void CopyTo(BlobValue blobValue);

        /// <summary>
        /// The number of value bytes CopyTo writes (BlobValue.length).
        /// </summary>
        int ValueLength { get; }
    }

    [IndexValueTypeCode(BlobValueTypeCode.SparseBitmap)]
    internal interface ISparseBitmapIndexValueType : IConvertibleToIndexValue
    {
    }

    [IndexValueTypeCode(BlobValueTypeCode.TypeSignature)]
    internal interface ITypeSignatureIndexValueType : IConvertibleToIndexValue
    {
    }

    /// <summary>
    /// The inline value of a blob value; the member named by the type code is the one in use.
    /// </summary>
    internal sealed class BlobValueUnion
    {
        internal bool boolean_value;
        internal ushort char_value;
        internal sbyte sbyte_value;
        internal byte byte_value;
        internal short int16_value;
        internal ushort uint16_value;
        internal int int32_value;
        internal uint uint32_value;
        internal long int64_value;
        internal ulong uint64_value;
        internal float single_value;
        internal double double_value;
        internal DecimalValue decimal_value = new DecimalValue();
        /// <summary>
        /// DateTime ticks.
        /// </summary>
        internal long datetime_value;
    }

    /// <summary>
    /// One typed value of a BlobValueCollection. Fixed-size types (Boolean to DateTime) hold their
    /// value in the union; Guid, String, Buffer, SydavanIndexValue and custom codes hold bytes set
    /// by SetValueBytes. Type code 0 with IsNullValue marks an empty slot.
    /// </summary>
    internal sealed class BlobValue
    {
        internal const ushort IS_HASHED = 8;
        internal const int PROP_SPEC_MAX_HASHED_INDICES = 8;

        /// <summary>
        /// Bytes before the value bytes in the serialized form (see BlobValueCollection.cs).
        /// </summary>
        internal const int HeaderSize = 12;

        internal uint reserved;
        internal uint length;
        internal ushort flags;
        internal byte type_code;
        internal BlobValueUnion value = new BlobValueUnion();

        private byte[] _valueBytes;

        internal void SetValueBytes(byte[] bytes)
        {
            _valueBytes = (bytes == null) ? null : (byte[])bytes.Clone();
        }

        /// <summary>
        /// Returns a copy of the value's bytes as they travel, length bytes long: the union member
        /// of the type code (little-endian) or the bytes given to SetValueBytes.
        /// </summary>
        internal byte[] GetValueBytes()
        {
            byte[] result = new byte[length];
            byte[] source = EncodeUnion();
            if (source == null)
                source = _valueBytes;
            if (source != null)
                Buffer.BlockCopy(source, 0, result, 0, Math.Min(source.Length, result.Length));
            return result;
        }

        /// <summary>
        /// Writes the serialized value (header and value bytes) at offset; returns the offset after it.
        /// </summary>
        internal int WriteTo(byte[] buffer, int offset)
        {
            BlobValueCollection.WriteLittleEndian(buffer, offset, reserved, 4);
            BlobValueCollection.WriteLittleEndian(buffer, offset + 4, length, 4);
            BlobValueCollection.WriteLittleEndian(buffer, offset + 8, flags, 2);
            buffer[offset + 10] = type_code;
            buffer[offset + 11] = 0;
            byte[] bytes = GetValueBytes();
            Buffer.BlockCopy(bytes, 0, buffer, offset + HeaderSize, bytes.Length);
            return offset + HeaderSize + bytes.Length;
        }

        /// <summary>
        /// The union member for a fixed-size type code, or null for a byte-backed one.
        /// </summary>
        private byte[] EncodeUnion()
        {
            switch ((BlobValueTypeCode)type_code)
            {
                case BlobValueTypeCode.Boolean: return Encode(value.boolean_value ? 1UL : 0UL, 1);
                case BlobValueTypeCode.Char: return Encode(value.char_value, 2);
                case BlobValueTypeCode.Int8: return Encode((ulong)value.sbyte_value, 1);
                case BlobValueTypeCode.Byte: return Encode(value.byte_value, 1);
                case BlobValueTypeCode.Int16: return Encode((ulong)value.int16_value, 2);
                case BlobValueTypeCode.UInt16: return Encode(value.uint16_value, 2);
                case BlobValueTypeCode.Int32: return Encode((ulong)value.int32_value, 4);
                case BlobValueTypeCode.UInt32: return Encode(value.uint32_value, 4);
                case BlobValueTypeCode.Int64: return Encode((ulong)value.int64_value, 8);
                case BlobValueTypeCode.UInt64: return Encode(value.uint64_value, 8);
                case BlobValueTypeCode.Single:
                    return Encode((uint)BitConverter.ToInt32(BitConverter.GetBytes(value.single_value), 0), 4);
                case BlobValueTypeCode.Double:
                    return Encode((ulong)BitConverter.DoubleToInt64Bits(value.double_value), 8);
                case BlobValueTypeCode.DateTime: return Encode((ulong)value.datetime_value, 8);
                case BlobValueTypeCode.Decimal:
                    {
                        // lo, m, hi (uint32 each), sign, exponent (int16 each): DecimalValue.NativeSize.
                        DecimalValue d = value.decimal_value;
                        byte[] bytes = new byte[DecimalValue.NativeSize];
                        BlobValueCollection.WriteLittleEndian(bytes, 0, d.lo, 4);
                        BlobValueCollection.WriteLittleEndian(bytes, 4, d.m, 4);
                        BlobValueCollection.WriteLittleEndian(bytes, 8, d.hi, 4);
                        BlobValueCollection.WriteLittleEndian(bytes, 12, (ulong)d.sign, 2);
                        BlobValueCollection.WriteLittleEndian(bytes, 14, (ulong)d.exponent, 2);
                        return bytes;
                    }
                default:
                    return null;
            }
        }

        private static byte[] Encode(ulong v, int width)
        {
            byte[] bytes = new byte[width];
            BlobValueCollection.WriteLittleEndian(bytes, 0, v, width);
            return bytes;
        }
    }
}

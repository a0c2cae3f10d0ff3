/*
 * Turns an invoke parameter into a StateServerKey, either an immediate key that carries the value
 * itself or an object key. GetTypeId classifies the value, and the constructor serializes simple
 * types and uses an immediate key only when the bytes fit in 38. Value reverses the immediate
 * case. It copies the key into a 40-byte buffer laid out as a type id byte, a length byte and the
 * value bytes from offset 2, and Deserialize rebuilds the object from that layout.
 */
namespace Sydavan.Client {
    using System;
    using System.EnterpriseServices;
    using System.IO;
    using System.Security.Permissions;
    using System.Text;
    using System.Runtime.InteropServices;

    internal partial class InvokeParamKey {
        /// <summary>
        /// Holds whichever key the constructor built; Value decodes it only when _isImmediateValue
        /// is true.
        /// </summary>
        private StateServerKey _key;
        private bool _isImmediateValue;

        /// <summary>
        /// Ids below 19 equal the matching System.TypeCode values, which lets GetTypeId cast
        /// GetTypeCode() straight to this enum. TimeSpan and Guid have no TypeCode and take 255 and
        /// 254, which still fit the single type byte.
        /// </summary>
        internal enum TypeID : int {
            Empty       =  0,
            Boolean     =  3,
            Char        =  4,
            SByte       =  5,
            Byte        =  6,
            Int16       =  7,
            UInt16      =  8,
            Int32       =  9,
            UInt32      = 10,
            Int64       = 11,
            UInt64      = 12,
            Single      = 13,
            Double      = 14,
            Decimal     = 15,
            DateTime    = 16,
            String      = 18, // skip String == TypeCode.String == 18
            TimeSpan    = 255, // outside of TypeCode range
            Guid        = 254, 
            DBNull      =  2, // here types match TypeCodes
            Object      =  1,
        } // enum TypeID

        private TypeID GetTypeId(object paramValue) {
            if (paramValue == null) {
                return TypeID.Empty;
            }

            Type type = paramValue.GetType();
            
            if (type == typeof(String) ) {
                // Strings of up to 19 characters can be stored as immediate values.
                // Each actual character of the string will occupy 2bytes (hence x2)
                
                int charCount = ((String)paramValue).Length;
                
                // Done in long arithmetic. 19 characters give 38 bytes and stay immediate; 20 give
                // 40 and become an object key.
                if (charCount * 2L <= 38 ) {
                    return TypeID.String;
                }
                else {
                    return TypeID.Object;
                }
            }
            
            // Covers the primitive types, Decimal, DateTime and DBNull. An enum also implements
            // IConvertible and reports its underlying integer TypeCode, so it is classified as
            // that integer type.
            IConvertible convertible = paramValue as IConvertible;

            if (convertible != null) {
                return (TypeID) convertible.GetTypeCode();
            }
            
            // TimeSpan and Guid do not implement IConvertible, so they are tested only after that
            // branch; any other type becomes an object key.
            if (type == typeof(TimeSpan) ) { 
                return TypeID.TimeSpan;
            }
            
            return (type == typeof(Guid) ) ? TypeID.Guid : TypeID.Object;
        } // GetTypeId

        private object Deserialize(TypeID typeId, int length, byte[] serializedParam) {
            byte[] guidBytes;
             
            // Every case reads from offset 2, past the type id and length bytes; fixed-size types
            // ignore length.
            switch (typeId) {
                case TypeID.Boolean: return BitConverter.ToBoolean(serializedParam, 2);
                case TypeID.Char: return BitConverter.ToChar(serializedParam, 2);
                case TypeID.SByte: return (sbyte) serializedParam[2];
                case TypeID.Byte: return serializedParam[2];
                case TypeID.Int16: return BitConverter.ToInt16(serializedParam, 2);
                case TypeID.UInt16: return BitConverter.ToUInt16(serializedParam, 2);
                case TypeID.Int32: return BitConverter.ToInt32(serializedParam, 2);
                case TypeID.UInt32: return BitConverter.ToUInt32(serializedParam, 2);
                case TypeID.Int64: return BitConverter.ToInt64(serializedParam, 2);
                case TypeID.UInt64: return BitConverter.ToUInt64(serializedParam, 2);
                case TypeID.Single: return BitConverter.ToSingle(serializedParam, 2);
                case TypeID.Double: return BitConverter.ToDouble(serializedParam, 2);
                case TypeID.Decimal: return (new BinaryReader(new MemoryStream(serializedParam, 2, length))).ReadDecimal();
                // Rebuilt from ticks alone, so the result always has DateTimeKind.Unspecified.
                case TypeID.DateTime: return new DateTime(BitConverter.ToInt64(serializedParam, 2));
                case TypeID.TimeSpan: return new TimeSpan(BitConverter.ToInt64(serializedParam, 2));
                // Decodes length bytes as UTF-16 little-endian, so 38 bytes yield at most 19
                // characters.
                case TypeID.String: return Encoding.Unicode.GetString(serializedParam, 2, length);
                // Guid(byte[]) throws ArgumentException unless length is 16.
                case TypeID.Guid: guidBytes = new byte[length];
                    Array.Copy(serializedParam, 2, guidBytes, 0, length);
                    return new Guid(guidBytes);
                case TypeID.Empty: return null;
                case TypeID.DBNull: return DBNull.Value;
                // Object and any unlisted id end here. Value never reaches this for an object key
                // because it checks _isImmediateValue first.
                default: throw new NotSupportedException(String.Format("Type {0} not supported as an immediate value", typeId));
            }
        } // Deserialize
        #region serialization constants

        private byte[] EmptyByteArray { 
            get { return new byte[0]; } 
        }
        

        #endregion 

        internal InvokeParamKey(object paramValue) {
            TypeID TypeId = GetTypeId(paramValue);
            byte[] serializeParam;
            
            if (TypeId == TypeID.Object) {
                CreateObjectKey();
            }
            else {   
	            serializeParam = Serialize(TypeId, paramValue);
	            
	            // The limit is checked again on the actual bytes, so Value's 40-byte buffer always
	            // has room for an immediate key.
	            if (serializeParam.Length > 38) {
	                CreateObjectKey();
	            } 
	            else {
	                CreateImmediateKey(TypeId, serializeParam);
	            } 
            }
        }        
        
        internal bool IsImmediateValue {
            get { return _isImmediateValue; }
        }

        internal StateServerKey Key {
            get { return _key; }
        }

        // Note: only allowed on immediate values.
        internal object Value {
            get {
                if (!_isImmediateValue) {
                    throw new InvalidOperationException("Internal error: attempted to retrieve immediate value from a non-immediate InvokeParamKey value");
                }
                
                TypeID TypeId;
                int length;
                byte[] serializedParam = new byte[1 + 1 + 38]; // flags + length + immediate (value.Length <= 38)
                _key.CopyTo(serializedParam);
                
                TypeId = (TypeID) serializedParam[0];   // byte           
                // A single byte, so the length read back is 0 to 255; the constructor keeps it at
                // 38 or less.
                length = serializedParam[  1]; // byte (size of value which follows)
                return Deserialize(TypeId, length, serializedParam);
            }
        }
    }// class
} // namespace

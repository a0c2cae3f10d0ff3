/*
 * Turns one invoke parameter value into a StateServerKey, plus a pinned byte buffer when one is
 * needed. Null, DBNull, IConvertible values, TimeSpan and Guid whose bytes fit are packed straight
 * into the key as a type byte, a length byte and the value. Anything else goes through the
 * caller's serializer. That result is referenced inline by length and pinned address, or gets a
 * new object key when it is empty or over 65536 bytes. ParamLocation records the chosen form,
 * Value unpacks the immediate form, and Dispose releases the pinned buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace Sydavan.Client
{
	[Serializable]
	internal class InvokeParamHolder : IDisposable
	{
		private static byte[] _emptyByteArray = new byte[0];

		internal delegate void ParamSerializer(System.IO.Stream stream, Object obj);

		/// <summary>
		/// Values 0 to 18 match System.TypeCode, so GetTypeId can cast an IConvertible's type code
		/// directly; TimeSpan and Guid have no type code and use 255 and 254.
		/// </summary>
		internal enum TypeID
		{
			Empty = 0,
			Object = 1,
			DBNull = 2,
			Boolean = 3,
			Char = 4,
			SByte = 5,
			Byte = 6,
			Int16 = 7,
			UInt16 = 8,
			Int32 = 9,
			UInt32 = 10,
			Int64 = 11,
			UInt64 = 12,
			Single = 13,
			Double = 14,
			Decimal = 15,
			DateTime = 16,
			String = 18,
			TimeSpan = 255,
			Guid = 254
		}

		/// <summary>
		/// Immediate, Inline or Object; every constructor sets it, and it decides how _key must be
		/// read.
		/// </summary>
		private InvokeParamLocation _paramLocation;
		private StateServerKey _key;
		/// <summary>
		/// Null for immediate values and for holders built from SosslibInvokeParams; otherwise it
		/// holds the bytes that the inline address or object key refers to.
		/// </summary>
		private PinnedBuffer _pinnedParameterBytes;

		private static TypeID GetTypeId(Object paramValue)
		{
			if (paramValue == null)
			{
				return TypeID.Empty;
			}

			// intrinsic types
			IConvertible convInterface = paramValue as IConvertible;
			// A custom IConvertible that reports TypeCode.Object yields TypeID.Object and so takes
			// the serializer path.
			if (convInterface != null)
			{
				return (TypeID)convInterface.GetTypeCode();
			}

			// TimeSpan and Guid are not IConvertible, so they are matched by exact type.
			if (paramValue.GetType() == typeof(TimeSpan))
			{
				return TypeID.TimeSpan;
			}
			else if (paramValue.GetType() == typeof(Guid))
			{
				return TypeID.Guid;
			}
			
			// Object
			return TypeID.Object;
		}

		#region Disposable

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				// Exchange swaps in null atomically, so a repeated or concurrent Dispose disposes
				// the buffer at most once.
				PinnedBuffer pinned = Interlocked.Exchange<PinnedBuffer>(ref _pinnedParameterBytes, null);

				if (pinned != null)
				{
					pinned.Dispose();
				}
				GC.SuppressFinalize(this);
			}
		}

		#endregion

		/// <summary>
		/// Reads a value back from a full key image laid out by CreateImmediateParam. Fixed-size
		/// types are decoded at offset 2, and only decimal, string and Guid use the length byte.
		/// </summary>
		private static Object Deserialize(TypeID typeId, int length, byte[] serializedParam)
		{
			switch (typeId)
			{
				case TypeID.Empty:
					return null;
				case TypeID.DBNull:
					return System.DBNull.Value;
				case TypeID.Boolean:
					return BitConverter.ToBoolean(serializedParam, 2);
				case TypeID.Char:
					return BitConverter.ToChar(serializedParam, 2);
				case TypeID.SByte:
					return (sbyte)serializedParam[2];
				case TypeID.Byte:
					return serializedParam[2];
				case TypeID.Int16:
					return BitConverter.ToInt16(serializedParam, 2);
				case TypeID.UInt16:
					return BitConverter.ToUInt16(serializedParam, 2);
				case TypeID.Int32:
					return BitConverter.ToInt32(serializedParam, 2);
				case TypeID.UInt32:
					return BitConverter.ToUInt32(serializedParam, 2);
				case TypeID.Int64:
					return BitConverter.ToInt64(serializedParam, 2);
				case TypeID.UInt64:
					return BitConverter.ToUInt64(serializedParam, 2);
				case TypeID.Single:
					return BitConverter.ToSingle(serializedParam, 2);
				case TypeID.Double:
					return BitConverter.ToDouble(serializedParam, 2);
				case TypeID.Decimal:

					// ReadDecimal consumes the 16 bytes that BinaryWriter.Write(decimal) produced
					// in Serialize.
					BinaryReader reader = new BinaryReader(new MemoryStream(serializedParam, 2, length));
					return reader.ReadDecimal();
				case TypeID.DateTime:
					return new DateTime(BitConverter.ToInt64(serializedParam, 2));
				case TypeID.String:
					// The length counts bytes of UTF-16 text, so "ab" stored with length 4 decodes
					// back to two characters.
					return System.Text.Encoding.Unicode.GetString(serializedParam, 2, length);
				case TypeID.TimeSpan:
					return new TimeSpan(BitConverter.ToInt64(serializedParam, 2));
				case TypeID.Guid:
					byte[] guidBytes = new byte[length];
					Array.Copy(serializedParam, 2, guidBytes, 0, length);
					return new Guid(guidBytes);
			}

			throw new NotSupportedException(String.Format("Type {0} not supported as an immediate value", typeId));
		}

		/// <summary>
		/// Produces the raw value bytes for an immediate key; DBNull and Empty give a shared
		/// zero-length array because the type byte alone restores them.
		/// </summary>
		private static byte[] Serialize(TypeID typeId, Object paramValue)
		{
			switch (typeId)
			{
				case TypeID.DBNull:
				case TypeID.Empty:
					return InvokeParamHolder.EmptyByteArray;
				case TypeID.Boolean:
					return BitConverter.GetBytes((Boolean)paramValue);
				case TypeID.Char:
					return BitConverter.GetBytes((Char)paramValue);
				case TypeID.SByte:
					return BitConverter.GetBytes((SByte)paramValue);
				case TypeID.Byte:
					return BitConverter.GetBytes((Byte)paramValue);
				case TypeID.Int16:
					return BitConverter.GetBytes((Int16)paramValue);
				case TypeID.UInt16:
					return BitConverter.GetBytes((UInt16)paramValue);
				case TypeID.Int32:
					return BitConverter.GetBytes((Int32)paramValue);
				case TypeID.UInt32:
					return BitConverter.GetBytes((UInt32)paramValue);
				case TypeID.Int64:
					return BitConverter.GetBytes((Int64)paramValue);
				case TypeID.UInt64:
					return BitConverter.GetBytes((UInt64)paramValue);
				case TypeID.Single:
					return BitConverter.GetBytes((Single)paramValue);
				case TypeID.Double:
					return BitConverter.GetBytes((Double)paramValue);
				case TypeID.Decimal:
					System.IO.MemoryStream stream = new System.IO.MemoryStream(16);
					BinaryWriter writer = new BinaryWriter(stream);
					writer.Write((Decimal)paramValue);
					writer.Flush();
					return stream.GetBuffer();
				case TypeID.DateTime:
					// Only Ticks is stored, so the DateTime rebuilt in Deserialize has Kind
					// Unspecified.
					return BitConverter.GetBytes(((DateTime)paramValue).Ticks);
				case TypeID.String:
					// UTF-16 uses two bytes per char, so a string stays immediate only while twice
					// its length is at most NativeSize - 2.
					return System.Text.Encoding.Unicode.GetBytes((string)paramValue);
				case TypeID.TimeSpan:
					return BitConverter.GetBytes(((TimeSpan)paramValue).Ticks);
				case TypeID.Guid:
					return ((Guid)paramValue).ToByteArray();
			}

			throw new NotSupportedException(String.Format(DAStringResources.ERR_TypeInvalidForImmediateValue, typeId));
		}

		private static byte[] EmptyByteArray
		{
			get
			{
				return _emptyByteArray;
			}
		}

		/// <summary>
		/// Runs the caller's serializer into a memory stream. With a null serializer the bytes stay
		/// empty, and empty bytes take the object-key path, not the inline one.
		/// </summary>
		private void CreateIndirectParameter(Object paramValue, ParamSerializer serializer)
		{
            // serialize the parameters into a buffer
            var stream = new MemoryStream();
            byte[] bytes = new byte[0];
            if (serializer != null)
            {
                serializer(stream, paramValue);
                bytes = stream.ToArray();
            }

            // if the buffer is small enough, pass it inline
            if (bytes.Length != 0 && bytes.Length <= 65536)
            {
                CreateInlineParam(bytes);
            }
            else // otherwise, create a blob and use that instead
            {
                CreateParamKey(bytes);
            }
		}

		/// <summary>
		/// Packs the type id, value length and value into a zero-filled key-sized array. For
		/// example, Int32 5 gives byte 0 = 9, byte 1 = 4, then its four BitConverter bytes.
		/// </summary>
		private void CreateImmediateParam(TypeID typeId, byte[] serializedValue)
		{
			_paramLocation = InvokeParamLocation.Immediate;
			_pinnedParameterBytes = null;

			byte[] paddedSerializedValue = new byte[SydavanObjKey.NativeSize];
			paddedSerializedValue[0] = (byte)typeId;
			paddedSerializedValue[1] = (byte)serializedValue.Length;
			Array.Copy(serializedValue, 0, paddedSerializedValue, 2, serializedValue.Length);
			SydavanObjKey objKey = new SydavanObjKey(paddedSerializedValue);

			_key = new StateServerKey(objKey);
		}

		/// <summary>
		/// Keeps the bytes in a pinned buffer and names them with an object key: fixed flags, app
		/// id and first two id words, plus a new Guid's bytes in ext_obj_id, so each call gives a
		/// different key.
		/// </summary>
		private void CreateParamKey(byte[] bytes)
		{
			_paramLocation = InvokeParamLocation.Object;

            _pinnedParameterBytes = new PinnedBuffer(bytes);
            
			Guid guid = Guid.NewGuid();
			SydavanObjKey objKey = new SydavanObjKey();
			SydavanKey.SetNull(objKey);
			objKey.flags = 2;
			objKey.app_id = 0x30000000u;
			objKey.obj_id.u32_comp[0] = 0xBDBD2121;
			objKey.obj_id.u32_comp[1] = 0x1;
			for (int i = 0; i < guid.ToByteArray().Length; ++i)
			{
				objKey.ext_obj_id.u8_comp[i] = guid.ToByteArray()[i];
			}

			_key = new StateServerKey(objKey);
		}

		/// <summary>
		/// Describes the bytes without copying them into the key: app_id carries the byte count and
		/// the first obj_id word carries the pinned buffer's address, a buffer this holder disposes
		/// in Dispose.
		/// </summary>
		private void CreateInlineParam(byte[] bytes)
		{
			_paramLocation = InvokeParamLocation.Inline;

            _pinnedParameterBytes = new PinnedBuffer(bytes);

			SydavanObjKey objKey = new SydavanObjKey();
			objKey.app_id = (UInt32)bytes.Length;
			objKey.obj_id.u64_comp[0] = (UInt64)_pinnedParameterBytes.GetPinnedAddress().ToInt64();

			_key = new StateServerKey(objKey);
		}

		private InvokeParamHolder(TypeID typeId, byte[] serializedValue)
		{
			CreateImmediateParam(typeId, serializedValue);
		}

		/// <summary>
		/// Tries the immediate form first and falls back to the serializer when the type is Object
		/// or its bytes exceed NativeSize - 2. In that fallback the serializer gets the original
		/// value, not its immediate bytes.
		/// </summary>
		internal InvokeParamHolder(Object paramValue, ParamSerializer serializer)
		{
			TypeID typeId = GetTypeId(paramValue);

			if (typeId == TypeID.Object)
			{
				CreateIndirectParameter(paramValue, serializer);
				return;
			}

			byte[] serializedBytes = Serialize(typeId, paramValue);

			if (serializedBytes.Length > SydavanObjKey.NativeSize - 2)
			{
				CreateIndirectParameter(paramValue, serializer);
				return;
			}

			CreateImmediateParam(typeId, serializedBytes);
		}

		/// <summary>
		/// Rebuilds a holder from received invoke parameters: the key and location come straight
		/// from them, and _pinnedParameterBytes stays null.
		/// </summary>
		internal InvokeParamHolder(SosslibInvokeParams invokeParams)
		{
			_key = new StateServerKey(invokeParams.params_key);
			_paramLocation = (InvokeParamLocation) invokeParams.immediate_params;
		}

		#region Accessors
		internal InvokeParamLocation ParamLocation
		{
			get
			{
				return _paramLocation;
			}
		}

		internal byte[] SerializedBytes
		{
			get
			{
				// _pinnedParameterBytes is null for immediate holders, for holders built from
				// SosslibInvokeParams and after Dispose.
				return _pinnedParameterBytes.GetBytes();
			}
		}

		internal StateServerKey Key
		{
			get
			{
				return _key;
			}
		}

		internal object Value
		{
			get
			{
				// Inline and Object keys hold an address or a guid rather than a packed value, so
				// they cannot be decoded here.
				if (ParamLocation != InvokeParamLocation.Immediate)
				{
					throw new InvalidOperationException(DAStringResources.ASSERT_AttemptedToRetrieveImmediateValueFromNonImmediateParamKey);
				}
				var keyBytes = new byte[SydavanObjKey.NativeSize];
				_key.CopyTo(keyBytes);
				byte typeId = keyBytes[0];
				int length = keyBytes[1];

				return Deserialize((TypeID)typeId, length, keyBytes);
			}
		}
		#endregion

		/// <summary>
		/// Makes the same checks as the main constructor but returns null, instead of serializing,
		/// for Object types or values too long for a key.
		/// </summary>
		internal static InvokeParamHolder GetImmediateParamOrNull(Object paramValue)
		{
			TypeID typeId = GetTypeId(paramValue);

			if (typeId == TypeID.Object)
			{
				return null;
			}

			byte[] serializedBytes = Serialize(typeId, paramValue);

			if (serializedBytes.Length > SydavanObjKey.NativeSize - 2)
			{
				return null;
			}

			return new InvokeParamHolder(typeId, serializedBytes);
		}
	}
}

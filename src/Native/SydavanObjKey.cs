using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Managed view of the native object key: app id, key flags, accessor type index and the key
    /// value in obj_id, continued in ext_obj_id for long keys. Keys compare and hash by app id and
    /// key value.
    /// </summary>
    internal sealed class SydavanObjKey : IDisposable
    {
        internal uint app_id;
        internal byte flags;
        internal byte type_index;
        internal SydavanObjKey_ObjId obj_id = new SydavanObjKey_ObjId();
        internal SydavanObjKey_ExtObjId ext_obj_id = new SydavanObjKey_ExtObjId();

        internal static int NativeSize
        {
            get { return NativeLayout.KeySize; }
        }

        internal SydavanObjKey()
        {
        }

        internal SydavanObjKey(uint appId, byte flags, byte[] keyValue)
        {
            this.app_id = appId;
            this.flags = flags;
            int shortLength = Math.Min(keyValue.Length, NativeLayout.ObjIdSize);
            Array.Copy(keyValue, 0, obj_id.bytes, 0, shortLength);
            Array.Copy(keyValue, shortLength, ext_obj_id.bytes, 0, keyValue.Length - shortLength);
        }

        internal SydavanObjKey(byte[] keyBytes)
            : this(keyBytes, 0, keyBytes.Length)
        {
        }

        internal SydavanObjKey(byte[] bytes, int offset, int length)
        {
            if (length != NativeSize)
                throw new ArgumentOutOfRangeException("length");
            app_id = BitConverter.ToUInt32(bytes, offset);
            flags = bytes[offset + 4];
            type_index = bytes[offset + 5];
            Array.Copy(bytes, offset + 6, obj_id.bytes, 0, NativeLayout.ObjIdSize);
            Array.Copy(bytes, offset + 6 + NativeLayout.ObjIdSize, ext_obj_id.bytes, 0, NativeLayout.ExtObjIdSize);
        }

        internal SydavanObjKey(SydavanObjKey copyFrom)
        {
            app_id = copyFrom.app_id;
            flags = copyFrom.flags;
            type_index = copyFrom.type_index;
            copyFrom.obj_id.bytes.CopyTo(obj_id.bytes, 0);
            copyFrom.ext_obj_id.bytes.CopyTo(ext_obj_id.bytes, 0);
        }

        internal static IArrayAccessor<SydavanObjKey> CreateArray(int count)
        {
            SydavanObjKey[] keys = new SydavanObjKey[count];
            for (int i = 0; i < count; i++)
                keys[i] = new SydavanObjKey();
            return new ArrayAccessor<SydavanObjKey>(keys);
        }

        internal void CopyTo(byte[] bytes)
        {
            BitConverter.GetBytes(app_id).CopyTo(bytes, 0);
            bytes[4] = flags;
            bytes[5] = type_index;
            obj_id.bytes.CopyTo(bytes, 6);
            ext_obj_id.bytes.CopyTo(bytes, 6 + NativeLayout.ObjIdSize);
        }

        /// <summary>
        /// The app id followed by the whole key value: what identifies the object in the store.
        /// </summary>
        internal byte[] GetKeyBytes()
        {
            byte[] bytes = new byte[4 + NativeLayout.ObjIdSize + NativeLayout.ExtObjIdSize];
            BitConverter.GetBytes(app_id).CopyTo(bytes, 0);
            obj_id.bytes.CopyTo(bytes, 4);
            ext_obj_id.bytes.CopyTo(bytes, 4 + NativeLayout.ObjIdSize);
            return bytes;
        }

        /// <summary>
        /// FNV-1a over the identifying bytes; independent of GetHashCode, for partitioning.
        /// </summary>
        internal uint GetHashCodeAlt()
        {
            uint hash = 2166136261;
            foreach (byte b in GetKeyBytes())
                hash = (hash ^ b) * 16777619;
            return hash;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte b in GetKeyBytes())
                hash = hash * 31 + b;
            return hash;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The short part of the key value, as bytes, 32-bit or 64-bit components.
    /// </summary>
    internal sealed class SydavanObjKey_ObjId
    {
        internal readonly byte[] bytes = new byte[NativeLayout.ObjIdSize];
        internal IArrayAccessor<byte> u8_comp;
        internal IArrayAccessor<uint> u32_comp;
        internal IArrayAccessor<ulong> u64_comp;

        internal SydavanObjKey_ObjId()
        {
            u8_comp = new ByteRegionAccessor<byte>(bytes, 0, bytes.Length, 1);
            u32_comp = new ByteRegionAccessor<uint>(bytes, 0, bytes.Length, 4);
            u64_comp = new ByteRegionAccessor<ulong>(bytes, 0, bytes.Length, 8);
        }

        internal static int NativeSize
        {
            get { return NativeLayout.ObjIdSize; }
        }
    }

    /// <summary>
    /// The extension of the key value used by long keys.
    /// </summary>
    internal sealed class SydavanObjKey_ExtObjId
    {
        internal readonly byte[] bytes = new byte[NativeLayout.ExtObjIdSize];
        internal IArrayAccessor<byte> u8_comp;

        internal SydavanObjKey_ExtObjId()
        {
            u8_comp = new ByteRegionAccessor<byte>(bytes, 0, bytes.Length, 1);
        }

        internal static int NativeSize
        {
            get { return NativeLayout.ExtObjIdSize; }
        }
    }

    /// <summary>
    /// Key helpers of the native library.
    /// </summary>
    internal static class SydavanKey
    {
        /// <summary>
        /// A key is null when its app id and its whole key value are zero.
        /// </summary>
        internal static bool IsNull(SydavanObjKey key)
        {
            foreach (byte b in key.GetKeyBytes())
                if (b != 0)
                    return false;
            return true;
        }

        internal static bool ObjkeyIsEq(SydavanObjKey key1, SydavanObjKey key2)
        {
            byte[] bytes1 = key1.GetKeyBytes();
            byte[] bytes2 = key2.GetKeyBytes();
            for (int i = 0; i < bytes1.Length; i++)
                if (bytes1[i] != bytes2[i])
                    return false;
            return true;
        }

        internal static void SetNull(SydavanObjKey key)
        {
            key.app_id = 0;
            key.flags = 0;
            key.type_index = 0;
            Array.Clear(key.obj_id.bytes, 0, key.obj_id.bytes.Length);
            Array.Clear(key.ext_obj_id.bytes, 0, key.ext_obj_id.bytes.Length);
        }

        /// <summary>
        /// Makes the well-known key of the .NET method list: the invoke parameter marker of
        /// InvokeParamHolder with component 2 in place of a parameter's 1.
        /// </summary>
        internal static void ObjkeySetDotnetDelegates(SydavanObjKey key)
        {
            SetNull(key);
            key.app_id = 0x30000000u;
            key.obj_id.u32_comp[0] = 0xBDBD2121;
            key.obj_id.u32_comp[1] = 0x2;
        }
    }

    /// <summary>
    /// Refers to one element of a key array without copying it.
    /// </summary>
    internal sealed class SydavanObjKeyRef
    {
        private readonly IArrayAccessor<SydavanObjKey> _keys;
        private readonly int _index;

        internal SydavanObjKeyRef(IArrayAccessor<SydavanObjKey> keys, int index)
        {
            _keys = keys;
            _index = index;
        }

        internal uint app_id
        {
            get { return _keys[_index].app_id; }
            set { _keys[_index].app_id = value; }
        }

        public static explicit operator SydavanObjKey(SydavanObjKeyRef keyRef)
        {
            return new SydavanObjKey(keyRef._keys[keyRef._index]);
        }
    }
}

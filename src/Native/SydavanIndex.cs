using System;

namespace Sydavan.Client
{
    /// <summary>
    /// A 32-byte native index value.
    /// </summary>
    internal sealed class SydavanIndexValue
    {
        private readonly byte[] _bytes = new byte[NativeLayout.IndexValueSize];

        internal SydavanIndexValue()
        {
        }

        internal byte[] GetBytes()
        {
            return (byte[])_bytes.Clone();
        }

        internal void Clear()
        {
            Array.Clear(_bytes, 0, _bytes.Length);
        }

        internal void CopyFrom(byte[] bytes)
        {
            Clear();
            Array.Copy(bytes, _bytes, Math.Min(bytes.Length, _bytes.Length));
        }
    }

    /// <summary>
    /// One entry of an index list: the metadata slot number, its flags and its value.
    /// </summary>
    internal sealed class SydavanIndexSpec
    {
        internal ushort index;
        internal ushort flags;
        internal SydavanIndexValue value = new SydavanIndexValue();

        internal static IArrayAccessor<SydavanIndexSpec> CreateArray(int count)
        {
            SydavanIndexSpec[] specs = new SydavanIndexSpec[count];
            for (int i = 0; i < count; i++)
                specs[i] = new SydavanIndexSpec();
            return new ArrayAccessor<SydavanIndexSpec>(specs);
        }
    }

    /// <summary>
    /// The native scope of the index spec type and its flags.
    /// </summary>
    internal static class Cluster
    {
        internal enum TYPEOF_INDEX_SPEC : ushort
        {
            None = 0,
            Used = 1
        }

        internal static class SydavanIndexSpec
        {
            internal static int NativeSize
            {
                get { return NativeLayout.IndexSpecSize; }
            }
        }
    }

    /// <summary>
    /// Header of an invoke (query, count or method invocation) request.
    /// </summary>
    internal sealed class SydavanIndexHdr
    {
        internal byte req_special;
        internal uint reserved;
        internal uint reserved1;
        internal uint reserved2;
        internal uint app_id;
        internal ulong invoke_op;
        internal ulong merge_op;
        internal uint invoke_timeout;
        internal uint invgrid_id;
        internal bool req_verno;
        internal byte immediate_params;
        internal SydavanObjKey params_key;
        internal uint num_index;

        internal static int NativeSize
        {
            get { return 4 + 7 * 4 + 2 * 8 + NativeLayout.KeySize; }
        }
    }

    /// <summary>
    /// An invoke request: the header and a list of listSize bytes, read as index specs, as a
    /// blob value collection (payload) or as one key.
    /// </summary>
    internal sealed class SydavanIndexList : IDisposable
    {
        internal SydavanIndexHdr hdr = new SydavanIndexHdr();
        internal IArrayAccessor<SydavanIndexSpec> spec;
        internal byte[] payload;
        internal SydavanObjKey payloadKey;

        internal SydavanIndexList(uint listSize)
        {
            spec = SydavanIndexSpec.CreateArray((int)listSize / NativeLayout.IndexSpecSize);
            payload = new byte[listSize];
        }

        internal SydavanObjKey PayloadAsKey
        {
            set { payloadKey = value; }
        }

        void IDisposable.Dispose()
        {
        }
    }

    /// <summary>
    /// Header of a key list reply (query results).
    /// </summary>
    internal sealed class SydavanKeyList
    {
        internal uint num_keys;

        internal static int NativeSize
        {
            get { return NativeLayout.KeyListHeaderSize; }
        }

        internal SydavanKeyList(byte[] bytes)
        {
            num_keys = BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// A key list reply holding the given keys.
        /// </summary>
        internal static byte[] GetBytes(System.Collections.Generic.ICollection<SydavanObjKey> keys)
        {
            byte[] bytes = new byte[NativeSize + keys.Count * SydavanObjKey.NativeSize];
            BitConverter.GetBytes((uint)keys.Count).CopyTo(bytes, 0);
            byte[] keyBytes = new byte[SydavanObjKey.NativeSize];
            int offset = NativeSize;
            foreach (SydavanObjKey key in keys)
            {
                key.CopyTo(keyBytes);
                keyBytes.CopyTo(bytes, offset);
                offset += keyBytes.Length;
            }
            return bytes;
        }
    }
}

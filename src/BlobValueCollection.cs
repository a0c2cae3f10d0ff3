// Byte layout of a BlobValueCollection (GetBytes), little-endian, no padding between values:
//
//   offset  size  field
//   0       4     reserved
//   4       4     block_size   total bytes of the block (= GetRequiredSize of its values)
//   8       2     value_count  number of values that follow
//   10      2     0
//   12      16    params, a union of
//                   prop spec:  hashed_property_slots, 8 x uint16 (0xffff = unused)
//                   query spec: hashtable_filter, expression_query, merge_operations (uint16
//                               each, 0xffff = none), then 10 bytes 0
//   28            value_count values, each:
//                   +0   4       reserved
//                   +4   4       length       number of value bytes
//                   +8   2       flags        BlobValueFlags | BlobValue.IS_HASHED
//                   +10  1       type_code    BlobValueTypeCode; 0 (with IsNullValue) = empty slot
//                   +11  1       0
//                   +12  length  value bytes: Boolean, Int8, Byte 1; Char, Int16, UInt16 2;
//                                Int32, UInt32, Single 4; Int64, UInt64, Double, DateTime (ticks) 8;
//                                Decimal 16 (lo, m, hi uint32, sign, exponent int16);
//                                Guid (comparable order), String (UTF-8), Buffer,
//                                SydavanIndexValue and custom codes: the bytes as given.
//
// So a block is 28 + sum(12 + length) bytes.

using System;
using System.Collections.Generic;

namespace Sydavan.Client
{
    /// <summary>
    /// A source of blob values, one writer per slot (null for an empty slot).
    /// </summary>
    internal interface IConvertibleToBlobValueCollection : IEnumerable<IBlobValueWriter>
    {
    }

    /// <summary>
    /// Per-slot state of BlobValueCollection.Add, passed to ProcessFlags and FinalizeCollection.
    /// </summary>
    internal sealed class CollectionBuilderContext
    {
        internal int slotNumber;
        internal int hashedIndexCount;
    }

    /// <summary>
    /// The params union of a collection header: both views share the same 16 bytes.
    /// </summary>
    internal sealed class BlobValueCollectionParams
    {
        internal const int NativeSize = BlobValue.PROP_SPEC_MAX_HASHED_INDICES * 2;

        private readonly byte[] _bytes = new byte[NativeSize];

        internal PropSpecParams prop_spec_params;
        internal QuerySpecParams query_spec_params;

        internal BlobValueCollectionParams()
        {
            prop_spec_params = new PropSpecParams(_bytes);
            query_spec_params = new QuerySpecParams(_bytes);
        }

        internal void CopyTo(byte[] buffer, int offset)
        {
            Buffer.BlockCopy(_bytes, 0, buffer, offset, NativeSize);
        }
    }

    internal sealed class PropSpecParams
    {
        internal IArrayAccessor<ushort> hashed_property_slots;

        internal PropSpecParams(byte[] bytes)
        {
            hashed_property_slots = new ByteRegionAccessor<ushort>(bytes, 0, BlobValue.PROP_SPEC_MAX_HASHED_INDICES * 2, 2);
        }
    }

    internal sealed class QuerySpecParams
    {
        private readonly IArrayAccessor<ushort> _fields;

        internal QuerySpecParams(byte[] bytes)
        {
            _fields = new ByteRegionAccessor<ushort>(bytes, 0, 6, 2);
        }

        internal ushort hashtable_filter
        {
            get { return _fields[0]; }
            set { _fields[0] = value; }
        }

        internal ushort expression_query
        {
            get { return _fields[1]; }
            set { _fields[1] = value; }
        }

        internal ushort merge_operations
        {
            get { return _fields[2]; }
            set { _fields[2] = value; }
        }
    }

    /// <summary>
    /// A block of typed values (header, params, values) in the layout described at the top of
    /// this file. Derived classes mark flags and params per slot in ProcessFlags and
    /// FinalizeCollection.
    /// </summary>
    internal class BlobValueCollection : IDisposable
    {
        internal const int HeaderSize = 12 + BlobValueCollectionParams.NativeSize;

        internal uint reserved;
        internal uint block_size;
        internal ushort value_count;
        internal BlobValueCollectionParams @params = new BlobValueCollectionParams();
        internal IArrayAccessor<BlobValue> values;

        /// <summary>
        /// Set when the collection is built for an index list: Add copies the bytes into its payload.
        /// </summary>
        private SydavanIndexList _parentList;

        protected BlobValueCollection(SydavanIndexList parentList, int valueCount)
        {
            _parentList = parentList;
            SetEmptyValues(valueCount);
        }

        protected BlobValueCollection(IConvertibleToBlobValueCollection source)
        {
            int count = 0;
            foreach (IBlobValueWriter writer in source)
                count++;
            SetEmptyValues(count);
        }

        /// <summary>
        /// Bytes of a block holding one value per writer (null writers are empty slots).
        /// </summary>
        internal static uint GetRequiredSize(IEnumerable<IBlobValueWriter> writers)
        {
            uint size = HeaderSize;
            foreach (IBlobValueWriter writer in writers)
                size += (uint)(BlobValue.HeaderSize + (writer == null ? 0 : writer.ValueLength));
            return size;
        }

        /// <summary>
        /// Fills slot i from the source's i-th writer, calls ProcessFlags per slot and
        /// FinalizeCollection at the end, then sets value_count and block_size; for an index list,
        /// copies the bytes into its payload.
        /// </summary>
        internal void Add(IConvertibleToBlobValueCollection source)
        {
            List<BlobValue> filled = new List<BlobValue>();
            CollectionBuilderContext context = new CollectionBuilderContext();
            foreach (IBlobValueWriter writer in source)
            {
                BlobValue blobValue = new BlobValue();
                if (writer == null)
                    blobValue.flags = (ushort)BlobValueFlags.IsNullValue;
                else
                    writer.CopyTo(blobValue);
                context.slotNumber = filled.Count;
                ProcessFlags(context, blobValue);
                filled.Add(blobValue);
            }
            FinalizeCollection(context);

            values = new ArrayAccessor<BlobValue>(filled.ToArray());
            value_count = (ushort)filled.Count;
            block_size = GetSize();

            if (_parentList != null && _parentList.payload != null)
            {
                byte[] bytes = GetBytes();
                Buffer.BlockCopy(bytes, 0, _parentList.payload, 0, Math.Min(bytes.Length, _parentList.payload.Length));
            }
        }

        protected virtual void ProcessFlags(CollectionBuilderContext context, BlobValue blobValue)
        {
        }

        protected virtual void FinalizeCollection(CollectionBuilderContext context)
        {
        }

        /// <summary>
        /// Serializes the collection; block_size and value_count are written as the real size and
        /// count of what follows.
        /// </summary>
        internal byte[] GetBytes()
        {
            int count = Math.Min(value_count, values.Length);
            byte[] bytes = new byte[GetSize()];
            WriteLittleEndian(bytes, 0, reserved, 4);
            WriteLittleEndian(bytes, 4, (uint)bytes.Length, 4);
            WriteLittleEndian(bytes, 8, (uint)count, 2);
            @params.CopyTo(bytes, 12);
            int offset = HeaderSize;
            for (int i = 0; i < count; i++)
                offset = values[i].WriteTo(bytes, offset);
            return bytes;
        }

        /// <summary>
        /// Holds managed memory only; nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        internal static void WriteLittleEndian(byte[] buffer, int offset, ulong value, int width)
        {
            for (int i = 0; i < width; i++, value >>= 8)
                buffer[offset + i] = (byte)value;
        }

        private uint GetSize()
        {
            int count = Math.Min(value_count, values.Length);
            uint size = HeaderSize;
            for (int i = 0; i < count; i++)
                size += BlobValue.HeaderSize + values[i].length;
            return size;
        }

        private void SetEmptyValues(int count)
        {
            BlobValue[] empty = new BlobValue[count];
            for (int i = 0; i < count; i++)
            {
                empty[i] = new BlobValue();
                empty[i].flags = (ushort)BlobValueFlags.IsNullValue;
            }
            values = new ArrayAccessor<BlobValue>(empty);
            value_count = (ushort)count;
            block_size = GetSize();
        }
    }
}

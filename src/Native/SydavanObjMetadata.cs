/*
 * Converts object metadata between the native block layout and managed fields. The constructor
 * reads a serialized block field by field. GetBytes writes the same fields in the same order and
 * then appends any extra parent keys, so the two methods must change together to keep the layout
 * matching. The counts of inline parents and index specs are fixed by NativeLayout. The byte enums
 * at the end name values for the byte-sized settings.
 */
using System;
using System.IO;

namespace Sydavan.Client
{
    /// <summary>
    /// Managed view of the native object metadata block (layout in NativeLayout). Parents beyond
    /// the two inline ones follow the block as packed keys.
    /// </summary>
    internal sealed class SydavanObjMetadata : IDisposable
    {
        internal uint timeout;
        internal byte timeout_granularity;
        internal bool allow_lru;
        internal bool allow_repl;
        internal bool allow_remote;
        internal byte is_proxy;
        internal byte absolute_timeout;
        internal byte backstore_mode;
        internal byte coherency_policy;
        internal uint size;
        internal uint backstore_timeout;
        internal uint coherency_timeout;
        internal uint create_tm;
        internal uint update_tm;
        internal uint param0;
        internal uint param1;
        /// <summary>
        /// GetBytes writes this as set and does not derive it from parent_list or moreParents, so
        /// callers keep it consistent with the keys they pass.
        /// </summary>
        internal ushort num_parents;
        /// <summary>
        /// There are always NativeLayout.InlineParents slots, and they start as null references
        /// until assigned or read in. GetBytes hands every slot to WriteKey, empty ones included.
        /// </summary>
        internal IArrayAccessor<SydavanObjKey> parent_list = new ArrayAccessor<SydavanObjKey>(new SydavanObjKey[NativeLayout.InlineParents]);
        internal IArrayAccessor<SydavanIndexSpec> index_spec = SydavanIndexSpec.CreateArray(NativeLayout.MaxIndexSpecs);

        internal static int NativeSize
        {
            get { return NativeLayout.MetadataSize; }
        }

        /// <summary>
        /// Leaves every number zero and every inline parent slot null, for callers that fill the
        /// fields before GetBytes.
        /// </summary>
        internal SydavanObjMetadata()
        {
        }

        /// <summary>
        /// Reads only the fixed block of NativeSize bytes. Parent keys that GetBytes appends after
        /// the block are not read here.
        /// </summary>
        internal SydavanObjMetadata(byte[] serializedMetadata)
        {
            using (BinaryReader reader = NativeLayout.Reader(serializedMetadata, 0, NativeSize))
            {
                timeout = reader.ReadUInt32();
                timeout_granularity = reader.ReadByte();
                // BinaryReader.ReadBoolean consumes one byte, matching the one byte
                // BinaryWriter.Write(bool) emits, so each flag takes one byte in the layout.
                allow_lru = reader.ReadBoolean();
                allow_repl = reader.ReadBoolean();
                allow_remote = reader.ReadBoolean();
                is_proxy = reader.ReadByte();
                absolute_timeout = reader.ReadByte();
                backstore_mode = reader.ReadByte();
                coherency_policy = reader.ReadByte();
                size = reader.ReadUInt32();
                backstore_timeout = reader.ReadUInt32();
                coherency_timeout = reader.ReadUInt32();
                create_tm = reader.ReadUInt32();
                update_tm = reader.ReadUInt32();
                param0 = reader.ReadUInt32();
                param1 = reader.ReadUInt32();
                num_parents = reader.ReadUInt16();
                // Skips the two padding bytes after num_parents, which GetBytes writes as zero.
                // Without this read, every parent key and index spec would be misaligned by two
                // bytes.
                reader.ReadUInt16();
                for (int i = 0; i < NativeLayout.InlineParents; i++)
                    parent_list[i] = NativeLayout.ReadKey(reader);
                for (int i = 0; i < NativeLayout.MaxIndexSpecs; i++)
                {
                    index_spec[i].index = reader.ReadUInt16();
                    index_spec[i].flags = reader.ReadUInt16();
                    // Each index spec takes 4 + NativeLayout.IndexValueSize bytes: two 16-bit
                    // words followed by the raw value.
                    index_spec[i].value.CopyFrom(reader.ReadBytes(NativeLayout.IndexValueSize));
                }
            }
        }

        /// <summary>
        /// The block, followed by the keys of the parents beyond the inline ones.
        /// </summary>
        internal byte[] GetBytes(SydavanObjKey[] moreParents)
        {
            // The stream is not disposed separately. ToArray after the using block still works,
            // because MemoryStream.ToArray is valid after the writer has closed the stream.
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(timeout);
                writer.Write(timeout_granularity);
                writer.Write(allow_lru);
                writer.Write(allow_repl);
                writer.Write(allow_remote);
                writer.Write(is_proxy);
                writer.Write(absolute_timeout);
                writer.Write(backstore_mode);
                writer.Write(coherency_policy);
                writer.Write(size);
                writer.Write(backstore_timeout);
                writer.Write(coherency_timeout);
                writer.Write(create_tm);
                writer.Write(update_tm);
                writer.Write(param0);
                writer.Write(param1);
                writer.Write(num_parents);
                // Padding that keeps the parent keys at the offset the constructor expects.
                writer.Write((ushort)0);
                for (int i = 0; i < NativeLayout.InlineParents; i++)
                    NativeLayout.WriteKey(writer, parent_list[i]);
                for (int i = 0; i < NativeLayout.MaxIndexSpecs; i++)
                {
                    writer.Write(index_spec[i].index);
                    writer.Write(index_spec[i].flags);
                    writer.Write(index_spec[i].value.GetBytes());
                }
                // moreParents must not be null, or foreach throws. An empty array gives just the
                // fixed block.
                foreach (SydavanObjKey parent in moreParents)
                    NativeLayout.WriteKey(writer, parent);
            }
            return stream.ToArray();
        }

        public void Dispose()
        {
        }
    }

    internal enum TimeoutGranularity : byte
    {
        Second = 1
    }

    internal enum CoherencyMode : byte
    {
        _none = 0,
        _poll = 1,
        _notify = 2
    }

    internal enum AbsoluteTimeout : byte
    {
        False = 0,
        _absolute = 1,
        _absolute_on_read = 2
    }
}

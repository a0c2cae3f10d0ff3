using System;
using System.IO;

namespace Sydavan.Client
{
    /// <summary>
    /// The one fixed byte layout of the native structs that cross between this library and the
    /// store as bytes, all little-endian. Sizes:
    /// key 40 = app_id 4, flags 1, type_index 1, obj_id 14, ext_obj_id 20;
    /// index value 32; index spec 36 = index 2, flags 2, value 32;
    /// metadata 412 = timeout 4, timeout_granularity, allow_lru, allow_repl, allow_remote,
    /// is_proxy, absolute_timeout, backstore_mode, coherency_policy (1 each), size,
    /// backstore_timeout, coherency_timeout, create_tm, update_tm, param0, param1 (4 each),
    /// num_parents 2, 2 reserved, 2 parent keys, 8 index specs; further parents follow the block;
    /// key list 8 = num_keys 4, 4 reserved, then num_keys keys;
    /// invoke result 96 = results_key, exceptions_key, num_successful 4, num_failed 4, reserved 4,
    /// 4 reserved, then the streamed data.
    /// </summary>
    internal static class NativeLayout
    {
        internal const int ObjIdSize = 14;
        internal const int ExtObjIdSize = 20;
        internal const int KeySize = 4 + 1 + 1 + ObjIdSize + ExtObjIdSize;
        internal const int IndexValueSize = 32;
        internal const int IndexSpecSize = 2 + 2 + IndexValueSize;
        internal const int MaxIndexSpecs = 8;
        internal const int InlineParents = 2;
        internal const int MetadataSize = 4 + 8 + 7 * 4 + 4 + InlineParents * KeySize + MaxIndexSpecs * IndexSpecSize;
        internal const int KeyListHeaderSize = 8;
        internal const int InvokeResultSize = 2 * KeySize + 16;

        internal static BinaryReader Reader(byte[] bytes, int offset, int count)
        {
            return new BinaryReader(new MemoryStream(bytes, offset, count, false));
        }

        internal static void WriteKey(BinaryWriter writer, SydavanObjKey key)
        {
            byte[] keyBytes = new byte[KeySize];
            if (key != null)
                key.CopyTo(keyBytes);
            writer.Write(keyBytes);
        }

        internal static SydavanObjKey ReadKey(BinaryReader reader)
        {
            return new SydavanObjKey(reader.ReadBytes(KeySize));
        }
    }
}

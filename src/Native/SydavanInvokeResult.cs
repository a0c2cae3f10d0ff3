/*
 * Decodes the fixed-size header of an invoke reply from a byte array: a results key, an exceptions
 * key, then success and failure counts and a reserved word. InvokeResultType marks whether a
 * result entry is a key or data.
 */
using System;
using System.IO;

namespace Sydavan.Client.Native
{
    /// <summary>
    /// Header of an invoke reply; streamed result data follows at NativeSize.
    /// </summary>
    internal sealed class SydavanInvokeResult
    {
        internal SydavanObjKey results_key;
        internal SydavanObjKey exceptions_key;
        internal uint num_successful;
        internal uint num_failed;
        internal uint reserved;

        internal static int NativeSize
        {
            get { return NativeLayout.InvokeResultSize; }
        }

        internal SydavanInvokeResult(byte[] bytes)
        {
            using (BinaryReader reader = NativeLayout.Reader(bytes, 0, NativeSize))
            {
                results_key = NativeLayout.ReadKey(reader);
                exceptions_key = NativeLayout.ReadKey(reader);
                // The read order must match the native header: two keys first, then three 32-bit
                // words. Reordering these reads shifts every later value.
                num_successful = reader.ReadUInt32();
                num_failed = reader.ReadUInt32();
                reserved = reader.ReadUInt32();
            }
        }
    }

    internal enum InvokeResultType : uint
    {
        IsKey = 0,
        IsData = 1
    }
}

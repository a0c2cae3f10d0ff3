/*
 * Works like the single-object block but uses the SMI event opcode and a fixed invoke operation of
 * 1; the one-key index list carries the key's StorlibKey and the header counts one index.
 */
using System;

namespace Sydavan.Client
{
    class SmiEventParameterBlock : InvokeParameterBlock
    {
        internal SmiEventParameterBlock(StateServerKey key, uint gridId, InvokeParamHolder paramHolder, int methodListVersion, TimeSpan invokeTimeout) : base((uint)SydavanObjKey.NativeSize, key.AppId, gridId, SVCDOTNET_INDEX_OP_SMI_EVENT, 0, 1, 0, methodListVersion, invokeTimeout, paramHolder)
        {
            SydavanIndexList.PayloadAsKey = key.StorlibKey;
            SydavanIndexHdr.reserved1 = 0;
            SydavanIndexHdr.num_index = 1;
        }
    }
}

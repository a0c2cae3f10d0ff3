/*
 * Targets one object: a one-key index list holds the key's StorlibKey and the header counts one
 * index. The base receives opcode 3, the key's app id, and no local init or merge operation.
 */
using System;

namespace Sydavan.Client {
    class SingleObjectInvokeParameterBlock : InvokeParameterBlock {
        internal SingleObjectInvokeParameterBlock (StateServerKey key, uint gridId, InvokeParamHolder paramHolder, int invokeOp, int methodListVersion, TimeSpan invokeTimeout) : base ((uint) SydavanObjKey.NativeSize, key.AppId, gridId, 3u, 0, invokeOp, 0, methodListVersion, invokeTimeout, paramHolder)     {
            SydavanIndexList.PayloadAsKey = key.StorlibKey;
            SydavanIndexHdr.reserved1 = 0;
            SydavanIndexHdr.num_index = 1;
        }
    }
}

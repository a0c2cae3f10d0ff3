/*
 * Builds an invoke parameter block with an empty index list and no local init operation, zeroing
 * the index header except for the grid id.
 */
using System;

namespace Sydavan.Client
{
    class InvokeOnceParameterBlock : InvokeParameterBlock
    {
        public InvokeOnceParameterBlock(
            uint appId,
            uint gridId,
            uint opCode,
            InvokeParamHolder paramHolder,
            int invokeOp,
            int mergeOp,
            int methodListVersion,
            TimeSpan invokeTimeout) 
            : base(0, appId, gridId, opCode, 0, invokeOp, mergeOp, methodListVersion, invokeTimeout, paramHolder)
        {
            SydavanIndexHdr.num_index = 0;
            SydavanIndexHdr.reserved1 = 0;
			SydavanIndexHdr.reserved2 = 0;
			// invgrid_id repeats the gridId that is also passed to the base constructor.
			SydavanIndexHdr.invgrid_id = gridId;
        }
    }
}

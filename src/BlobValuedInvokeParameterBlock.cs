/*
 * Builds an invoke parameter block whose index list is sized from a filter's index collection. It
 * records the index count and the filter's match options in the index header, then wraps the same
 * list in a blob value collection built over the filter's typed indexes.
 */
using System;

namespace Sydavan.Client
{
    class BlobValuedInvokeParameterBlock : InvokeParameterBlock
    {
        private QuerySpecBlobValueCollection blobCollection = null;

        public BlobValuedInvokeParameterBlock(
            IFilter                 filter, 
            uint                    appId, 
            uint                    gridId, 
            uint                    opCode, 
            InvokeParamHolder       paramHolder, 
            int                     localInitOp,
            int                     invokeOp,
            int                     mergeOp,
            int                     methodListVersion,
            TimeSpan                timeout) 
        : base(
            filter.GetIndexCollection().GetListSize(), 
            appId, 
            gridId, 
            opCode, 
            localInitOp,
            invokeOp,
            mergeOp,
            methodListVersion,
            timeout,
            paramHolder)
        {
            // The base constructor has already sized SydavanIndexList from the filter, so the
            // header count is taken from that list's GetListLength.
            SydavanIndexHdr.num_index = GetListLength();
            SydavanIndexHdr.reserved1 = (UInt32)filter.GetMatchOptions();

            // The cast throws InvalidCastException if the filter's index collection is not a
            // TypedIndexCollection.
            blobCollection = new QuerySpecBlobValueCollection(SydavanIndexList,
                (TypedIndexCollection)filter.GetIndexCollection());
        }

        private BlobValueCollection GetBlobValueCollection()
        {
            return blobCollection;
        }
    }
}

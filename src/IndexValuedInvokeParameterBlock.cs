/*
 * Fills an invoke request's index list from a filter: the header gets the number of in-use values
 * and the filter's match options, then each non-null entry of the filter's index collection
 * becomes one equality spec.
 */
using System;
using System.Collections.Generic;

namespace Sydavan.Client
{
    // Common functionality for both those InvokeParameterBlocks that
    //  use index values.
    internal class IndexValuedInvokeParameterBlock
        : InvokeParameterBlock
    {

        /// <summary>
        /// The base allocates the native list using the size reported by the filter's index
        /// collection.
        /// </summary>
        public IndexValuedInvokeParameterBlock( IFilter filter, uint appId, uint gridId,
            uint opCode, InvokeParamHolder paramHolder,
            int localInitOp, int invokeOp, int mergeOp, int methodListVersion, TimeSpan timeout )
            : base( filter.GetIndexCollection().GetListSize(), appId, gridId,
            opCode, localInitOp, invokeOp, mergeOp, methodListVersion, timeout, paramHolder )
        {

            IndexCollection filterIndexCollection = filter.GetIndexCollection();

            int inUseCount = filterIndexCollection.GetInUseIndexValues();
            this.SydavanIndexHdr.num_index = (UInt32) inUseCount;
            // The match options travel in the header's reserved1 field as their numeric value.
            this.SydavanIndexHdr.reserved1 = (UInt32) filter.GetMatchOptions();

            if ( inUseCount > 0 )
            {
                IArrayAccessor<SydavanIndexSpec> specIterator = this.SydavanIndexList.spec;
                int index = 0;
                // Null entries are skipped and the rest are packed into consecutive specs; for
                // entries {A, null, B}, spec 0 takes A's slot and spec 1 takes B's slot.
                for ( int sourceIndex = 0; sourceIndex < filterIndexCollection.Count; ++sourceIndex )
                {
                    if ( filterIndexCollection[ sourceIndex ] != null )
                    {
                        specIterator[ index ].index = (UInt16) filterIndexCollection.GetMetadataIndexSlot( sourceIndex );
                        specIterator[ index ].flags = 1;   // 1 ==>  1 is equals, 0 is not equals

                        filterIndexCollection[ sourceIndex ].CopyTo( specIterator[ index ].value );
                        ++index;
                    }
                }
            }
        }
    }
}

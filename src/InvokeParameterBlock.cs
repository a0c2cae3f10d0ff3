/*
 * Builds the native header and index list for an invoke request. The constructor splits the op
 * code into a special-request flag and a plain op code, packs paired operation numbers into 64-bit
 * header fields, converts the timeout to whole seconds and records where the parameters are held.
 * The block owns the index list and the parameter holder and disposes both together; derived
 * blocks fill the list entries.
 */
using System;
using System.Threading;

namespace Sydavan.Client
{
    internal class InvokeParameterBlock
        : IDisposable
    {
        // As of .NET 6, the op code is somewhat subdivided into function category and opcode name.
        public const uint SVCDOTNET_INDEX_OP_PMI_FILTER = 2147483650;       // pmi type << 30 | pmi sub op code
        /// <summary>
        /// 0x7FFFFFFF, which clears bit 31, the type bit of the PMI filter code.
        /// </summary>
        public const uint SVCDOTNET_INDEX_OP_PMI_FILTER_MASK = 2147483647;  // mask of bottom 31 bits where pimi sub op code is held
        public const uint SVCDOTNET_INDEX_OP_SMI_EVENT = 1073741827;       // pmi type << 30 | smi sub op code
        /// <summary>
        /// 0xBFFFFFFF, which clears bit 30; applied together, the two masks leave bits 0 to 29.
        /// </summary>
        public const uint SVCDOTNET_INDEX_OP_SMI_EVENT_MASK = 3221225471;  // <- see note above and type enum SVCDOTNET_PARAMETER_SMI_OP

        private InvokeParamHolder _paramHolder;
        /// <summary>
        /// Header size plus the list size given to the constructor.
        /// </summary>
        private uint _parameterLength;
        private SydavanIndexList _indexList;

        protected InvokeParameterBlock( uint listSize, uint appId, uint gridId, uint opCode, int localInitOp, int invokeOp, int mergeOp, int methodListVersion, TimeSpan timeout, InvokeParamHolder paramHolder )
        {
            this._indexList = new SydavanIndexList( listSize );

            this._parameterLength = (uint) SydavanIndexHdr.NativeSize + listSize;
            this._paramHolder = paramHolder;

            this.SydavanIndexHdr = this._indexList.hdr;

            // Only exact matches count: 1 for the PMI filter code, 2 for the SMI event code, 0 for
            // any other op code.
            int reqSpecial = 0;
            if ( opCode == SVCDOTNET_INDEX_OP_PMI_FILTER )
            {
                reqSpecial = 1;
            }
            else if ( opCode == SVCDOTNET_INDEX_OP_SMI_EVENT )
            {
                reqSpecial = 2;
            }

            this.SydavanIndexHdr.req_special = (byte) reqSpecial;

            // The PMI filter code 0x80000002 becomes 2 and the SMI event code 0x40000003 becomes
            // 3; codes without bits 30 or 31 are unchanged.
            opCode &= SVCDOTNET_INDEX_OP_PMI_FILTER_MASK;   // losing the upper 2 bits if set
            opCode &= SVCDOTNET_INDEX_OP_SMI_EVENT_MASK;
            this.SydavanIndexHdr.reserved = opCode;  // operation
            this.SydavanIndexHdr.app_id = appId;
            // The version goes in the high 32 bits and the op in the low 32; masking each int
            // after the cast keeps a sign-extended negative value out of the other half. Version 3
            // with op 7 gives 0x0000000300000007.
            this.SydavanIndexHdr.invoke_op = ( ( (ulong) methodListVersion ) & 0xFFFFFFFF ) << 32 |
                     ( (ulong) invokeOp ) & 0x00000000FFFFFFFF;
            // Same packing, with localInitOp high and mergeOp low.
            this.SydavanIndexHdr.merge_op = ( ( (ulong) localInitOp ) & 0xFFFFFFFF ) << 32 |
                     ( (ulong) mergeOp ) & 0x00000000FFFFFFFF;
            this.SydavanIndexHdr.invoke_timeout = GetTimeoutSeconds( timeout );
            this.SydavanIndexHdr.invgrid_id = gridId;
            // Set only for a plain request whose op code is CallMethodOnMatch and whose app ID is
            // at most 0x0FFFFFFF.
            this.SydavanIndexHdr.req_verno = ( reqSpecial == 0 && opCode == (uint) OpCode.CallMethodOnMatch && appId <= 0x0FFFFFFF )
                ? true
                : false;
            this.SydavanIndexHdr.immediate_params = (byte) paramHolder.ParamLocation;
            this.SydavanIndexHdr.params_key = paramHolder.Key.StorlibKey;
        }

        /// <summary>
        /// Rounds up to whole seconds, so 1.2 seconds gives 2 and TimeSpan.Zero gives 0; values
        /// above 4194303 seconds throw.
        /// </summary>
        private static UInt32 GetTimeoutSeconds( TimeSpan invokeTimeout )
        {
            UInt32 timeoutSeconds = invokeTimeout == TimeSpan.Zero
                ? 0
                : (UInt32) Math.Ceiling( invokeTimeout.TotalSeconds );

            if ( ( timeoutSeconds < 0 ) || ( timeoutSeconds > 4194303 ) )
            {
                throw new ArgumentOutOfRangeException( "invokeTimeout",
                    String.Format( DAStringResources.ERR_TimeoutOutOfRange, 4194303 ) );
            }

            return timeoutSeconds;
        }

        internal SydavanIndexList SydavanIndexList
        {
            get
            {
                return this._indexList;
            }
        }

        internal SydavanIndexHdr SydavanIndexHdr
        {
            get;
            private set;
        }

        protected InvokeParamHolder ParamHolder
        {
            get
            {
                return _paramHolder;
            }
        }

        /// <summary>
        /// Gives back the list size passed to the constructor.
        /// </summary>
        protected UInt32 GetListLength()
        {
            return _parameterLength - (uint) SydavanIndexHdr.NativeSize;
        }


        [Obsolete( "Not Implemented" )]
        public byte[] GetBytes()
        {
            throw new NotImplementedException();
        }

        public UInt32 GetBlockLength()
        {
            return _parameterLength;
        }

        public UInt32 GetOpCode()
        {
            return this.SydavanIndexHdr.reserved;
        }

        public UInt32 GetTimeoutSeconds()
        {
            return this.SydavanIndexHdr.invoke_timeout;
        }

        public void Dispose()
        {
            Dispose( true );
        }

        /// <summary>
        /// Interlocked.Exchange takes each field exactly once, so repeated or concurrent Dispose
        /// calls dispose the list and the parameter holder at most once each.
        /// </summary>
        protected virtual void Dispose( bool isDisposing )
        {
            if ( isDisposing )
            {
                SydavanIndexList tempList = Interlocked.Exchange(
                    ref _indexList,
                    null );
                if ( tempList != null )
                {
                    ( (IDisposable) tempList ).Dispose();
                }

                InvokeParamHolder tempHolder = Interlocked.Exchange(
                    ref _paramHolder,
                    null );
                if ( tempHolder != null )
                {
                    tempHolder.Dispose();
                }
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Sydavan.Client
{
	/// <summary>
	/// Server-side view of one batch of a method invocation, including target keys and optional
	/// versions.
	/// </summary>
	[Serializable]
	internal class MethodInvocationArgs : InvocationArgs
	{
        private readonly int _localInitOpId;

        private readonly int _evalOpId;

        private readonly int _mergeOpId;

        private readonly int _methodListVersion;

        private readonly bool _isPmiFilterOp;

        private readonly bool _isSmiEventOp;

        private readonly bool _versionNumberSupplied;

		private readonly StateServerKey _resultObjectKey;

		private readonly InvokeParamHolder _paramHolder;

		private readonly int _keyCount;

		private readonly int _keyCountInBatch;

        private readonly IArrayAccessor<SydavanObjKey> _sydavanKeys;
    
        private readonly int[] _versions;

		private readonly StateServerException _cancelReason;

        internal MethodInvocationArgs(SosslibInvokeParams invokeParams, int keyCountInBatch, IArrayAccessor<SydavanObjKey> sydavanKeys) : base(invokeParams)
		{
			_cancelReason = null;
            _sydavanKeys = sydavanKeys;
            // The low 32 bits of invoke_op hold the eval op and the high 32 bits hold the method
            // list version, e.g. 0x0000000200000005 gives op 5, version 2.
            _evalOpId = (int)(invokeParams.invoke_op & 0xFFFFFFFF);
            _methodListVersion = (int)(invokeParams.invoke_op >> 32);
            _mergeOpId = (int)(invokeParams.merge_op & 0xFFFFFFFF);
            // The high half of merge_op holds the local init op and the low half holds the merge
            // op.
            _localInitOpId = (int)(invokeParams.merge_op >> 32);
			_resultObjectKey = new StateServerKey(invokeParams.results_key);
			_paramHolder = new InvokeParamHolder(invokeParams);
			_keyCount = invokeParams.num_keys;
			_keyCountInBatch = keyCountInBatch;
			// Bit 0 of verno_supplied means versions were supplied, bit 1 marks a PMI filter op
			// and bit 2 an SMI event op.
			_versionNumberSupplied = (invokeParams.verno_supplied & 1) != 0;
            _isPmiFilterOp = (invokeParams.verno_supplied & 2) != 0;
            _isSmiEventOp = (invokeParams.verno_supplied & 4) != 0;
            // This must run last, because it reads _versionNumberSupplied, _keyCountInBatch and
            // _sydavanKeys.
            _versions = ExtractVersionsAndReplaceAppId();
		}

        /// <summary>
        /// Used when a merge is cancelled; no keys or versions are available in this case.
        /// </summary>
        internal MethodInvocationArgs(SosslibInvokeParams invokeParams, StateServerException cancelReason ) 
            : base(invokeParams)
        {
            _cancelReason = cancelReason;
            _sydavanKeys = null;
            _evalOpId = (int)(invokeParams.invoke_op & 0xFFFFFFFF);
            _methodListVersion = (int)(invokeParams.invoke_op >> 32);
            _mergeOpId = (int)(invokeParams.merge_op & 0xFFFFFFFF);
            _localInitOpId = (int)(invokeParams.merge_op >> 32);
            _resultObjectKey = new StateServerKey(invokeParams.results_key);
            _paramHolder = new InvokeParamHolder(invokeParams);
            _keyCount = invokeParams.num_keys;
            _keyCountInBatch = 0;
            _versionNumberSupplied = (invokeParams.verno_supplied & 1) != 0;
            _isPmiFilterOp = (invokeParams.verno_supplied & 2) != 0;
            _isSmiEventOp = (invokeParams.verno_supplied & 4) != 0;
            _versions = null;
        }

        /// <summary>
        /// Each key's app_id slot arrives holding its version. The version is saved, then the slot
        /// is rewritten with the real app id, which changes the shared key array in place.
        /// </summary>
        private int[] ExtractVersionsAndReplaceAppId()
        {
            // Returns null when versions are absent or the batch is empty, so _versions may be
            // null.
            if (!_versionNumberSupplied || _keyCountInBatch == 0)
            {
                return null;
            }
            UInt32 targetAppId = AppId;
            int[] versions = new int[_keyCountInBatch];
            for (int i = 0; i < _keyCountInBatch; ++i)
            {
                SydavanObjKeyRef objKeyRef = new SydavanObjKeyRef(_sydavanKeys, i);
                versions[i] = (int) objKeyRef.app_id;
                objKeyRef.app_id = targetAppId;
            }
            return versions;
        }


		public StateServerKey ResultObjectKey
		{
			get
			{
				return _resultObjectKey;
			}
		}

		public InvokeParamHolder ParamHolder
		{
			get
			{
				return _paramHolder;
			}
		}

		/// <summary>
		/// Retrieves the identifier the client gave for the local init
		/// operation using this InvocationArgs object
		/// </summary>
		public int LocalInitMethodIndex
		{
			get
			{
				return _localInitOpId;
			}
		}

		/// <summary>
		/// Retrieves the identifier the client gave for the invoke
		/// operation using this InvocationArgs object
		/// </summary>
		public int EvalMethodIndex
		{
			get
			{
				return _evalOpId;
			}
		}

		/// <summary>
		/// Retrieves the identifier the client gave for the merge to
		/// occur on the Grid
		/// </summary>
		public int MergeMethodIndex
		{
			get
			{
				return _mergeOpId;
			}
		}

        public int MethodListVersion
        {
            get
            {
                return _methodListVersion;
            }
        }

		/// <summary>
		/// Returns the total number of keys of targets of this method invocation.
		/// </summary>
		public int KeyCount
		{
			get
			{
				return _keyCount;
			}
		}

		/// <summary>
		/// Returns the number of targets in this batch of method invocations.
		/// </summary>
		public int KeyCountInBatch
		{
			get
			{
				return _keyCountInBatch;
			}
		}

		//
		// Call this on the exec grid in your client cancel merge operation
		// to see why you've been called
		//
		public StateServerException CancelReason
		{
			get
			{
				return _cancelReason;
			}
		}

		public bool VersionNumberSupplied
		{
			get
			{
				return _versionNumberSupplied;
			}
		}

		public bool IsPmiFilterOp 
		{
			get
			{
				return _isPmiFilterOp;
			}
		}

		public bool IsSmiEventOp 
		{
			get
			{
				return _isSmiEventOp;
			}
		}

		/// <summary>
		/// Each yielded ref points into the shared key array instead of a copy.
		/// </summary>
		public IEnumerable<SydavanObjKeyRef> GetKeyRefs()
		{
			for (int i = 0; i < KeyCountInBatch; ++i)
			{
                yield return new SydavanObjKeyRef(_sydavanKeys, i);
			}
		}

		public IEnumerable<KeyRefAndVersion> GetKeyRefAndVersions()
		{
			// The check runs on the first MoveNext, not when the method is called, because this is
			// an iterator.
			if (! _versionNumberSupplied)
			{
				throw new InvalidOperationException("Object version information is unavailable");
			}
			for ( int i=0; i < KeyCountInBatch; ++i)
			{
				yield return new KeyRefAndVersion(new SydavanObjKeyRef(_sydavanKeys, i), _versions[i]);
			}
		}

		public IEnumerable TargetKeys
		{
			get
			{
				throw new NotSupportedException("PMI operations are not supported by this version of sydavan_namedcache.dll");
			}
		}

		public IEnumerable TargetKeysAndVersions
		{
			get
			{
				throw new NotSupportedException("PMI operations are not supported by this version of sydavan_namedcache.dll");
			}
		}

        public SydavanObjKeyRef FirstTargetKeyRef
        {
            get
            {
                // Throws in the cancel constructor's case, where _sydavanKeys is null.
                if (_sydavanKeys == null || _sydavanKeys.Length == 0)
                {
                    throw new InvalidOperationException("No object key is available");
                }
                return new SydavanObjKeyRef(_sydavanKeys, 0);
            }
        }

		public StateServerKey FirstTargetKey
		{
			get
			{
                if (_sydavanKeys == null || _sydavanKeys.Length == 0)
                {
                    throw new InvalidOperationException("No object key is available");
                }
                return new StateServerKey(_sydavanKeys[0]);
			}
		}
	}
}

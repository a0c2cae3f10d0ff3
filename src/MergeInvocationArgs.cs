/*
 * Carries the merge step of an invocation: the merge operation id and the two partial results to
 * combine. The first result comes from results_key and the second from params_key.
 */
using System;

namespace Sydavan.Client
{
	[Serializable]
	internal class MergeInvocationArgs : InvocationArgs
	{
		private int _mergeOpId;

		private StateServerKey _resultKey1;

		private StateServerKey _resultKey2;

		internal MergeInvocationArgs(SosslibInvokeParams invokeParams) : base(invokeParams)
		{
			_mergeOpId = (int) invokeParams.merge_op;
			_resultKey1 = new StateServerKey(invokeParams.results_key);
			_resultKey2 = new StateServerKey(invokeParams.params_key);
		}

		public int MergeMethodIndex
		{
			get
			{
				return _mergeOpId;
			}
		}

		public StateServerKey ResultKey1
		{
			get
			{
				return _resultKey1;
			}
		}

		public StateServerKey ResultKey2
		{
			get
			{
				return _resultKey2;
			}
		}
	}
}

/*
 * Builds a read-only list of keys from a native key-list buffer, which holds a header with the key
 * count followed by fixed-size keys back to back. A null or empty buffer gives an empty list.
 */
using System;
using Sydavan.Client.Native;

namespace Sydavan.Client
{
	/// <summary>
	/// Metadata query results
	/// </summary>
	public class QueryResult : StateServerKeyList
	{
		protected override void ThrowNotSupported()
		{
			throw new NotSupportedException(DAStringResources.ERR_QueryResultIsReadOnly);
		}

		internal QueryResult(Byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
				_innerList = new StateServerKey[0];
			else
			{
				// The header's num_keys alone decides how many keys are read from the buffer.
				int numKeys = (int) new SydavanKeyList(bytes).num_keys;
				_innerList = new StateServerKey[numKeys];
				int buffOffset = SydavanKeyList.NativeSize;
				for (int i=0; i<numKeys; i++)
				{
					// Key i starts at SydavanKeyList.NativeSize + i × SydavanObjKey.NativeSize.
					_innerList[i] = new StateServerKey(new SydavanObjKey(bytes, buffOffset, SydavanObjKey.NativeSize));
					buffOffset += SydavanObjKey.NativeSize;
				}
			}
		}
	}
}

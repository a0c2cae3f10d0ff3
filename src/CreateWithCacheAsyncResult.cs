using System;
#if !MONO
using System.Runtime.Remoting.Messaging;
#endif

namespace Sydavan.Client
{
	// CreateWithCacheAsyncResult
	internal class CreateWithCacheAsyncResult : CreateAsyncResult
	{
		// Private fields
		private CreateDelegate internalDelegate;

		// Delegate required for BeginInvoke call
		private delegate void CreateDelegate(
			CreateInfo createInfo, 
			object cachedObject, byte[] bytes, int offset, int count, 
			bool createLocked);

		// Constructor on which we provide delegate object and invoke BeginInvoke
		internal CreateWithCacheAsyncResult( 
			DataAccessor dataAccessor,CreateInfo createInfo,object cachedObject, 
			byte[] bytes,int offset,int count,bool createLocked,
			AsyncCallback callback,Object asyncState) : base(callback, asyncState)
		{
			internalDelegate = new CreateDelegate(dataAccessor.Create);
			// Atomically call BeginInvoke with callback and our instance associated to delegate being invoked
			lock (internalDelegate)
			{
				DelegateAsyncResult = internalDelegate.BeginInvoke(createInfo,cachedObject,bytes,offset,count,createLocked,DelegateCallback,null);
			}
		}

		// Overridden methods that performs the eventual call to the delegate's EndInvoke
		internal override void EndInvoke()
		{
			lock (internalDelegate)
			{
				internalDelegate.EndInvoke(DelegateAsyncResult);
			}
		}
	} // class CreateWithCacheAsyncResult

} // namespace Sydavan.Client

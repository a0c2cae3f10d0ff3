using System;

namespace Sydavan.Client
{
    // Class supports private AsyncResult-based implementation of Read methods.
    internal class ReadAsyncResult : AsyncResult
    {
        private delegate ReadResult ReadDelegate(ReadOptions options);
        private ReadDelegate internalDelegate;

        internal ReadAsyncResult(DataAccessor dataAccessor, ReadOptions options, AsyncCallback callback, object asyncState)
            : base(callback, asyncState)
        {
            // Initialize internal delegate and start by making the underlying call.
            internalDelegate = dataAccessor.Read;

            // We lock on the delegate so that if two callers depend on AsyncResult to wait, callbacks don't
            // occur before the result is ready for EndInvoke to return.
            lock (internalDelegate)
            {
                // BeginInvoke runs dataAccessor.Read on a ThreadPool thread; DelegateCallback is
                // called when it finishes.
                DelegateAsyncResult = internalDelegate.BeginInvoke(options, DelegateCallback, null);
            }
        }

        internal virtual ReadResult EndInvoke()
        {
            // Shares the lock used in the constructor, so EndInvoke cannot run before
            // DelegateAsyncResult has been assigned.
            lock (internalDelegate)
            {
                return internalDelegate.EndInvoke(DelegateAsyncResult);
            }
        }
    }
}

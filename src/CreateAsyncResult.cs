using System;
using Sydavan;

namespace Sydavan.Client 
{
    /// <summary>
    /// CreateAsyncResult object that is used to pass to/from the callback.
    /// </summary>
    internal class CreateAsyncResult : AsyncResult
    {
        internal CreateAsyncResult(DataAccessor dataAccessor, 
                CreateInfo createInfo, byte[] bytes, 
                int offset, int count,
                bool createLocked,
                System.AsyncCallback callback, object asyncState)
            : base(callback, asyncState)
        {
            internalDelegate = new CreateDelegate(dataAccessor.Create);
            // The lock is taken on the delegate so that EndInvoke cannot run before
            // DelegateAsyncResult is assigned, even when the call finishes quickly.
            lock (internalDelegate) 
            {
                this.DelegateAsyncResult =
                    internalDelegate.BeginInvoke(createInfo, bytes, offset, 
                        count, createLocked, DelegateCallback, null);
            }
        }

        internal virtual void EndInvoke()
        {
            lock (internalDelegate)
            {
                internalDelegate.EndInvoke(DelegateAsyncResult);
            }
        }

        // This is only needed for the asynchronous invocation
        private CreateDelegate internalDelegate;

        /// <summary>
        /// Lets derived classes set up the callback without starting a Create; internalDelegate
        /// then stays null, so EndInvoke must not be called on them.
        /// </summary>
        protected CreateAsyncResult(System.AsyncCallback callback, object asyncState)
                :  base(callback, asyncState)
        { }

        /// <summary>
        /// This must be NOT be static because the delegate calls back into methods on a
        /// particular DataAccessor.
        /// </summary>
        private delegate void CreateDelegate(CreateInfo createInfo, 
                byte[] bytes, int offset, int count, bool createLocked);
    }
}

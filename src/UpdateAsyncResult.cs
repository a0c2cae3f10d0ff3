/*
 * Runs DataAccessor.Update in the background through delegate BeginInvoke and routes its
 * completion to the base class's DelegateCallback. EndInvoke waits for the update and rethrows any
 * exception it raised. The constructor and EndInvoke lock on the same delegate, so EndInvoke
 * cannot read DelegateAsyncResult before the constructor has stored it, even if completion is very
 * fast.
 */
using Sydavan.Client;
using System;

namespace Sydavan.Client {
    internal class UpdateAsyncResult : AsyncResult {
        private UpdateDelegate internalDelegate;

        /// <summary>
        /// Starts nothing, so that a derived class can begin its own Update overload instead.
        /// </summary>
        protected UpdateAsyncResult(AsyncCallback callback, object asyncState) : base(callback, asyncState) {
        }

        internal UpdateAsyncResult(DataAccessor dataAccessor, byte[] bytes, int offset, int count, bool unlock, AsyncCallback callback, object asyncState) :base(callback, asyncState){
            this.internalDelegate = new UpdateDelegate(dataAccessor.Update);
            lock (this.internalDelegate) {
                this.DelegateAsyncResult = this.internalDelegate.BeginInvoke(bytes, offset, count, unlock, base.DelegateCallback, null);
            }
            return;
        }

        internal virtual void EndInvoke() {
            lock (this.internalDelegate) {
                this.internalDelegate.EndInvoke(this.DelegateAsyncResult);
            }
            return;
        }

        private delegate void UpdateDelegate(byte[] bytes, int offset, int count, bool unlock);
    }
}

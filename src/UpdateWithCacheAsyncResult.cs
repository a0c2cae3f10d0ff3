/*
 * Same background pattern as its base class, but it calls the Update overload that also takes a
 * cached object. It uses the protected base constructor, so the base starts no update of its own.
 * This class keeps a separate private delegate, which its EndInvoke override locks on and ends.
 */
using Sydavan.Client;
using System;

namespace Sydavan.Client {
    internal class UpdateWithCacheAsyncResult : UpdateAsyncResult {
        private UpdateDelegate internalDelegate;

        internal UpdateWithCacheAsyncResult(DataAccessor dataAccessor, object cachedObject, byte[] bytes, int offset, int count, bool unlock, AsyncCallback callback, object asyncState) : base(callback, asyncState){
            this.internalDelegate = new UpdateDelegate(dataAccessor.Update);
            lock (this.internalDelegate) {
                this.DelegateAsyncResult = this.internalDelegate.BeginInvoke(cachedObject, bytes, offset, count, unlock, base.DelegateCallback, null);
            }
            return;
        }

        internal override void EndInvoke() {
            lock (this.internalDelegate) {
                this.internalDelegate.EndInvoke(this.DelegateAsyncResult);
            }
            return;
        }

        private delegate void UpdateDelegate(object cachedObject, byte[] bytes, int offset, int count, bool unlock);
    }
}

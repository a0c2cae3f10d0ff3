/*
 * Runs the accessor's Delete on a pool thread through delegate BeginInvoke, exposing it as an
 * AsyncResult that EndInvoke completes, rethrowing Delete's exceptions.
 */
using System;

namespace Sydavan.Client
{
    internal class DeleteAsyncResult : AsyncResult
    {
        delegate void DeleteDelegate();

        DeleteDelegate internalDelegate;

        internal DeleteAsyncResult(DataAccessor dataAccessor, AsyncCallback callback, object asyncState)
                    : base(callback, asyncState)
        {
            internalDelegate = new DeleteDelegate(dataAccessor.Delete);

            // Holding this lock across assignment makes EndInvoke, which takes it too, wait until
            // DelegateAsyncResult is set.
            lock (internalDelegate)
            {
                DelegateAsyncResult = internalDelegate.BeginInvoke(DelegateCallback, null);
            }

        }

        internal virtual void EndInvoke()
        {
            lock (internalDelegate)
            {
                internalDelegate.EndInvoke(DelegateAsyncResult);
            }
        }
    }
}

/*
 * Runs DataAccessor.Invoke asynchronously through a delegate's BeginInvoke and returns its byte
 * result from EndInvoke.
 */
using System;

namespace Sydavan.Client
{
    internal class InvokeAsyncResult
        : AsyncResult
    {
        private delegate Byte[] InvokeDelegate( InvokeParameterBlock parameters );

        private InvokeDelegate internalDelegate;

        internal InvokeAsyncResult( InvokeParameterBlock parameters, AsyncCallback callback, Object asyncState )
            : base( callback, asyncState )
        {
            internalDelegate = new InvokeDelegate( DataAccessor.Invoke );
            // Holding the lock until DelegateAsyncResult is assigned makes an EndInvoke call on
            // another thread wait until the async result is set.
            lock ( internalDelegate )
            {
                DelegateAsyncResult = internalDelegate.BeginInvoke( parameters, base.DelegateCallback, null );
            }
        }

        internal virtual Byte[] EndInvoke()
        {
            lock ( internalDelegate )
            {
                return internalDelegate.EndInvoke( DelegateAsyncResult );
            }
        }
    }
}

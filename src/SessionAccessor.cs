/*
 * Adds session-specific behaviour to DataAccessor. It holds a static SessionExpired event shared
 * by every instance, builds a readable text form of a session key, and raises the event for an
 * expiring key. Subscribing updates the handler field without locks and keeps CallbackManager's
 * handler count in step with the handlers actually added and removed.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Sydavan.Client
{
    /// <summary>
    /// DataAccessor for ASP.NET session keys; owns the SessionExpired event raised for them.
    /// </summary>
    [Serializable]
    public class SessionAccessor : DataAccessor
    {
        private static SessionExpiredEventHandler _sessionExpired;

        internal SessionAccessor(StateServerKey key) : base(key)
        {
        }

        protected SessionAccessor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Raised when a session key expires. Like DataAccessor.ObjectExpired, the first handler
        /// starts event handling and removing the last one stops it.
        /// </summary>
        public static event SessionExpiredEventHandler SessionExpired
        {
            add
            {
                // The count is raised once per add, before the handler is combined in, even when
                // the same handler is added twice.
                CallbackManager.IncrementEventHandlerCount();
                SessionExpiredEventHandler localSessionExpired, oldSessionExpired;
                // This compare-and-swap loop retries whenever another thread changed
                // _sessionExpired between the read and the exchange, so no concurrent add or
                // remove is lost.
                do
                {
                    localSessionExpired = _sessionExpired;
                    oldSessionExpired = Interlocked.CompareExchange(ref _sessionExpired, (SessionExpiredEventHandler)Delegate.Combine(localSessionExpired, value), localSessionExpired);
                } while (oldSessionExpired != localSessionExpired);
            }
            remove
            {
                SessionExpiredEventHandler localSessionExpired, oldSessionExpired, newSessionExpired;
                do
                {
                    localSessionExpired = _sessionExpired;
                    newSessionExpired = (SessionExpiredEventHandler)Delegate.Remove(localSessionExpired, value);
                    oldSessionExpired = Interlocked.CompareExchange(ref _sessionExpired, newSessionExpired, localSessionExpired);
                } while (oldSessionExpired != localSessionExpired);

                // The count is lowered only when Delegate.Remove actually removed a handler.
                // Removing one that was never added leaves the count alone, keeping adds and
                // removes paired.
                if (localSessionExpired != newSessionExpired)
                {
                    // A StateServerException while lowering the count is swallowed, so the handler
                    // stays removed and the accessor does not throw it.
                    try
                    {
                        CallbackManager.DecrementEventHandlerCount();
                    }
                    catch (StateServerException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Readable text of a session key: "Session[" app id ":" hex of obj_id and ext_obj_id "]".
        /// </summary>
        internal static string Encode(SydavanObjKey key)
        {
            // For example, app id 7 with key bytes 01 AB followed by zeros gives
            // "Session[7:01AB00…]". Every byte of both key parts is written, zeros included, so
            // for a given layout the hex part always has the same length.
            StringBuilder buf = new StringBuilder("Session[").Append(key.app_id).Append(':');
            for (int i = 0; i < key.obj_id.u8_comp.Length; ++i)
                buf.Append(key.obj_id.u8_comp[i].ToString("X2"));
            for (int i = 0; i < key.ext_obj_id.u8_comp.Length; ++i)
                buf.Append(key.ext_obj_id.u8_comp[i].ToString("X2"));
            return buf.Append(']').ToString();
        }

        internal static ObjectDisposition RaiseSessionExpiredEvent(StateServerKey key, StateServerEventCode eventCode)
        {
            // The field is copied to a local, so a concurrent remove cannot clear it between the
            // null check and the call.
            SessionExpiredEventHandler localSessionExpired = _sessionExpired;

            // If there are no event handlers to call, just return
            if (null == localSessionExpired)
            {
                return ObjectDisposition.NotHandled;
            }

            SessionExpiredEventArgs e = new SessionExpiredEventArgs(key, eventCode);
            // The sender is null because the event is static. Each handler can set
            // ObjectDisposition on the shared args, and the value left after the last handler runs
            // is what the caller receives.
            localSessionExpired(null, e);

            return e.ObjectDisposition;
        }
    }
}

/*
 * Tracks one asynchronous native operation from start to finish. It holds the server handle, the
 * cookie the native callback registration is keyed by, the TaskCompletionSource the caller awaits,
 * the completion callback and the objects to dispose with the operation. Native completion arrives
 * through RunCallback, which runs CompletionCallback on the thread pool and then disposes the
 * context. Token cancellation arrives through Cancel, which cancels the task and asks the native
 * library to cancel. A new context holds back cancels until the blocker from GetCancelBlocker is
 * disposed. The clone constructor hands the shared task, handle and cookie over to a new context
 * and marks the source disposed.
 */
using Sydavan.Client.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Sydavan.Client.Async
{
    internal class AsyncContext<T>
    {
        /// <summary>
        /// Null until disposables are supplied, so an operation with none allocates nothing.
        /// </summary>
        private volatile IList<IDisposable> _disposables;
        /// <summary>
        /// Runs its action at most once, however many times or on however many threads Dispose is
        /// called.
        /// </summary>
        private class CancelBlocker : IDisposable
        {
            private Action _executeWhenDisposed;
            /// <summary>
            /// Its null action makes Dispose do nothing; clones hand this out because their cancels
            /// are never blocked.
            /// </summary>
            public static readonly CancelBlocker NopCancelBlocker = new CancelBlocker(null);
            public CancelBlocker(Action executeWhenDisposed)
            {
                _executeWhenDisposed = executeWhenDisposed;
            }

            public void Dispose()
            {
                // Exchange clears the field before invoking, so only the first Dispose gets the
                // action.
                Interlocked.Exchange(ref _executeWhenDisposed, null)?.Invoke();
            }
        }

        public AsyncContext(
            StateServerHandle handle,
            CancellationToken cancellationToken,
            Action<AsyncContext<T>, int, AsyncCallbackArgs> completionCallback,
            IDisposable[] disposables,
            string initiator)
        {
            Handle = handle;

            _handleId = handle.AsyncContextId;
            // CookieGenerator starts at 1 and only increments, so each fresh context gets a cookie
            // no earlier context in the process had.
            _cookie = new IntPtr(CookieGenerator.GetNextCookie());
            _initiator = initiator;

            CancellationToken = cancellationToken;
            TaskCompletionSource = new TaskCompletionSource<T>();
            CompletionCallback = completionCallback;
            // A null or empty array leaves _disposables null.
            if (disposables?.Length > 0)
            {
                _disposables = disposables;
            }

            // Cancels stay blocked, because _cancelsCurrentlyBlocked starts true, until this
            // blocker is disposed and calls ReadyForCancels.
            _cancelBlocker = new CancelBlocker(this.ReadyForCancels);
        }

        /// <summary>
        /// Moves an operation to a new completion callback while keeping the caller's task, handle
        /// and cookie, so the awaiting caller never sees the handover.
        /// </summary>
        public AsyncContext(
            AsyncContext<T> source,
            Action<AsyncContext<T>, int, AsyncCallbackArgs> completionCallback,
            IDisposable[] disposables,
            string initiator)
        {
            Handle = source.Handle;

            _handleId = source._handleId;
            _cookie = source._cookie;
            _initiator = initiator;

            CancellationToken = source.CancellationToken;
            TaskCompletionSource = source.TaskCompletionSource;
            CompletionCallback = completionCallback;
            // The source is never disposed, so its token registration is released here.
            source.CancelRegistration.Dispose();
            // With _isDisposed at 1, the source's RunCallback and Cancel return early and its
            // Dispose does nothing, so it cannot dispose the shared handle or complete the shared
            // task.
            source.IsDisposed = true;
            source._isCloneSourceContext = true;
            _isCloneContext = true;
            IList<IDisposable> disps = source._disposables;
            if (disps?.Count > 0)
            {
                // The source's disposables are copied into a List so that the Add calls below have
                // a growable list; an array taken over directly is only used when the source had
                // none.
                _disposables = new List<IDisposable>(disps);
            }

            if (disposables?.Length > 0)
            {
                if (_disposables == null)
                {
                    _disposables = disposables;
                }
                else
                {
                    foreach (var disp in disposables)
                    {
                        _disposables.Add(disp);
                    }
                }
            }

            // The operation is already running, so a clone acts on cancels at once and hands out
            // the no-op blocker.
            _cancelsCurrentlyBlocked = false;
            _cancelBlocker = CancelBlocker.NopCancelBlocker;
        }

        internal StateServerHandle Handle { get; }

        internal CancellationToken CancellationToken { get; }

        /// <summary>
        /// Assigned by AsyncContextManager after construction; if it is never set, disposing the
        /// default registration does nothing.
        /// </summary>
        internal CancellationTokenRegistration CancelRegistration { get; set; }

        /// <summary>
        /// Backed by an int so that Dispose can claim it with Interlocked.Exchange.
        /// </summary>
        internal bool IsDisposed {
            get => _isDisposed != 0;
            private set => _isDisposed = value ? 1 : 0;
        }

        internal TaskCompletionSource<T> TaskCompletionSource { get; }

        internal Action<AsyncContext<T>, int, AsyncCallbackArgs> CompletionCallback { get; }

        internal IntPtr Cookie => _cookie;

        /// <summary>
        /// Set when the native side has already dropped the callback, so that Deregister skips
        /// UnRegisterAsyncCallback.
        /// </summary>
        private bool _isDeregistered;

        /// <summary>
        /// RunCallback and Cancel proceed only when their increment brings this to 1, so a call
        /// that overlaps a running one does nothing.
        /// </summary>
        private volatile int _reentrancyCount;

        private volatile int _isDisposed;

        [Conditional("ASYNC_TRACE")]
        private void Trace(string msg, [CallerMemberName] string callerName = null)
        {
            msg = $" {callerName}({_initiator} {_handleId}/{_cookie.ToInt64()}{(_isCloneContext ? "c" : string.Empty)}): " + msg;
            Console.Out.WriteLine(msg);
        }

        /// <summary>
        /// The native library calls this with the cookie-keyed registration already removed.
        /// Queuing to the thread pool keeps CompletionCallback and Dispose off the caller's thread.
        /// </summary>
        internal void RunCallback(int status, AsyncCallbackArgs callbackArgs)
        {
            _isDeregistered = true;    // natively deregistered before invoking callback
            ThreadPool.QueueUserWorkItem(c =>
            {
                // For status -130 the context is disposed without running CompletionCallback, and
                // the Dispose check then faults the task if it is still pending.
                if (status == -130)
                {
                    try { Dispose(); } catch { }
                    return;
                }

                if (Interlocked.Increment(ref _reentrancyCount) == 1)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    try
                    {
                        CompletionCallback(this, status, callbackArgs);
                    }
                    catch (Exception e)
                    {
                        // An exception from the callback faults the awaited task instead of being
                        // lost on the pool thread.
                        this.TaskCompletionSource.TrySetException(e);
                    }
                    finally
                    {
                        // Dispose runs even after a successful callback; if the callback left the
                        // task incomplete, Dispose faults it with InvalidOperationException.
                        try { Dispose(); } catch { }
                        Interlocked.Decrement(ref _reentrancyCount);
                    }
                }
            });
        }

        /// <summary>
        /// The caller disposes the result once the operation is fully started; until then Cancel
        /// only records the request.
        /// </summary>
        public IDisposable GetCancelBlocker()
        {
            return _cancelBlocker;
        }

        private void ReadyForCancels()
        {
            bool requested;
            // The lock makes clearing the block and reading the pending flag atomic with respect
            // to Cancel, so a request is either recorded before this point or acted on after it.
            lock (this)
            {
                _cancelsCurrentlyBlocked = false;
                requested = _cancelRequested;
            }

            if (requested)
            {
                // Called outside the lock, because Cancel takes the same lock and then does native
                // work.
                this.Cancel();
            }
        }

        /// <summary>
        /// Runs from the token registration. While cancels are blocked it only sets
        /// _cancelRequested, and ReadyForCancels replays the request later.
        /// </summary>
        internal void Cancel()
        {
            lock (this)
            {
                if (_cancelsCurrentlyBlocked)
                {
                    _cancelRequested = true;
                    return;
                }
            }

            try
            {
                if (Interlocked.Increment(ref _reentrancyCount) == 1)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    // Only the call that moves the task to Canceled goes on, so an operation that
                    // already completed or faulted is left alone.
                    if (TaskCompletionSource.TrySetCanceled())
                    {
                        // The ?? keeps one detached handle across Cancel, Deregister and Dispose
                        // instead of detaching twice.
                        _detachedInnerHandle = _detachedInnerHandle ?? Handle.Detach();
                        if (_detachedInnerHandle == null)
                        {
                            this.Dispose();
                            return;
                        }

                        int status = Sosslib.CancelAsync(_detachedInnerHandle, this.Cookie);
                        switch (status)
                        {
                            // Status 1 keeps the context alive, so it is disposed later, for
                            // instance when the native completion reaches RunCallback; every other
                            // status disposes it now.
                            case 1:
                                return;
                            case -131:
                                this.Dispose();
                                return;
                            default:
                                this.Dispose();
                                return;
                        }
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _reentrancyCount);
            }
        }

        private bool _cancelsCurrentlyBlocked = true;
        private bool _cancelRequested;

        private IList<IDisposable> Disposables
        {
            get
            {
                if (_disposables == null)
                {
                    Interlocked.CompareExchange(ref _disposables, new List<IDisposable>(3), null);
                }

                return _disposables;
            }
        }

        /// <summary>
        /// The Exchange lets exactly one caller tear down: registration, native callback,
        /// disposables, handle, detached handle, and then the task check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                CancelRegistration.Dispose();
                // Runs before Handle.Dispose because it may need Handle.Detach to reach the native
                // handle.
                Deregister();
                if (_disposables != null)
                {
                    foreach (var disp in _disposables)
                    {
                        // Each disposable is disposed in its own try, so one failure does not skip
                        // the rest.
                        try { disp.Dispose(); } catch { }
                    }
                }

                Handle.Dispose();
                var detachedHandle = Interlocked.Exchange(ref _detachedInnerHandle, null);
                // The detached handle goes back to HandlePool except when its AsyncContextId is
                // UInt32.MaxValue.
                if (detachedHandle != null && detachedHandle.AsyncContextId != UInt32.MaxValue)
                {
                    HandlePool.ReleaseHandle(detachedHandle);
                }

                // Guarantees the awaiting caller is never left pending: a task that is not yet
                // final is faulted here.
                switch (TaskCompletionSource.Task.Status)
                {
                    case TaskStatus.Canceled:
                    case TaskStatus.RanToCompletion:
                    case TaskStatus.Faulted:
                        break;

                    default:
                        TaskCompletionSource.TrySetException(new InvalidOperationException("Internal error: task not completed before task context disposed"));
                        break;
                }
            }
        }

        private void Deregister()
        {
            if (!_isDeregistered)
            {
                // If Detach returns null, nothing is unregistered and _isDeregistered stays false.
                _detachedInnerHandle = _detachedInnerHandle ?? Handle.Detach();
                if (_detachedInnerHandle != null)
                {
                    this._isDeregistered = true;
                    Sosslib.UnRegisterAsyncCallback(_detachedInnerHandle, this.Cookie);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Used only in the trace text, together with _initiator.
        /// </summary>
        private uint _handleId;
        private IntPtr _cookie;
        private string _initiator;

        private CancelBlocker _cancelBlocker;
        private bool _isCloneSourceContext;
        private bool _isCloneContext;

        /// <summary>
        /// The native handle taken from Handle; Cancel and Deregister share it, and Dispose hands
        /// it back to HandlePool.
        /// </summary>
        private SosslibHandle _detachedInnerHandle;
    }
}

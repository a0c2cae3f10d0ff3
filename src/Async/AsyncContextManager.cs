/*
 * Single shared factory that creates asynchronous operation contexts and wires each one to the
 * native library and to its cancellation token. The create path awaits a server handle, builds the
 * context, registers the native callback under the context's cookie and then registers the token.
 * The clone path builds a replacement for an existing context and registers the token and the same
 * cookie again. Trace logging exists only when ASYNC_TRACE is defined: messages go into a queue
 * that a timer appends to a numbered log file.
 */
using Sydavan.Client.Utils;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Sydavan.Client.Async
{
    internal class AsyncContextManager
    {
        /// <summary>
        /// Lazy builds the instance on first use of Instance, and by default only one thread's
        /// construction is published.
        /// </summary>
        private static Lazy<AsyncContextManager> _instance = new Lazy<AsyncContextManager>(() => new AsyncContextManager());

        internal static AsyncContextManager Instance => _instance.Value;

        private AsyncContextManager()
        {
            InitLogger();
        }

        /// <summary>
        /// The context is returned with cancels still blocked, so the caller must dispose
        /// GetCancelBlocker once the operation is started.
        /// </summary>
        internal async Task<AsyncContext<T>> CreateAndRegisterContext<T>(Action<AsyncContext<T>, int, AsyncCallbackArgs> completionCallback, CancellationToken cancellationToken, IDisposable[] disposables = null, [CallerMemberName] string caller = null)
        {
            StateServerHandle srvrHandle = await StateServerHandle.GetHandleAsync(cancellationToken);
            var context = new AsyncContext<T>(srvrHandle, cancellationToken, completionCallback, disposables, caller);

            Sosslib.RegisterAsyncCallback(srvrHandle, context.RunCallback, context.Cookie);
            // If the token is already canceled, Register runs Cancel right away on this thread.
            // The registration is disposed with the context, so the token does not keep it.
            context.CancelRegistration = cancellationToken.Register(context.Cancel);
            return context;
        }


        internal AsyncContext<T> CloneAndReregisterContext<T>(AsyncContext<T> sourceContext, Action<AsyncContext<T>, int, AsyncCallbackArgs> completionCallback, IDisposable[] disposables = null, [CallerMemberName] string caller = null)
        {
            // The source context is marked disposed by this constructor and stops handling
            // callbacks and cancels.
            var context = new AsyncContext<T>(sourceContext, completionCallback, disposables, caller);

            // Clones do not block cancels, so cancellation of this token takes effect straight
            // away.
            context.CancelRegistration = context.CancellationToken.Register(context.Cancel);

            Sosslib.RegisterAsyncCallback(context.Handle, context.RunCallback, context.Cookie);
            return context;
        }

        /// <summary>
        /// Calls are compiled in only when ASYNC_TRACE is defined, so in other builds the queue,
        /// file name and timer stay unset.
        /// </summary>
        [Conditional("ASYNC_TRACE")]
        private void InitLogger()
        {
            messagesToWrite = new ConcurrentQueue<string>();
            // Takes the first of the names 000 to 999 that has no existing file; if all exist,
            // logFileName stays null.
            for (int i = 0; i < 1000; ++i)
            {
                string filename = @"C:\Temp\AsyncContext-" + $"{i:000}.log";

                if (!File.Exists(filename))
                {
                    this.logFileName = filename;
                    break;
                }
            }

            // The timer first fires after half a second and then every quarter second.
            logTimer = new Timer(PeriodicLogWriter, null, TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.25));
        }

        [Conditional("ASYNC_TRACE")]
        internal void Log(string msg)
        {
            messagesToWrite.Enqueue(msg);
        }

        private void PeriodicLogWriter(object ignored)
        {
            try
            {
                // The counter makes a tick skip the work while an earlier tick is still writing;
                // it is decremented in every case.
                if (Interlocked.Increment(ref loggerReentrancyCounter) == 1)
                {
                    if (messagesToWrite.Count > 0)
                    {

                        string msg;
                        // All queued messages are appended in one open of the file;
                        // FileShare.ReadWrite lets the file be read while it is written.
                        using (TextWriter tw = new StreamWriter(new FileStream(logFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                        {

                            while (messagesToWrite.TryDequeue(out msg))
                            {
                                tw.WriteLine(msg);
                            }
                        }
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref loggerReentrancyCounter);
            }
        }

        private ConcurrentQueue<string> messagesToWrite;
        private Timer logTimer;
        private string logFileName;
        private int loggerReentrancyCounter;
    }
}

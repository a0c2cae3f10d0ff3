using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sydavan.Client
{
    /// <summary>
    /// This class wraps the invoke callback of the SYDAVAN library and provides .NET callback mechanisms.  It
    /// distinguishes the types of callbacks supported by SYDAVAN .NET code, raises the matching .NET event handlers,
    /// packages call data into .NET objects, and performs work asynchronously on the .NET ThreadPool.
    /// </summary>
    /// <seealso cref="Sydavan.Client.MethodInvocationCallbackHandler"/>
    /// <seealso cref="Sydavan.Client.MergeInvocationCallbackHandler"/>
    /// <seealso cref="Sydavan.Client.InvocationArgs"/>
    /// <seealso cref="Sydavan.Client.MergeInvocationArgs"/>
    /// <seealso cref="Sydavan.Client.MethodInvocationArgs"/>
    internal class MethodInvocationCallbackHelper
    {
        /// <summary>
        /// How many keys will be handed to the handlers in each batch
        /// </summary>
        private const int KeysPerInvokeBatch = 2500;

        /// <summary>
        /// Raised when the SYDAVAN library requests a merge invocation.
        /// </summary>
        internal static event MergeInvocationCallbackHandler InvokeMerge
        {
            // Lock-free add: snapshot the delegate, combine, and publish only if no other thread
            // changed the field in between; otherwise retry with the fresh value so concurrent
            // subscriptions are never lost.
            add
            {
                MergeInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _mergeInvocationHandlers;
                    newHandlers = (MergeInvocationCallbackHandler)Delegate.Combine(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _mergeInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
            // Same compare-and-swap retry as add; removing a handler that is not subscribed leaves
            // the list unchanged and the loop exits on the first pass.
            remove
            {
                MergeInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _mergeInvocationHandlers;
                    newHandlers = (MergeInvocationCallbackHandler)Delegate.Remove(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _mergeInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
        }

        /// <summary>
        /// Raised for the first batch of keys of a method invocation.  The keys of an invocation are handed out in
        /// batches of at most 2500 keys; later batches are raised through InvokeMethodMoreKeys.
        /// </summary>
        internal static event MethodInvocationCallbackHandler InvokeMethod
        {
            add
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _methodInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Combine(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _methodInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
            remove
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _methodInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Remove(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _methodInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
        }

        /// <summary>
        /// Raised for every batch after the first one of a method invocation, and also when
        /// fetching a later batch fails, with the failure carried in the args.
        /// </summary>
        internal static event MethodInvocationCallbackHandler InvokeMethodMoreKeys
        {
            add
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _methodInvocationHandlersMoreKeys;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Combine(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(
                    ref _methodInvocationHandlersMoreKeys, newHandlers, originalHandlers) != originalHandlers);
            }
            remove
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _methodInvocationHandlersMoreKeys;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Remove(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(
                    ref _methodInvocationHandlersMoreKeys, newHandlers, originalHandlers) != originalHandlers);
            }
        }

        /// <summary>
        /// Raised when the SYDAVAN library requests a single object invocation.
        /// </summary>
        internal static event MethodInvocationCallbackHandler SingleObjectInvoke
        {
            add
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _singleObjectInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Combine(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(
                    ref _singleObjectInvocationHandlers, newHandlers, originalHandlers) != originalHandlers);
            }
            remove
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _singleObjectInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Remove(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(
                    ref _singleObjectInvocationHandlers, newHandlers, originalHandlers) != originalHandlers);
            }
        }

        /// <summary>
        /// Raised when a single object invocation carries a posted event.
        /// </summary>
        internal static event MethodInvocationCallbackHandler EventPosted
        {
            add
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _postEventInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Combine(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _postEventInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
            remove
            {
                MethodInvocationCallbackHandler originalHandlers, newHandlers;
                do
                {
                    originalHandlers = _postEventInvocationHandlers;
                    newHandlers = (MethodInvocationCallbackHandler)Delegate.Remove(originalHandlers, value);
                }
                while (Interlocked.CompareExchange(ref _postEventInvocationHandlers, newHandlers, originalHandlers) !=
                    originalHandlers);
            }
        }

        /// <summary>The invocation handler(s) (if any) waiting to handle method invocations.</summary>
        private static MethodInvocationCallbackHandler _methodInvocationHandlers = null;

        /// <summary>The invocation handler(s) (if any) waiting to handle method with more keys invocations.</summary>
        private static MethodInvocationCallbackHandler _methodInvocationHandlersMoreKeys = null;

        /// <summary>The invocation handler(s) (if any) waiting to handle single object invocations.</summary>
        private static MethodInvocationCallbackHandler _singleObjectInvocationHandlers = null;

        /// <summary>The invocation handler(s) (if any) waiting to handle post event invocations.</summary>
        private static MethodInvocationCallbackHandler _postEventInvocationHandlers = null;

        /// <summary>The invocation handler(s) (if any) waiting to handle merge invocations.</summary>
        private static MergeInvocationCallbackHandler _mergeInvocationHandlers = null;

        /// <summary>
        /// Allows us to ensure event handlers for the same state (denoted by the state key) will not be executed
        /// simultaneously.  If multiple events are posted for the same state, and the first one is still running
        /// when another event comes in, we will put the 2nd event into a queue for the state
        /// and wait until the first is completed before launching the 2nd event handler.
        /// </summary>
        private static Dictionary<StateServerKey, Queue<Task>> _postEventQueues = new Dictionary<StateServerKey, Queue<Task>>();

        /// <summary>
        /// The MethodInvocationCallbackHelper class is only used through its static members, so it has no public
        /// constructor.
        /// </summary>
        private MethodInvocationCallbackHelper()
        {
        }

        /// <summary>
        /// Performs work asynchronously on the .NET ThreadPool
        /// </summary>
        /// <param name="args">The data associated with this method invocation call</param>
        private static void RaiseOnInvokeMethodAsync(MethodInvocationArgs args)
        {
            // Launch OnInvokeMethod on a separate thread.  We use this architecture because
            // we do NOT want to block the calling thread waiting for handler work that may take a
            // long time to complete.

            // By doing this, we release the 'calling thread' back to the SYDAVAN library just as soon as we return
            // from the callback.
            ThreadPool.QueueUserWorkItem(PerformInvokeMethod, args);
        }

        /// <summary>
        /// Performs work asynchronously on the .NET ThreadPool
        /// </summary>
        /// <param name="args">The data associated with this more keys method invocation call</param>
        private static void RaiseOnInvokeMethodMoreKeysAsync(MethodInvocationArgs args)
        {
            // Queued rather than run inline so the SYDAVAN library's calling thread is released as
            // soon as the callback returns.
            ThreadPool.QueueUserWorkItem(PerformInvokeMethodMoreKeys, args);
        }

        /// <summary>
        /// Performs work asynchronously on the .NET ThreadPool
        /// </summary>
        /// <param name="args">The data associated with this single object method invocation call</param>
        private static void RaiseOnSingleObjectInvokeAsync(MethodInvocationArgs args)
        {
            // See comment in RaiseOnInvokeMethodAsync
            ThreadPool.QueueUserWorkItem(PerformSingleObjectInvoke, args);
        }

        // When performing event invoke, we do some funky things to ensure that events for the same state are always
        // handled in the order in which they're provided by the server.  As a result, we create a new TPL task for
        // each event and store them in a structure.  Once we have this new task, we create a ContinueWith that ties
        // back to the task structure to either remove the task from the queue if it's the only one for the state or
        // start the next event task in the queue.
        //
        // This function is called when the server sends the event invoke, then we start the _FIRST_ task for the
        // state and return, so the server doesn't wait around for us to actually finish
        // processing the event.
        private static void RaiseEventPostedAsync(MethodInvocationArgs args)
        {
            // Ordering rule: the queue for a state key always holds the running task at its head,
            // and only the task at the head is ever started. A key with no queue has nothing
            // running.
            try
            {
                // Create a new task and a ContinueWith for it that will either clean out the task from the list of
                // tasks for the given state or start the next task for the state.
                Task t = new Task(() => OnEventPosted(args));
                // Captured once so the continuation finds the same queue even if args changes
                // later.
                StateServerKey stateKey = args.FirstTargetKey;
                // The continuation runs whether the handler succeeded or threw, so the queue
                // always advances and a failed event cannot stall later events for the same state.
                t.ContinueWith((eventPostedTask) =>
                {
                    Task nextEventPostedTask = null;
                    lock (_postEventQueues)
                    {
                        // If we are the last task for the state, just remove the queue for the state, otherwise
                        // dequeue the front task (that task which just ended) and peek at the next one (leaving it
                        // there) and then start it outside of the lock.
                        Queue<Task> tasks = _postEventQueues[stateKey];
                        // A count of 1 means only the finished task is left, so the whole entry is
                        // dropped; the next event for this key then finds no queue and starts at
                        // once.
                        if (tasks.Count == 1)
                        {
                            _postEventQueues.Remove(stateKey);
                        }
                        else if (tasks.Count > 1)
                        {
                            // Drops the finished task; the new head is left in place so it keeps
                            // marking the key as busy while it runs.
                            tasks.Dequeue();
                            nextEventPostedTask = tasks.Peek();
                        }
                    }

                    // Have to start the next event handler task outside of the lock in case it executes very quickly
                    // and needs to lock the array itself...we don't want to hold the lock here and also block the task
                    // from executing the line above which starts with "lock (_postEventQueues)"...deadlock!
                    nextEventPostedTask?.Start();

                    // A handler that threw is logged and its failure reported to the SYDAVAN library, after the
                    // queue has moved on.
                    if (eventPostedTask.IsFaulted)
                    {
                        Log("RaiseEventPostedAsync", args.CallbackContext, eventPostedTask.Exception.ToString());
                        SignalCallbackComplete(args, 0, 1);
                    }
                });

                // Add the new task to the collection while in a lock.  If this is the only task for the state, just
                // start it outside of the lock.
                bool startTask = false;
                // Adding and deciding whether to start must happen under one lock; otherwise a
                // finishing continuation could remove the queue between the check and the enqueue
                // and the new task would never start.
                lock (_postEventQueues)
                {
                    if (!_postEventQueues.TryGetValue(stateKey, out Queue<Task> tasks))
                    {
                        tasks = new Queue<Task>(1);
                        _postEventQueues.Add(stateKey, tasks);
                        // Only the creator of the queue starts its task; tasks enqueued behind it
                        // are started by the previous task's continuation.
                        startTask = true;
                    }
                    tasks.Enqueue(t);
                }
                if (startTask)
                    t.Start();
            }
            catch (Exception ex)
            {
                // Something really bad happened and we were unable to complete processing the callback.
                Log("RaiseEventPostedAsync", args.CallbackContext, ex.ToString());

                // Make the failure known to the SYDAVAN library so it can shutdown the current callback.
                SignalCallbackComplete(args, 0, 1);
            }
        }

        /// <summary>
        /// Performs work asynchronously on the .NET ThreadPool
        /// </summary>
        /// <param name="args">The data associated with this merge invocation call</param>
        private static void RaiseOnInvokeMergeAsync(MergeInvocationArgs args)
        {
            ThreadPool.QueueUserWorkItem(PerformInvokeMerge, args);
        }

        /// <summary>
        /// Runs the handlers on a ThreadPool thread and ensures that we note any exceptions and get them back to
        /// the SYDAVAN library as soon as possible.
        /// </summary>
        /// <param name="args">The data associated with this method invocation call</param>
        private static void PerformInvokeMethod(object args)
        {
            // Unlike the ThreadPool wrappers, exceptions here are caught and reported, because an
            // unhandled exception on a ThreadPool thread would end the process.
            MethodInvocationArgs mia = (MethodInvocationArgs)args;
            Log("PerformInvokeMethod", mia.CallbackContext, null);
            try
            {
                OnInvokeMethod(mia);
            }
            catch (Exception ex)
            {
                // Something really bad happened and we were unable to complete processing the callback.
                Log("PerformInvokeMethod", mia.CallbackContext, ex.ToString());

                // Make the failure known to the SYDAVAN library so it can shutdown the current callback.
                SignalCallbackComplete(mia, 0, (uint)mia.KeyCount);
            }
        }

        /// <summary>
        /// Runs the handlers on a ThreadPool thread and ensures that we note any exceptions and get them back to
        /// the SYDAVAN library as soon as possible.
        /// </summary>
        /// <param name="args">The data associated with this more keys method invocation call</param>
        private static void PerformInvokeMethodMoreKeys(object args)
        {
            // Uses 'as' where the other entry points cast; a wrong type yields null and the next
            // line throws NullReferenceException outside the try.
            MethodInvocationArgs mia = args as MethodInvocationArgs;
            Log("PerformInvokeMethodMoreKeys", mia.CallbackContext, null);
            try
            {
                OnInvokeMethodMoreKeys(mia);
            }
            catch (Exception ex)
            {
                // Something really bad happened and we were unable to complete processing the callback.
                Log("PerformInvokeMethod", mia.CallbackContext, ex.ToString());

                // Make the failure known to the SYDAVAN library so it can shutdown the current callback.
                SignalCallbackComplete(mia, 0, (uint)mia.KeyCount);
            }
        }

        /// <summary>
        /// Runs the handlers on a ThreadPool thread and ensures that we note any exceptions and get them back to
        /// the SYDAVAN library as soon as possible.
        /// </summary>
        /// <param name="args">The data associated with this merge invocation call</param>
        private static void PerformInvokeMerge(object args)
        {
            MergeInvocationArgs mia = (MergeInvocationArgs)args;
            Log("PerformInvokeMerge", mia.CallbackContext, null);
            try
            {
                OnInvokeMerge(mia);
            }
            catch (Exception ex)
            {
                // Something really bad happened and we were unable to complete processing the callback.
                Log("PerformInvokeMerge", mia.CallbackContext, ex.ToString());

                // Make the failure known to the SYDAVAN library so it can shutdown the current callback.
                SignalCallbackComplete(mia, 0, 1);
            }
        }

        /// <summary>
        /// Runs the handlers on a ThreadPool thread and ensures that we note any exceptions and get them back to
        /// the SYDAVAN library as soon as possible.
        /// </summary>
        /// <param name="args">The data associated with this single object method invocation call</param>
        private static void PerformSingleObjectInvoke(object args)
        {
            MethodInvocationArgs mia = (MethodInvocationArgs)args;
            try
            {
                OnSingleObjectInvoke(mia);
            }
            catch (Exception ex)
            {
                // Something really bad happened and we were unable to complete processing the callback.
                Log("PerformSingleObjectInvoke", mia.CallbackContext, ex.ToString());

                // Make the failure known to the SYDAVAN library so it can shutdown the current callback.
                SignalCallbackComplete(mia, 0, 1);
            }
        }

        /// <summary>
        /// Simple helper method to raise the EventHandler within the correct context.
        /// </summary>
        /// <param name="args">The data associated with this method invocation call</param>
        private static void OnInvokeMethod(MethodInvocationArgs args)
        {
            // Reads the field once into a local so that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            MethodInvocationCallbackHandler h = _methodInvocationHandlers;
            if (h != null)
            {
                h(args);
            }
        }

        /// <summary>
        /// Simple helper method to raise the EventHandler within the correct context.
        /// </summary>
        /// <param name="args">The data associated with this more keys method invocation call</param>
        private static void OnInvokeMethodMoreKeys(MethodInvocationArgs args)
        {
            MethodInvocationCallbackHandler h = _methodInvocationHandlersMoreKeys;
            if (h != null)
            {
                h(args);
            }
        }

        /// <summary>
        /// Simple helper method to raise the EventHandler within the correct context.
        /// </summary>
        /// <param name="args">The data associated with this single object method invocation call</param>
        private static void OnSingleObjectInvoke(MethodInvocationArgs args)
        {
            MethodInvocationCallbackHandler h = _singleObjectInvocationHandlers;
            if (h != null)
            {
                h(args);
            }
        }

        /// <summary>
        /// Simple helper method to raise the EventHandler within the correct context.
        /// </summary>
        /// <param name="args">The data associated with this method invocation call</param>
        private static void OnEventPosted(MethodInvocationArgs args)
        {
            MethodInvocationCallbackHandler h = _postEventInvocationHandlers;
            if (h != null)
            {
                h(args);
            }
        }

        /// <summary>
        /// Simple helper method to raise the EventHandler within the correct context.
        /// </summary>
        /// <param name="args">The data associated with this merge invocation call</param>
        private static void OnInvokeMerge(MergeInvocationArgs args)
        {
            MergeInvocationCallbackHandler h = _mergeInvocationHandlers;
            if (h != null)
            {
                h(args);
            }
        }

        /// <summary>
        /// Handles an invoke callback from the SYDAVAN library.  Merge requests and single object invocations are
        /// dispatched to the ThreadPool; method invocations fetch their keys in batches and raise the handlers
        /// for each batch.
        /// </summary>
        /// <param name="invokeParams">
        /// A data structure which contains all the available knowledge provided by the SYDAVAN library about this callback.
        /// </param>
        /// <returns>Returns an unmanaged code to indicate how the SYDAVAN lib should interpret this callback.</returns>
        internal static int SydavanInvokeCallback(SosslibInvokeParams invokeParams)
        {
            // merge_request selects the kind of callback: 1 is a merge, 0 a method invocation over
            // keys, 2 a single object invocation; any other value returns -4.
            if (invokeParams.merge_request == 1)
            {
                RaiseOnInvokeMergeAsync(new MergeInvocationArgs(invokeParams));
                // 3 tells the library the callback was accepted and will be completed
                // asynchronously; -3 reports that it failed before dispatch.
                return 3;
            }
            else if (invokeParams.merge_request == 0)
            {
                bool moreKeysRequests = false;

                IArrayAccessor<SydavanObjKey> invokeKeys = null;
                try
                {
                    // Keys are fetched in batches of KeysPerInvokeBatch. For example 6000 keys
                    // give batches of 2500, 2500 and 1000. With zero keys the loop never runs and
                    // no handler is raised.
                    for (int kProcessed = 0; kProcessed < invokeParams.num_keys; kProcessed += KeysPerInvokeBatch)
                    {
                        int keysInBatch = invokeParams.num_keys - kProcessed;
                        if (keysInBatch > KeysPerInvokeBatch)
                            keysInBatch = KeysPerInvokeBatch;

                        // Always true inside the loop, since kProcessed < num_keys.
                        if (keysInBatch > 0)
                        {
                            invokeKeys = SydavanObjKey.CreateArray(keysInBatch);

                            // Each call fetches the next keysInBatch keys of this invocation
                            // context, so the batches arrive in sequence.
                            int status = Sosslib.GetInvokeKeys(invokeParams.context, invokeKeys);
                            if (status != StateServerException.SC_RETURN_TRUE)
                            {
                                // Once the first batch has gone out, handlers already own the
                                // invocation, so a failure is delivered to them as an exception in
                                // the args and the library gets 3. Before that, -3 lets the
                                // library fail the whole callback.
                                if (moreKeysRequests)
                                {
                                    RaiseOnInvokeMethodMoreKeysAsync(
                                        new MethodInvocationArgs(
                                            invokeParams,
                                            StateServerException.GetException("Invoke", status, null)));
                                    return 3;
                                }
                                else
                                {
                                    return -3;
                                }
                            }
                        }

                        MethodInvocationArgs methodInvokeArgs = new MethodInvocationArgs(
                            invokeParams, keysInBatch, invokeKeys);

                        if (moreKeysRequests)
                        {
                            OnInvokeMethodMoreKeys(methodInvokeArgs);
                        }
                        else
                        {
                            // Unlike the other kinds, method batches run their handlers
                            // synchronously on the library's calling thread.
                            OnInvokeMethod(methodInvokeArgs);
                            moreKeysRequests = true;
                        }
                    }

                    return 3;
                }
                catch
                {
                    // Same rule as the error path above: after the first batch, failures go to the
                    // more-keys handlers on the ThreadPool, here with status -115.
                    if (moreKeysRequests)
                    {
                        RaiseOnInvokeMethodMoreKeysAsync(
                            new MethodInvocationArgs(
                                invokeParams, StateServerException.GetException("Invoke", (int)StatusCodes.OP_FAILED, null)));
                        return 3;
                    }
                    else
                    {
                        return -3;
                    }
                }
            }
            else if (invokeParams.merge_request == 2)
            {
                //This is a single object invocation
                try
                {
                    IArrayAccessor<SydavanObjKey> singleObjectKeys = SydavanObjKey.CreateArray(invokeParams.num_keys);
                    if (Sosslib.GetInvokeKeys(invokeParams.context, singleObjectKeys) != StateServerException.SC_RETURN_TRUE)
                    {
                        return -3;
                    }
                    MethodInvocationArgs invokeArgs = new MethodInvocationArgs(
                        invokeParams, invokeParams.num_keys, singleObjectKeys);

                    // If this is a 'smi' event, we need to dispatch it to the event handler as a single "posted event"
                    // instead of a "single object invocation"
                    if (invokeArgs.IsSmiEventOp)
                    {
                        RaiseEventPostedAsync(invokeArgs);
                    }
                    else
                    {
                        RaiseOnSingleObjectInvokeAsync(invokeArgs);
                    }

                    return 3; //Do not block the SYDAVAN library
                }
                catch
                {
                    return -3;
                }
            }
            //Another failure case
            return -4;
        }

        /// <summary>
        /// Tell the SYDAVAN library that callback handling is complete and the callback may be cleaned-up.
        /// </summary>
        /// <param name="invocationArgs">The set of arguments containing the data about the current callback</param>
        /// <param name="successCount">The number of successful invocations made during this callback</param>
        /// <param name="failCount">The number of failed invocations made during this callback</param>
        internal static void SignalCallbackComplete(InvocationArgs invocationArgs, uint successCount, uint failCount)
        {
            int status;
            // A fresh handle is made for each completion and disposed in finally even when the
            // native calls throw.
            StateServerHandle handle = new StateServerHandle();
            try
            {
                uint context = invocationArgs.CallbackContext;
                status = Sosslib.CompleteInvoke(handle, context, successCount, failCount);
                if (status != StateServerException.SC_RETURN_TRUE)
                {
                    // Frame 1 is the method that called SignalCallbackComplete, logged to show
                    // which path reported the failure.
                    string caller = (new System.Diagnostics.StackFrame(1)).GetMethod().Name;
                    Log("SignalCallbackComplete", context,
                        string.Format("Success:{0},Fail:{1} - call by {2} to Sosslib_complete_invoke failed. " +
                            "Sosslib status: {3}",
                        successCount, failCount, caller, status));
                    // If completion is rejected, pending invoke state for the context is flushed;
                    // when failures were reported, the exception list object stored for this
                    // callback is also removed.
                    Sosslib.FlushInvoke(context);
                    if (failCount > 0)
                    {
                        Sosslib.RemoveObj(handle, invocationArgs.ExceptionListKey.StorlibKey, IntPtr.Zero);
                    }
                }
            }
            finally
            {
                handle?.Dispose();
            }
        }

        /// <summary>
        /// Returns a 'StateServerKey' for the method list object.
        /// </summary>
        internal static StateServerKey MethodListKey
        {
            get
            {
                SydavanObjKey key = new SydavanObjKey();
                SydavanKey.ObjkeySetDotnetDelegates(key);
                return new StateServerKey(key);
            }
        }

        /// <summary>How long a log message can be before we split it onto multiple lines.</summary>
        internal static int MaxLogMessageLength
        {
            get
            {
                return 4096;
            }
        }

        /// <summary>
        /// Outputs a log message to the server log
        /// </summary>
        /// <param name="methodName">The name of the method that is logging a message</param>
        /// <param name="context">The callback context we are currently operating under</param>
        /// <param name="msg">The string message we are logging</param>
        internal static void Log(string methodName, uint context, string msg)
        {
            if (msg == null)
            {
                // The message-less form logs only the method name and context, e.g.
                // "PerformInvokeMerge[ctx:7]".
                Log(string.Format("{0}[ctx:{1}]", methodName, context));
            }
            else
            {
                Log(string.Format("{0}[ctx:{1}] {2}", methodName, context, msg));
            }
        }

        internal static void Log(string buf)
        {
        }

    }
}

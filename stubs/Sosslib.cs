// Stand-in for the native client library and the state server behind it (see README: stubs/).
// The real Sosslib is a native library that talks to a server process, which cannot be had here.
// This one keeps the store in this process, in memory: handles and their pending read data, the
// callbacks the library registers, and the asynchronous forms of the calls.
using System;
using System.Collections.Generic;
using System.Threading;
using Sydavan.Client.Async;

namespace Sydavan.Client
{
    internal static partial class Sosslib
    {
        private const int OK = 1;
        private const int NOT_READING = (int)StatusCodes.NOT_READING;
        private const int CANCELED = -130;
        private const int NOT_PENDING = -131;

        private static readonly Dictionary<MAppDomainID, StateServerEventCallbackHandler> eventCallbacks =
            new Dictionary<MAppDomainID, StateServerEventCallbackHandler>();
        private static readonly Dictionary<IntPtr, Action<int, AsyncCallbackArgs>> asyncCallbacks =
            new Dictionary<IntPtr, Action<int, AsyncCallbackArgs>>();
        private static readonly HashSet<IntPtr> canceledCookies = new HashSet<IntPtr>();
        private static int threadsInCallbacks;

        #region Initialization and callback registration

        internal static int Init()
        {
            StartTimer();
            return OK;
        }

        internal static void UseLargeKeys()
        {
        }

        internal static int RegisterForEventCallbacks()
        {
            return OK;
        }

        internal static int RegisterForInvokeCallbacks()
        {
            return OK;
        }

        internal static int RegisterForAsyncCallbacks()
        {
            return OK;
        }

        internal static void RegisterEventCallback(MAppDomainID appDomainId, StateServerEventCallbackHandler callback)
        {
            lock (eventCallbacks)
                eventCallbacks[appDomainId] = callback;
        }

        internal static void UnRegisterEventCallback(MAppDomainID appDomainId, StateServerEventCallbackHandler callback)
        {
            lock (eventCallbacks)
                eventCallbacks.Remove(appDomainId);
        }

        /// <summary>
        /// The stand-in starts no invocations, so an invoke callback is never called.
        /// </summary>
        internal static void RegisterInvokeCallback(MAppDomainID appDomainId, StateServerInvokeCallbackHandler callback)
        {
        }

        internal static void UnRegisterInvokeCallback(MAppDomainID appDomainId, StateServerInvokeCallbackHandler callback)
        {
        }

        /// <summary>
        /// Waits until no thread (the expiry timer, the thread-pool calls or a caller's own) is
        /// inside a registered event or asynchronous callback.
        /// </summary>
        internal static void WaitUntilNoThreadsInManagedCallbacks(MAppDomainID appDomainId)
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref threadsInCallbacks) == 0);
        }

        /// <summary>
        /// Calls into a registered callback, counted for WaitUntilNoThreadsInManagedCallbacks.
        /// </summary>
        private static int InCallback(Func<int> call)
        {
            Interlocked.Increment(ref threadsInCallbacks);
            try
            {
                return call();
            }
            finally
            {
                Interlocked.Decrement(ref threadsInCallbacks);
            }
        }

        /// <summary>
        /// Offers an event for a key to the registered event callback; returns its answer, or
        /// NotHandled (-1) when no callback is registered.
        /// </summary>
        private static int RaiseEvent(SydavanObjKey key, StateServerEventCode code)
        {
            StateServerEventCallbackHandler callback = null;
            lock (eventCallbacks)
            {
                foreach (StateServerEventCallbackHandler registered in eventCallbacks.Values)
                    callback = registered;
            }
            if (callback == null)
                return (int)ObjectDisposition.NotHandled;
            return InCallback(() => callback(new SydavanObjKey(key), (uint)code));
        }

        #endregion

        #region Handles and read data

        internal static SosslibHandle OpenExt(MAppDomainID poolId)
        {
            return new SosslibHandle();
        }

        internal static void Close(SosslibHandle handle)
        {
            handle.IsClosed = true;
            handle.PendingData = null;
        }

        /// <summary>
        /// A handle is ready when it is open and holds no reply that was never collected.
        /// </summary>
        internal static int HandleReady(SosslibHandle handle)
        {
            return !handle.IsClosed && handle.PendingData == null ? (int)HandleReadyResult.Ready : 0;
        }

        internal static void FlushReadData(SosslibHandle handle)
        {
            handle.PendingData = null;
        }

        internal static int GetReadData(SosslibHandle handle, byte[] buffer, uint size)
        {
            byte[] data = handle.PendingData;
            if (data == null)
                return NOT_READING;
            Array.Copy(data, buffer, Math.Min(data.Length, Math.Min((int)size, buffer.Length)));
            handle.PendingData = null;
            return OK;
        }

        /// <summary>
        /// Leaves a reply on the handle for GetReadData and returns its length.
        /// </summary>
        private static uint SetPending(SosslibHandle handle, byte[] data)
        {
            handle.PendingData = data.Length == 0 ? null : data;
            return (uint)data.Length;
        }

        #endregion

        #region Asynchronous calls

        internal static void RegisterAsyncCallback(SosslibHandle handle, Action<int, AsyncCallbackArgs> callback, IntPtr cookie)
        {
            lock (asyncCallbacks)
                asyncCallbacks[cookie] = callback;
        }

        internal static void UnRegisterAsyncCallback(SosslibHandle handle, IntPtr cookie)
        {
            lock (asyncCallbacks)
            {
                asyncCallbacks.Remove(cookie);
                canceledCookies.Remove(cookie);
            }
        }

        /// <summary>
        /// A pending operation is canceled: its callback then gets the canceled status.
        /// </summary>
        internal static int CancelAsync(SosslibHandle handle, IntPtr cookie)
        {
            lock (asyncCallbacks)
            {
                if (!asyncCallbacks.ContainsKey(cookie))
                    return NOT_PENDING;
                canceledCookies.Add(cookie);
                return OK;
            }
        }

        /// <summary>
        /// Runs an operation on the thread pool and reports its status and results to the callback
        /// registered for the cookie, which is unregistered before it is called.
        /// </summary>
        private static int RunAsync(IntPtr cookie, Func<AsyncResults, int> operation)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                AsyncResults results = new AsyncResults();
                bool canceled;
                lock (asyncCallbacks)
                    canceled = canceledCookies.Contains(cookie);
                int status = canceled ? CANCELED : operation(results);

                Action<int, AsyncCallbackArgs> callback;
                lock (asyncCallbacks)
                {
                    if (!asyncCallbacks.TryGetValue(cookie, out callback))
                        return;
                    asyncCallbacks.Remove(cookie);
                    if (canceledCookies.Remove(cookie))
                        status = CANCELED;
                }
                InCallback(() =>
                {
                    callback(status, new AsyncCallbackArgs(results.LockTicket, results.VersionNumber, results.ResultFlags, results.BytesRead));
                    return 0;
                });
            });
            return OK;
        }

        private sealed class AsyncResults
        {
            internal uint LockTicket;
            internal uint VersionNumber;
            internal uint ResultFlags;
            internal uint BytesRead;
        }

        internal static int GetReadDataAsync(SosslibHandle handle, PinnedBuffer buffer, IntPtr cookie, uint size)
        {
            return RunAsync(cookie, results =>
            {
                results.LockTicket = handle.PendingLockTicket;
                results.VersionNumber = handle.PendingVersion;
                int status = GetReadData(handle, buffer.GetBytes(), size);
                results.BytesRead = status > 0 ? size : 0;
                return status;
            });
        }

        internal static int ReadObjExtOptAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr cookie, int versionIsValid, int clientObjectVersion, uint readFlags)
        {
            return RunAsync(cookie, results =>
            {
                uint bytesToRead = 0, resultFlags = 0;
                int version = clientObjectVersion;
                int status = ReadObjExtOpt(handle, key, lockTicket, IntPtr.Zero, ref bytesToRead, versionIsValid, ref version, readFlags, ref resultFlags);
                results.LockTicket = (readFlags & 1u) != 0 && status > 0 ? (uint)status : 0;
                results.VersionNumber = (uint)version;
                results.ResultFlags = resultFlags;
                results.BytesRead = bytesToRead;
                handle.PendingLockTicket = results.LockTicket;
                handle.PendingVersion = results.VersionNumber;
                return status;
            });
        }

        /// <summary>
        /// Answers 1 on success; a lock's ticket comes in the callback's arguments.
        /// </summary>
        internal static int ReadMetadataExtAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr cookie, uint readFlags)
        {
            return RunAsync(cookie, results =>
            {
                uint size = 0, resultFlags = 0;
                int status = ReadMetadataExt(handle, key, lockTicket, IntPtr.Zero, ref size, readFlags, ref resultFlags);
                results.LockTicket = (readFlags & 1u) != 0 && status > 0 ? (uint)status : 0;
                results.ResultFlags = resultFlags;
                results.BytesRead = size;
                handle.PendingLockTicket = results.LockTicket;
                handle.PendingVersion = 0;
                return status > 0 ? OK : status;
            });
        }

        internal static int PutObjExtOptAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr cookie, ExtendedData extendedData, uint putFlags, SosslibObjParams objParams, SydavanObjMetadata metadata, int objectVersion)
        {
            return RunAsync(cookie, results =>
            {
                int version;
                int status = Put(key, lockTicket, extendedData.Data, extendedData.KeyString, putFlags, objParams, metadata, objectVersion, out results.ResultFlags, out version);
                if (status > 0 && (putFlags & 4u) != 0)
                    results.LockTicket = (uint)status;
                else if (status > 0 && (putFlags & 8u) != 0)
                    results.LockTicket = (uint)lockTicket;
                results.VersionNumber = (uint)version;
                return status;
            });
        }

        internal static int RemoveObjExtAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, uint removeFlags, int version, IntPtr cookie)
        {
            return RunAsync(cookie, results => RemoveKey(key, lockTicket, removeFlags, version));
        }

        internal static int LockObjAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr cookie)
        {
            return RunAsync(cookie, results =>
            {
                int status = LockObj(handle, key, lockTicket, IntPtr.Zero);
                results.LockTicket = status > 0 ? (uint)status : 0;
                return status;
            });
        }

        internal static int UnlockObjAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr cookie)
        {
            return RunAsync(cookie, results => UnlockObj(handle, key, lockTicket, IntPtr.Zero));
        }

        internal static int UpdateMetadataExtAsync(SosslibHandle handle, SydavanObjKey key, int lockTicket, bool unlock, IntPtr cookie, SydavanObjMetadata metadata, uint flags)
        {
            return RunAsync(cookie, results => UpdateMetadataExt(handle, key, lockTicket, unlock, IntPtr.Zero, metadata, flags));
        }

        internal static int InvokeAsync(SosslibHandle handle, IntPtr cookie, SydavanIndexList indexList, uint blockLength)
        {
            return RunAsync(cookie, results =>
            {
                uint bytesToRead = 0;
                int status = Invoke(handle, IntPtr.Zero, indexList, blockLength, ref bytesToRead);
                results.BytesRead = bytesToRead;
                return status;
            });
        }

        #endregion
    }
}

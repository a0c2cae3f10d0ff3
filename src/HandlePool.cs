/*
 * Keeps one process-wide pool of native state server handles, created on the first GetHandle or
 * GetHandleAsync call; each caller that takes a handle must hand it back with ReleaseHandle. Free
 * handles sit in a stack. inUseCount counts handles handed out plus slots reserved for opening a
 * new handle, bounded by poolSize, and waitingCount counts callers blocked on the semaphore. A
 * SpinLock guards the stack and both counters, while the semaphore starts at zero and is released
 * once for each waiter that a release or failure chooses to wake. A handle that is not ready when
 * taken or returned is closed and dropped, which frees its slot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sydavan.Client
{
    /// <summary>
    /// This class manages pre-allocated handles to StateServer.
    /// </summary>
    internal class HandlePool
    {
        // upper bound of DataAccessor.ConcurrentRequests (the number of pooled handles)
        internal const int MaxClientPoolSize = 1024;
        /// <summary>
        /// The single pool shared by all callers; it is assigned only inside CreatePool under the
        /// type lock.
        /// </summary>
        static HandlePool handlePoolInstance;
        /// <summary>
        /// Maximum number of handles out at once, taken from DataAccessor.ConcurrentRequests when
        /// the pool is built.
        /// </summary>
        int poolSize;
        /// <summary>
        /// Handles handed out plus slots reserved for a handle still being opened; the acquire
        /// paths never raise it past poolSize.
        /// </summary>
        int inUseCount;
        /// <summary>
        /// Callers that found neither a free handle nor a free slot and are about to wait; each is
        /// decremented either by a releaser before it signals or by the waiter itself when its wait
        /// throws.
        /// </summary>
        int waitingCount;
        HandleStack pool;
        /// <summary>
        /// Counts wake-up signals, not handles: each Release follows a waitingCount decrement made
        /// under the spin lock, and a woken caller retries from the top of its loop.
        /// </summary>
        SemaphoreSlim sema; // Tracks available handles.
        /// <summary>
        /// SpinLock is a mutable struct, so it is always entered and exited through this field; a
        /// copy in a local would be a separate lock.
        /// </summary>
        SpinLock spinLock;
        /// <summary>
        /// Every handle opened by this pool and not yet closed for being not ready; it has its own
        /// lock, separate from the spin lock.
        /// </summary>
        List<SosslibHandle> allHandles;

        /// <summary>
        /// Checks again under a lock on the type, so concurrent first callers build one pool and
        /// register callbacks once, for the same ID the pool then opens handles with.
        /// </summary>
        static void CreatePool()
        {
            lock ( typeof( HandlePool ) )
            {
                if ( handlePoolInstance == null )
                {
                    MAppDomainID appDomainID = new MAppDomainID();
                    CallbackManager.RegisterSydavanCallbacks( appDomainID );
                    handlePoolInstance = new HandlePool( appDomainID, DataAccessor.ConcurrentRequests );
                }
            }
        }

        private class HandleStack : Stack<SosslibHandle>
        {
            MAppDomainID poolId;

            public HandleStack( MAppDomainID poolId, int maxCapacity )
                : base( maxCapacity )
            {
                this.poolId = poolId;
            }
            public MAppDomainID GetPoolId()
            {
                return this.poolId;
            }
        }

        /// <summary>
        /// Opens no handles; they are opened lazily when a caller finds the stack empty and a slot
        /// free. UseLargeKeys runs before any handle of this pool is opened.
        /// </summary>
        HandlePool( MAppDomainID poolId, int poolSize )
        {
            Sosslib.UseLargeKeys();

            this.poolSize = poolSize;
            inUseCount = 0;
            waitingCount = 0;

            pool = new HandleStack( poolId, poolSize );
            sema = new SemaphoreSlim( 0 );
            spinLock = new SpinLock();
            allHandles = new List<SosslibHandle>( poolSize );
        }
        /// <summary>
        /// Closes the handles still idle in the stack, and disposes the semaphore only when no
        /// caller is waiting and no handle is out.
        /// </summary>
        ~HandlePool()
        {
            handlePoolInstance = null;
            if ( pool != null )
            {
                while ( pool.Count > 0 )
                {
                    Sosslib.Close( pool.Pop() );
                }

                pool = null;
            }
            if ( sema != null )
            {
                // Only free the semaphore if there are no outstanding
                //  handles and nothing is waiting for a handle.
                if ( Thread.VolatileRead( ref waitingCount ) == 0 &&
                     Thread.VolatileRead( ref inUseCount ) == 0 )
                {
                    sema.Dispose();
                    sema = null;
                }
            }
        }
        
        /// <summary>
        /// Loops until it either pops a free handle or reserves a slot; otherwise it registers as a
        /// waiter, blocks on the semaphore and retries. A reserved slot is then filled by opening a
        /// new handle. Every handle is checked for readiness before it is returned, and each
        /// failure path gives back the slot and wakes one waiter before throwing.
        /// </summary>
        SosslibHandle InternalGetHandle( CancellationToken cancellationToken )
        {
            SosslibHandle handle = null;

            bool lockTaken = false;
            while ( true )
            {
                try
                {
                    spinLock.Enter( ref lockTaken );

                    // A pooled handle is reused before any new one is opened.
                    if ( pool.Count > 0 )
                    {
                        ++inUseCount;
                        handle = pool.Pop();
                        break;
                    }
                    // Reserves a slot for a new handle; for example, with poolSize 4, two handles
                    // out and an empty stack, inUseCount becomes 3 and a handle is opened below.
                    if ( inUseCount < poolSize )
                    {
                        // Handles out, idle handles and this new one must together fit within
                        // poolSize, or the counters are inconsistent.
                        if ( inUseCount + 1 + pool.Count > poolSize )
                        {
                            throw new InvalidOperationException( DAStringResources.ASSERT_InvalidHandlePoolCounts );
                        }
                        ++inUseCount;
                        break;
                    }
                    // All slots are taken, so this caller is counted as a waiter before the lock
                    // is released, which lets a releaser see it and signal.
                    ++waitingCount;
                }
                finally
                {
                    if ( lockTaken )
                    {
                        // Passing true makes the exit a memory barrier, so the counter and stack
                        // changes are published to other threads.
                        spinLock.Exit( true );
                        lockTaken = false;
                    }
                }

                // A signal hands over no handle: the loop retries, and if another thread takes the
                // handle first, this caller counts itself as a waiter again.
                try
                {
                    // Try to get a handle until one is available.
                    sema.Wait( cancellationToken );
                }
#pragma warning disable 168, 0168
                catch ( Exception ex )
#pragma warning restore 168, 0168
                {
                    // The wait ended by cancellation or another exception, so no releaser consumed
                    // this caller's waiter count; it is removed here before rethrowing.
                    DecrementWaitingCount();

                    throw;
                }
            }

            // Still null only when a slot was reserved rather than a handle popped.
            if ( handle == null )
            {
                // Open a new handle.
                handle = Sosslib.OpenExt( pool.GetPoolId() );
                // Opening failed: the reserved slot is returned, and if a caller is waiting it is
                // woken to try the freed slot.
                if ( handle == null )
                {
                    bool release;
                    try
                    {
                        spinLock.Enter( ref lockTaken );

                        --inUseCount;
                        release = ( waitingCount > 0 );
                        if ( release )
                        {
                            --waitingCount;
                        }
                    }
                    finally
                    {
                        if ( lockTaken )
                        {
                            spinLock.Exit( true );
                            lockTaken = false;
                        }
                    }
                    
                    // The semaphore is signalled after the spin lock is released, so the woken
                    // caller does not spin against this thread.
                    if ( release )
                    {
                        sema.Release();
                    }
                    throw new LocalServiceUnavailableException();
                }

                // add open handle to the list.
                lock ( allHandles )
                {
                    allHandles.Add( handle );
                }
            }

            // Both reused and newly opened handles are checked here before being handed out.
            int ready = Sosslib.HandleReady( handle );
            // A handle that is not ready is closed instead of being pooled, its slot is freed, and
            // the caller gets an exception carrying the ready code.
            if ( ready != (int) HandleReadyResult.Ready )
            {
                // Mark handle as no longer usable.
                Sosslib.FlushReadData( handle );
                Sosslib.Close( handle );
                bool release;
                try
                {
                    spinLock.Enter( ref lockTaken );

                    --inUseCount;
                    release = ( waitingCount > 0 );
                    if ( release )
                    {
                        --waitingCount;
                    }
                }
                finally
                {
                    if ( lockTaken )
                    {
                        spinLock.Exit( true );
                        lockTaken = false;
                    }
                }

                // remove closed handle from the list.
                lock ( allHandles )
                {
                    allHandles.Remove( handle );
                }

                if ( release )
                {
                    sema.Release();
                }
                throw new InvalidOperationException( String.Format( 
                    DAStringResources.ERR_InvalidHandleAcquire,
                    ready ) );
            }

            return handle;
        }
        
        /// <summary>
        /// Follows the same counter and slot protocol as InternalGetHandle, but waits with
        /// WaitAsync, so no thread is blocked while a caller waits for a handle.
        /// </summary>
        async Task<SosslibHandle> InternalGetHandleAsync( CancellationToken cancellationToken )
        {
            SosslibHandle handle = null;

            bool lockTaken = false;
            while ( true )
            {
                try
                {
                    spinLock.Enter( ref lockTaken );

                    if ( pool.Count > 0 )
                    {
                        ++inUseCount;
                        handle = pool.Pop();
                        break;
                    }
                    if ( inUseCount < poolSize )
                    {
                        if ( inUseCount + 1 + pool.Count > poolSize )
                        {
                            throw new InvalidOperationException( DAStringResources.ASSERT_InvalidHandlePoolCounts );
                        }
                        ++inUseCount;
                        break;
                    }
                    ++waitingCount;
                }
                finally
                {
                    if ( lockTaken )
                    {
                        spinLock.Exit( true );
                        lockTaken = false;
                    }
                }

                try
                {
                    // Try to get a handle until one is available.
                    await sema.WaitAsync( cancellationToken );
                }
#pragma warning disable 168, 0168
                catch ( Exception ex )
#pragma warning restore 168, 0168
                {
                    // As in the synchronous path, a failed wait removes this caller's own waiter
                    // count before rethrowing.
                    DecrementWaitingCount();
                    throw;
                }
            }

            if ( handle == null )
            {
                // Open a new handle.
                handle = Sosslib.OpenExt( pool.GetPoolId() );
                if ( handle == null )
                {
                    bool release;
                    try
                    {
                        spinLock.Enter( ref lockTaken );

                        --inUseCount;
                        release = ( waitingCount > 0 );
                        if ( release )
                        {
                            --waitingCount;
                        }
                    }
                    finally
                    {
                        if ( lockTaken )
                        {
                            spinLock.Exit( true );
                            lockTaken = false;
                        }
                    }

                    if ( release )
                    {
                        sema.Release();
                    }
                    throw new LocalServiceUnavailableException();
                }

                // add open handle to the list.
                lock ( allHandles )
                {
                    allHandles.Add( handle );
                }
            }

            int ready = Sosslib.HandleReady( handle );
            if ( ready != (int) HandleReadyResult.Ready )
            {
                // Mark handle as no longer usable.
                Sosslib.FlushReadData( handle );
                Sosslib.Close( handle );
                bool release;
                try
                {
                    spinLock.Enter( ref lockTaken );

                    --inUseCount;
                    release = ( waitingCount > 0 );
                    if ( release )
                    {
                        --waitingCount;
                    }
                }
                finally
                {
                    if ( lockTaken )
                    {
                        spinLock.Exit( true );
                        lockTaken = false;
                    }
                }

                // remove closed handle from the list.
                lock ( allHandles )
                {
                    allHandles.Remove( handle );
                }

                if ( release )
                {
                    sema.Release();
                }
                throw new InvalidOperationException( String.Format(
                    DAStringResources.ERR_InvalidHandleAcquire,
                    ready ) );
            }

            return handle;
        }

        /// <summary>
        /// Used by both acquire paths when a wait on the semaphore throws.
        /// </summary>
        private void DecrementWaitingCount()
        {
            bool lockTaken = false;
            try
            {
                spinLock.Enter( ref lockTaken );

                --waitingCount;
            }
            finally
            {
                if ( lockTaken )
                {
                    spinLock.Exit();
                }
            }
        }

        /// <summary>
        /// A ready handle is pushed back and one waiter is woken; a handle that is not ready is
        /// closed, removed from allHandles, its slot freed and one waiter woken, and the method
        /// returns without throwing.
        /// </summary>
        void InternalReleaseHandle( SosslibHandle handle )
        {
            int ready = Sosslib.HandleReady( handle );
            
            if ( ready != (int) HandleReadyResult.Ready )
            {
                // Mark handle as no longer usable.
                Sosslib.FlushReadData( handle );
                Sosslib.Close( handle );
                
                bool lockTaken = false;
                bool release;
                try
                {
                    spinLock.Enter( ref lockTaken );

                    --inUseCount;
                    release = ( waitingCount > 0 );
                    if ( release )
                    {
                        --waitingCount;
                    }
                }
                finally
                {
                    if ( lockTaken )
                    {
                        spinLock.Exit( true );
                        lockTaken = false;
                    }
                }

                // remove closed handle from the list.
                lock ( allHandles )
                {
                    allHandles.Remove( handle );
                }

                if ( release )
                {
                    sema.Release();
                }
                // don't throw an exception from here, because we are processing completion
                // of IIS thread and this can crash IIS

                // Do not throw if we are aborting,
                //  since this only indicates that the STE state server is restarting.
                if ( ( Thread.CurrentThread.ThreadState & ThreadState.AbortRequested ) != 0 )
                {
                    return;
                }

                string.Format(
                    DAStringResources.ERR_InvalidHandleRelease,
                    ready );

                return;
            }


            bool releaseAfterPush;
            // Return handle to pool.
            int newUseCount;
            bool lockTakenForPush = false;
            try
            {
                spinLock.Enter( ref lockTakenForPush );

                // The push and the decrement happen in one critical section, so a woken caller
                // finds the handle already in the stack.
                pool.Push( handle );
                newUseCount = --inUseCount;
                releaseAfterPush = ( waitingCount > 0 );
                if ( releaseAfterPush )
                {
                    --waitingCount;
                }
            }
            finally
            {
                if ( lockTakenForPush )
                {
                    spinLock.Exit( true );
                    lockTakenForPush = false;
                }
            }
            
            if ( releaseAfterPush )
            {
                sema.Release();
            }

            // A negative count means a handle was released more times than it was acquired; the
            // check runs after the push and the wake-up, so the handle stays in the pool.
            if ( newUseCount < 0 )
            {
                throw new InvalidOperationException( DAStringResources.ASSERT_InUseHandlesNegative );
            }
        }

        internal static bool IsPoolCreated()
        {
            return ( handlePoolInstance != null );
        }

        /// <summary>
        /// Returns null while no pool exists.
        /// </summary>
        internal static MAppDomainID GetPoolID()
        {
            if ( handlePoolInstance == null )
            {
                return null;
            }
            return handlePoolInstance.pool.GetPoolId();
        }

        /// <summary>
        /// Creates the pool on first use; the null test outside the lock is only a fast path, since
        /// CreatePool tests again under its lock.
        /// </summary>
        internal static SosslibHandle GetHandle( CancellationToken cancellationToken = default( CancellationToken ) )
        {
            if ( handlePoolInstance == null )
            {
                CreatePool();
            }

            return handlePoolInstance.InternalGetHandle( cancellationToken );
        }
        internal static Task<SosslibHandle> GetHandleAsync( CancellationToken cancellationToken = default( CancellationToken ) )
        {
            if ( handlePoolInstance == null )
            {
                CreatePool();
            }

            return handlePoolInstance.InternalGetHandleAsync( cancellationToken );
        }

        // Frees a stateserver handle, reestablishing it in the pool.
        internal static void ReleaseHandle( SosslibHandle handle )
        {
            // The static is copied once so the test and the call see the same instance; when no
            // pool exists, nothing is done with the handle.
            HandlePool poolInstance = handlePoolInstance;
            if ( poolInstance != null )
            {
                poolInstance.InternalReleaseHandle( handle );
            }
        }

        /// <summary>
        /// Null when no pool exists; the value is read without the spin lock, so it is only a
        /// snapshot.
        /// </summary>
        internal static int? InUseCount
        {
            get
            {
                return handlePoolInstance?.inUseCount;
            }
        }
    }
}

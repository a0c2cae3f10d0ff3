using System;
using Sydavan.Client;
using Sydavan.Client.Util;
using Sydavan.Client.Resources;


namespace Sydavan.Client.HandleUtil 
{
    internal unsafe partial class HandlePool
    {

        /// <summary>
        /// The singleton instance of the Handle pool. 
        /// </summary>
        static HandlePool handlePoolInstance = null;
        
        // Current size of the handle pool, i.e. the number of cached handles that have been created.
        private int poolSize;

        // Counter indicating how many handles are currently in use.
        private int inUseCount; 

        // Pointer to a HandleStack that will allow the pool to cache handles that are not currently used.
        HandleStack *pool;
        
        /// <summary>
        /// Creates the singleton handle pool under a type lock; the null check inside the lock
        /// keeps two racing callers from both creating it.
        /// </summary>
        private static void CreatePool()
        {
            lock (typeof(HandlePool))
            {
                try
                {
                    if (handlePoolInstance == null)
                    {
                        // The callbacks are registered before the pool exists and only once,
                        // because this line runs only while the instance is still null.
                        CallbackManager.RegisterSydavanCallbacks();
                        // The pool is sized from DataAccessor.ConcurrentRequests as read at first
                        // use.
                        handlePoolInstance = new HandlePool(DataAccessor.ConcurrentRequests);

                    }
                }
                catch (Exception)
                {
                    // Rethrowing leaves the instance null, so the next GetHandle call tries to
                    // create the pool again.
                    throw;
                }
            }
        }

        /// <summary>
        /// Predicate to determine if the pool has been created, i.e. there is a valid pool singleton. 
        /// </summary>
        internal static bool IsPoolCreated()
        {
            return handlePoolInstance != null;
        }

        
        /// <summary>
        /// Creates the pool lazily on first use; the unlocked null check is repeated inside
        /// CreatePool under the lock.
        /// </summary>
        internal static void GetHandle(HandleWrapper* handleWrapper)
        {
            if (handlePoolInstance == null)
            {
                CreatePool();
            }

            handlePoolInstance.InternalGetHandle(handleWrapper);
        }

        /// <summary>
        /// This does not create the pool; it must only be called after GetHandle has created it, or
        /// it throws NullReferenceException.
        /// </summary>
        internal static void ReleaseHandle(HandleWrapper* handle)
        {
            handlePoolInstance.InternalReleaseHandle(handle);
        }
    }
} 

using System;
using System.Collections.Generic;
using System.Configuration;

namespace Sydavan.Client
{
    /// <summary>
    /// This is the client-side cache for remote data objects.  It is a singleton;
    /// an instance of this class can be gotten via ClientCache.Instance.
    /// The StateServerKey object is used as the cache entry key.
    /// </summary>
    /// <remarks>
    /// A CacheEntry consists of the object being cached (the deserialized 
    /// object), a version number, and the object's size.  The cache is split 
    /// into partitions selected by the key's hash code.  Each partition keeps 
    /// track of its usage and manages its own LRU list, removing the least 
    /// recently used entries to fit within its share of the maximum cache size.
    /// </remarks>
    internal class ClientCache
    {

        #region Cache implementation

        /// <summary>
        /// Every call to Add goes through here, so the partitions get their size limits before the
        /// first entry is stored.
        /// </summary>
        internal void Add(StateServerKey key, object cachedObject, uint objectVersion, uint objectSize)
        {            
            // Ensure we've read the MaxCacheSize value before we try looking 
            // up our local partition.  Reading/setting the MaxCacheSize 
            // property populates the partitionTable.
            UInt64 maxCacheSize = MaxCacheSize;

            // The hash is unsigned and widened to long before the modulo, so the remainder is
            // never negative.
            int partitionNum = (int)((long)key.GetHashCodeAlt() % partitionList.Count);
            partitionList[partitionNum].Add(ref key, cachedObject, objectVersion, objectSize);
        }

        /// <summary>
        /// Uses the same partition selection as Add, so a key is always looked for in the partition
        /// that stored it.
        /// </summary>
        internal void Remove(StateServerKey key)
        {
            int partitionNum = (int)((long)key.GetHashCodeAlt() % partitionList.Count);
            partitionList[partitionNum].Remove(ref key);
        }

        internal CacheEntry this[StateServerKey key]
        {
            get
            {
                int partitionNum = (int)((long)key.GetHashCodeAlt() % partitionList.Count);
                return partitionList[partitionNum][key];
            }
        }
        #endregion

        #region  Max cache size accessor
        internal UInt64 MaxCacheSize
        {
            set 
            {
                // Each partition gets an equal share of the total, rounded down; for example
                // 102400000 bytes over 50 partitions gives 2048000 bytes each. Setting a smaller
                // value evicts entries at once.
                UInt64 newMaxPartitionSize = value / (UInt64)partitionList.Count;

                for (int i = 0; i < partitionList.Count; i++)
                {
                    partitionList[i].MaxPartitionSize = newMaxPartitionSize;
                }

                _maxCacheSize = value; 
            }

            get
            {
                // Double-checked lock: the unlocked read avoids taking the lock once the size is
                // known, and the second check inside the lock stops two threads from both querying
                // sosslib.
                if (_maxCacheSize == UNKNOWN_MAX_CACHE_SIZE)
                {
                    lock (this)
                    {
                        if (_maxCacheSize != UNKNOWN_MAX_CACHE_SIZE)
                        {
                            return _maxCacheSize;
                        }
                        using (StateServerHandle handle = new StateServerHandle())
                        {
                            int getMaxClientCacheSzRet = Sosslib.GetMaxClientCacheSz(handle);
                            if (getMaxClientCacheSzRet < 0)
                            {
                                // If we get back this specific error code, that means that
                                // our Sosstest.ini file doesn't contain a
                                // MaxClientCacheSize value.  That's not really
                                // an error, so assume the same value used by the CORBA
                                // agent which is 100MB.
                                if (getMaxClientCacheSzRet == SSERR_NO_MAX_CACHE)
                                {
                                    // SSERR_NO_MAX_CACHE means no size is configured;
                                    // DEFAULT_MAX_CACHE_SIZE of 102400000 bytes is 100000 KB.
                                    MaxCacheSize = DEFAULT_MAX_CACHE_SIZE;
                                }
                                else
                                {
                                    throw new StateServerException("initialize cache", getMaxClientCacheSzRet, null);
                                }
                            }
                            else
                            {
                                // sosslib returns max cache size in kilobytes
                                MaxCacheSize = ((UInt64)getMaxClientCacheSzRet) * 1024;
                            }
                        }
                    }
                }
                return _maxCacheSize;
            }
        }
        #endregion
        /// <summary>
        /// UInt64.MaxValue marks "not yet read from sosslib", so a configured size can never equal
        /// it.
        /// </summary>
        internal const UInt64 UNKNOWN_MAX_CACHE_SIZE = UInt64.MaxValue;
        
        private const int DEFAULT_PARTITION_COUNT = 1;
        private const int MAX_PARTITION_COUNT = 1000;

        internal const int SSERR_NO_MAX_CACHE = -104;
        private const UInt64 DEFAULT_MAX_CACHE_SIZE = 102400000;

        private List<ClientCachePartition> partitionList;
        private UInt64 _maxCacheSize;

        private int GetPartitionCount()
        {
            int partitionCount = DEFAULT_PARTITION_COUNT;

            try
            {
                var partitionCountAppSetting = 
                    ConfigurationManager.AppSettings["sydavan_ClientCachePartitionCount"];
                if (partitionCountAppSetting != null)
                {
                    if (partitionCountAppSetting.ToLower().Trim().Equals("auto"))
                    {
                        // "auto" gives 50 partitions per processor, so 8 processors give 400; this
                        // value is not checked against MAX_PARTITION_COUNT.
                        partitionCount = Environment.ProcessorCount * 50;
                    }
                    else
                    {
                        partitionCount = int.Parse(partitionCountAppSetting);

                        // Values outside 1 to 1000 are rejected; the exception is wrapped in a
                        // FormatException by the catch below, as are parse errors.
                        if (partitionCount < DEFAULT_PARTITION_COUNT || 
                            partitionCount > MAX_PARTITION_COUNT)
                        {
                            partitionCount = DEFAULT_PARTITION_COUNT;

                            throw new ArgumentOutOfRangeException(
                                    "sydavan_ClientCachePartitionCount", // paramName
                                    "The sydavan_ClientCachePartitionCount application setting"
                                    + " must be set to either 'auto' or an integer between"
                                    + " 1 and 1000");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new FormatException("Error parsing sydavan_ClientCachePartitionCount configuration setting.", e);
            }

            return partitionCount;
        }

        // Implemented as a singleton, can construct only from within the class.
        private ClientCache()
        {
            int partitionCount = GetPartitionCount();

            partitionList = new List<ClientCachePartition>(partitionCount);

            for (int i = 0; i < partitionCount; i++)
            {
                partitionList.Add(new ClientCachePartition());
            }

            // The size is read lazily on first use of MaxCacheSize, so building the singleton
            // makes no sosslib call.
            _maxCacheSize = UNKNOWN_MAX_CACHE_SIZE;            
        }

        /// <summary>
        /// Provides access to the ClientCache, a system-wide singleton.
        /// </summary>
        internal static readonly ClientCache Instance = new ClientCache();
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sydavan.Client
{
    /// <summary>
    /// One slice of the client cache: a dictionary for lookup plus a doubly linked list ordered
    /// from most recently used (head) to least recently used (tail), with all access under
    /// lock(this).
    /// </summary>
    class ClientCachePartition
    {
        #region Internal methods and members
        internal ClientCachePartition()
        {
            keyToCacheEntryMap = new Dictionary<StateServerKey, CacheEntry>(1024);
            lruHead = lruTail = null;
            currentPartitionSize = 0;

            // No limit until ClientCache sets MaxCacheSize, which assigns each partition its
            // share.
            _maxPartitionSize = UInt64.MaxValue;
        }

        internal void Add(ref StateServerKey key, object cachedObject, UInt32 objectVersion, UInt32 objectSize)
        {
            // An object equal to or larger than the whole partition budget is not cached, because
            // storing it would evict every other entry; a cached copy of the key is dropped, as it
            // is older than this one.
            if (objectSize >= MaxPartitionSize)
            {
                Remove(ref key);
                return;
            }

            // According to MSDN, Dictionary(of Key, Value).Item = Add(k,v) if k 
            // doesn't exist and k,v is added.  Item = v if k exists and we replace 
            // v.  However, if k,v is removed via this[key] = null, we will get 
            // an exception.  Therefore, we will have to use our own inner class
            // here.

            lock (this)
            {
                // This lookup moves an existing entry to the head of the LRU list, so the
                // replacement below keeps that most-recently-used position.
                CacheEntry value = this[key];
                if (value == null)
                {
                    Add(new CacheEntry(key, cachedObject, objectVersion, objectSize));
                }
                else
                {
                    // If we are replacing a cached object with a newer version, 
                    // we must replace the cache entry by removing a hashtable 
                    // member and then adding another one.  We do not need to 
                    // do any LRU list changes because the lookup above already
                    // moved the item to its MRU location.
                    //
                    // Version values should look something like this:
                    //      newVersion          oldVersion              result
                    //      ----------          ----------              ------
                    //      10                  5                       REPLACE
                    //      Int32.Max + 5       5                       REPLACE
                    //      5                   10                      no change
                    //      5                   Int32.Max + 6           no change
                    //      5                   Int32.Max + 7           REPLACE
                    // 
                    if ((value.ObjectVersion < objectVersion) ||
                        (value.ObjectVersion - objectVersion > 2147483648u))
                    {
                        Replace(value, new CacheEntry(key, cachedObject, objectVersion, objectSize));
                    }
                }

                // Entries are evicted from the LRU tail until the partition fits, which may
                // include the entry just added.
                while (lruTail != null && currentPartitionSize > MaxPartitionSize) 
                {
                    Remove(lruTail);
                }
            }
        }

        /// <summary>
        /// Removing a key that is absent does nothing.
        /// </summary>
        internal void Remove(ref StateServerKey key)
        {
            lock (this)
            {
                CacheEntry value = this[key];
                if (value != null)
                {
                    Remove(value);
                }
            }
        }

        internal CacheEntry this[StateServerKey key]
        {
            get
            {
                lock (this)
                {
                    CacheEntry value;
                    if (!keyToCacheEntryMap.TryGetValue(key, out value))
                    {
                        return null;
                    }
                    // Any read through the indexer, including lookups inside Add and Remove,
                    // counts as a use and moves the entry to the MRU position.
                    if (value != lruHead) 
                    {
                        // Move the entry to the head of the LRU list.

                        if (lruTail == value)
                        {
                            lruTail = value.lruPrevious;
                        }

                        if (null != value.lruPrevious)
                        {
                            value.lruPrevious.lruNext = value.lruNext;
                        }

                        if (null != value.lruNext)
                        {
                            value.lruNext.lruPrevious = value.lruPrevious;
                        } 

                        value.lruNext = lruHead;
                        value.lruPrevious = null;
                        // lruHead cannot be null here, because value came from a non-empty map and
                        // is not the head.
                        lruHead.lruPrevious = value;
                        lruHead = value;
                    }
                    return value;
                }
            }
        }
        #endregion

        #region ClientCache private helper methods and members
        /// <summary>
        /// Helper method to add an object to the cache.  Will add the object
        /// even if the object will make the cache grow too big, or if it is 
        /// too big for the cache.
        /// </summary>
        /// <param name="cacheEntry">Cache entry to add.</param>
        private void Add(CacheEntry cacheEntry)
        {
            // Locks are re-entrant, so the nested lock(this) calls from the public methods do not
            // deadlock.
            lock (this)
            {
                // If we are trying to add an entry that is already in the cache,
                // consolidate the processing in "Replace".
                CacheEntry oldCacheEntry = this[cacheEntry.CacheKey];
                if (oldCacheEntry == null) 
                {
                    // Insert into Hashtable
                    keyToCacheEntryMap.Add(cacheEntry.CacheKey, cacheEntry);

                    // Insert at head of LRU list (it is the most recently used item).
                    if (lruHead != null)
                    {
                        lruHead.lruPrevious = cacheEntry;
                    }
                    cacheEntry.lruNext = lruHead;
                    cacheEntry.lruPrevious = null;
                    lruHead = cacheEntry;

                    if (lruTail == null)
                    {
                        lruTail = cacheEntry;
                    }
                    
                    // Recalculate the cache size
                    currentPartitionSize += cacheEntry.ObjectSize;
                }
                else
                {
                    Replace(oldCacheEntry, cacheEntry);
                }
            }
        }

        /// <summary>
        /// The caller must pass an entry that is currently linked into this partition's list, since
        /// the links are followed without null checks.
        /// </summary>
        private void Remove(CacheEntry cacheEntry)
        {
            lock (this)
            {
                // Remove is only called from within the lock on "this", so
                // we're guaranteed that the map will always have a key to 
                // remove.  Therefore, we don't bother checking to see if the 
                // map contains the key within the lock.  
                keyToCacheEntryMap.Remove(cacheEntry.CacheKey);

                // Delete from the LRU list.  Relatively fast because of the 
                // doubly-linked list - no iteration necessary.
                if (lruHead == cacheEntry)
                {
                    lruHead = cacheEntry.lruNext;
                }
                else
                {
                    // An entry that is not the head always has a previous entry, and one that is
                    // not the tail always has a next entry; the null-free accesses below depend on
                    // that.
                    cacheEntry.lruPrevious.lruNext = cacheEntry.lruNext;
                }

                if (lruTail == cacheEntry)
                {
                    lruTail = cacheEntry.lruPrevious;
                }
                else
                {
                    cacheEntry.lruNext.lruPrevious = cacheEntry.lruPrevious;
                }
                // Recalculate the cache size
                currentPartitionSize -= cacheEntry.ObjectSize;
                // The removed entry's links are cleared so it no longer refers to live entries.
                cacheEntry.lruNext = null;
                cacheEntry.lruPrevious = null;
            }
        }

        /// <summary>
        /// Replace the oldCacheEntry with the newCacheEntry, while maintaining
        /// the LRU list.  Note that we keep the oldCacheEntry's position in the LRU
        /// list.
        /// </summary>
        /// <param name="oldCacheEntry">Old cache entry.</param>
        /// <param name="newCacheEntry">New cache entry.</param>
        private void Replace(CacheEntry oldCacheEntry, CacheEntry newCacheEntry)
        {
            lock (this)
            {
                if (oldCacheEntry == newCacheEntry)
                {
                    return;
                }

                if (oldCacheEntry == null)
                {
                    throw new ArgumentNullException("oldCacheEntry");
                }
                if (newCacheEntry == null)
                {
                    throw new ArgumentNullException("newCacheEntry");
                }

                // Replace in LRU list, but keep the same LRU list position.
                if (lruHead == oldCacheEntry)
                {
                    lruHead = newCacheEntry;
                    newCacheEntry.lruPrevious = null;
                }
                else
                {
                    // The neighbours are relinked before the new entry copies oldCacheEntry's
                    // links below, so it takes over exactly the same position in the list.
                    oldCacheEntry.lruPrevious.lruNext = newCacheEntry;
                }
                if (lruTail == oldCacheEntry)
                {
                    lruTail = newCacheEntry;
                    newCacheEntry.lruNext = null;
                }
                else
                {
                    oldCacheEntry.lruNext.lruPrevious = newCacheEntry;
                }
                newCacheEntry.lruNext = oldCacheEntry.lruNext;
                newCacheEntry.lruPrevious = oldCacheEntry.lruPrevious;

                // Recalculate cache size
                currentPartitionSize -= oldCacheEntry.ObjectSize;
                // With unsigned arithmetic the old size is subtracted before the new one is added;
                // this stays correct only because the old size is already included in the total.
                currentPartitionSize += newCacheEntry.ObjectSize;

                // Replace the cache entry in the cache Hashtable
                keyToCacheEntryMap[newCacheEntry.CacheKey] = newCacheEntry;

                oldCacheEntry.lruNext = null;
                oldCacheEntry.lruPrevious = null;
            }
        }

        private Dictionary<StateServerKey, CacheEntry> keyToCacheEntryMap;

        /// <summary>
        /// Head (index 0) of LRU list.  lruHead is MRU.
        /// </summary>
        CacheEntry lruHead;
        /// <summary>
        /// Tail (index size-1) of LRU list.  lruTail is LRU.
        /// </summary>
        CacheEntry lruTail;

        /// <summary>
        /// The current cache size, which is updated when cache entries are added or removed with the object size.
        /// </summary>
        UInt64 currentPartitionSize;

        UInt64 _maxPartitionSize;
        internal UInt64 MaxPartitionSize 
        {
            set
            {
                lock (this)
                {
                    _maxPartitionSize = value;
                    // Lowering the limit evicts from the LRU end at once instead of waiting for
                    // the next Add.
                    while (lruTail != null && currentPartitionSize > MaxPartitionSize) 
                    {
                        Remove(lruTail);
                    }
                }
            }
            get
            {
                return _maxPartitionSize;
            }
        }

        /// <summary>
        /// Compiled and called only when the VALIDATE_CACHE symbol is defined; otherwise calls to
        /// it are removed.
        /// </summary>
        [Conditional("VALIDATE_CACHE")]
        private void ValidateCache() 
        {
            lock (this)
            {
                if (keyToCacheEntryMap.Count == 0)  // Hashtable empty
                {
                    return;
                }

                // Traverse the list forwards
                long forwardCount = keyToCacheEntryMap.Count;

                int itemCount = 0;
                UInt32 forwardTotalSize = 0;

                for (CacheEntry entry = lruHead;
                    entry != null;
                    entry = entry.lruNext)
                {
                    itemCount += 1;
                    forwardTotalSize += entry.ObjectSize;
                }

                // Traverse the list backwards
                itemCount = 0;
                forwardTotalSize = 0;

                for (CacheEntry entry = lruTail;
                    entry != null;
                    entry = entry.lruPrevious) 
                {
                    itemCount += 1;
                    forwardTotalSize += entry.ObjectSize;
                }
            }
        }

        [Conditional("VALIDATE_CACHE")]
        private void InternalAssert(bool test, string message)
        {
            if (!test) 
            {
                throw new InvalidOperationException("** Internal Error ** " + message);
            }
        }
        #endregion
    }

    /// <summary>
    /// This is an internal class used only as values in the ClientCachePartition class.
    /// </summary>
    internal class CacheEntry
    {
        /// <summary>
        /// The list links belong to the partition that holds the entry and are changed only under
        /// that partition's lock.
        /// </summary>
        internal CacheEntry lruNext;
        internal CacheEntry lruPrevious;

        internal CacheEntry(StateServerKey key, object cachedObject, uint objectVersion, uint objectSize)
        {
            _cacheKey = key;
            _cachedObject = cachedObject;
            _objectVersion = objectVersion;
            _objectSize = objectSize;
        }
        #region CacheEntry Accessors
        // CacheKey accessor.
        internal StateServerKey CacheKey
        {
            get { return _cacheKey; }
        }
        // CachedObject accessor.
        internal object CachedObject
        {
            get { return _cachedObject; }
        }
        // ObjectVersion accessor.
        internal uint ObjectVersion
        {
            get { return _objectVersion; }
        }
        // ObjectSize accessor.
        internal uint ObjectSize
        {
            get { return _objectSize; }
        }
        #endregion
        private StateServerKey _cacheKey;
        private object _cachedObject;
        private uint _objectVersion;
        private uint _objectSize;
    }
}

// Stand-in for the state server's object store (see README: stubs/): objects by key with their
// bytes, versions, locks, timeouts, index values, parents and settings, kept in this process.
// A timer expires objects and locks, offering each expiry first to the event callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Sydavan.Client
{
    internal static partial class Sosslib
    {
        private const int OBJ_EXISTS = (int)StatusCodes.OBJ_EXISTS;
        private const int OBJ_NOT_FOUND = (int)StatusCodes.OBJ_NOT_FOUND;
        private const int OBJ_LOCKED = (int)StatusCodes.OBJ_LOCKED;
        private const int VERSION_MISMATCH = (int)StatusCodes.VERSION_MISMATCH;
        private const int NOT_IMPLEMENTED = (int)StatusCodes.NOT_IMPLEMENTED;
        private const int OBJ_READING = (int)StatusCodes.OBJ_READING;
        private const uint SecondsFlag = 0x80000000;
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(30);
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly object store = new object();
        private static readonly Dictionary<string, StoredObject> objects = new Dictionary<string, StoredObject>();
        private static readonly HashSet<uint> eventApps = new HashSet<uint>();
        private static readonly Dictionary<string, bool> pollLoads = new Dictionary<string, bool>();
        private static int lastLockTicket = 1000;
        private static Timer timer;

        private sealed class StoredObject
        {
            internal SydavanObjKey Key;
            internal byte[] Data;
            internal int Version;
            internal int LockTicket;
            internal DateTime LockExpires;
            internal uint TimeoutSeconds;
            internal byte AbsoluteTimeout;
            internal DateTime Expires = DateTime.MaxValue;
            internal bool AllowLru = true;
            internal bool AllowRepl;
            internal bool AllowRemote;
            internal byte BackstoreMode;
            internal uint BackstoreTimeout;
            internal DateTime NextBackstoreEvent = DateTime.MaxValue;
            internal byte CoherencyPolicy;
            internal uint CoherencyTimeout;
            internal SydavanObjKey[] Parents = new SydavanObjKey[0];
            internal SydavanObjMetadata Indexes = new SydavanObjMetadata();
            internal string KeyString;
            internal uint CreateTime;
            internal uint UpdateTime;
            internal uint Reads;
            internal uint Updates;

            internal bool IsLockedAgainst(int lockTicket)
            {
                return LockTicket != 0 && LockTicket != lockTicket;
            }

            internal void RestartTimeout()
            {
                Expires = TimeoutSeconds == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(TimeoutSeconds);
            }

            /// <summary>
            /// A sliding timeout restarts on every access, a reset-on-update one on writes only,
            /// an absolute one never.
            /// </summary>
            internal void Touch(bool isWrite)
            {
                if (AbsoluteTimeout == (byte)TimeoutType.Sliding || (isWrite && AbsoluteTimeout == (byte)TimeoutType.ResetOnUpdate))
                    RestartTimeout();
            }
        }

        private static string Id(SydavanObjKey key)
        {
            return Convert.ToBase64String(key.GetKeyBytes());
        }

        private static StoredObject Find(SydavanObjKey key)
        {
            StoredObject o;
            return objects.TryGetValue(Id(key), out o) ? o : null;
        }

        /// <summary>
        /// Finds the object of a call made under a lock ticket: the status to answer when it is
        /// missing or another holder has it locked, 0 otherwise.
        /// </summary>
        private static int Locate(SydavanObjKey key, int lockTicket, out StoredObject o)
        {
            o = Find(key);
            if (o == null)
                return OBJ_NOT_FOUND;
            return o.IsLockedAgainst(lockTicket) ? OBJ_LOCKED : 0;
        }

        private static uint Now()
        {
            return (uint)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        /// <summary>
        /// The seconds flag marks a timeout in seconds; a timeout without it is in minutes.
        /// </summary>
        internal static uint EncodeTimeoutSeconds(uint seconds)
        {
            return seconds | SecondsFlag;
        }

        private static uint DecodeTimeout(uint timeout)
        {
            return (timeout & SecondsFlag) != 0 ? timeout & ~SecondsFlag : timeout * 60;
        }

        #region Put

        internal static int PutObjExtOpt(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context, ExtendedData extendedData, uint putFlags, SosslibObjParams objParams, SydavanObjMetadata metadata, out uint resultFlags, ref int objectVersion)
        {
            return Put(key, lockTicket, extendedData.Data, extendedData.KeyString, putFlags, objParams, metadata, objectVersion, out resultFlags, out objectVersion);
        }

        internal static int PutObjExtOpt(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context, byte[] bytes, uint offset, uint count, uint putFlags, SosslibObjParams objParams, SydavanObjMetadata metadata, out uint resultFlags, out int objectVersion)
        {
            byte[] data = new byte[count];
            if (count > 0)
                Array.Copy(bytes, offset, data, 0, count);
            return Put(key, lockTicket, data, null, putFlags, objParams, metadata, 0, out resultFlags, out objectVersion);
        }

        /// <summary>
        /// Put flags: 1 must not exist, 2 must exist, 4 lock on create, 8 update under the lock,
        /// 16 unlock after the update, 0x20 update only an existing object of the same version,
        /// 0x200 take the timeout of an existing object from the parameters.
        /// Answers the lock ticket for a create that locks, 1 otherwise; result flag 1 means created.
        /// </summary>
        private static int Put(SydavanObjKey key, int lockTicket, byte[] data, string keyString, uint putFlags, SosslibObjParams objParams, SydavanObjMetadata metadata, int version, out uint resultFlags, out int objectVersion)
        {
            resultFlags = 0;
            objectVersion = 0;
            lock (store)
            {
                StoredObject o = Find(key);
                if (o == null)
                {
                    if ((putFlags & (uint)(PutOptions.ObjectMustExist | PutOptions.UpdateIfSameVersion)) != 0)
                        return OBJ_NOT_FOUND;
                    o = new StoredObject { Key = new SydavanObjKey(key), KeyString = keyString, CreateTime = Now() };
                    SetParams(o, objParams);
                    o.RestartTimeout();
                    objects[Id(key)] = o;
                    resultFlags = 1;
                }
                else
                {
                    if ((putFlags & (uint)PutOptions.ObjectMustNotExist) != 0)
                        return OBJ_EXISTS;
                    if (o.IsLockedAgainst(lockTicket) || ((putFlags & 8u) != 0 && o.LockTicket != lockTicket))
                        return OBJ_LOCKED;
                    if ((putFlags & (uint)PutOptions.UpdateIfSameVersion) != 0 && version != o.Version)
                        return VERSION_MISMATCH;
                    if ((putFlags & (uint)PutOptions.UpdateObjectTimeout) != 0 && objParams != null)
                    {
                        o.TimeoutSeconds = DecodeTimeout(objParams.timeout);
                        o.RestartTimeout();
                    }
                    o.Updates++;
                    if ((putFlags & 16u) != 0)
                        o.LockTicket = 0;
                }
                o.Data = data;
                o.Version++;
                o.UpdateTime = Now();
                o.Touch(true);
                if (metadata != null)
                    SetIndexes(o, metadata);
                objectVersion = o.Version;
                if (resultFlags == 1 && (putFlags & 4u) != 0)
                    return Lock(o);
                return OK;
            }
        }

        private static void SetParams(StoredObject o, SosslibObjParams objParams)
        {
            if (objParams == null)
                return;
            o.TimeoutSeconds = DecodeTimeout(objParams.timeout);
            o.AbsoluteTimeout = objParams.absolute_timeout;
            o.AllowLru = objParams.allow_lru;
            o.AllowRepl = objParams.allow_repl;
            o.Parents = new SydavanObjKey[objParams.num_parents];
            for (int i = 0; i < o.Parents.Length; i++)
                o.Parents[i] = new SydavanObjKey(objParams.parent_list[i]);
            SosslibObjParamsExt ext = objParams as SosslibObjParamsExt;
            if (ext != null && ext.params_ver >= 2)
            {
                o.BackstoreMode = ext.backstore_mode;
                o.BackstoreTimeout = ext.backstore_timeout;
                o.CoherencyPolicy = ext.coherency_policy;
                o.CoherencyTimeout = ext.coherency_timeout;
                o.AllowRemote = ext.allow_remote;
                if (o.BackstoreMode != (byte)BackingStoreAsyncPolicy.None)
                    o.NextBackstoreEvent = DateTime.UtcNow.AddSeconds(o.BackstoreTimeout);
            }
        }

        private static void SetIndexes(StoredObject o, SydavanObjMetadata metadata)
        {
            for (int i = 0; i < o.Indexes.index_spec.Length; i++)
            {
                o.Indexes.index_spec[i].index = metadata.index_spec[i].index;
                o.Indexes.index_spec[i].flags = metadata.index_spec[i].flags;
                o.Indexes.index_spec[i].value.CopyFrom(metadata.index_spec[i].value.GetBytes());
            }
        }

        #endregion

        #region Read

        internal static int ReadObj(SosslibHandle handle, SydavanObjKey key, IntPtr context, ref uint bytesToRead)
        {
            ReadThrough(key, false, false);
            lock (store)
            {
                StoredObject o = Find(key);
                if (o == null)
                    return OBJ_NOT_FOUND;
                bytesToRead = Read(handle, o);
                return OK;
            }
        }

        internal static int ReadAndLockObj(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context, ref uint bytesToRead)
        {
            ReadThrough(key, false, false);
            lock (store)
            {
                StoredObject o;
                int status = Locate(key, lockTicket, out o);
                if (status != 0)
                    return status;
                bytesToRead = Read(handle, o);
                return Lock(o);
            }
        }

        /// <summary>
        /// Read-through ahead of a read in an app with read-through on: a missing object, or any
        /// with force, is first offered LoadFromBackingStore. With poll, a missing object's load
        /// runs on the thread pool: the reads answer OBJ_READING until it is done, then the next
        /// one answers from the store. One load runs at a time per key; a plain read during it
        /// (a handler reading its own key) answers from the store. Returns 0 when the read goes on.
        /// </summary>
        private static int ReadThrough(SydavanObjKey key, bool force, bool poll)
        {
            string id = Id(key);
            lock (store)
            {
                if (!IsReadThrough(key.app_id))
                    return 0;
                bool inProgress;
                if (pollLoads.TryGetValue(id, out inProgress) && (poll || inProgress))
                {
                    if (!inProgress)
                        pollLoads.Remove(id);
                    return poll && inProgress ? OBJ_READING : 0;
                }
                bool exists = objects.ContainsKey(id);
                if (exists && !force)
                    return 0;
                if (poll && !exists)
                {
                    SydavanObjKey loadKey = new SydavanObjKey(key);
                    pollLoads[id] = true;
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        Offer(loadKey, StateServerEventCode.LoadFromBackingStore);
                        lock (store)
                            pollLoads[id] = false;
                    });
                    return OBJ_READING;
                }
                pollLoads[id] = true;
            }
            try
            {
                Offer(key, StateServerEventCode.LoadFromBackingStore);
            }
            finally
            {
                lock (store)
                    pollLoads.Remove(id);
            }
            return 0;
        }

        private static uint Read(SosslibHandle handle, StoredObject o)
        {
            o.Reads++;
            o.Touch(false);
            return SetPending(handle, (byte[])o.Data.Clone());
        }

        /// <summary>
        /// Read flags: 1 lock, 2 poll read-through, 16 remote store only, 32 force read-through.
        /// When the caller's version is still current no bytes are sent.
        /// </summary>
        internal static int ReadObjExtOpt(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context, ref uint bytesToRead, int versionIsValid, ref int objectVersion, uint readFlags, ref uint resultFlags)
        {
            resultFlags = 0;
            if ((readFlags & 16u) != 0)
                return RemoteOnlyRead(key.app_id);
            int loadStatus = ReadThrough(key, (readFlags & 32u) != 0, (readFlags & 2u) != 0);
            if (loadStatus != 0)
                return loadStatus;
            lock (store)
            {
                StoredObject o = Find(key);
                if (o == null)
                    return OBJ_NOT_FOUND;
                if ((readFlags & 1u) != 0 && o.IsLockedAgainst(lockTicket))
                    return OBJ_LOCKED;
                if (versionIsValid != 0 && objectVersion == o.Version)
                {
                    o.Reads++;
                    o.Touch(false);
                    bytesToRead = 0;
                }
                else
                {
                    bytesToRead = Read(handle, o);
                }
                objectVersion = o.Version;
                return (readFlags & 1u) != 0 ? Lock(o) : OK;
            }
        }

        internal static int ReadMetadataExt(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context, ref uint metadataSize, uint readFlags, ref uint resultFlags)
        {
            resultFlags = 0;
            if ((readFlags & 16u) != 0)
                return RemoteOnlyRead(key.app_id);
            lock (store)
            {
                StoredObject o = Find(key);
                if (o == null)
                    return OBJ_NOT_FOUND;
                if ((readFlags & 1u) != 0 && o.IsLockedAgainst(lockTicket))
                    return OBJ_LOCKED;
                metadataSize = SetPending(handle, GetMetadata(o));
                return (readFlags & 1u) != 0 ? Lock(o) : OK;
            }
        }

        private static byte[] GetMetadata(StoredObject o)
        {
            SydavanObjMetadata metadata = new SydavanObjMetadata();
            metadata.timeout = o.TimeoutSeconds;
            metadata.timeout_granularity = (byte)TimeoutGranularity.Second;
            metadata.size = (uint)o.Data.Length;
            metadata.allow_lru = o.AllowLru;
            metadata.allow_repl = o.AllowRepl;
            metadata.allow_remote = o.AllowRemote;
            metadata.absolute_timeout = o.AbsoluteTimeout;
            metadata.backstore_mode = o.BackstoreMode;
            metadata.backstore_timeout = o.BackstoreTimeout;
            metadata.coherency_policy = o.CoherencyPolicy;
            metadata.coherency_timeout = o.CoherencyTimeout;
            metadata.create_tm = o.CreateTime;
            metadata.update_tm = o.UpdateTime;
            metadata.param0 = o.Reads;
            metadata.param1 = o.Updates;
            metadata.num_parents = (ushort)o.Parents.Length;
            for (int i = 0; i < o.Parents.Length; i++)
                metadata.parent_list[i] = o.Parents[i];
            metadata.index_spec = o.Indexes.index_spec;
            return metadata.GetBytes(new SydavanObjKey[0]);
        }

        #endregion

        #region Locks and metadata

        private static int Lock(StoredObject o)
        {
            if (o.LockTicket == 0)
                o.LockTicket = Interlocked.Increment(ref lastLockTicket);
            o.LockExpires = DateTime.UtcNow + LockTimeout;
            return o.LockTicket;
        }

        internal static int LockObj(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context)
        {
            lock (store)
            {
                StoredObject o;
                int status = Locate(key, lockTicket, out o);
                if (status != 0)
                    return status;
                o.Touch(false);
                return Lock(o);
            }
        }

        internal static int UnlockObj(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context)
        {
            lock (store)
            {
                StoredObject o;
                int status = Locate(key, lockTicket, out o);
                if (status != 0)
                    return status;
                o.Touch(false);
                o.LockTicket = 0;
                return OK;
            }
        }

        internal static int UpdateMetadata(SosslibHandle handle, SydavanObjKey key, int lockTicket, bool unlock, IntPtr context, SydavanObjMetadata metadata)
        {
            return UpdateMetadataExt(handle, key, lockTicket, unlock, context, metadata, 0);
        }

        /// <summary>
        /// Sets the index values; flag 0x200 also sets the timeout and restarts it.
        /// </summary>
        internal static int UpdateMetadataExt(SosslibHandle handle, SydavanObjKey key, int lockTicket, bool unlock, IntPtr context, SydavanObjMetadata metadata, uint flags)
        {
            lock (store)
            {
                StoredObject o;
                int status = Locate(key, lockTicket, out o);
                if (status != 0)
                    return status;
                SetIndexes(o, metadata);
                if ((flags & (uint)PutOptions.UpdateObjectTimeout) != 0)
                {
                    o.TimeoutSeconds = metadata.timeout_granularity == (byte)TimeoutGranularity.Second ? DecodeTimeout(metadata.timeout) : metadata.timeout * 60;
                    o.RestartTimeout();
                }
                if (unlock)
                    o.LockTicket = 0;
                return OK;
            }
        }

        #endregion

        #region Remove

        internal static int RemoveObj(SosslibHandle handle, SydavanObjKey key, IntPtr context)
        {
            return RemoveObjExt(handle, key, 0, 0, context);
        }

        internal static int RemoveObjExt(SosslibHandle handle, SydavanObjKey key, uint removeFlags, int version, IntPtr context)
        {
            return RemoveKey(key, 0, removeFlags, version);
        }

        internal static int RemoveLockedObj(SosslibHandle handle, SydavanObjKey key, int lockTicket, IntPtr context)
        {
            return RemoveKey(key, lockTicket, 0, 0);
        }

        /// <summary>
        /// Remove flag 2: only if the version is the same. In an app with write-through on, the
        /// removed object is offered EraseFromBackingStore.
        /// </summary>
        private static int RemoveKey(SydavanObjKey key, int lockTicket, uint removeFlags, int version)
        {
            StoredObject o;
            List<StoredObject> dependents;
            lock (store)
            {
                int status = Locate(key, lockTicket, out o);
                if (status != 0)
                    return status;
                if ((removeFlags & 2u) != 0 && version != o.Version)
                    return VERSION_MISMATCH;
                dependents = Unlink(o);
            }
            if (IsWriteThrough(key.app_id))
                Offer(o.Key, StateServerEventCode.EraseFromBackingStore);
            RemoveDependents(dependents);
            return OK;
        }

        /// <summary>
        /// Removes an object, then offers each of its dependents the Dependency event; those not
        /// saved by it go the same way.
        /// </summary>
        private static void Remove(StoredObject o)
        {
            List<StoredObject> dependents;
            lock (store)
                dependents = Unlink(o);
            RemoveDependents(dependents);
        }

        /// <summary>
        /// Takes an object out of the store, under the store lock; returns its dependents, or
        /// none when it is no longer there.
        /// </summary>
        private static List<StoredObject> Unlink(StoredObject o)
        {
            StoredObject current;
            if (!objects.TryGetValue(Id(o.Key), out current) || current != o)
                return new List<StoredObject>();
            objects.Remove(Id(o.Key));
            return objects.Values.Where(d => d.Parents.Any(p => SydavanKey.ObjkeyIsEq(p, o.Key))).ToList();
        }

        private static void RemoveDependents(List<StoredObject> dependents)
        {
            foreach (StoredObject dependent in dependents)
            {
                if (!Offer(dependent.Key, StateServerEventCode.Dependency))
                    Remove(dependent);
            }
        }

        /// <summary>
        /// Offers an event to the callback when the object's app has event handling started;
        /// true when the answer is Save.
        /// </summary>
        private static bool Offer(SydavanObjKey key, StateServerEventCode code)
        {
            bool started;
            lock (store)
                started = eventApps.Contains(key.app_id);
            return started && RaiseEvent(key, code) == (int)ObjectDisposition.Save;
        }

        internal static int StartAppEventHandling(SosslibHandle handle, uint appId)
        {
            lock (store)
                eventApps.Add(appId);
            return OK;
        }

        internal static int StopAppEventHandling(SosslibHandle handle, uint appId)
        {
            lock (store)
                eventApps.Remove(appId);
            return OK;
        }

        #endregion

        #region Expiry

        private static void StartTimer()
        {
            lock (store)
            {
                if (timer == null)
                    timer = new Timer(state => Expire(), null, 100, 100);
            }
        }

        private static int expiring;

        /// <summary>
        /// Ends locks whose holder never released them, removes objects whose timeout has run out
        /// unless the event callback saves them, and raises the write-behind and refresh-ahead
        /// events.
        /// </summary>
        private static void Expire()
        {
            if (Interlocked.Exchange(ref expiring, 1) == 1)
                return;
            try
            {
                DateTime now = DateTime.UtcNow;
                List<StoredObject> expired, due;
                lock (store)
                {
                    foreach (StoredObject o in objects.Values)
                        if (o.LockTicket != 0 && o.LockExpires <= now)
                            o.LockTicket = 0;
                    expired = objects.Values.Where(o => o.Expires <= now).ToList();
                    due = objects.Values.Where(o => o.NextBackstoreEvent <= now && (o.BackstoreMode == (byte)BackingStoreAsyncPolicy.WriteBehind
                        ? IsWriteThrough(o.Key.app_id) : IsReadThrough(o.Key.app_id))).ToList();
                    foreach (StoredObject o in due)
                        o.NextBackstoreEvent = now.AddSeconds(Math.Max(1u, o.BackstoreTimeout));
                }
                foreach (StoredObject o in due)
                    Offer(o.Key, o.BackstoreMode == (byte)BackingStoreAsyncPolicy.WriteBehind
                        ? StateServerEventCode.StoreInBackingStore : StateServerEventCode.LoadFromBackingStore);
                foreach (StoredObject o in expired)
                {
                    lock (store)
                    {
                        if (o.Expires > DateTime.UtcNow)
                            continue;
                    }
                    if (Offer(o.Key, StateServerEventCode.ObjectTimeout))
                    {
                        lock (store)
                            o.RestartTimeout();
                    }
                    else
                    {
                        Remove(o);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref expiring, 0);
            }
        }

        #endregion

        #region Query, namespaces, statistics

        /// <summary>
        /// Query (op 1) and count (op 4) of the objects of the header's app, or of every app for
        /// the shared namespace id, whose index values equal every spec of the list. The reply is
        /// a key list; a count's holds only the number.
        /// </summary>
        internal static int Invoke(SosslibHandle handle, IntPtr context, SydavanIndexList indexList, uint blockLength, ref uint bytesToRead)
        {
            uint op = indexList.hdr.reserved;
            if (op != IndexCollection.InvokeLocationFlags.All && op != IndexCollection.InvokeLocationFlags.Count)
                return NOT_IMPLEMENTED;
            uint appId = indexList.hdr.app_id;
            int specCount = (int)Math.Min(indexList.hdr.num_index, (uint)indexList.spec.Length);
            List<SydavanObjKey> keys;
            lock (store)
            {
                keys = objects.Values
                    .Where(o => (appId == StateServerKey.SharedNamespaceId || o.Key.app_id == appId)
                        && Enumerable.Range(0, specCount).All(i => Matches(o, indexList.spec[i])))
                    .Select(o => o.Key).ToList();
            }
            byte[] reply = SydavanKeyList.GetBytes(op == IndexCollection.InvokeLocationFlags.Count ? new List<SydavanObjKey>() : keys);
            if (op == IndexCollection.InvokeLocationFlags.Count)
                BitConverter.GetBytes((uint)keys.Count).CopyTo(reply, 0);
            bytesToRead = SetPending(handle, reply);
            return OK;
        }

        private static bool Matches(StoredObject o, SydavanIndexSpec spec)
        {
            if (spec.index >= o.Indexes.index_spec.Length)
                return false;
            SydavanIndexSpec own = o.Indexes.index_spec[spec.index];
            return (own.flags & (ushort)Cluster.TYPEOF_INDEX_SPEC.Used) != 0
                && own.value.GetBytes().SequenceEqual(spec.value.GetBytes());
        }

        internal static int ClearObjects(SosslibHandle handle, uint appId)
        {
            lock (store)
            {
                foreach (string id in objects.Where(e => appId == StateServerKey.SharedNamespaceId || e.Value.Key.app_id == appId).Select(e => e.Key).ToList())
                    objects.Remove(id);
            }
            return OK;
        }

        internal static int GetLocalDTSTats(SosslibHandle handle, uint appId, ref uint totalObjects, ref uint totalBytes)
        {
            lock (store)
            {
                List<StoredObject> own = objects.Values.Where(o => o.Key.app_id == appId).ToList();
                totalObjects = (uint)own.Count;
                totalBytes = (uint)own.Sum(o => o.Data.Length);
            }
            return OK;
        }

        internal static int ReadKeystring(SosslibHandle handle, SydavanObjKey key, IntPtr context, ref uint size)
        {
            lock (store)
            {
                StoredObject o = Find(key);
                if (o == null)
                    return OBJ_NOT_FOUND;
                size = SetPending(handle, o.KeyString == null ? new byte[0] : Encoding.Unicode.GetBytes(o.KeyString));
                return OK;
            }
        }

        #endregion

        #region The C/C++ agent's calls

        internal static int PutObjCmap(SosslibHandle handle, SydavanObjKey key, IntPtr context, byte[] bytes, int offset, uint count, uint numOfKeys, uint effChunkSize, uint flags, out uint resultFlags, out int objectVersion)
        {
            byte[] data = new byte[count];
            if (count > 0)
                Array.Copy(bytes, offset, data, 0, count);
            return Put(key, 0, data, null, 0, null, null, 0, out resultFlags, out objectVersion);
        }

        internal static int ReadObjCmap(SosslibHandle handle, SydavanObjKey key, IntPtr context, ref uint readDataSize, SydavanObjKey mmfKey, uint klistLength, byte[] klistBytes, uint flags, ref uint resultFlags)
        {
            resultFlags = 0;
            return ReadObj(handle, key, context, ref readDataSize);
        }

        /// <summary>
        /// The agent's notification service is not part of the stand-in: none are ever pending.
        /// </summary>
        internal static int GetEventNotifications(SosslibHandle handle, SydavanObjKey key, IntPtr context, ref uint readDataSize, uint serializedDataLength, byte[] serializedData, uint flags, ref uint resultFlags)
        {
            readDataSize = 0;
            resultFlags = 0;
            return OK;
        }

        #endregion
    }
}

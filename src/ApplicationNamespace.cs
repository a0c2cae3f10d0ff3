/*
 * Maps numeric application ids to shared namespace objects and carries out key creation, queries,
 * counts, clears, logins and method invocations for one application through Sosslib and
 * DataAccessor. A static table, split into Environment.ProcessorCount+3 Hashtables, holds each
 * namespace built by the single-argument constructor, which registers itself, so GetNamespaceFor
 * hands out one instance per id. String keys are hashed by per-instance hasher stripes, each
 * behind its own SpinLock, using a configurable HashAlgorithm with SHA256 as fallback. Every
 * invoke overload builds a parameter block and ends in one retry loop for NotReadyException. Two
 * built-in subclasses, a global and an invoke-once namespace, refuse key creation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Text;

namespace Sydavan.Client
{
	public class ApplicationNamespace
	{
		private static GlobalNamespace _globalNamespace;
		private static ApplicationNamespace _invokeOnceNamespace;

		static ApplicationNamespace()
		{
			// The key delegate casts the uint id to int to pick a partition, and the factory
			// supplies an empty Hashtable for each partition.
			_namespacesByAppIdPartitions = 
				new Sydavan.Client.Utils.StripingPartitioner<uint,Hashtable>( 
					delegate(uint u){return (int)u;}, 
					delegate(){ return new Hashtable(); }, 
					Environment.ProcessorCount+3);
            // The two built-in namespaces use the two-argument constructor, which does not add
            // them to the table, so AllNamespaces never lists them.
            _globalNamespace = new GlobalNamespace();
            _invokeOnceNamespace = new InvokeOnceNamespace();
		}

		/// <summary>
		/// Supplies the filter used whenever a caller passes null; an empty IndexCollection is
		/// built on first use and then reused.
		/// </summary>
		private static IFilter AllObjectsFilter
		{
			get
			{
				if (_emptyIndexCollection == null)
				{
					_emptyIndexCollection = new IndexCollection();
				}
				return _emptyIndexCollection;
			}
		}

		/// <summary>
		/// Called before every key is built; the built-in namespaces override it to throw, which
		/// stops key creation before any hashing happens.
		/// </summary>
		protected internal virtual void CreatingKey()
		{
		}

		private static IFilter _emptyIndexCollection = null;
		private static Sydavan.Client.Utils.StripingPartitioner<uint,Hashtable> _namespacesByAppIdPartitions;
		/// <summary>
		/// Per-instance pool of hashers; HashStringKey picks one by a rotating counter so
		/// concurrent callers rarely contend for the same lock.
		/// </summary>
		private Sydavan.Client.Utils.StripingPartitioner<int,LockableHashAlgorithm> _hashAlgorithmPartitions;
		/// <summary>
		/// Set by the first hasher built, so later stripes create the same type without reading
		/// configuration again.
		/// </summary>
		private Type _hashAlgorithmType;
		private int _hashAlgorithmRover = 0;

		/// <summary>
		/// Pairs a HashAlgorithm, whose ComputeHash is not safe for concurrent use, with the lock
		/// that serialises it. SpinLock is a struct, so it is kept as a field of this class and
		/// always reached through the reference; a copy would lock nothing.
		/// </summary>
		private class LockableHashAlgorithm
		{
			public HashAlgorithm HashAlgorithm;
			public SpinLock Lock;
		}

		/// <summary>
		/// Used only by the built-in subclasses: sets the id and name as given, skips the range
		/// check and registration, and uses 3 hasher stripes.
		/// </summary>
		protected ApplicationNamespace(uint appId, string appName)
		{
			_appId =  appId;
			_appName = appName;
			_hashAlgorithmPartitions = 
				new Sydavan.Client.Utils.StripingPartitioner<int,LockableHashAlgorithm>( 
					delegate(int i){return i;}, 
					delegate(){ return new LockableHashAlgorithm{HashAlgorithm = GetLockableHashAlgorithm()}; }, 
					3);
		}

		/// <summary>
		/// Retries only NotReadyException, sleeping 2 s between tries. tryCount++ &gt;= 5 rethrows
		/// on the sixth failure, so at most six attempts. A nonzero timeout also ends retries once
		/// that many seconds have passed since the first attempt: with 3 s, failures at about 0 s
		/// and 2 s retry, the one at about 4 s rethrows. A timeout of 0 leaves only the count
		/// limit. Other exceptions pass through at once.
		/// </summary>
		internal MethodInvocationResult InvokeMethod(InvokeParameterBlock paramBlock)
		{
			int tryCount = 0;
			DateTime stopTime = DateTime.UtcNow;
			while (true)
			{
				try
				{
					return new MethodInvocationResult(DataAccessor.Invoke(paramBlock));
				}
				catch (NotReadyException)
				{
					if (tryCount++ >= 5)
					{
						throw;
					}
					else
					{
						uint invokeTimeoutSeconds = paramBlock.GetTimeoutSeconds();
						if (invokeTimeoutSeconds != 0 && DateTime.UtcNow >= stopTime.AddSeconds(invokeTimeoutSeconds))
						{
							throw;
						}
					}
				}
				Thread.Sleep(2000);
			}
		}

		/// <summary>
		/// Ids above 0x0fffffff are rejected here; GetNamespaceFor admits only InvokeOnceAppId
		/// above that range, through the built-in instance.
		/// </summary>
		protected internal ApplicationNamespace(uint appId)
		{
			if (appId > 0x0fffffff)
				throw new ArgumentOutOfRangeException("appId");

			_appId = appId;
			_appName = StateServerKey.AppIdToName(AppId);
			_hashAlgorithmPartitions = 
				new Sydavan.Client.Utils.StripingPartitioner<int,LockableHashAlgorithm>( 
					delegate(int i){return i;}, 
					delegate(){ return new LockableHashAlgorithm{HashAlgorithm = GetLockableHashAlgorithm()}; }, 
					Environment.ProcessorCount+3);

			// Registration takes the partition lock; when called from GetNamespaceFor that lock is
			// already held, and since Monitor locks are reentrant this nested lock succeeds. A
			// second instance for the same id throws InvalidOperationException.
			Hashtable namespacesById = _namespacesByAppIdPartitions.GetPartition(appId);
			lock(namespacesById)
			{
				if (namespacesById.Contains(appId))
				{
					throw new InvalidOperationException(string.Format(DAStringResources.ERR_AppNamespaceAlreadyRegistered, appId));
				}
				namespacesById.Add(appId, this);
			}
		}

		protected internal virtual void OnClearing()
		{
		}

		protected internal virtual void OnCleared()
		{
		}

		protected internal virtual byte[] HashStringKey(string s)
		{
			// Encoding.Unicode gives UTF-16 little-endian, two bytes per char, so "ab" hashes 4
			// bytes and the digest size depends on the configured algorithm.
			byte[] stringBytes = Encoding.Unicode.GetBytes(s);
			// Round-robin over the hasher stripes spreads concurrent callers across separate
			// locks; Interlocked keeps the rover consistent and the sign bit is masked off, as the
			// partitioner needs a non-negative value once the rover wraps.
			LockableHashAlgorithm lockableHasher = _hashAlgorithmPartitions.GetPartition(Interlocked.Increment(ref _hashAlgorithmRover) & int.MaxValue);
			// lockTaken is set by Enter only once the lock is held, so the finally block exits
			// only a lock actually taken, even if Enter throws.
			bool lockTaken = false;
			try
			{
				lockableHasher.Lock.Enter(ref lockTaken);
				return lockableHasher.HashAlgorithm.ComputeHash(stringBytes);
			}
			finally
			{
				if (lockTaken)
				{
					lockableHasher.Lock.Exit();
				}
			}
		}

		/// <summary>
		/// Runs once per stripe through the partitioner's factory. The first call goes through
		/// GetHashAlgorithm and records the resulting type; later calls build that type with
		/// Activator and use SHA256 if construction throws.
		/// </summary>
		private HashAlgorithm GetLockableHashAlgorithm()
		{
			HashAlgorithm result;
			if (_hashAlgorithmType == null)
			{
				result = GetHashAlgorithm();
				_hashAlgorithmType = result.GetType();
			}
			else
			{
			    try
			    {
			        result = (HashAlgorithm)Activator.CreateInstance(_hashAlgorithmType);
			    }
			    catch
			    {
			        result = SHA256.Create();
			    }
				result.Initialize();
			}
			return result;
		}

		/// <summary>
		/// Reads the type name from the sydavan_StringKeyHashAlgorithm app setting; Type.GetType
		/// with false returns null for an unknown name. The type must derive from HashAlgorithm and
		/// have a usable public parameterless constructor; any exception on this path is swallowed
		/// and SHA256 is used.
		/// </summary>
		protected internal virtual HashAlgorithm GetHashAlgorithm()
		{
			HashAlgorithm customHashAlgorithm = null;
			try
			{
				string  algo = ConfigurationManager.AppSettings["sydavan_StringKeyHashAlgorithm"];
				if (algo != null)
				{
					Type considered = Type.GetType(algo,false);
					if (considered != null && typeof(HashAlgorithm).IsAssignableFrom(considered))
					{
						customHashAlgorithm = Activator.CreateInstance(considered) as HashAlgorithm;
					}
				}
			}
			catch
			{
			}
			if (customHashAlgorithm == null)
			{
			    customHashAlgorithm = SHA256.Create();
			}
			customHashAlgorithm.Initialize();
			return customHashAlgorithm;
		}

		/// <summary>
		/// Returns a snapshot array of every registered namespace from the partitions in use, so
		/// callers may iterate it while others register.
		/// </summary>
		internal static ApplicationNamespace[] AllNamespaces
		{
			get
			{
				System.Collections.Generic.List<ApplicationNamespace> newList = new System.Collections.Generic.List<ApplicationNamespace>();
				foreach (Hashtable namespacesById in _namespacesByAppIdPartitions.GetInUsePartitions())
				{
					// Registration adds under this lock, so the enumeration takes it too.
					lock (namespacesById)
					{
						foreach (ApplicationNamespace item in namespacesById.Values)
						{
							newList.Add(item);
						}
					}
				}
				return newList.ToArray();
			}
		}

		internal static ApplicationNamespace InvokeOnceNamespace
		{
			get 
			{
				return _invokeOnceNamespace;
			}
		}

		/// <summary>
		/// Null filter means all objects. The filter's own index collection builds the block with
		/// Node location, and the call goes through the retrying InvokeMethod.
		/// </summary>
		internal virtual MethodInvocationResult InvokeMethod(IFilter filter, uint gridId, InvokeParamHolder paramHolder, int localInitOp, int invokeOp, int mergeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}
			InvokeParameterBlock paramBlock = filter.GetIndexCollection().GetInvokeParameterBlock(filter,
				AppId, gridId, IndexCollection.InvokeLocationFlags.Node, paramHolder, localInitOp, invokeOp,
				mergeOp, methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}

		/// <summary>
		/// Same as the overload above, with localInitOp fixed to 0.
		/// </summary>
		internal virtual MethodInvocationResult InvokeMethod(IFilter filter, uint gridId, 
			InvokeParamHolder paramHolder, int invokeOp, int mergeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}
			InvokeParameterBlock paramBlock = filter.GetIndexCollection().GetInvokeParameterBlock(filter,
				AppId, gridId, IndexCollection.InvokeLocationFlags.Node, paramHolder, 0, invokeOp,
				mergeOp, methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}
		#region SMI Event API
		/// <summary>
		/// Differs from InvokeMethod only by adding the Pmi location flag next to Node.
		/// </summary>
		internal virtual MethodInvocationResult InvokePmiFilter(IFilter filter, uint gridId, 
			InvokeParamHolder paramHolder, int invokeOp, int mergeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}
			InvokeParameterBlock paramBlock = filter.GetIndexCollection().GetInvokeParameterBlock(filter,
				AppId, gridId, IndexCollection.InvokeLocationFlags.Node | IndexCollection.InvokeLocationFlags.Pmi, paramHolder, 0, invokeOp,
				mergeOp, methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}

		#endregion

		/// <summary>
		/// Only InvokeOnceNamespace overrides this; on any other namespace it throws.
		/// </summary>
		internal virtual MethodInvocationResult InvokeOnce(uint gridId, InvokeParamHolder paramHolder, int invokeOp, int mergeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			throw new NotImplementedException("InvokeOnce");
		}

		/// <summary>
		/// Targets one object by key rather than a filter, and takes no merge op.
		/// </summary>
		internal virtual MethodInvocationResult InvokeMethod(StateServerKey key, uint gridId, 
			InvokeParamHolder paramHolder, int invokeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			SingleObjectInvokeParameterBlock paramBlock = 
				new SingleObjectInvokeParameterBlock(key, gridId, paramHolder, invokeOp,
				methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}

		internal virtual MethodInvocationResult InvokeEvent(StateServerKey key, uint gridId, 
			InvokeParamHolder paramHolder, int methodListVersion, TimeSpan invokeTimeout)
		{
			SmiEventParameterBlock paramBlock = 
				new SmiEventParameterBlock(key, gridId, paramHolder,
				 methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}

		/// <summary>
		/// Hashes the key string like CreateKey(string) but uses the StateServerKey constructor
		/// taking id, hash and text, and marks the key as a session key.
		/// </summary>
		internal StateServerKey CreateOutputCacheKey(string keyValue)
		{
            if (keyValue == null)
            {
                throw new ArgumentNullException("keyValue");
            }
			CreatingKey();
			return new StateServerKey(AppId, HashStringKey(keyValue), keyValue){IsSessionKey = true};
		}


		/// <summary>
		/// Gets the namespace associated with the specified application name.
		/// </summary>
		public static ApplicationNamespace GetNamespaceFor(string appName)
		{
			// Converts the name to an id and then returns the cached or newly created namespace
			// for it.
			return GetNamespaceFor(StateServerKey.AppNameToId(appName));
		}

		/// <summary>
		/// Gets the namespace associated with the specified application name, and optionally registers for events.
		/// </summary>
		public static ApplicationNamespace GetNamespaceFor(string appName, bool ensureEventRegistration)
		{
			// AppNameToId receives the flag, so event registration happens during the name-to-id
			// step.
			return GetNamespaceFor(StateServerKey.AppNameToId(appName, ensureEventRegistration));
		}

		private readonly uint _appId;
		private string _appName;

		/// <summary>
		/// Gets the namespace associated with the specified application id.
		/// </summary>
		public static ApplicationNamespace GetNamespaceFor(uint appId)
		{
			// Above 0x0fffffff only the invoke-once id is accepted, returning the static instance
			// without touching the table.
			if (appId > 0x0fffffff)
			{
				if (appId == StateServerKey.InvokeOnceAppId)
						return InvokeOnceNamespace;
				throw new ArgumentOutOfRangeException("appId");
			}
			// If already cached, then return that instance
			Hashtable namespacesById = _namespacesByAppIdPartitions.GetPartition(appId);
			// First lookup is unlocked; a Hashtable allows many readers alongside one writer, and
			// every write here happens under the partition lock.
			ApplicationNamespace result = (ApplicationNamespace) namespacesById[appId];
			if (result != null)
			{
				return result;
			}
			// Gotta create it
			lock (namespacesById)
			{
				// Make sure no one beat us to the punch
				// This is really the only reason we have this lock in the first place.
				// We don't need concurrent populating of the hashtable with this app id
				// since that will cause them both to think they were created, though
				// only one of them will actually be in the dictionary.
				result = (ApplicationNamespace) namespacesById[appId];
				if (result != null)
				{
					return result;
				}
				// The constructor registers the new instance in this same table before the lock is
				// released.
				return new ApplicationNamespace(appId);
			}

		}

		/// <summary>
		/// Gets the default namespace.
		/// </summary>
		public static ApplicationNamespace DefaultNamespace
		{
			get
			{
				return GetNamespaceFor(StateServerKey.DefaultAppId);
			}
		}

		/// <summary>
		/// Gets the namespace used for ASP.NET session objects.
		/// </summary>
		public static ApplicationNamespace AspSessionNamespace
		{
			get
			{
				return GetNamespaceFor(StateServerKey.AspSessionAppId);
			}
		}

		/// <summary>
		/// Gets the global namespace.  Operations performed using this namespace apply to all objects in all applications
		/// and currently only supports the <see cref="ApplicationNamespace.Clear">Clear</see> operation.
		/// </summary>
		public static ApplicationNamespace GlobalNamespace
		{
			get
			{
				return _globalNamespace;
			}
		}

        /// <summary>
        /// Reads DT stats. along with the returned value, returns the current total counts of objects and bytes by reference
        /// </summary>
        public static int ReadLocalDTStats(string appName, out uint totalObjects, out uint totalBytes)
        {
            // Outputs start at zero, so a failed call leaves zero counts.
            totalObjects = 0;
            totalBytes = 0;

            using (StateServerHandle sessionHandle = new StateServerHandle())
            {
                int results = StateServerKey.UNUSED_SOSSLIB_ERRCODE;
                try
                {
                    // If this call throws, results keeps its initial value; unless that equals
                    // success, buffered data on the handle is flushed, the exception is swallowed,
                    // and that initial code is returned.
                    results = Sosslib.GetLocalDTSTats(sessionHandle, StateServerKey.AppNameToId(appName, false), ref totalObjects, ref totalBytes);
                }
                catch (Exception)
                {
                    if (results != StateServerException.SC_RETURN_TRUE)
                    {
                        Sosslib.FlushReadData(sessionHandle);
                    }
                }

                return results;
            }
        }

		/// <summary>
		/// Gets the namespace's id.
		/// </summary>
		public virtual uint AppId
		{
			get
			{
				return _appId;
			}
		}

		/// <summary>
		/// Gets the name of the namespace; this value must have been passed to one of GetNamespaceFor(string xxx).
		/// </summary>
		public virtual string AppName
		{
			get
			{
				// Filled lazily when no name was supplied, e.g. a built-in namespace constructed
				// with a null name.
				if (_appName == null)
				{
					_appName = StateServerKey.AppIdToName(AppId);
				}
				return _appName;
			}
		}

		/// <summary>
		/// Designates whether this ApplicationNamespace's AppId is registered for SmiSpace events.  Setting it to true
		/// forces an immediate call to the server for operation.
		/// </summary>
		public bool IsRegisteredForEvents
		{
			get
			{
				return CallbackManager.IsAppIdRegistered(AppId);
			}
			set
			{
				if (value)
				{
					StateServerKey.RegisterForEvents(AppId);
				}
				else
				{
					StateServerKey.UnregisterForEvents(AppId);
				}
			}
		}

		/// <summary>
		/// Removes all objects from the specified namespace.
		/// </summary>
		public virtual void Clear()
		{
			// OnClearing always runs, but OnCleared runs only when the server reports success; a
			// failure throws first. The handle is disposed before the result is checked.
			OnClearing();
			int result;
			using (StateServerHandle sessionHandle = new StateServerHandle())
			{
				result = Sosslib.ClearObjects(sessionHandle, AppId);
			}
			if (result != StateServerException.SC_RETURN_TRUE)
			{
				throw StateServerException.GetException("Clear", result, ToString());
			}
			OnCleared();
		}

		/// <summary>
		/// Executes a filter against the namespace.
		/// </summary>
		/// <returns>A <see cref="QueryResult">QueryResult</see> instance that returns the StateServerKeys of all the matches.</returns>
		public virtual QueryResult Query(IFilter filter)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}
			// Uses location All, grid 0, no parameters and zero timeout, and calls
			// DataAccessor.Invoke directly, so NotReadyException is not retried here.
			byte [] res = DataAccessor.Invoke(filter.GetIndexCollection().GetInvokeParameterBlock(filter,
				AppId, 0, IndexCollection.InvokeLocationFlags.All, null, 0, 0, 0, 0,
				TimeSpan.Zero));

			return new QueryResult(res);
		}
		#region SMI Callback
		internal virtual async System.Threading.Tasks.Task<QueryResult> QueryAsync(IFilter filter, System.Threading.CancellationToken cancellationToken = default)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}

			var parameterBlock = filter.GetIndexCollection().GetInvokeParameterBlock(filter,
				AppId, 0, IndexCollection.InvokeLocationFlags.All, null, 0, 0, 0, 0,
				TimeSpan.Zero);

			byte[] res = await DataAccessor.InvokeAsync(parameterBlock, cancellationToken);

			return new QueryResult(res);
		}
		#endregion
        
		/// <summary>
		/// Determines the count of matches for a filter in this namespace, if any.
		/// </summary>
		public virtual long Count(IFilter filter)
		{
			if (filter == null)
			{
				filter = AllObjectsFilter;
			}
			// A null or empty reply counts as 0 matches; otherwise the count comes from the key
			// list's num_keys.
			byte[] results = DataAccessor.Invoke(filter.GetIndexCollection().GetInvokeParameterBlock(filter, AppId, 0, IndexCollection.InvokeLocationFlags.Count, null, 0, 0, 0, 0, 
				TimeSpan.Zero));
			if (results == null || results.Length == 0)
			{
				return 0;
			}
			return new SydavanKeyList(results).num_keys;
		}		

		/// <summary>
		/// Converts the supplied Guid into a StateServerKey in this namespace
		/// </summary>
		public StateServerKey CreateKey(Guid keyValue)
		{
			// CreatingKey runs first in every CreateKey overload, so the built-in namespaces throw
			// before a key exists.
			CreatingKey();
			return new StateServerKey(AppId, keyValue);
		}

		/// <summary>
		/// Converts the supplied bytes into a StateServerKey in this namespace
		/// </summary>
		public StateServerKey CreateKey(byte[] bytes)
		{
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
			CreatingKey();
			return new StateServerKey(AppId, bytes, null);
		}

		/// <summary>
		/// Converts the supplied bytes into a StateServerKey in this namespace, using the specified display value for the key.
		/// </summary>
		public StateServerKey CreateKey(byte[] bytes, string displayValue)
		{
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
			CreatingKey();
			return new StateServerKey(AppId, bytes, displayValue);
		}

		/// <summary>
		/// Converts the string keyValue into a StateServerKey in this namespace.
		/// </summary>
		public StateServerKey CreateKey(string keyValue)
		{
            if (keyValue == null)
            {
                throw new ArgumentNullException("keyValue");
            }
			CreatingKey();
			// The string key is hashed here and passed with its text; the hash stripe is chosen
			// per call.
			return new StateServerKey(keyValue, HashStringKey(keyValue), AppId);
		}
        
		/// <summary>
		/// Establishes backing store mode for a specific remote store (legacy method).
		/// </summary>
		public void SetBackingStoreMode(bool enableReadThrough, bool enableWriteThrough, bool backingStoreAdapterPresent)
		{
			// No session handle is opened; any non-success code is thrown with this namespace's
			// ToString as context.
			int result = Sosslib.SetAppBackingStoreMode(AppId, enableReadThrough, enableWriteThrough, backingStoreAdapterPresent);
			if (result != StateServerException.SC_RETURN_TRUE)
			{
				throw StateServerException.GetException("set backing store mode", result, ToString());
			}
		}

		public void Login(byte [] encodedCreds)
		{
            // Null credentials are allowed and sent with length 0, but an empty array is rejected,
            // as is one longer than MAX_CREDS_SIZE.
            if (encodedCreds != null && encodedCreds.Length == 0)
            {
                throw new ArgumentOutOfRangeException(DAStringResources.ERR_ZeroLengthCredentials);
            }
            if (encodedCreds != null && encodedCreds.Length > StateServerKey.MAX_CREDS_SIZE)
            {
                throw new ArgumentOutOfRangeException(string.Format(DAStringResources.ERR_BadCredentials, StateServerKey.MAX_CREDS_SIZE));
            }
            int result;
            uint len = (uint)(encodedCreds==null?0:encodedCreds.Length);
			using (StateServerHandle sessionHandle = new StateServerHandle())
			{
				result = Sosslib.Login(sessionHandle, AppId, null, encodedCreds, len);
			}
			// An authorisation failure maps to NotAuthorizedException; every other non-success
			// code becomes a StateServerException.
			if (result == StateServerException.SC_NOT_AUTHORIZED)
			{
				throw new NotAuthorizedException(DAStringResources.ERR_LoginFailed);
			}
			if (result != StateServerException.SC_RETURN_TRUE)
			{
				throw StateServerException.GetException("Login", result, ToString());
			}
		}

		public void Logout(byte [] encodedCreds, LogoutScope scope)
		{
            if (encodedCreds != null && encodedCreds.Length == 0)
            {
                throw new ArgumentOutOfRangeException(DAStringResources.ERR_ZeroLengthCredentials);
            }
            int result;
            if (encodedCreds != null && encodedCreds.Length > StateServerKey.MAX_CREDS_SIZE)
            {
                throw new ArgumentOutOfRangeException(string.Format(DAStringResources.ERR_BadCredentials, new object[] {StateServerKey.MAX_CREDS_SIZE}));
            }
            uint len = (uint) (encodedCreds == null ? 0 : encodedCreds.Length);
            using (StateServerHandle sessionHandle = new StateServerHandle())
            {
                // StoreWide scope is passed as true, any other scope as false.
                result = Sosslib.Logout(sessionHandle, AppId, null, encodedCreds, len, scope==LogoutScope.StoreWide);
            }
            if (result != StateServerException.SC_RETURN_TRUE)
            {
                throw StateServerException.GetException("Login", result, ToString());
            }
		}


		/// <summary>
		/// Hidden from editors; the base class throws, and only GlobalNamespace does real work.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void SetLogString(string t)
		{
			throw new NotImplementedException();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void ClearLogString()
		{
			throw new NotImplementedException();
		}

		public void SetRemoteStoreAccess(RemoteStoreCollection remoteStores)
		{
			int result;
			// Null or empty turns remote store access off with a count of 0 and no names.
			if (remoteStores == null || remoteStores.Count == 0)
			{
				using (StateServerHandle sessionHandle = new StateServerHandle())
				{
					result = Sosslib.SetAppRemstoreAccess(sessionHandle, AppId, false, 0, null);
				}
			}
			else
			{
				if (remoteStores.Count > StateServerException.MAX_SITENAMES)
				{
                    throw new ArgumentException("Too many remote stores specified", "remoteStores");
				}
				string[] remoteStoreArray = new string[remoteStores.Count];
				for (int i = 0; i < remoteStores.Count; i++)
				{
                    // Names may be at most 79 chars: 79 passes, 80 throws.
                    if (remoteStores[i].StoreName.Length > 79) 
                    {
                        throw new ArgumentException(string.Format("Remote store names must be less than {0} characters long.", 80), "remoteStores");
                    }
					remoteStoreArray[i] = remoteStores[i].StoreName;
				}
				using (StateServerHandle sessionHandle = new StateServerHandle())
				{
					result = Sosslib.SetAppRemstoreAccess(sessionHandle, AppId, true, (uint) remoteStores.Count, remoteStoreArray);
				}
			}
			if (result != StateServerException.SC_RETURN_TRUE)
			{
				throw StateServerException.GetException("SetRemoteStoreAccess", result, ToString());
			}
		}

		/// <summary>
		/// Falls back to the numeric id when the name is null or empty; it serves as the context
		/// string in thrown server errors.
		/// </summary>
		public override string ToString()
		{
			string result = AppName;
			if (result == null || result.Length == 0)
			{
				result = AppId.ToString();
			}
			return result;
		}
	}

	#region Built-in Application Namespaces

	internal class GlobalNamespace : ApplicationNamespace
	{
		protected internal override void CreatingKey()
		{
            throw new NotSupportedException(DAStringResources.ERR_CannotCreateKeyInGlobalNamespace);
		}


		public GlobalNamespace():base(StateServerKey.SharedNamespaceId, DAStringResources.S_GlobalNamespace){}

		/// <summary>
		/// Every registered namespace gets OnClearing before the store-wide clear and OnCleared
		/// after it. base.Clear also raises this instance's hooks around the server call; if that
		/// call throws, the registered namespaces get OnClearing but not OnCleared.
		/// </summary>
		public override void Clear()
		{
			OnClearing();
			ApplicationNamespace[] registeredNamespaces = AllNamespaces;
			foreach (ApplicationNamespace item in registeredNamespaces)
			{
				item.OnClearing();
			}
			base.Clear();
			foreach (ApplicationNamespace item in registeredNamespaces)
			{
				item.OnCleared();
			}
			OnCleared();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetLogString(string t)
		{
			if (t == null)
			{
				throw new ArgumentNullException();
			}
			// The length passed is the UTF-16 char count; a non-success reply becomes
			// ArgumentException.
			if (Sosslib.SetLogstr(t, (uint) t.Length) != StateServerException.SC_RETURN_TRUE)
			{
				throw new ArgumentException("Invalid format string.");
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ClearLogString()
		{
			Sosslib.ClearLogstr();
		}
	}

	internal class InvokeOnceNamespace : ApplicationNamespace
	{
		protected internal override void CreatingKey()
		{
			throw new NotSupportedException("Cannot create key in InvokeOnce namespace");
		}

		public InvokeOnceNamespace():base(StateServerKey.InvokeOnceAppId, "InvokeOnce Namespace"){}

		/// <summary>
		/// Only this override builds an InvokeOnceParameterBlock, with Node location, and sends it
		/// through the retrying InvokeMethod.
		/// </summary>
		internal override MethodInvocationResult InvokeOnce(uint gridId, InvokeParamHolder paramHolder, int invokeOp, int mergeOp, int methodListVersion, TimeSpan invokeTimeout)
		{
			InvokeOnceParameterBlock paramBlock = 
				new InvokeOnceParameterBlock(AppId, gridId,
				IndexCollection.InvokeLocationFlags.Node, paramHolder, invokeOp,
				mergeOp, methodListVersion, invokeTimeout);
			return InvokeMethod(paramBlock);
		}

	}

	#endregion
}

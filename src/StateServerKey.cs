using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Web;
using System.Configuration;

namespace Sydavan.Client
{
	/// <summary>
	/// Identifies state stored in the Application State Server.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Objects stored in the Application State Server are given an 18-byte key.  A
	/// StateServerKey object is used to hold this key in the .NET Framework.
	/// </para>
	/// <para>
	/// A multi-application service organizes its data by assigning a 28-bit AppID
	/// to each application.  This AppID is contained in the first four bytes of a
	/// StateServerKey object.  By default, it is derived from the ASP.NET
	/// <see cref="T:System.Web.HttpRuntime.AppDomainAppId"/>.
	/// </para>
	/// <para>
	/// The remaining 14 bytes of the object key are an arbitrary byte sequence which
    /// must be unique within an application.  Application State Server provides a
	/// variety of ways to derive these 14 bytes, including from:
	///   <list type="bullet">
	///     <item>A <see cref="T:System.Guid">GUID</see></item>
	///     <item>A character string</item>
	///     <item>A binary value</item>
	///     <item>ASP.NET session state</item>
	///   </list>
	/// The constructors of this class support all of these options.
	/// </para>
	/// <para>
	/// Every key has an <see cref="AppId">AppID</see> value and an <see
	/// cref="ToByteArray">Object ID</see>.  The Object ID can be up to 14 bytes
	/// long.  This Object ID may be further encapsulated as display strings and as
	/// Byte arrays.  The key may be optionally passed through a one-way hash
	/// function to derive the Object ID, and this is generally recommended.  You
	/// may turn off the one-way hash function to round-trip the 14-byte value.
	/// </para>
	/// <para>Certain types of application state may be read, written to, or
	/// deleted by multiple services without knowledge of the actual keys used.  This
	/// eliminates the need to either provide access to these keys via configuration
	/// options or utility parameters or to provide additional mechanisms  to
	/// snoop these keys from existing state.  Such a key, called a "well-known"
	/// key, is guaranteed to be the same across platforms and across releases
	/// of Application State Server.  In addition, the hashing function is turned
	/// off for well-known keys.</para>
	/// <para>
	/// Immutable.
	/// </para>
	/// </remarks>
	[Serializable]
	public struct StateServerKey : ISerializable
	{
		#region Private implementation details
		/// <summary>
		/// AppID 0 marks a key with no application name; AppIdToName maps it to a fixed display
		/// name without asking the service, and it gets its own registration flag for event
		/// callbacks.
		/// </summary>
		private const uint UNNAMED_APP_ID = 0;

	    /// <summary>
	    /// Sentinel for a native call that has not run yet. The catch blocks use it to tell that a
	    /// read was started but its data was not collected, so the pending data has to be flushed
	    /// before rethrowing.
	    /// </summary>
	    internal const int UNUSED_SOSSLIB_ERRCODE = -99;

        /// <summary>
        /// The recently-registered cache below is built with five entries and indexed by appId % 5,
        /// so this value and that modulus must change together.
        /// </summary>
        private const uint APP_ID_REGISTRATION_CACHE_SIZE = 5;

        // largest AppID that can be registered for an application name
        private const uint APP_ID_MAX = 0x0FFFFFFF;

        // well-known AppIDs above APP_ID_MAX that are accepted for keys
        private const uint WELL_KNOWN_APP_ID_1 = 0x30000005;
        /// <summary>
        /// These AppIDs lie above APP_ID_MAX but Init still accepts them. They are the only values
        /// over 28 bits that a key may carry.
        /// </summary>
        private const uint WELL_KNOWN_APP_ID_2 = 0x30000006;
        private const uint WELL_KNOWN_APP_ID_3 = 0x30000008;
        // the well-known ids of the global (all applications) and InvokeOnce namespaces
        internal const uint SharedNamespaceId = WELL_KNOWN_APP_ID_2;
        internal const uint InvokeOnceAppId = WELL_KNOWN_APP_ID_3;

        // largest encoded credentials accepted by Login
        internal const int MAX_CREDS_SIZE = 1024;

        /// <summary>
        /// The mask keeps everything above the low 28 bits. Compared in 64 bits against 0x70000000,
        /// it matches exactly the AppIDs whose top nibble is 7, for example 0x70000123.
        /// </summary>
        private const ulong UINT_MANAGEMENTAPPIDMASK64 = 0xFFFFFFFFF0000000;
        private const ulong UINT_MANAGEMENTAPPID64 = 0x70000000;
        /// <summary>
        /// ToManagementKey ORs this into a session key's AppID. Any AppID of APP_ID_MAX or less
        /// then becomes one that IsManagementKey recognises.
        /// </summary>
        private const uint UINT_MANAGEMENTAPPID = 0x70000000;

        /// <summary>
        /// Native "item not found" code. The name and key-string reads turn it into a null result
        /// instead of throwing.
        /// </summary>
        private const int ERR_SOSSLIB_ITEM_NOT_FOUND = (int)StatusCodes.OBJ_NOT_FOUND;

        // key flags
        private const byte SYDAVAN_OBJ_FLAG_SESSION_KEY = 1;
        /// <summary>
        /// Set by Init when the value is longer than the obj_id field. ToString then also prints
        /// ext_obj_id.
        /// </summary>
        private const byte SYDAVAN_OBJ_FLAG_LONG_KEY = 2;
        /// <summary>
        /// Tells GetKeyString and GetUtf8KeyString that the service holds a readable string for
        /// this key.
        /// </summary>
        private const byte SYDAVAN_OBJ_FLAG_HAS_STRING_KEY = 16;
        /// <summary>
        /// Set only after Init returns, so the hashing choice never affects Init's own validation.
        /// </summary>
        private const byte SYDAVAN_OBJ_FLAG_NOT_HASHED = 32;
        /// <summary>
        /// Set only by the session constructor, for chunk objects as opposed to the preamble
        /// object.
        /// </summary>
        private const byte SYDAVAN_OBJ_FLAG_SESSION_CHUNK = 64;
        /// <summary>
        /// A typed key can be read only with GetUtf8KeyString; GetKeyString rejects it.
        /// </summary>
        private const byte SYDAVAN_OBJ_FLAG_TYPED_KEY = 128;

        /// <summary>
        /// Read and write this field through the Key property, which creates it on demand and
        /// disposes the one being replaced.
        /// </summary>
        private SydavanObjKey _key;
        /// <summary>
        /// Cached text for ToString. When it is null, ToString builds it on first use.
        /// </summary>
        private string displayValue;
        /// <summary>
        /// Cached string form of the key. When it is null but HasStringKey is set, GetKeyString
        /// fetches it from the service.
        /// </summary>
        private string originalStringKey;

        #region Key cache, lengths

        // keys are considered long if they are greater than the size of the
        // objId.  this constant defines the shortest length for a long key
        // this corresponds to the size of the (SydavanObjKey).obj_id field.
        private readonly static int shortKeyLength = SydavanObjKey_ObjId.NativeSize;
        
        // used to determine if a byte-array key will be longer then can be
        // represented by the Object Key data type.
        private readonly static int longKeyLength = 
            SydavanObjKey_ExtObjId.NativeSize + shortKeyLength;

        #endregion

        #region AppName <---> AppId map conversions 

        // map is used for appName --> appId, then objectCache for appId --> appName -- last retrieved appName
        private static IDictionary appNameToIdMap = null; 

        #endregion
        
        // Use this instead of constructor if failures are anticipated
		private void Init(uint appId, byte[] keyValue, string displayValue, string originalString) 
		{
            // Validation order matters here: null, then AppID range, then string, then length. The
            // error a caller sees depends on it.
            if (keyValue == null)
                throw new ArgumentNullException("keyValue");

            // Allowed AppIDs are 0 through 0x0FFFFFFF plus the three well-known values; anything
            // else is rejected.
            if (appId > APP_ID_MAX && appId != WELL_KNOWN_APP_ID_1 
                && appId != WELL_KNOWN_APP_ID_2 && appId != WELL_KNOWN_APP_ID_3)
                throw new ArgumentOutOfRangeException("appId");

            // Only LONG_KEY and HAS_STRING_KEY are set here. Constructors add the hashing and
            // chunk flags afterwards.
            byte storeFlags = 0;

            if (originalString != null)
            {
                // A null string means the key has no string form. An empty string is rejected
                // rather than treated as "no string".
                if (originalString.Length == 0)
                    throw new ArgumentException("Key cannot be a zero-length string.");

                // indicate that the key has a string value        
                storeFlags |= SYDAVAN_OBJ_FLAG_HAS_STRING_KEY;
            }

            //  0 < key length <= 14 bytes?
            if (keyValue.Length > shortKeyLength)       
            {
                // Determine if the key byte value is longer than the 
                // maximum key size
                if (keyValue.Length > longKeyLength)
                    throw new ArgumentException(
                        string.Format(DAStringResources.ERR_InvalidKeyLength, "1", 
                        longKeyLength.ToString()));
                        
                // mark the key as being a long key
                storeFlags |= SYDAVAN_OBJ_FLAG_LONG_KEY;
            }
            // when the key value byte array is empty * < 1 = 0
            else if (keyValue.Length == 0)
            {
                // show error            
                throw new ArgumentException(
                    string.Format(DAStringResources.ERR_InvalidKeyLength, "1", 
                    longKeyLength.ToString()));
            }
            
            // if no errors were detected, create the packed key structure
            Key = new SydavanObjKey(appId, storeFlags, keyValue);
            
            // Assign key display value.
            this.displayValue = displayValue;
            
            // assign the string value of the key
            originalStringKey = originalString;
          
			// Only check "null keys" at construction time, instead of at
			// writes in each SydaVan method.
			if (SydavanKey.IsNull(Key))
				throw new ArgumentException(
					"Cannot create a key with all zero key values .");
		}

        // Use this instead of constructor if failures are anticipated
		private void Init(SydavanObjKey sydavan_key, string displayValue) 
		{
            // Copy over key value.            
            Key = sydavan_key;

            // Assign key display value.
            this.displayValue = displayValue;

            // assign the string value of the key
            originalStringKey = null;
		}

		// sister of AppNameToId()
		internal static string AppIdToName(uint appId) 
		{
			// This runs before the cache lookup because AppID 0 is never stored in the map.
			if (appId == UNNAMED_APP_ID) 
			{
				return DAStringResources.S_UnnamedApplicationName;
			}

			// The map is keyed by name, so a lookup by ID scans every entry. This is linear in the
			// number of applications cached.
			if (appNameToIdMap != null) 
			{
				lock (appNameToIdMap.SyncRoot) 
				{
                    // The map stores boxed uint values, so the ID is boxed here too and compared
                    // with Equals instead of ==.
                    object boxedAppId = appId;
					foreach (DictionaryEntry e in appNameToIdMap) 
					{
						if (boxedAppId.Equals(e.Value)) 
						{
							return(string)e.Key;
						}
					}
				}
			}

			// The result stays null when the service has no name for the ID. ToString then falls
			// back to printing the numeric ID in angle brackets.
			string nameFound = null;

			// Both codes start at the sentinel. That lets the catch block see that ReadAppname
			// succeeded while GetReadData never ran.
			int ret = UNUSED_SOSSLIB_ERRCODE;
			int readStatus = UNUSED_SOSSLIB_ERRCODE;

			uint size = 0;
			using (StateServerHandle sydavan = new StateServerHandle()) 
			{
				try 
				{
					// First call, with a null buffer, only asks for the size of the name. The data
					// is collected by GetReadData below.
					ret = Sosslib.ReadAppname(sydavan, appId, IntPtr.Zero, ref size);
                    
					if (ret > 0) 
					{
                        // true when the read output contains no data.  this will end up
                        // returning "nameFound" set to "null"
						if (size == 0) 
						{
							nameFound = null;
						}
                        // stores the app name information
                        else
                        {
                            // Size comes from the service. The bytes are decoded as ASCII, so any
                            // non-ASCII bytes do not survive the round trip.
                            byte[] buffer = new byte[size];
                            readStatus = Sosslib.GetReadData(sydavan, buffer, size);

                            // When there is a record, cache the appname and return it.
                            if (readStatus == StateServerException.SC_RETURN_TRUE) 
                            {
                                // The name is cached under the ID just read, so a later
                                // AppNameToId for this name finds it without asking the service.
                                nameFound = Encoding.ASCII.GetString(buffer);

                                // Make sure the map is initialized.
                                if (appNameToIdMap == null) 
                                {
                                    // Double-checked creation of the map. It uses the same type
                                    // lock as AppNameToId so that only one map is ever published.
                                    lock (typeof(StateServerKey)) 
                                    {
                                        if (appNameToIdMap == null) 
                                        {
                                            appNameToIdMap = new HybridDictionary(3);
                                        }
                                    }
                                }

                                lock (appNameToIdMap.SyncRoot) 
                                {
                                    appNameToIdMap[nameFound] = appId;
                                }
                            }
                        }
					}
				}
				catch 
				{
					// If the read began but its data was not collected, the pending data is
					// flushed so the next call on this handle is not out of step.
					if (ret > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE) 
						Sosslib.FlushReadData(sydavan);

					throw;
				}

				// A successful first call means the outcome is decided by the data read, if there
				// was any; an empty name is no name and no error.
				if (ret > 0 && size > 0)
					ret = readStatus;

				if (ret < 0) 
				{
					// An unknown AppID yields null rather than an exception.
					if (ret == ERR_SOSSLIB_ITEM_NOT_FOUND)
						nameFound = null;
					else
						throw StateServerException.GetException("read app name", ret, appId.ToString());
				}
			}
			return nameFound;
		}

		/// <summary>
		/// This Method is called by the EventCallback mechanism to raise or route events
		/// configured through the DataAccessor intance.
		/// </summary>
		internal static int SydavanEventCallback(SydavanObjKey key, uint code) 
		{
			// Returns -1 when the AppID is not registered or when raising the event throws.
			int ret = -1;
			try 
			{
				// Events for AppIDs this process has not registered for are dropped without being
				// raised.
				if (IsAppIdRegisteredForEventCallbacks(key.app_id)) 
				{
					StateServerKey serverKey = new StateServerKey(key);
					ret = (int)DataAccessor.RaiseStateServerEvent(ref serverKey, (StateServerEventCode)code);
				}
			}
			catch (Exception) 
			{
				// Exceptions stop here so that none reaches the native callback caller.
			}
			// swallow exception;

		    return ret;
		}
#endregion
		/// <summary>
		/// The key object is taken as-is, with no display value.
		/// </summary>
		internal StateServerKey(SydavanObjKey sydavan_key)       
            : this(sydavan_key, null) 
		{
		}

        /// <summary>
        /// The array must be exactly a full native key. When isAppIdIncluded is false, the AppID
        /// bytes in it are replaced by DefaultAppId.
        /// </summary>
        internal StateServerKey(byte[] sydavanObjKey, bool isAppIdIncluded) 
            : this()
        {
			if (sydavanObjKey == null)
				throw new ArgumentNullException("sydavanObjKey");
			// The length is checked before the copy, so a short or long array never reaches the
			// SydavanObjKey constructor.
			if (sydavanObjKey.Length != SydavanObjKey.NativeSize)
				throw new ArgumentOutOfRangeException(
					"sydavanObjKey", 
					"The length of the array must match the length of SydavanObjKey");

            // Copy over key value.            
            Key = new SydavanObjKey(sydavanObjKey);

            // Set default app ID if not included.
            if (!isAppIdIncluded) 
                Key.app_id = StateServerKey.DefaultAppId;

            // Both caches are cleared so ToString and GetKeyString rebuild or fetch their values.
            displayValue = null;
            originalStringKey = null;

            // Only check "null keys" at construction time, instead of at
            // writes in each SydaVan method.
            if (SydavanKey.IsNull(Key))
                throw new ArgumentException(
                    "Cannot create a key with all zero key values .");
        }


        #region new (BXM 2.0) API

        // Sets HasSessionStateFilename key flag.  Cannot be public
        // because we don't want users to create keys that may look
        // like session keys to SydaVan.
        internal StateServerKey(SydavanObjKey sydavan_key, string displayValue) 
            : this()
        {
            // The cast to object forces a reference null check whatever equality operators
            // SydavanObjKey may define.
            if ((object)sydavan_key == null)
                throw new ArgumentNullException("sydavan_key");

            // Initialize key
            Key = sydavan_key;            
            // Unlike Init, this constructor skips range and all-zero checks, so internal callers
            // can build any native key.
            this.displayValue = displayValue;
            originalStringKey = null;
        }

        /// <summary>
        /// Hands out the live internal key object, so changes made through it also change this key.
        /// </summary>
        internal SydavanObjKey StorlibKey 
        {
            get { return Key; }
        }

        /// <summary>
        /// Lazily creates the key. The default struct value has a null _key, so any read here
        /// always returns an object.
        /// </summary>
        private SydavanObjKey Key 
        {
            // On a default struct the key created here goes into this copy only. A copy of the
            // struct made earlier does not see it.
            get 
            {
                if ((object)_key == null) 
                    _key = new SydavanObjKey();

                return _key;            
            }
            // The previous native key is disposed before it is replaced. A struct copy that still
            // points to it is left holding a disposed object.
            set 
            {
                if ((object)_key != null)
                    _key.Dispose();
                
                _key = value;
            }
        }

        internal int TypeIndex 
        {
            get { return Key.type_index; }
            // Values outside 0 to 255 are truncated to their low byte.
            set { Key.type_index = (byte)value; }
        }

        internal bool IsNullKey {
            get { return SydavanKey.IsNull(Key); }
        }

        /// <summary>
        /// The destination must have exactly the native key size; the length check stops partial
        /// writes.
        /// </summary>
        internal void CopyTo(byte[] bytes) 
        {
            if (bytes == null) 
                throw new ArgumentNullException("bytes");
            
            if (bytes.Length != SydavanObjKey.NativeSize)
                throw new ArgumentOutOfRangeException("bytes", 
                    "The length of the array must match the length of SydavanObjKey");

            Key.CopyTo(bytes);
        }

        #endregion

        #region Serialization
        /// <summary> 
        /// This constructor is needed in order for .NET Remoting to
        /// gain access to the data in this object.
        /// </summary>
        internal StateServerKey(SerializationInfo info, StreamingContext context) 
        {
            // Restores the exact bytes written by GetObjectData. The display and string caches
            // come back as they were saved, including null.
            this._key = new SydavanObjKey((byte[])info.GetValue("keyBytes", typeof(byte[])));
            this.displayValue = info.GetString("displayValue");
            this.originalStringKey = info.GetString("originalStringKey");
        }
        #endregion

        /// <summary>
        /// Can be used to set a different default AppId, if the application
        /// overloads our Init functions, or has a different AppDomain scheme.
        /// </summary>
        /// <remarks>
        /// <para>
        /// By default, StateServerKey will construct keys with an <a href="#AppId">AppID</a>
        /// derived from the <see cref="T:System.Web.HttpRuntime.AppDomainAppId"/>.
        /// </para>
        /// <para>
        /// <strong>Not recommended</strong> for new development, but can improve performance
        /// in service-heavy environments where many keys are created.
        /// </para>
        /// </remarks>
        public static uint DefaultAppId
        {
            // The first read decides the value for the whole AppDomain unless the setter runs
            // first. The unsynchronised check can let two threads both compute it.
            get
            {
                if (!defaultAppIdInitialized)
                {
                    string domain;
 
                    // Null outside a hosted ASP.NET application, which gives the unnamed AppID.
                    domain = HttpRuntime.AppDomainAppId;

                    if (domain == null)
                    {
                        _defaultAppId = UNNAMED_APP_ID;
                        // Keys under AppID 0 must still receive events, so the unnamed ID is
                        // registered as well.
                        StateServerKey.EnsureUnnamedAppIdRegisteredForEventCallbacks();
                    }
                    else
                    {
                        // this is done to ensure we always put <data> at the end
                        _defaultAppId = StateServerKey.AppNameToId(domain + "<data>");
                    }

                    // Set after the value, so a reader that sees the flag also sees the ID.
                    defaultAppIdInitialized = true;
                }
                return _defaultAppId;
            }
            set
            {
                // Setting the value also stops the lazy lookup, so HttpRuntime is never consulted
                // afterwards.
                defaultAppIdInitialized = true;
                _defaultAppId = value;
            }
        }

        /// <summary>
        /// PRIVATE USE.  Exposed for Sydavan.NET session initialization.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This indicates the AppID which ASP.NET sessions will
        /// be stored under.
        /// </para>
        /// </remarks>
        public static uint AspSessionAppId {
            get {
                if (!aspSessionAppIdInitialized) {
                    // First check for shared appname
                    string appname = null;
                    try {
                        // A shared name lets several applications use the same session AppID.
                        // Configuration errors are ignored and the app-domain ID is used instead.
                        appname = ConfigurationManager.AppSettings["sydavan_SharedAppName"];
                    }
                    catch (Exception) {}

                    // An empty setting is treated as absent.
                    if (appname == null || appname.Length == 0) {
                        appname = HttpRuntime.AppDomainAppId; // Not always ideal, but it is better then "" 
                    }

                    if (appname == null) {
                        _aspSessionAppId = UNNAMED_APP_ID;
                        StateServerKey.EnsureUnnamedAppIdRegisteredForEventCallbacks();
                    }
                    else {
                        // Unlike DefaultAppId, the session name is used without the "<data>"
                        // suffix, so session data and default data get different AppIDs.
                        _aspSessionAppId = StateServerKey.AppNameToId(appname);
                    }

                    // Like DefaultAppId, this value is computed once per AppDomain.
                    aspSessionAppIdInitialized = true;
                }
                return _aspSessionAppId;
            }
        }

        private static uint _aspSessionAppId = UNNAMED_APP_ID;
        private static uint _defaultAppId = UNNAMED_APP_ID;
        private static bool aspSessionAppIdInitialized = false;
        private static bool defaultAppIdInitialized = false;

        // Cache for unnamed app ID
        private static bool unnamedAppIdRegistered = false;
        /// <summary>
        /// A flag rather than the slot cache, because 0 % 5 maps to slot 0, which can hold another
        /// ID.
        /// </summary>
        private static void EnsureUnnamedAppIdRegisteredForEventCallbacks() {
            if (!unnamedAppIdRegistered) {
                // The flag is set even if registration did not succeed, unlike the slot cache
                // below.
                CallbackManager.RegisterAppId(UNNAMED_APP_ID);
                unnamedAppIdRegistered = true;
            }
        }

        // Cache for other app IDs
        private static uint[] recentlyRegisteredAppIds = new uint[] {1, 2, 3, 4, 5};
        /// <summary>
        /// Direct-mapped cache of five slots: an ID lives at appId % 5, and a newer ID in the same
        /// slot evicts it. For example, 7 and 12 both use slot 2.
        /// </summary>
        private static void EnsureAppIdRegisteredForEventCallbacks(uint appId) 
        {
            if (appId == UNNAMED_APP_ID) {
                EnsureUnnamedAppIdRegisteredForEventCallbacks();
                return;
            }

            // The initial entries 1 to 5 sit one past their slot index. None of them can match its
            // own slot, because a slot only matches IDs equal to its index modulo 5, so empty
            // slots never give a false hit.
            uint slot = appId % APP_ID_REGISTRATION_CACHE_SIZE;
            if (recentlyRegisteredAppIds[slot] == appId) {
                return;
            }

            // The slot is cached only after the service confirms registration. A failure is
            // retried on the next call.
            CallbackManager.RegisterAppId(appId);
            if (CallbackManager.GetRegistrationStatus(appId) == RegistrationStatus.Registered)  {
                recentlyRegisteredAppIds[slot] = appId;
            }
        }

        /// <summary>
        /// A cache hit answers without asking the service.
        /// </summary>
        private static bool IsAppIdRegisteredForEventCallbacks(uint appId) {
            uint slot = appId % APP_ID_REGISTRATION_CACHE_SIZE;
            if (recentlyRegisteredAppIds[slot] == appId) {
                return true;
            }

            // A positive answer fills the slot, evicting whatever ID was there before.
            bool isRegistered = CallbackManager.IsAppIdRegistered(appId);
            if (isRegistered) {
                recentlyRegisteredAppIds[slot] = appId;
            }
            return isRegistered;
        }         

        /// <summary>
        /// Returns the <see cref="AppId">AppId</see> corresponding to the given 
        /// name.  
        /// Registers the given application for receiving events 
        /// and notifications associated with the AppID.
        /// </summary>
        /// <param name="appName">The name to register locally.</param>
        /// <returns>The AppID registered for "appName".</returns>
    	public static uint AppNameToId(string appName)
        {
            // register for receiving event notifications of appName.
            return AppNameToId(appName, true);
        }

        /// <summary>
        /// Returns the <see cref="AppId">AppId</see> corresponding to the given 
        /// name, and *optionally* registers the provided application for receiving events 
        /// and notifications associated with the AppID.
        /// </summary>
        /// <param name="appName">The name to register locally.</param>
        /// <param name="registerForEvents">A Boolean indicating whether or not to register
        /// the AppId for events when it is returned.</param>
        /// <returns>The AppID registered for "appName".</returns>
        public static uint AppNameToId(string appName, bool registerForEvents)
        {
    		// A null name is rejected before the map is created.
    		if (appName == null)
    			throw new ArgumentNullException("appName");

            object result = null;
            uint appId;

            // Double-checked creation, shared with AppIdToName through the type lock.
            if (appNameToIdMap == null)
            {
                lock (typeof(StateServerKey))
                {
                    if (appNameToIdMap == null)
                        appNameToIdMap = new HybridDictionary(3);
                }
            }

            lock (appNameToIdMap.SyncRoot)
            {
                // The lock covers only the lookup. Two threads that both miss can each register
                // the name, and the second write overwrites the first.
                result = appNameToIdMap[appName];
            }

            if (result == null)
            {
                // app_name is not in cache
                appId = (uint)Sosslib.RegisterAppname(appName, (uint)appName.Length);

                // The service reports errors as negative ints, which become large uints after the
                // cast. Anything over 28 bits is therefore treated as an error code.
                if (appId > APP_ID_MAX)
                {
                    // Call to sosslib returned an error = appID: TOTALFAILURE!
                    throw new StateServerException(
                        "register AppName \"" + appName + "\" with", (int)appId, null);
                }

                // Cache the name/ID mapping.
                lock (appNameToIdMap.SyncRoot)
                {
                    // The boxed uint cached here is unboxed as uint below and compared by value in
                    // AppIdToName.
                    appNameToIdMap[appName] = appId;
                }
            }
            else
            {
                // The map only ever holds uint values, so this unbox cannot fail on a different
                // type.
                appId = (uint)result;
            }

            // Register current process for event callbacks for this appID.            
            if (registerForEvents)
                EnsureAppIdRegisteredForEventCallbacks(appId);

            // Cache hits still run the registration check when registerForEvents is true.
            return appId;
        }

        /// <summary>
        /// Unregister an AppId for events callbacks.
        /// </summary>
        /// <param name="appId">AppId of interest</param>
        /// <remarks>This method unregisters the provided AppId as well as any cached return values
        /// from previous RegisterForEvents calls.  Therefore this function should only
        /// be used for modal situations, and not in situations where more than one location
        /// desires events for an application.
        /// Note that this is a global operation within a given application domain,
        /// and that if you write your own event consumer for this AppID without calling this
        /// function, then you will get events for it from SydaVan.</remarks>
        public static void UnregisterForEvents(uint appId) {
            // Same slot formula as the registration cache, so this is the only slot the ID can
            // occupy.
            uint slot = appId % APP_ID_REGISTRATION_CACHE_SIZE;

            // Assume slot is filled by requested appID and take it out if it is 
            if (recentlyRegisteredAppIds[slot] == appId) 
            {
                // put another number in the slot, that does not resemble something which is
                // in use for identifying any number. Yes, it is a number < 255.
                // No, this value has been chosen not because its mnemonic, but because it is
                // the only one I can think of right now, since it also has the VALUE-Representation
                // being one more than the index in an array of 5.
                recentlyRegisteredAppIds[slot] = slot + 1;
            }

            // Unregisters with the service even when the slot did not hold this ID.
            CallbackManager.UnregisterAppId(appId);
            
            // Resetting the flag lets a later use of AppID 0 register it again.
            if (appId == UNNAMED_APP_ID) {
                unnamedAppIdRegistered = false;
            }
        }

        /// <summary>
        /// Register an AppId for events callbacks.     
        /// </summary>
        /// <param name="appId">The AppID to register for event callbacks</param>
        /// <remarks>
        /// Calling this function ensures that the request will be issued for the appID.
        /// This call is immediately propagated to Application State Server and if successful,
        /// a local flag is set so no further communication will occur during subsequent operations.
        /// </remarks>
        public static void RegisterForEvents(uint appId) 
        {
            // Skipped when the slot already holds this ID, so a repeat call does not contact the
            // service.
            StateServerKey.EnsureAppIdRegisteredForEventCallbacks(appId);
        }

        #region Public Constructors

        /// <summary>
        /// This API allows the creation of a key from a System.Guid.
        /// It stores the information contained within the guid as a 16 byte value.
        /// The remaining bytes of the key struct will be automatically zero-ed
        /// out.  This method automatically uses <see cref="DefaultAppId"/> for
        /// the AppIDnec part of the key.
        /// </summary>
        /// <param name="uniqueId">The guid that's stored in the key creation.</param>
        public StateServerKey(Guid uniqueId) 
            : this()
        {
            // DefaultAppId is resolved, and possibly registered, before the GUID bytes are
            // checked. An all-zero GUID (Guid.Empty) is rejected by Init.
            Init(DefaultAppId, uniqueId.ToByteArray(), null, null);
        }

        /// <summary>
        /// This API allows the creation of a key from a guid.  It stores the 
        /// in the guid as a 16 byte value.  It stores this value starting at
        /// position 0 in  its local Key storage variable.
        /// Other values in the array are ignored.
        /// </summary>
        /// <param name="appId">This is the appllication name value that can be associated with 
        /// the created state value.  It allows one to gain atomic isolation from other
        /// applications that are using the Application State Server.</param>
        /// <param name="uniqueId">The guid that's stored in the key creation.</param>
        public StateServerKey(uint appId, Guid uniqueId) 
            : this()
        {
            // The 16 GUID bytes exceed the short length, so the key is always a long key.
            Init(appId, uniqueId.ToByteArray(), null, null);
        }

        /// <summary>
        /// This constructor takes the input byte value array and copies it
        /// into the internal key.  If the array is larger than 14 bytes,
        /// this will use the extended key (Long key).  This method automatically 
        /// uses <see cref="DefaultAppId"/> for the AppID part of the key.
        /// </summary>
        /// <param name="keyValue">The byte array that used to create the key.</param>
        public StateServerKey(byte[] keyValue) 
            : this()
        {
            // Null, empty and oversized arrays are rejected by Init.
            Init(DefaultAppId, keyValue, null, null);
        }

        /// <summary>
        /// This constructor takes the provided string value, converts it to bytes,
        /// adds the possible byte Autoencoded flag to the name, and uses it
        /// to set the encoding flags on the key.
        /// </summary>
        /// <param name="keyValue">The byte array that will be copied into the key</param>
        /// <param name="displayValue">Text string that represents the key created by
        /// the byte array.  This is used for display.</param>
        /// This method automatically uses <see cref="DefaultAppId"/> for the AppID part of the key.
        public StateServerKey(byte[] keyValue, string displayValue) 
            : this()
        {
            // The display text is stored as given and never checked against the bytes.
            Init(DefaultAppId, keyValue, displayValue, null);
        }

        /// <summary>
        /// This constructor takes a 4 byte id value and a key value in byte array form,
        /// and create the appropriate key, Copying the ID value in the first 4 bytes
        /// and the binary key value in the last 14 bytes.
        /// </summary>
        /// <param name="appId">This is the A ppllication name value that can be 
        /// associated with  the created state value.  It allows one to gain 
        /// atomic isolation from other  applications that are using the Application State Server.</param>
        /// <param name="keyValue">The byte array that will be copied into the key</param>
        /// <param name="displayValue">Text string that represents the key created by
        /// the byte array.  This is used for display.</param>
        public StateServerKey(uint appId, byte[] keyValue, string displayValue) 
            : this()
        {
            // The AppID must pass Init's range rule: 28 bits or one of the well-known IDs.
            Init(appId, keyValue, displayValue, null);
        }

        /// <summary>
        /// This constructor takes a 4 byte id value, hashing flag, and a key value
        /// in byte array form, and create the appropriate key, Copying the ID 
        /// value in the first 4 bytes
        /// and the hashing flag bit, and the binary key value in the last 13 bytes.
        /// </summary>
        /// <param name="appId">This is the Application Name value that can be 
        /// associated with the created state value.  It allows one to gain 
        /// atomic isolation from other  applications that are using the Application State Server.</param>
        /// <param name="keyValue">The input key byte array.</param>
        /// <param name="displayValue">The string representation of the key byte array</param>
        /// <param name="useKeyHashing">Informs the State Server whether or not to use 
        /// hashing during state retrieval.</param>
        /// <remarks>WARNING: This method produces a key that's not tagged.  Retrieval of the key
        /// is not possible with <see cref="GetKeyString"/>.</remarks>
        public StateServerKey(uint appId, byte[] keyValue, 
                               string displayValue,
                               bool useKeyHashing) 
            : this()
        {
            // Init with no hashing 
            Init(appId, keyValue, displayValue, null);

            // Apply hashing flag.
            if (!useKeyHashing) 
                Key.flags |= SYDAVAN_OBJ_FLAG_NOT_HASHED;
        }

        /// <summary>
        /// This constructor makes an exact copy of the original string in the
        /// StateServerKey object's storable internal portion.  It also sets
        /// up the display string to be the same as the original string.  The
        /// AppID chosen is the <see cref="DefaultAppId"/>.
        /// </summary>
        /// <param name="originalString">The string that will be copied into the key</param>        
        /// <param name="hashedBytes">The bytes representing the original string</param>
        /// <param name="appId">The AppID that</param>
        public StateServerKey(String originalString,
                               byte[] hashedBytes,
                               uint appId) 
            : this()
        {
            // Checked here because Init treats a null string as "no string key" instead of an
            // error.
            if (originalString == null)
                throw new ArgumentNullException("originalString");

            // The string is both the display text and the cached string key, so GetKeyString
            // returns it without a service call.
            Init(appId, hashedBytes, originalString, originalString);
        }

        /// <summary>
        /// This constructor takes the original string and sets it in the
        /// string storage of the key, adding it where it belongs in the 
        /// byte array.  I also sets put the flag to use hashing or not hashing.  
        /// AppID chosen is the <see cref="DefaultAppId"/>.
        /// </summary>
        /// <param name="originalString">The string that will be copied into the key</param>
        /// <param name="hashedBytes">The bytes representing the original string.</param>
        /// <param name="appId">The AppID the original string is bound to.</param>
        /// <param name="useKeyHashing">Informs the State Server whether or not to use 
        /// hashing during state retrieval.</param>
        public StateServerKey(String originalString,
                               byte[] hashedBytes,
                               uint appId,
                               bool useKeyHashing) 
            : this()
        {
            // Same null rule as the three-argument overload.
            if (originalString == null)
                throw new ArgumentNullException("originalString");

            // Initialize with literal key values.
            Init(appId, hashedBytes, originalString, originalString);

            // Disable hashing
            if (!useKeyHashing) 
                Key.flags |= SYDAVAN_OBJ_FLAG_NOT_HASHED;
        }

        /// <summary>
        /// Byte-only key with an explicit AppID. The hashing flag is applied after Init validates.
        /// </summary>
        public StateServerKey(byte[] hashedBytes, 
                               uint appId,
                               string displayValue,
                               bool useKeyHashing) 
            : this()
        {
    	    // byte set initialize
    	    Init(appId, hashedBytes, displayValue, null);

            // Apply hashing flag.
            if (!useKeyHashing) 
                Key.flags |= SYDAVAN_OBJ_FLAG_NOT_HASHED;
        }

        /// <summary>
        /// This constructor takes a key value and uses it for the object id.  It
        /// uses the AppName to derive the AppID if the AppId is not present.  It searches 
        /// by AppName first and then by AppID.  If it can't find the App name, tit will 
        /// attempt to create it and register it on the Application State Server.
        /// </summary>
        /// <param name="appName">
        /// The name that's used to tag all the State data information
        /// with an AppID in the State server service.  This allows an application
        /// to store and protect state from from other applications that share
        /// the Application State Server.
        /// </param>
        /// <param name="keyValue">The object ID used to tag the storable state</param>
        /// <param name="displayValue">A display string for the passed in key</param>
        public StateServerKey(string appName, 
                              byte[] keyValue, 
                              string displayValue) 
            : this()
        {
    		// AppNameToId runs first and may register the name and its event callback even if Init
    		// then rejects the key value.
    		Init(AppNameToId(appName), keyValue, displayValue, null);
        }

        /// <summary>
        /// This constructor is used by SessionProvider to construct keys for accessing
        /// session and related objects.
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="partitionNumber"></param>
        /// <param name="opCode"></param>
        /// <param name="isChunk">true for the key of an object chunk, false for the preamble object</param>
        public StateServerKey(uint appId, int partitionNumber, int opCode, bool isChunk) 
            : this()
        {
            // Laid out as partition number, low byte of the op code, then zero padding. Only the
            // low 8 bits of opCode are kept.
            int[] tmpInts = new int[] {partitionNumber, opCode & 0xFF, 0, 0};
            // Only the first 16 of the 32 bytes are filled, and the rest stay zero. That length
            // must still fit within longKeyLength or Init rejects it.
            byte[] tmpKey = new byte[32];
			
            // BlockCopy copies the ints in the machine's byte order, which is little-endian on
            // this platform.
            Buffer.BlockCopy(tmpInts, 0, tmpKey, 0, tmpInts.Length * 4);
            // If the partition number and op code are both 0 the value is all zeros. Init then
            // throws unless the AppID is nonzero.
            Init(appId, tmpKey, null, null);
            // Session keys are stored unhashed so the same inputs always address the same object.
            Key.flags |= SYDAVAN_OBJ_FLAG_NOT_HASHED;  
            IsSessionKey = true;
            if (isChunk) 
            {
                Key.flags |= SYDAVAN_OBJ_FLAG_SESSION_CHUNK;
            }
        }
        #endregion

        /// <summary>
        /// This implements the ToString method for StateServerKey.  It takes object
        /// of StateServerKey type and gets a readable string from it.
        /// </summary>
        /// <remarks>
        /// This method derives the AppID by the lits on the form AppID[Object id] where
        /// ObjectId is hex number which is at most 32 character long.
        /// </remarks>
        public override string ToString() 
        {
            // Built once per copy of the struct. A copy taken before the first call builds its own
            // text.
            if (displayValue == null) //cached
            {
                if ((Key.flags & SYDAVAN_OBJ_FLAG_SESSION_KEY) != 0)
                {
                    // This is an optimization for the special case of keys that look 
                    // like {APPNAME, <sessionId>, <op code>}.
                    displayValue = SessionAccessor.Encode(Key);
                }
                else
                {
                    // Capacity is a hint only; the builder grows past it for long keys.
                    StringBuilder buf = new StringBuilder(
                        SydavanObjKey_ObjId.NativeSize * 2 + 4 + 32);

                    // Unnamed keys print a fixed placeholder and skip any service lookup.
                    if (Key.app_id == StateServerKey.UNNAMED_APP_ID)
                    {
                        buf.Append("<unnamed application>");
                    }
                    // Special case - AppId==AspSessionAppId is likely an ASP.NET session, so display
                    // the physical application name.
                    else if (Key.app_id == StateServerKey.AspSessionAppId)
                    {
                        buf.Append(HttpRuntime.AppDomainAppId);
                    }
                    else
                    {
                        // Can contact the service; a failure other than not-found throws out of
                        // ToString.
                        string appname = StateServerKey.AppIdToName(Key.app_id);
                        if (appname == null)
                        {
                            // fallback to literal app ID
                            appname = Key.app_id.ToString();
                            // Angle brackets mark a numeric ID shown because no name was found.
                            buf.Append("<").Append(appname).Append(">");
                        }
                        else
                        {
                            buf.Append(appname);
                        }
                    }

                    buf.Append("[");
                    // output hexadecimal object id and ext object id

                    for (int i = 0; i < Key.obj_id.u8_comp.Length; ++i)
                    {
                        buf.Append(Key.obj_id.u8_comp[i].ToString("X2"));
                    }

                    // The extension bytes are printed only for long keys. For a short key they may
                    // hold anything and are not shown.
                    if ((Key.flags & SYDAVAN_OBJ_FLAG_LONG_KEY) != 0)
                    {
                        for (int i = 0; i < Key.ext_obj_id.u8_comp.Length; ++i)
                        {
                            buf.Append(Key.ext_obj_id.u8_comp[i].ToString("X2"));
                        }
                    }

                    buf.Append("]");
                    displayValue = buf.ToString();
                }
                return displayValue;
            }
    		return displayValue;
        }

        /// <summary>
        /// Copies the entire key to a newly allocated byte array.
		/// The first four bytes of this array is the AppID7 field in the LSB format,
		/// and the remaining 14 bytes are the Object Key.
        /// </summary>
        /// <returns>A 18-byte array in little endian format.
        /// [0..3] == LSB-endian AppID;  [bytes 4..17] == the rest of the Sydavan key</returns>
        public byte[] ToByteArray() 
        {
            // The result holds AppID and object ID together, so two keys with the same object ID
            // under different AppIDs give different arrays.
            return Key.GetKeyBytes();
        }

        /// <summary>
        /// Gets the StateServer AppID of the current key.
        /// </summary>
        public uint AppId {
            get {
                return Key.app_id;
            }
        }

        /// <summary> 
        /// This method is used by .NET Remoting to retrieve data
        /// from the object and serialize it into the provided 
        /// SerializationInfo object.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            // The getter never returns null, so this check only guards against a change to it.
            if ((object)Key == null)
                throw new InvalidOperationException("internal: SydavanObjKey is null");
            // Save the key value in bytes.
            byte[] keyBytes = new byte[SydavanObjKey.NativeSize];
            Key.CopyTo(keyBytes);
            info.AddValue("keyBytes", keyBytes);
            info.AddValue("displayValue", displayValue);
            info.AddValue("originalStringKey", originalStringKey);
        }

        /// <summary>
        /// This method determines whether or not two StateServerKeys are equivalent.
        /// If the StateServerKeys are the same, this method returns true.  Otherwise it
        /// returns false.
        /// </summary>
        /// <param name="obj">The object that that's checked against this instance.</param>
        public override bool Equals(Object obj) 
        {
            if (obj == null)
                return false;
            // The exact type must match, and since this is a struct there are no subclasses.
            if (!obj.GetType().Equals(typeof(StateServerKey)))    
                return false;
			
            StateServerKey v = (StateServerKey)obj;
            // Only the native key bytes are compared. Display text and cached strings do not take
            // part.
            return SydavanKey.ObjkeyIsEq(Key, v.Key);
        }

        /// <summary>
        /// This method returns the hashCode for the 
        /// given <see cref="StateServerKey"/> value.
        /// </summary>
        /// <remarks>
        /// This hashcode is copied from the Native SydaVan SDK, and produces
        /// different values from <see cref="GetHashCodeAlt"/>.  It is internal.
        /// </remarks>
        /// <returns>A 4-byte signed Integer that represents the hashCode for the
        /// a particular key value.</returns>
        public override int GetHashCode() 
        {
            // Comes from the native key, so it agrees with Equals, which ignores the cached
            // strings too.
            return Key.GetHashCode();
        }

		/// <summary>
		/// An alternative implementation of the Native SydaVan SDK hashcode.  Produces
		/// a different set of values, and is therefore #internal
		/// </summary>
        internal uint GetHashCodeAlt() 
        {
            return Key.GetHashCodeAlt();
        }

        /// <summary>
        /// Returns the string representation for this key.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this Key.</returns>
        /// <exception cref="StateServerException">Thrown when there is a failure
        /// accessing the SydaVan Service.</exception>
        public string GetKeyString() 
        {
            // Typed keys hold UTF-8 text and must be read with GetUtf8KeyString.
            if (this.IsTypedKey)
                throw new NotSupportedException("Unsupported key encoding.");

            // Keys without the string flag return null at once, without a service call.
            if (originalStringKey == null && HasStringKey)
            {
                // We apparently do not have a cached value in
                // this key and we have to go get it from the service.
                // ret value of the command.

                int ret = UNUSED_SOSSLIB_ERRCODE;
                // Starts at the sentinel so the catch block can flush a read that began but whose
                // data was not collected.
                int readStatus = UNUSED_SOSSLIB_ERRCODE;

                // Size of the data that we will recieve.
                uint size = 0;

                using (StateServerHandle sydavan = new StateServerHandle())
                {
                    try
                    {
                        // A null buffer asks only for the size; the text is fetched by
                        // GetReadData.
                        ret = Sosslib.ReadKeystring(sydavan, StorlibKey, IntPtr.Zero, ref size);
                        
                        if (ret > 0) 
                        {
                            // This object has no string key.
                            if (size == 0) 
                            {
                                originalStringKey = null;
                            } 
                            else 
                            {
                                // Allocate a buffer of the requested size.			        
                                byte[] buffer = new byte[size];
                                readStatus = Sosslib.GetReadData(sydavan, buffer, size);

                                // If a value was received, cache it as a .NET string.
                                if (readStatus == StateServerException.SC_RETURN_TRUE) 
                                {
                                    // Stored as UTF-16, so this decode must stay Unicode to match.
                                    originalStringKey = Encoding.Unicode.GetString(buffer);
                                }
                            }
                        }
                    }
                    catch
                    {
                        if (ret > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE) 
                            Sosslib.FlushReadData(sydavan);
                        
                        throw;
                    }

                    // Once the first call succeeds, the data read, if any, decides the result.
                    if (ret > 0 && size > 0) 
                        ret = readStatus;

                    if (ret < 0) 
                    {
                        // Do not throw an error if key does not have a string component.
                        if (ret == ERR_SOSSLIB_ITEM_NOT_FOUND) 
                        {
                            originalStringKey = null;
                        } 
                        else 
                        {
                            // Throw a descriptive exception: error code is decoded in the function.
                            throw StateServerException.GetException(
                                "read key string", ret, this.ToString());
                        }
                    }
                }
            }

            return originalStringKey;
        }

        public string GetUtf8KeyString() 
        {
            string strVal = null;

            // The opposite rule from GetKeyString: only typed keys are read here.
            if (!this.IsTypedKey)
                throw new NotSupportedException("Unsupported key encoding.");

            // Nothing is cached, so every call goes to the service.
            if (HasStringKey)
            {
                // We apparently do not have a cached value in
                // this key and we have to go get it from the service.
                // ret value of the command.

                int ret = UNUSED_SOSSLIB_ERRCODE;
                int readStatus = UNUSED_SOSSLIB_ERRCODE;

                // Size of the data that we will recieve.
                uint size = 0;

                using (StateServerHandle sydavan = new StateServerHandle())
                {
                    try
                    {
                        ret = Sosslib.ReadKeystring(sydavan, StorlibKey, IntPtr.Zero, ref size);
                        
                        // Sosslib.ReadKeystring will return an empty string for empty keys.
                        if (ret > 0 && size > 0) 
                        {
                            // Allocate a buffer of the requested size.			        
                            byte[] buffer = new byte[size];
                            readStatus = Sosslib.GetReadData(sydavan, buffer, size);

                            // If a value was received, cache it as a .NET string.
                            if (readStatus == StateServerException.SC_RETURN_TRUE) 
                            {
                                // Typed keys hold their string as UTF-8.
                                strVal = Encoding.UTF8.GetString(buffer);
                            }
                        }
                    }
                    catch
                    {
                        if (ret > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE) 
                            Sosslib.FlushReadData(sydavan);
                        
                        throw;
                    }

                    if (ret > 0 && size > 0) 
                        ret = readStatus;

                    if (ret < 0) 
                    {
                        // itemNotFound means that the key does not have a string component.
                        if (ret == ERR_SOSSLIB_ITEM_NOT_FOUND) 
                        {
                            strVal = null;
                        } 
                        else 
                        {
                            // Throw a descriptive exception: error code is decoded in the function.
                            throw StateServerException.GetException(
                                "read UTF-8 key string", ret, this.ToString());
                        }
                    }
                }
            }
            
            return strVal;
        }    

		/// <summary> Tests StateServerKey equality.  </summary> 
       public static bool operator ==(StateServerKey key1, StateServerKey key2) 
        {
			// Like Equals, this compares the native key bytes only.
			return SydavanKey.ObjkeyIsEq(key1.Key, key2.Key);
        }

		// <summary> Tests StateServerKey inequality. </summary> 
        public static bool operator !=(StateServerKey key1, StateServerKey key2) 
        {
			return !SydavanKey.ObjkeyIsEq(key1.Key, key2.Key);
        }

        /// <summary>
        /// Tests whether this key represents session state.
        /// </summary>
        /// <remarks>
        /// <para>
        /// A ASP.NET session state key has a string identifier which can be
        /// obtained by calling <see cref="StateServerKey.GetKeyString"/>.
        /// </para>
        /// <para>
        /// Immutable.
        /// </para>
        /// </remarks>
        /// <value><c>true</c> ifthe key represents session state, <c>false</c> otherwise.</value>
        public bool IsSessionKey 
        {
            get 
            {
                return ((Key.flags & SYDAVAN_OBJ_FLAG_SESSION_KEY) != 0);
            }
            // Internal so that only library code can mark a key as a session key.
            internal set 
            {
                if (value) 
                    Key.flags |= SYDAVAN_OBJ_FLAG_SESSION_KEY;
                else
                    Key.flags &= unchecked((byte)~SYDAVAN_OBJ_FLAG_SESSION_KEY);
            }
        }

        /// <summary>
        /// Tests whether this key represents SydaVan management data.
        /// </summary>
        /// <value><c>true</c> ifthe key represents SydaVan management data, <c>false</c> otherwise.</value>
        public bool IsManagementKey 
        {
            get 
            {
                // The uint AppID is widened to 64 bits before masking, so bits above 32 are always
                // zero on both sides.
                return ((Key.app_id & UINT_MANAGEMENTAPPIDMASK64) == UINT_MANAGEMENTAPPID64);
            }
        }

        /// <summary>
        /// Internal method for converting session state keys to management keys.
        /// </summary>
        /// <returns>The management key corresponding to the given session state key.</returns>
        public StateServerKey ToManagementKey() 
        {
            // Works on a copy, so the original key's AppID is left unchanged.
            SydavanObjKey sydavan_key = new SydavanObjKey(StorlibKey);
            // Skips Init's range check, since a management AppID lies outside the normal range.
            sydavan_key.app_id |= UINT_MANAGEMENTAPPID;

            return new StateServerKey(sydavan_key);
        }

        /// <summary>
        /// Tests if key hashing is used in constructing this key.  Keys that are not hashed can
        /// be returned with <see cref="StateServerKey.ToByteArray"/>.
        /// </summary>
        public bool UseKeyHashing 
        {
            get 
            {
                // Hashing is on unless the NOT_HASHED flag was set by a constructor.
                return ((Key.flags & SYDAVAN_OBJ_FLAG_NOT_HASHED) == 0);
            }
        }

        /// <summary>
        /// Tests whether this key represents chunked session state.
        /// </summary>
        /// <remarks>
        /// Immutable.  This is used only for FSA session provider support.
        /// </remarks>
        public bool IsChunkObject 
        {
            get 
            {
                return (Key.flags & SYDAVAN_OBJ_FLAG_SESSION_CHUNK) != 0;
            }
        }

		// Until some better methods for object keys are introduced,
        // let's explore those concerning ObjectKeyTypes

        /// <summary>
        /// Tests whether this key is typed.
        /// </summary>
        /// <remarks>
        /// Immutable.  A key which is typed has its 14-byte keyvalue in a type-specific format.
        /// This may be a UTF-8 string of up to 15 bytes long or binary data.
        /// </remarks>
        public bool IsTypedKey 
        {
            get 
            {
                return (Key.flags & SYDAVAN_OBJ_FLAG_TYPED_KEY) != 0;
            }
        }

        /// <summary>
        /// Tests whether this key has a string component.
        /// </summary>
        /// <remarks>
        /// Immutable.  For a typed key, this is a UTF-8 string within the key type.  For other keys,
        /// this is the readable original string.
        /// </remarks>
        public bool HasStringKey 
        {
            get 
            {
                return (Key.flags & SYDAVAN_OBJ_FLAG_HAS_STRING_KEY) != 0;
            }
        }
    }
}

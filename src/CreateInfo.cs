using System;

namespace Sydavan.Client
{
	/// <summary>
	/// CreateInfo is used by the 
	/// Create methods
	/// on the DataAccessor object.
	/// With this object, you can describe a timeout interval
	/// plus a preemption priority.
	/// </summary>
	/// <remarks>
	/// Several constructors are provided for CreateInfo. In decreasing
	/// order of control:
	/// <P/>
	/// Constructor number one takes five arguments, and gives you control
	/// over all of the CreateInfo's options:
	/// <UL><LI>
	/// <code>timeoutMinutes</code> sets the timeout interval to a 
	/// user-specified value.
	/// The maximum value of timeoutMinutes is SYDAVAN_MAX_TIMEOUT_MIN,
	/// currently 4,194,303 (69,905 hours or approximately 8 years).
	/// </LI>
	/// <LI>
	/// <code>isAbsoluteTimeout</code> sets whether the object being created
	/// will have:
	/// <UL><LI>
	/// A relative timeout -- the timeout interval is measured from
	/// the last access of the object.
	/// </LI>
	/// <LI>
	/// An absolute timeout -- the timeout interval is measured
	/// from the creation of the object.
	/// </LI></UL></LI>
	/// <LI>
	/// <code>preemptionPriority</code> may be one of:
	/// <UL><LI><code>HighPriority</code> -- the object may be preempted,
	/// but only after all <code>Normal</code> and <code>LowPriority</code>
	/// objects have been preempted.
	/// </LI>
	/// <LI><code>Normal</code> -- the object may be preempted, but
	/// only after all LowPriority objects have been preempted.
	/// </LI>
	/// <LI><code>LowPriority</code> -- the object may be preempted.</LI>
	/// <LI><code>NeverPreempt</code> -- the object will not be preempted,
	/// ever.</LI></UL>
	/// </LI>
	/// <LI>
	/// <code>dependencies</code> takes an array of StateServerKeys.
	/// This array consists of all of the objects that the object 
	/// being created will depend upon. When an object that is being
	/// depended upon has its data removed from memory by object preemption,
	/// or by a DataAccessor.Delete, or times out,
	/// the object depending upon the object will also
	/// have its data removed from memory.
	/// <UL><LI>
	/// The maximum number of objects that an object can depend upon
	/// is determined by the value of the constant MaxDependencies.
	/// </LI>
	/// <LI>
	/// Optionally, a null value can be supplied for this argument.
	/// </LI></UL>
	/// </LI>
	/// <LI>
	/// <code>allowReplication</code> sets the object to be either
	/// replicated or not. If it is replicated, the object may exist
	/// on more than one StateServer node.
	/// </LI>
	/// <LI>
	/// coherencyPolicy and coherencyInterval are used
	/// only when the StateServer is running in GeoServer mode. See
	/// the description for coherencyInterval, below.
	/// </LI>
	/// </UL>
	/// Constructor number two takes one argument, and sets the timeout
	/// interval in minutes, and the other options to their defaults.
	/// <UL>
	/// <LI>
	/// <code>timeoutMinutes</code> has the same meaning and limitations
	/// as in constructor number one.
	/// </LI></UL>
	/// Constructor number three takes no arguments, and sets all of the options
	/// to their defaults. The timeout interval is set to twenty minutes,
	/// the preempt property is set to NORMAL, and the depends property is set to null.
	/// </remarks>
	public class CreateInfo
	{
		// Private constants
		private const int MaxTimeout = 4194303;
		/// <summary>
		/// Dependencies setter rejects arrays longer than this, and SetParams writes one
		/// parent_list slot per dependency, so raising it needs room for that many slots in
		/// parent_list.
		/// </summary>
		private const int MaxDependencyCount = 2;

		// Private fields
		private TimeSpan _timeout;
		/// <summary>
		/// True makes SetParams send absolute_timeout 1 and ignore _isAbsoluteTimeoutOnRead.
		/// </summary>
		private bool _isAbsoluteTimeout;
		/// <summary>
		/// Consulted only when _isAbsoluteTimeout is false; true then sends absolute_timeout 2.
		/// </summary>
		private bool _isAbsoluteTimeoutOnRead;
		private ObjectPreemptionPriority _preemptionPriority;
		
		/// <summary>
		/// Sent to SosslibObjParamsExt as a byte, so every BackingStoreAsyncPolicy value must fit
		/// in a byte.
		/// </summary>
		private BackingStoreAsyncPolicy _backingStoreMode;
		private StateServerKey[] _dependencies;
		private bool _allowReplication;
		private TimeSpan _backingStoreTimeout;
		private GeoServerCoherencyPolicy _coherencyPolicy;
		private TimeSpan _coherencyInterval;
		private bool _allowRemoteAccess;
		/// <summary>
		/// These statics are filled by StaticInit from the static constructor, which runs before
		/// any instance constructor reads them.
		/// </summary>
		private static TimeSpan defaultBackingStoreInterval;
		private static TimeSpan minBackingStoreInterval;
		private static TimeSpan maxTimeoutInterval;

		/// <summary>
		/// Sets every instance field, so constructors that call it first only need to override what
		/// they change; constructors that skip it must set each field themselves.
		/// </summary>
		private void InitDefaults()
		{
			_timeout = TimeSpan.FromMinutes(20);
			_isAbsoluteTimeout = false;
			_preemptionPriority = ObjectPreemptionPriority.Normal;
			_dependencies = null;
			_allowReplication = true;

			// default to relative time read action
			_isAbsoluteTimeoutOnRead = false;

			//	Set backing store mode, interval.
			_backingStoreMode = BackingStoreAsyncPolicy.None;
			// Assigns the field directly, so the 1 second minimum the BackingStoreInterval setter
			// enforces is not re-checked here; 240 seconds is already in range.
			_backingStoreTimeout = defaultBackingStoreInterval;

			// Defaults to no coherency.
			_coherencyPolicy = GeoServerCoherencyPolicy.NoAutoRefresh;
			// defaultCoherencyInterval is declared below, but as a static set by the static
			// constructor it already holds 240 seconds here.
			_coherencyInterval = defaultCoherencyInterval;

			_allowRemoteAccess = true;
		}



    private static TimeSpan defaultCoherencyInterval;
    private static TimeSpan minCoherencyInterval;

    /// <summary>
    /// Runs once per AppDomain before the first CreateInfo is built, so the range checks in the
    /// setters never see zero-valued limits.
    /// </summary>
    static CreateInfo()
		{
			StaticInit();
		}

		private static void StaticInit()
		{
			maxTimeoutInterval = TimeSpan.FromMinutes(MaxTimeout);
			defaultBackingStoreInterval = TimeSpan.FromSeconds(240.0);
			defaultCoherencyInterval = TimeSpan.FromSeconds(240.0);
			minBackingStoreInterval = TimeSpan.FromSeconds(1.0);
			minCoherencyInterval = TimeSpan.FromSeconds(1.0);
		}

	  /// <summary>
	  /// Set the SosslibObjParams structure with the characteristics 
	  /// requested in the CreateInfo class members.
	  /// </summary>
    /// <remarks>
    /// <para>
    /// The CreateInfo members are used to set fields in the
    /// SosslibObjParams structure as follows:
    /// <table>
    ///   <tr>
    ///     <td><b>CreateInfo Value</b></td>
    ///     <td><b>SosslibObjParams Member</b></td>
    ///   </tr>
    ///   
    ///   <tr>
    ///     <td>TimeoutTimeSpan</td>
    ///     <td>timeout (and uses the EncodeTimeoutSeconds function to include the 
    ///     preempt flag if supplied</td>
    ///   </tr>
    ///   
    ///   <tr>
    ///     <td>IsAbsoluteTimeout</td>
    ///     <td>absolute_timeout</td>
    ///   </tr>
    ///
    ///   <tr>
    ///     <td>PreemptionPriority</td>
    ///     <td>allow_lru</td>
    ///   </tr>
    ///
    ///   <tr>
    ///     <td>_dependencies</td>
    ///     <td>num_parents and parent_list</td>
    ///   </tr>
    ///
    ///   <tr>
    ///     <td>AllowReplication</td>
    ///     <td>allow_repl</td>
    ///   </tr>
    ///
    /// </table>
    /// </para>
    /// </remarks>
    internal SosslibObjParamsExt SetParams(SosslibObjParamsExt objParams)
		{
      // Marks the structure as the extended layout that carries the backing-store, coherency and
      // remote-access fields set below.
      objParams.params_ver = 2;

      // Zero is sent raw without going through EncodeTimeoutSeconds.
      if( TimeoutTimeSpan == TimeSpan.Zero )
			{
				objParams.timeout = 0;
			}
			else
			{
				// Convert.ToUInt32 rounds to the nearest whole second, so 90.6 seconds becomes 91;
				// the setter's range check keeps this from going negative or overflowing.
				objParams.timeout = Convert.ToUInt32(TimeoutTimeSpan.TotalSeconds);
				// The encoded value replaces the plain second count.
				objParams.timeout = Sosslib.EncodeTimeoutSeconds(objParams.timeout);
			}

			// Only objects that may never be preempted are kept out of LRU preemption.
			objParams.allow_lru = PreemptionPriority != ObjectPreemptionPriority.NotRemovable;
      objParams.allow_repl       = AllowReplication;

      // BackingStoreMode and DefaultCoherencyPolicy are narrowed to bytes for the native
      // structure.
      objParams.backstore_mode    = (byte)BackingStoreMode;
      // Whole seconds, rounded; the default 240 seconds is sent as 240.
      objParams.backstore_timeout = Convert.ToUInt32(BackingStoreInterval.TotalSeconds);

      objParams.coherency_policy   = (byte)DefaultCoherencyPolicy;
      objParams.coherency_timeout  = Convert.ToUInt32(CoherencyInterval.TotalSeconds);

      objParams.allow_remote       = AllowRemoteAccess;

      // Absolute-on-write wins over absolute-on-read when both flags are true.
      if (IsAbsoluteTimeout)
        objParams.absolute_timeout = (byte)AbsoluteTimeout._absolute; // SOSSLIB_ABSOLUTE_TIMEOUT_ON_WRITE
      else
      if (IsAbsoluteTimeoutOnRead)
        objParams.absolute_timeout = (byte)AbsoluteTimeout._absolute_on_read; // SOSSLIB_ABSOLUTE_TIMEOUT_ON_READ
      else
        objParams.absolute_timeout = (byte)AbsoluteTimeout.False; // SOSSLIB_RELATIVE_TIMEOUT_ON_READ

      // A null array and an empty array both mean no parents.
      if( (_dependencies == null) || (_dependencies.Length == 0) )
			{
        objParams.num_parents = 0;
			}
			else
			{
        // The Dependencies setter caps the length at MaxDependencyCount, so the cast to ushort
        // cannot overflow.
        objParams.num_parents = (ushort)_dependencies.Length;
				for( int i = 0; i < _dependencies.Length; i++ )
				{
          // Copies keys in array order into parent_list, which must have at least as many slots as
          // MaxDependencyCount.
          objParams.parent_list[i] = _dependencies[i].StorlibKey;
				}
			}
			return objParams;
		}

    public CreateInfo()
		{
			InitDefaults();
		}

		/// <summary>
		/// Setting TimeoutMinutes after InitDefaults keeps the other defaults and range-checks the
		/// timeout, throwing ArgumentOutOfRangeException when it is out of range.
		/// </summary>
		public CreateInfo( int timeoutMinutes )
		{
			InitDefaults();

			TimeoutMinutes = timeoutMinutes;
		}

		public CreateInfo( TimeSpan timeout )
		{
			InitDefaults();

			TimeoutTimeSpan = timeout;
		}

		/// <summary>
		/// Does not call InitDefaults, so every field is set explicitly below; leaving one out
		/// would leave it at its zero value.
		/// </summary>
		public CreateInfo( int timeoutMinutes,bool isAbsoluteTimeout,
			ObjectPreemptionPriority preemptionPriority,
			StateServerKey[] dependencies )
		{
			// Each assignment goes through the property setter, so an out-of-range timeout or too
			// many dependencies throws here.
			TimeoutMinutes = timeoutMinutes;
			IsAbsoluteTimeout = isAbsoluteTimeout;
			PreemptionPriority = preemptionPriority;
			Dependencies = dependencies;
			_allowReplication = true;
			IsAbsoluteTimeoutOnRead = false;

			// This CreateInfo has no backing store, nor coherency involved.
			BackingStoreMode = BackingStoreAsyncPolicy.None;
			BackingStoreInterval = defaultBackingStoreInterval;
			DefaultCoherencyPolicy = GeoServerCoherencyPolicy.NoAutoRefresh;
			CoherencyInterval = defaultCoherencyInterval;

			_allowRemoteAccess = true;
		}

		/// <summary>
		/// Same as the four-argument constructor, but the replication flag is taken from the caller
		/// instead of defaulting to true.
		/// </summary>
		public CreateInfo(int timeoutMinutes,bool isAbsoluteTimeout,
			ObjectPreemptionPriority preemptionPriority,
			StateServerKey[] dependencies,bool allowReplication )
		{
			TimeoutMinutes = timeoutMinutes;
			IsAbsoluteTimeout = isAbsoluteTimeout;
			IsAbsoluteTimeoutOnRead = false;
			PreemptionPriority = preemptionPriority;
			Dependencies = dependencies;
			AllowReplication = allowReplication;
			IsAbsoluteTimeoutOnRead = false;

			// This CreateInfo has no backing store, nor coherency involved.
			BackingStoreMode = BackingStoreAsyncPolicy.None;
			BackingStoreInterval = defaultBackingStoreInterval;
			DefaultCoherencyPolicy = GeoServerCoherencyPolicy.NoAutoRefresh;
			CoherencyInterval = defaultCoherencyInterval;

			_allowRemoteAccess = true;
		}

		public CreateInfo(TimeSpan timeout,bool isAbsoluteTimeout,
			ObjectPreemptionPriority preemptionPriority,
			StateServerKey[] dependencies,bool allowReplication )
		{
			TimeoutTimeSpan = timeout;
			IsAbsoluteTimeout = isAbsoluteTimeout;
			IsAbsoluteTimeoutOnRead = false;
			PreemptionPriority = preemptionPriority;
			Dependencies = dependencies;
			AllowReplication = allowReplication;
			IsAbsoluteTimeoutOnRead = false;

			// This CreateInfo has no backing store, nor coherency involved.
			BackingStoreMode = BackingStoreAsyncPolicy.None;
			BackingStoreInterval = defaultBackingStoreInterval;
			DefaultCoherencyPolicy = GeoServerCoherencyPolicy.NoAutoRefresh;
			CoherencyInterval = defaultCoherencyInterval;

			_allowRemoteAccess = true;
		}

		/// <summary>
		/// Maximum number of dependencies supported
		/// </summary>
		public static int MaxDependencies
		{
			get
			{
				return MaxDependencyCount;
			}
		}

		/// <summary>
		/// The timeout interval in minutes. The timeout
		/// interval indicates the maximum amount of time that the object can exist
		/// in the Sydavan data store before it is deleted.
		/// The  behavior of TimeoutInterval is governed
		/// by the other constructor arguments
		/// because an object can be timed out in more than one
		/// way (absolute or relative, or by preemption).
		/// The maximum value of
		/// the timeout interval is 4,194,303 (69,905 hours or approximately 8 years).
		/// This value is represented by the constant SYDAVAN_MAX_TIMEOUT_MIN,
		/// supplied by Sydavan.
		/// </summary>
		public int TimeoutMinutes
		{
			get 
			{ 
				// Rounds to whole minutes, so a 90-second TimeSpan reads back as 2 minutes.
				return Convert.ToInt32(_timeout.TotalMinutes); 
			}
			set
			{
				// Routed through TimeoutTimeSpan so the same range check applies to minute values.
				TimeoutTimeSpan = TimeSpan.FromMinutes(value);
			}
		}

		/// <summary>
		/// The timeout interval. The timeout
		/// interval indicates the maximum amount of time that the object can exist
		/// in the Sydavan data store before it is deleted.
		/// The  behavior of TimeoutInterval is governed
		/// by the other constructor arguments
		/// because an object can be timed out in more than one
		/// way (absolute or relative, or by preemption).
		/// The maximum value of
		/// the timeout interval is 4,194,303 (69,905 hours or approximately 8 years).
		/// This value is represented by the constant SYDAVAN_MAX_TIMEOUT_MIN,
		/// supplied by Sydavan.
		/// </summary>
		public TimeSpan TimeoutTimeSpan
		{
			get
			{
				return _timeout;
			}
			set
			{
				// 0 - 4,194,303 is the allowed range.
				// Use < instead of <= because we need to be
				// able to pass in the max timespan.
				if( (value < TimeSpan.Zero) || (value > maxTimeoutInterval) )
				{
					// Both bounds are inclusive: zero and exactly maxTimeoutInterval are accepted.
					throw new ArgumentOutOfRangeException("value",String.Format(DAStringResources.ERR_TimeoutOutOfRange,MaxTimeout));
				}
				_timeout = value;
			}
		}

		/// <summary>
		/// Causes the object's timeout interval to be measured from the object's 
		/// creation time.
		/// </summary>
		public bool IsAbsoluteTimeout
		{
			get 
			{ 
				return _isAbsoluteTimeout; 
			}
			set 
			{ 
				_isAbsoluteTimeout = value;
			}
		}

		/// <summary>
		/// IsAbsoluteTimeoutOnRead is used only when IsAbsoluteTimeout is false
		/// meaning that the object's timeout uses the relative timeout interval.
		/// When IsAbsoluteTimeoutOnRead is set to false, and IsAbsoluteTimeout
		/// is set to false, the timeout interval is measured relative to the
		/// last access of the object. (Access to the object means either
		/// a DataAccessor.Unlock, or a DataAccessor.Delete, or a DataAccessor.CookieRead
		/// that finds that the CacheErrorCondition.CachedObjectMatch condition is met.)
		/// <P></P>
		/// When IsAbsoluteTimeoutOnRead is set to false, then access to the object
		/// must occur within the relative timeout measured from the last access. Access
		/// to the object is defined to mean a successful DataAccessor.Read,
		/// a DataAccessor.Delete, or a DataAccessor.CookieRead that finds that
		/// the cached object matches the object in the StateServer (such that
		/// a CacheErrorCondition.CachedObjectMatch status is returned).
		/// </summary>
		public bool IsAbsoluteTimeoutOnRead
		{
			get
			{ 
				return _isAbsoluteTimeoutOnRead;
			}
			set
			{
				_isAbsoluteTimeoutOnRead = value;
			}
		}

		/// <summary>
		/// Indicates whether the object being created may be preempted, or
		/// what the priority ole should be in order to preempt the
		/// object.
		/// </summary>
		public ObjectPreemptionPriority PreemptionPriority
		{
			get 
			{
				return _preemptionPriority;
			}
			set
			{
				_preemptionPriority = value;				
			}
		}

		/// <summary>
		/// Indicates the synchronization policy between the cache and the
		/// backing store. 
		/// </summary>
		public BackingStoreAsyncPolicy BackingStoreMode
		{
			get
			{
				return _backingStoreMode;
			}
			set
			{
				_backingStoreMode = value;
			}
		}

		/// <summary>
		/// Indicates exactly which StateServerKeys will be deleted when the 
		/// object being created is deleted from memory.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The maximum number of keys that can appear in this array
		/// is indicated by the MaxDependencies constant.
		/// </para>
		/// 
		/// <para>
		/// When the object that is identified by the key placed in the 
		/// _dependencies array is deleted by any means, that includes
		/// deletion by preemption, absolute/relative/null timeout,
		/// or a Delete, then the object owned by the CreateInfo
		/// instance will also be deleted from memory.
		/// </para>
		/// 
		/// <para>
		/// The dependencies can only be
		/// set at the time of creation. There is an optimization provided
		/// that will allow the object being created in the call and the
		/// objects being depended upon to be colocated. This guarantees that
		/// if a sydavan node returns an UnavailableResource error or SosslibErrors.SYDAVAN_E_RESOURCE_UNAVAIL,
		/// in the case of the .NET version, then it's known whether or not the
		/// targeted node owns any of the objects being depended upon. If the
		/// node returns the unavailable resource code, it certainly does not 
		/// own the objects being depended upon, and so you're free to wait until
		/// the network routing is corrected, or try on another node. If the
		/// node returns COSSR_E_NONE (Sydavan.Client.DAConstants.SYDAVAN_E_NONE),
		/// then it's known that the node did own all the objects depended upon.
		/// </para>
		/// </remarks>
		public StateServerKey [] Dependencies
		{
			get
			{
				return _dependencies;
			}
			set
			{
				// A null value is allowed and skips the length check.
				StateServerKey [] dependencies = value;
				if( null != dependencies )
				{
					int numDependencies = dependencies.Length;
					if( numDependencies > MaxDependencyCount )
					{
						throw new ArgumentException(string.Format(DAStringResources.ERR_TooManyDependencies,numDependencies,MaxDependencyCount),"value");
					}
				}
				// Stores the caller's array reference, so later changes to that array show up in
				// SetParams.
				_dependencies = value;
			}
		}

		/// <summary>
		/// Determines whether the object will be replicated by the backup mechanism.
		/// </summary>
		public bool AllowReplication
		{
			get
			{
				return _allowReplication;
			}
			set
			{
				_allowReplication = value;
			}
		}

		/// <summary>
		/// Sets the time interval between writes to a backing store
		/// mechanism. Setting this value affects the granularity of backing
		/// store writes. More writes (with a smaller interval) may give
		/// better data consistency to other backing store readers (GeoServer
		/// or other clients of the backing store), but will incur a higher
		/// overhead on the StateServer.
		/// 
		/// The zero value is invalid.
		/// </summary>
		public TimeSpan BackingStoreInterval
		{
			get
			{
				return _backingStoreTimeout;
			}
			set
			{
				// 1+ - 4,194,303 is the allowed range.
				// Use < instead of <= because we need to be
				// able to pass in the max timespan.
				if( (value < minBackingStoreInterval) || (value > maxTimeoutInterval) )
				{
					// Zero is rejected because the minimum is 1 second.
					throw new ArgumentOutOfRangeException("backingStoreInterval",String.Format(DAStringResources.ERR_BackingStoreIntervalOutOfRange,MaxTimeout));
				}
				_backingStoreTimeout = value;
			}
		}

		/// <summary>
		/// Sets the default coherency policy that is used ONLY for 
		/// StateServers running in GeoServer mode. This coherency
		/// policy is used only when reads do not specify a different
		/// policy. If a read specifies a coherency policy other than
		/// the default, then that policy replaces the default, both
		/// for that read, and for all future reads.
		/// </summary>
		public GeoServerCoherencyPolicy DefaultCoherencyPolicy
		{
			get
			{
				return _coherencyPolicy;
			}
			set
			{
				_coherencyPolicy = value;
			}
		}

		/// <summary>
		/// The coherency interval to be used on read calls created by
		/// DataAccessor.Create. Must be specified if
		/// and only if AsRead is true. Specifies how long
		/// an object will be kept in the GeoServer cache. The 
		/// rest of the object's timeout, e.g., its deletion from
		/// a cache, depends upon how the object's UnCached
		/// timeout is specified.
		///
		/// Note that this interval is valid only in the case that the 
		///	coherency policy is GeoServerCoherencyPolicy.AutoRefresh or GeoServerCoherencyPolicy.NoAutoRefresh.
		/// </summary>
		public TimeSpan CoherencyInterval
		{
			get
			{
				return _coherencyInterval;
			}
			set
			{
				// 1+ - 4,194,303 is the allowed range.
				// Use < instead of <= because we need to be
				// able to pass in the max timespan.
				if( (value < minCoherencyInterval) || (value > maxTimeoutInterval) )
				{
					// Same 1 second to maxTimeoutInterval range as the backing store interval.
					throw new ArgumentOutOfRangeException("coherencyInterval",String.Format(DAStringResources.ERR_CoherencyIntervalOutOfRange,MaxTimeout));
				}
				_coherencyInterval = value;
			}
		}

		/// <summary>
		/// Disallows access to this object from APIs that might use a
		/// remote access path. See the description for DataAccessor.AggregateLockTickets
		/// for more information.
		/// </summary>
		public bool AllowRemoteAccess
		{
			get
			{
				return _allowRemoteAccess;
			}
			set
			{
				_allowRemoteAccess = value;
			}
		}

	}

}

using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Extended customer object metadata.
    /// </summary>
    [Serializable]
    public class ExtendedObjectMetadata
        : ObjectMetadata
    {
        private int _objectSize;
        private TimeSpan _timeout;
        private bool _isAbsoluteTimeout;
        private bool _isAbsoluteTimeoutOnRead;
        private bool _isReplicationAllowed;
        private ObjectPreemptionPriority _preemptionPriority;
        private StateServerKeyList _parents;
        private BackingStoreAsyncPolicy _backingStoreMode;
        private TimeSpan _backingStoreTimeout;
        private GeoServerCoherencyPolicy _coherencyPolicy;
        private TimeSpan _coherencyInterval;
        private bool _allowRemoteAccess;
        private bool _isProxy;
        private TimeoutType _timeoutType;
        private static readonly DateTime Epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
        private DateTime _createTime;
        private DateTime _updateTime;
        private uint _readCount;
        private uint _updateCount;

        /// <summary>
        /// Decodes the raw native metadata block; throws InvalidOperationException when the
        /// backing-store mode or coherency policy byte is not one of the known values.
        /// </summary>
        internal ExtendedObjectMetadata( byte[] serializedMetadata )
                : base( serializedMetadata )
        {
            SydavanObjMetadata metadata = new SydavanObjMetadata( serializedMetadata );

            // A raw timeout of zero maps to TimeSpan.Zero whatever the granularity byte says; any
            // granularity other than Second is read as minutes.
            if ( metadata.timeout == 0 )
            {
                this._timeout = TimeSpan.Zero;
            }
            else if ( metadata.timeout_granularity == (byte) TimeoutGranularity.Second )
            {
                this._timeout = TimeSpan.FromSeconds( metadata.timeout );
            }
            else
            {
                this._timeout = TimeSpan.FromMinutes( metadata.timeout );
            }

            this._objectSize = (int) metadata.size;
            this._isReplicationAllowed = metadata.allow_repl;
            this._allowRemoteAccess = metadata.allow_remote;
            this._isProxy = metadata.is_proxy != 0;

            // The absolute_timeout byte is a three-way value: 0 is sliding, 1 is absolute, and
            // every other value is treated as reset-on-update with the on-read flag set.
            if ( metadata.absolute_timeout == (byte) AbsoluteTimeout.False )
            {
                _isAbsoluteTimeout = _isAbsoluteTimeoutOnRead = false;
                _timeoutType = TimeoutType.Sliding;
            }
            else if ( metadata.absolute_timeout == (byte) AbsoluteTimeout._absolute )
            {
                this._isAbsoluteTimeout = true;
                _isAbsoluteTimeoutOnRead = false;
                this._timeoutType = TimeoutType.Absolute;
            }
            else
            {
                this._isAbsoluteTimeout = false;
                this._isAbsoluteTimeoutOnRead = true;
                this._timeoutType = TimeoutType.ResetOnUpdate;
            }

            this._preemptionPriority =
                metadata.allow_lru ? ObjectPreemptionPriority.Normal : ObjectPreemptionPriority.NotRemovable;

            // Parent keys are decoded here, before the policy switches, so a length mismatch in
            // the parent tail throws before the remaining fields are read.
            InitializeParentKeys( metadata, serializedMetadata );

            switch ( metadata.backstore_mode )
            {
                case (byte) BackingStoreAsyncPolicy.None:
                    this._backingStoreMode = BackingStoreAsyncPolicy.None;
                    this._backingStoreTimeout = TimeSpan.Zero;
                    break;

                case (byte) BackingStoreAsyncPolicy.RefreshAhead:
                    this._backingStoreMode = BackingStoreAsyncPolicy.RefreshAhead;
                    this._backingStoreTimeout = TimeSpan.FromSeconds( metadata.backstore_timeout );
                    break;

                case (byte) BackingStoreAsyncPolicy.WriteBehind:
                    this._backingStoreMode = BackingStoreAsyncPolicy.WriteBehind;
                    this._backingStoreTimeout = TimeSpan.FromSeconds( metadata.backstore_timeout );
                    break;

                default:
                    throw new InvalidOperationException( DAStringResources.ERR_UnexpectedBackingStoreMode );
            }

            switch ( metadata.coherency_policy )
            {
                case (byte) CoherencyMode._none:
                    this._coherencyPolicy = GeoServerCoherencyPolicy.NoAutoRefresh;
                    this._coherencyInterval = TimeSpan.Zero;
                    break;

                case (byte) CoherencyMode._poll:
                    this._coherencyPolicy = GeoServerCoherencyPolicy.Poll;
                    this._coherencyInterval = TimeSpan.FromSeconds( metadata.coherency_timeout );
                    break;

                case (byte) CoherencyMode._notify:
                    this._coherencyPolicy = GeoServerCoherencyPolicy.Notify;
                    this._coherencyInterval = TimeSpan.FromSeconds( metadata.coherency_timeout );
                    break;

                default:
                    throw new InvalidOperationException( DAStringResources.ERR_UnexpectedCoherencyMode );
            }

            // Create and update times are Unix seconds, read as UTC offsets from the 1970 epoch;
            // for example, 86400 gives 1970-01-02 00:00 UTC.
            this._createTime = Epoch.AddSeconds( metadata.create_tm );
            this._updateTime = Epoch.AddSeconds( metadata.update_tm );
            // Reads and updates are counted in the generic param0 and param1 slots of the native
            // block.
            this._readCount = metadata.param0;
            this._updateCount = metadata.param1;
        }

        /// <summary>
        /// Copies every field. The parent list is shared by reference, not copied.
        /// </summary>
        protected ExtendedObjectMetadata( ExtendedObjectMetadata copyFrom )
                : base( copyFrom )
        {
            this._objectSize = copyFrom._objectSize;
            this._timeout = copyFrom._timeout;
            this._isAbsoluteTimeout = copyFrom._isAbsoluteTimeout;
            this._isReplicationAllowed = copyFrom._isReplicationAllowed;
            this._preemptionPriority = copyFrom._preemptionPriority;
            this._parents = copyFrom._parents;
            this._backingStoreMode = copyFrom._backingStoreMode;
            this._backingStoreTimeout = copyFrom._backingStoreTimeout;
            this._createTime = copyFrom._createTime;
            this._updateTime = copyFrom._updateTime;
            this._isAbsoluteTimeoutOnRead = copyFrom._isAbsoluteTimeoutOnRead;
            this._coherencyPolicy = copyFrom._coherencyPolicy;
            this._coherencyInterval = copyFrom._coherencyInterval;
            this._allowRemoteAccess = copyFrom._allowRemoteAccess;
            this._isProxy = copyFrom._isProxy;
            this._timeoutType = copyFrom._timeoutType;
            this._readCount = copyFrom._readCount;
            this._updateCount = copyFrom._updateCount;
        }

        /// <summary>
        /// The native block holds at most two parent keys inline; any further parents follow the
        /// fixed block as packed keys at the end of the serialized bytes.
        /// </summary>
        private void InitializeParentKeys( SydavanObjMetadata metadata, byte[] serializedMetadata )
        {
            if ( metadata.num_parents == 0 )
            {
                _parents = StateServerKeyList.EmptyList;
            }
            else
            {
                StateServerKey[] parentList = new StateServerKey[ metadata.num_parents ];

                if ( metadata.num_parents >= 1 )
                {
                    parentList[ 0 ] = new StateServerKey( metadata.parent_list[ 0 ] );
                }

                if ( metadata.num_parents >= 2 )
                {
                    parentList[ 1 ] = new StateServerKey( metadata.parent_list[ 1 ] );
                }

                if ( metadata.num_parents >= 3 )
                {
                    // For example, 5 parents means 3 keys in the tail, so the serialized length
                    // must equal the fixed size plus 3 times the key size.
                    int parentLength = ( metadata.num_parents - 2 ) * SydavanObjKey.NativeSize;

                    if ( serializedMetadata.Length != SydavanObjMetadata.NativeSize + parentLength )
                    {
                        throw new InvalidOperationException( DAStringResources.ASSERT_UnexpectedMetadataLength );
                    }

                    // The offset starts at the end of the fixed-size block, where the third parent
                    // key begins.
                    int parentKeyOffset = SydavanObjMetadata.NativeSize;

                    for ( int idx = 2; idx < metadata.num_parents; ++idx )
                    {
                        parentList[ idx ] = new StateServerKey( new SydavanObjKey( serializedMetadata, parentKeyOffset, SydavanObjKey.NativeSize ) );
                        parentKeyOffset += SydavanObjKey.NativeSize;
                    }
                }

                _parents = new StateServerKeyList( parentList );
            }
        }

        /// <summary>
        /// Always writes the timeout in second granularity, the inverse of the constructor's
        /// decoding, so a timeout read in minutes goes back out as seconds.
        /// </summary>
        internal override void CopyTo( SydavanObjMetadata sydavanMetadata )
        {
            base.IndexCollection.CopyTo( sydavanMetadata.index_spec );
            if ( this.TimeoutTimeSpan == TimeSpan.Zero )
            {
                sydavanMetadata.timeout = 0;
            }
            else
            {
                // Convert.ToUInt32 rounds fractional seconds to the nearest whole second and
                // throws OverflowException if the value does not fit in 32 bits.
                sydavanMetadata.timeout = Sosslib.EncodeTimeoutSeconds( Convert.ToUInt32( this.TimeoutTimeSpan.TotalSeconds ) );
            }
            sydavanMetadata.timeout_granularity = (byte) TimeoutGranularity.Second;
            sydavanMetadata.allow_lru = PreemptionPriority != ObjectPreemptionPriority.NotRemovable;
            sydavanMetadata.allow_repl = this.IsReplicationAllowed;
            sydavanMetadata.backstore_mode = (byte) BackingStoreMode;
            sydavanMetadata.backstore_timeout = Convert.ToUInt32( BackingStoreInterval.TotalSeconds );
            sydavanMetadata.coherency_policy = (byte) DefaultCoherencyPolicy;
            sydavanMetadata.coherency_timeout = Convert.ToUInt32( CoherencyInterval.TotalSeconds );
            sydavanMetadata.allow_remote = this.AllowRemoteAccess;
            sydavanMetadata.is_proxy = (byte) ( IsProxy ? 1 : 0 );

            // The two absolute flags are checked in order, so if both are set, the plain absolute
            // mode wins.
            if ( IsAbsoluteTimeout )
            {
                sydavanMetadata.absolute_timeout = (byte) AbsoluteTimeout._absolute;
            }
            else if ( IsAbsoluteTimeoutOnRead )
            {
                sydavanMetadata.absolute_timeout = (byte) AbsoluteTimeout._absolute_on_read;
            }
            else
            {
                sydavanMetadata.absolute_timeout = (byte) AbsoluteTimeout.False;
            }

            // The count is narrowed to ushort, so it must agree with the number of keys that
            // CopyTo writes into parent_list.
            sydavanMetadata.num_parents = (ushort) Parents.Count;
            this.Parents.CopyTo( sydavanMetadata.parent_list );
        }

        /// <summary>
        /// Gets the size of the object in bytes.
        /// </summary>
        /// <value>The size of then object, in bytes.</value>
        public int ObjectSize
        {
            get { return this._objectSize; }
        }

        /// <summary>
        /// Gets the number of minutes that the object is allowed to exist after create or last update.
        /// </summary>
        /// <value>The number of minutes that the object is allowed to exist after create or last update.</value>
        public int Timeout
        {
            // Rounds to the nearest whole minute, so a 90-second timeout reports 2 and a 20-second
            // timeout reports 0.
            get { return Convert.ToInt32( this._timeout.TotalMinutes ); }
        }

        /// <summary>
        /// Gets the amount of time the object is allowed to exist after create or last update.
        /// </summary>
        /// <value>The amount of time that the object is allowed to exist after create or last update.</value>
        public TimeSpan TimeoutTimeSpan
        {
            get { return this._timeout; }
        }

        /// <summary>
        /// Indicates whether the timeout for this object is absolute or resets with each update.
        /// </summary>
        /// <value><c>true</c> if the timeout is absolute, <c>false</c> if the timeout resets with each timeout.</value>
        /// <remarks>
        /// If this value is <c>false</c> and the <see cref="IsAbsoluteTimeoutOnRead" /> property is <c>false</c>, the time will reset on each update.
        /// </remarks>
        public bool IsAbsoluteTimeout
        {
            get { return this._isAbsoluteTimeout; }
        }

        /// <summary>
        /// Indicates whether the timeout should reset on read for this object.
        /// </summary>
        /// <value><c>true</c> if the object should be purged <see cref="TimeoutTimeSpan" /> after last get; otherwise <c>false</c>.</value>
        public bool IsAbsoluteTimeoutOnRead
        {
            get { return this._isAbsoluteTimeoutOnRead; }
        }

        /// <summary>
        /// Gets a value indicating how the state servers will treat the item's timeout.
        /// </summary>
        /// <value>The timeout type.</value>
        /// <remarks>
        /// The preferred way to set <c>TimeoutType</c> is via the appropriate constructors for <see cref="ObjectMetadata" />.
        /// </remarks>
        public TimeoutType TimeoutType
        {
            get { return this._timeoutType; }
        }

        /// <summary>
        /// Indicates whether the object may be copied to other state servers for load balancing.
        /// </summary>
        /// <value><c>true</c> if the object may be replicated; otherwise <c>false</c>.</value>
        public bool IsReplicationAllowed
        {
            get { return this._isReplicationAllowed; }
        }

        /// <summary>
        /// Gets the relative priority of the object when the state servers are purging objects due to storage constraints.
        /// </summary>
        /// <value>The value indicating the object's preemption priority.</value>
        public ObjectPreemptionPriority PreemptionPriority
        {
            get { return this._preemptionPriority; }
        }

        /// <summary>
        /// Gets the list of parent state server keys for this customer object.
        /// </summary>
        /// <value>The list of parent state server keys.</value>
        public StateServerKeyList Parents
        {
            get { return this._parents; }
        }

        /// <summary>
        /// Gets the policy that governs backing store activities.
        /// </summary>
        /// <value>The backing store mode.</value>
        public BackingStoreAsyncPolicy BackingStoreMode
        {
            get { return this._backingStoreMode; }
        }

        /// <summary>
        /// Gets the backing store write-behind queuing delay, or the refresh-ahead timeout.
        /// </summary>
        /// <value>The backing store interval.</value>
        public TimeSpan BackingStoreInterval
        {
            get { return this._backingStoreTimeout; }
        }

        /// <summary>
        /// Gets the geographic cache coherency policy to apply if none is provided on a geographic read/change operation.
        /// </summary>
        /// <value>The default coherency policy.</value>
        public GeoServerCoherencyPolicy DefaultCoherencyPolicy
        {
            get { return this._coherencyPolicy; }
        }

        /// <summary>
        /// Gets the coherency interval used for polling or lease administration.
        /// </summary>
        /// <value>The coherency interval.</value>
        public TimeSpan CoherencyInterval
        {
            get { return this._coherencyInterval; }
        }

        /// <summary>
        /// Gets a value indicating whether this object has been injected in the proxy state by the proxy info sets .
        /// </summary>
        /// <value><c>true</c> if this object has been injected in the proxy state; otherwise, <c>false</c>.</value>
        public bool IsProxy
        {
            get { return this._isProxy; }
        }
        /// <summary>
        /// Gets a value indicating whether this object has been enabled for remote access .
        /// </summary>
        /// <value><c>true</c> if this object has been enabled for remote access; otherwise, <c>false</c>. It is false by default.</value>
        public bool AllowRemoteAccess
        {
            get { return this._allowRemoteAccess; }
        }
        
        /// <summary>
        /// Gets the time the object was created on the state server cluster.
        /// </summary>
        /// <value>The create time.</value>
        /// <remarks>
        /// Because of potential clock skews between a web server and state server, including Encina state servers on Windows, this value may not be used for calculations such as age.
        /// </remarks>
        public DateTime CreateTime
        {
            get { return this._createTime; }
        }

        /// <summary>
        /// Gets the time the object was last updated on the state server cluster.
        /// </summary>
        /// <value>The last update time.</value>
        /// <remarks>
        /// Because of potential clock skews between a web server and state server, including Encina state servers on Windows, this value may not be used for calculations such as age.
        /// </remarks>
        public DateTime UpdateTime
        {
            get { return this._updateTime; }
        }

        /// <summary>
        /// Gets the number of times the object was read from the state server cluster.
        /// </summary>
        /// <value>The number of reads.</value>
        public uint ReadCount
        {
            get { return this._readCount; }
        }

        /// <summary>
        /// Gets the number of times the object was updated in the state server cluster.
        /// </summary>
        /// <value>The number of updates.</value>
        public uint UpdateCount
        {
            get { return this._updateCount; }
        }
    }
}

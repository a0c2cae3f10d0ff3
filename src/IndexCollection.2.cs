namespace Sydavan.Client {
    using System.Collections;
    using System.Resources;
    using System.Threading;
    using System;
    using Sydavan.Client.Resources;

    /// <summary>
    /// A Strongly-typed collection of Sydavan.Client.IndexValue instances.
    /// <remark>
    /// This class should not be instansiated by the programmer. It is
    /// defined as a public class to provide strong typing in an index
    /// query collection. It should be used as input to the
    /// <see cref="ServiceControl.GetStateServer(IndexCollection)" /> method.
    /// It represents a set of alternative indexes that could be used to
    /// find the state server attached to a given client.
    /// </remark>
    /// </summary>
    [Serializable]
    unsafe public partial class IndexCollection : IList, ICollection, IEnumerable, IFilter {
        /// <summary>
        /// Returns the maximum number of index values that can be set
        /// in an <c>IndexCollection</c>.
        /// </summary>
        unsafe public static int MaxIndexValues {
            // The fixed capacity of 8 is repeated as a literal in both constructors and in the
            // native reader, so changing this value alone leaves the collection and the native
            // layout out of step.
            get {
                return 8;
            }
        }
        unsafe private void CheckBounds(int index) {
            if (index < 0 || index >= _items.Length) {
                // The message reports the capacity, not the number of slots in use.
                throw new ArgumentOutOfRangeException("index", index, string.Format(StringResources.ERR_IndexOutOfRange, _items.Length));
            }
        }
        unsafe private void CheckType(object value) {
            // Null passes the type check so that slots can be cleared through the untyped
            // interfaces.
            if (value != null) {
                if (!typeof(IndexValue).IsAssignableFrom(value.GetType()))
                    throw new ArgumentException(StringResources.ERR_MustBeTypedAsIndexValue, "value");
            }
        }
        /// <summary>
        /// Counts non-null slots, which differs from Count: Count is always the array length, 8,
        /// whatever is set.
        /// </summary>
        unsafe private int GetInUseIndexValues() {
            int count = 0;
            for (int i = 0; i < _items.Length; i++)
                if (_items[i] != null)
                    count++;
            return(count);
        }
        /// <summary>
        /// A plain index collection always filters with MatchAll; FilterCollection reimplements
        /// this member to return its settable option.
        /// </summary>
        unsafe MatchOptions IFilter.MatchOptions() {
            return MatchOptions.MatchAll;
        }
        unsafe object IList.this[int index] {
            get {
                return this[index];
            }
            set {
                CheckType(value);
                // CheckType has already thrown for a wrong type, so the as-cast yields null only
                // when value itself was null, which clears the slot.
                this[index] = value as IndexValue;
            }
        }
        unsafe int IList.Add(object value) {
            // Adding is refused because the slots are preallocated; callers assign through the
            // indexer or Insert instead.
            throw new NotSupportedException(StringResources.ERR_IndexCollectionIsFixedSize);
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe bool IList.Contains(object value) {
            return(Array.IndexOf(_items, value) >= 0);
        }
        unsafe int IList.IndexOf(object value) {
            return Array.IndexOf(_items, value);
        }
        unsafe void IList.Insert(int index, object value) {
            CheckType(value);
            Insert(index, (IndexValue)value);
        }
        unsafe void IList.Remove(object value) {
            int index = Array.IndexOf(_items, value);
            if (index >= 0)
                RemoveAt(index);
        }
        unsafe internal byte[] ToInvokeParameterData(uint opCode, uint appId, IFilter filter) {
            // The trailing null and zeros select the variant with no extra payload.
            return ToInvokeParameterData(opCode, appId, filter, null, 0, 0, 0);
        }
        /// <summary>
        /// Gets the number of elements of the collection.
        /// </summary>
        unsafe public virtual int Count {
            get {
                return _items.Length;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the collection has a fixed size.
        /// </summary>
        unsafe public virtual bool IsFixedSize {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return true;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the collection is readonly.
        /// </summary>
        unsafe public virtual bool IsReadOnly {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread-safe).
        /// </summary>
        unsafe public virtual bool IsSynchronized {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return true;
            }
        }
        /// <summary>
        /// Gets an object that can be used to synchronize access to this collection.
        /// </summary>
        unsafe public virtual object SyncRoot {
            get {
                // The item array doubles as the lock object, so any outside code that locks
                // SyncRoot blocks every writer here.
                return _items;
            }
        }
        /// <summary>
        /// Gets the index collection of this filter.
        /// </summary>
        unsafe public virtual IndexCollection GetIndexCollection() {
            return(this);
        }
        /// <summary>
        /// The cache of items held in this collection.
        /// </summary>
        unsafe internal IndexValue[] _items;
        /// <summary>
        /// Constructs a new index collection.
        /// <remarks>
        /// The member type of this collection is a typed representation of an index. A given index represents an index attached
        /// to a state server registration and can be of type; <c>string</c>, <c>double</c>,
        /// <c>int</c>, <c>uint</c>, <c>long</c>, <c>ulong</c>, <c>float</c>, <c>DateTime</c>,
        /// <c>bool</c>, <c>byte</c> or a generic <c>Guid</c>.
        /// To add an index to the collection, one could use the
        /// <c>StringIndex</c>, <c>DoubleIndex</c>, <c>IntIndex</c>,
        /// <c>UIntIndex</c>, <c>LongIndex</c>, <c>ULongIndex</c>, <c>FloatIndex</c>,
        /// <c>DateTimeIndex</c>, <c>BoolIndex</c>, <c>ByteIndex</c> or
        /// <c>GuidIndex</c> class to produce a valid <c>IndexValue</c>. An
        /// index value can be assigned any value including <c>null</c> (Nothing
        /// in VB).
        /// Indexes are useful when a client needs to hide state servers 
        /// of a given service from other state servers of the same 
        /// service. This can be done by supplying the same index to both
        /// the state server and the client.
        /// <example>
        /// This example demonstrates how an index could be created
        /// and used to query for a state server.
        /// <code>
        /// // Create a new index.
        /// StringIndex nickNameIndex = new StringIndex("nickName", "eagle666");
        /// IndexCollection indexes = new IndexCollection();
        /// // Add the created index to the index collection.
        /// indexes[0] = nickNameIndex;
        /// // Finally, get hold of a service
        /// ServiceControl sc = new ServiceControl();
        /// sc.Attach();
        /// StateServerKey[] keys = sc.GetStateServer(indexes);
        /// </code>
        /// Say you are constructing a Voice Over IP service and
        /// instead of dialing your buddies using their phone number you
        /// want to have nick names attached to your buddies. This can be
        /// achieved by specifing a <c>nickName</c> index to the
        /// initial numbers of your buddy registrations. This way state
        /// servers will be registered as <c>VoiceOverIP</c>  state
        /// servers hiding the details of the nick name. The only thing you then
        /// have to do on the client side is to specify that you are looking
        /// for the one state server with <c>VoiceOverIP</c> as the service name
        /// and the nick name specified in the index collection.
        /// <code>
        /// // Compose the index collection.
        /// StringIndex nickNameIndex = new StringIndex("nickName", "buddy42");
        /// IndexCollection indexes = new IndexCollection();
        /// indexes[0] = nickNameIndex;
        /// // Get hold of a service
        /// using (ServiceControl sc = new ServiceControl()) {
        ///     sc.Attach();
        ///     StateServerKey[] keys = sc.GetStateServer(indexes);
        ///     // Do something with the key(s) here.
        /// }
        /// </code>
        /// </example>
        /// </remarks>
        /// </summary>
        unsafe public IndexCollection() {
            _items = new IndexValue[8];
        }
        /// <summary>
        /// Removes all elements and sets the count to zero.
        /// <remarks>
        /// Members in the index collection are set to <c>null</c> (Nothing
        /// in VB) and the count is set to zero.
        /// </remarks>
        /// </summary>
        unsafe public virtual void Clear() {
            Monitor.Enter(SyncRoot);
            try {
                Array.Clear(_items, 0, _items.Length);
            } finally {
                Monitor.Exit(SyncRoot);
            }
        }
        /// <summary>
        /// Clears a given element of the index collection.
        /// <remarks>
        /// This method clears the element at the specified index causing
        /// this member to become <c>null</c> (Nothing in VB).
        /// </remarks>
        /// </summary>
        /// <param name="index">The 0 based offset of the item to be
        /// cleared.</param>
        unsafe public void Clear(int index) {
            // Bounds are checked before the lock is taken, so an out-of-range index throws without
            // ever entering the monitor.
            CheckBounds(index);
            Monitor.Enter(SyncRoot);
            try {
                _items[index] = null;
            } finally {
                Monitor.Exit(SyncRoot);
            }
        }
        /// <summary>
        /// Determines whether an element is in the index collection.
        /// <param name="item">The <c>IndexValue</c> to check for.</param>
        /// <returns><c>true</c> (<c>True</c> in VB) if the item was found
        /// in the index collection or <c>false</c> (<c>False</c> in VB)
        /// if not.</returns>
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe public bool Contains(IndexValue value) {
            return(Array.IndexOf(_items, value) >= 0);
        }
        /// <summary>
        /// Gets the enumerator for this collection.
        /// <returns>An <c>IEnumerator</c> instance used to iterate the
        /// indexes of the collection.</returns>
        /// </summary>
        unsafe public virtual IEnumerator GetEnumerator() {
            // The enumerator walks all 8 slots, null ones included, and is not guarded by the
            // lock.
            return _items.GetEnumerator();
        }
        /// <summary>
        /// Returns the index of an <c>IndexValue</c> in this collection. If
        /// the item was not found <c>-1</c> is returned.
        /// <param name="item">The <c>IndexValue</c> that shall be seeked for.</param>
        /// <returns>The 0-based offset of the item or -1 if the item was not found.</returns>
        /// </summary>
        unsafe public int IndexOf(IndexValue value) {
            return(Array.IndexOf(_items, value));
        }
        /// <summary>
        /// Inserts an <c>IndexValue</c> at a specific location.
        /// <param name="index">The position in the index collection where the item shall be placed.</param>
        /// <param name="item">The <c>IndexValue</c> to be inserted.</param>
        /// </summary>
        unsafe public void Insert(int index, IndexValue value) {
            CheckBounds(index);
            Monitor.Enter(SyncRoot);
            try {
                // Shifting right drops whatever sat in the last slot, because the size never
                // grows; inserting at the last slot just overwrites it without a shift.
                if (index < _items.Length-1)
                    Array.Copy(_items, index, _items, index+1, _items.Length - index - 1);
                _items[index] = value;
            } finally {
                Monitor.Exit(SyncRoot);
            }
        }
        /// <summary>
        /// Removes a given item from the collection.
        /// <param name="item">The <c>IndexValue</c> to be removed.</param>
        /// </summary>
        unsafe public void Remove(IndexValue value) {
            int index = Array.IndexOf(_items, value);
            if (index >= 0)
                RemoveAt(index);
        }
        /// <summary>
        /// Removes the item at a given index.
        /// <param name="index">The index of the item to be removed.</param>
        /// </summary>
        unsafe public virtual void RemoveAt(int index) {
            CheckBounds(index);
            Monitor.Enter(SyncRoot);
            try {
                // Shifting left by one closes the gap and the last slot is then nulled, so the
                // length stays 8 and empty slots gather at the end. For index 7 the copy length is
                // 0 and only the null store happens.
                Array.Copy(_items, index+1, _items, index, _items.Length - index - 1);
                _items[_items.Length - 1] = null;
            } finally {
                Monitor.Exit(SyncRoot);
            }
        }
        /// <summary>
        /// Gets or sets <c>IndexValue</c> instance of the indexed member of the IndexCollection.
        /// <remarks>
        /// <c>IndexValue</c> is the abstract base class of all index values.
        /// The actual type stored in <c>IndexValue</c> is a typed instance
        /// for any type that makes sense as an index. Currently this
        /// list consists of <c>string</c>, <c>double</c>, <c>int</c>,
        /// <c>uint</c>, <c>long</c>, <c>ulong</c>, <c>float</c>, <c>DateTime</c>,
        /// <c>bool</c>, <c>byte</c> and <c>Guid</c>.
        /// Built in instances of the index value are available in the namespace <c>Sydavan.Client</c> and
        /// are named <c>StringIndex</c>, <c>DoubleIndex</c>, <c>IntIndex</c>,
        /// <c>UIntIndex</c>, <c>LongIndex</c>, <c>ULongIndex</c>, <c>FloatIndex</c>,
        /// <c>DateTimeIndex</c>, <c>BoolIndex</c>, <c>ByteIndex</c>,
        /// <c>GuidIndex</c>.
        /// <example>
        /// This example shows how an index could be created
        /// and used to query for a state server.
        /// <code>
        /// // Create a new index.
        /// StringIndex nickNameIndex = new StringIndex("nickName", "eagle666");
        /// IndexCollection indexes = new IndexCollection();
        /// // Add the created index to the index collection.
        /// indexes[0] = nickNameIndex;
        /// // Finally, get hold of a service
        /// ServiceControl sc = new ServiceControl();
        /// sc.Attach();
        /// StateServerKey[] keys = sc.GetStateServer(indexes);
        /// </code>
        /// Say you are constructing a Voice Over IP service and
        /// instead of dialing your buddies using their phone number you
        /// want to have nick names attached to your buddies. This can be
        /// achieved by specifing a <c>nickName</c> index to the
        /// initial numbers of your buddy registrations. This way state
        /// servers will be registered as <c>VoiceOverIP</c>  state
        /// servers hiding the details of the nick name. The only thing you then
        /// have to do on the client side is to specify that you are looking
        /// for the one state server with <c>VoiceOverIP</c> as the service name
        /// and the nick name specified in the index collection.
        /// <code>
        /// // Compose the index collection.
        /// StringIndex nickNameIndex = new StringIndex("nickName", "buddy42");
        /// IndexCollection indexes = new IndexCollection();
        /// indexes[0] = nickNameIndex;
        /// // Get hold of a service
        /// using (ServiceControl sc = new ServiceControl()) {
        ///     sc.Attach();
        ///     StateServerKey[] keys = sc.GetStateServer(indexes);
        ///     // Do something with the key(s) here.
        /// }
        /// </code>
        /// </example>
        /// </remarks>
        /// <param name="index">The 0 based offset of the item to be fetched.</param>
        /// <returns>If fetched, an <c>IndexValue</c> instance containing a strongly typed instance of an index. Item can be <c>null</c> (Nothing in VB).</returns>
        /// <example>This example shows how to set indexes in the index collection.
        /// <code>
        /// IndexCollection indexes = new IndexCollection();
        /// // Create some indexes.
        /// StringIndex si = new StringIndex("nickName", "eagle666");
        /// // Place the indexes in the collection.
        /// indexes[1] = si;
        /// </code></example>
        /// </summary>
        unsafe public IndexValue this[int index] {
            get {
                CheckBounds(index);
                // Reads take no lock; a single reference read cannot be torn, but a read can
                // interleave with a shift from Insert or RemoveAt.
                return _items[index];
            }
            set {
                CheckBounds(index);
                Monitor.Enter(SyncRoot);
                try {
                    _items[index] = value;
                } finally {
                    Monitor.Exit(SyncRoot);
                }
            }
        }
        /// <summary>
        /// Copies the entire <c>IndexCollection</c> to a compatible one-dimensional <c>Array</c>, starting at the specified index of the target array.
        /// <remarks>
        /// This method offers strong typed index collections to be stripped for their
        /// actual contents.
        /// </remarks>
        /// </summary> 
        unsafe public virtual void CopyTo(Array array, int index) {
            // Always copies all 8 slots including nulls, so the target needs room for 8 from index
            // onward.
            Array.Copy(_items, 0, array, index, _items.Length);
        }
        /// <summary>
        /// Internal constructor used to reconstitute an IndexCollection
        /// instance from native contents.
        /// </summary>
        /// <param name="indexValues">The native collection.</param>
        unsafe internal IndexCollection(SYDAVAN_INDEX_SPEC* indexValues) {
            // Reads exactly 8 native entries, each 40 bytes wide, so the native block must hold at
            // least 320 bytes; reading fewer or more would shift every later entry.
            _items = new IndexValue[8];
            byte* p = (byte*)indexValues;
            int i = 0;
            do {
                // Bit 0 of the 16-bit word at byte offset 2 of each entry marks the slot as set;
                // unset slots stay null rather than holding an empty index value.
                if ((*(ushort*)(p + 2) & 1) != 0)
                    _items[i] = new IndexValue((SYDAVAN_INDEX_VALUE*)(p + 8));
                i++;
                // Advancing by 40 bytes keeps slot i aligned with native entry i, so a slot's
                // position is the same on both sides.
                p += 40;
            } while(i < 8);
        }
    }
}

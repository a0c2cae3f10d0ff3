using System;
using System.Collections;
using System.Collections.Generic;

namespace Sydavan.Client
{
	[Serializable]
	internal class TypedIndexCollection : IndexCollection, IList, IFilter, IConvertibleToBlobValueCollection
	{
		/// <summary>
		/// Turns a failed cast into an ArgumentException named for "value" that carries the runtime
		/// type; a null value casts without error and is returned as null.
		/// </summary>
		private static TypedIndexValue AsTypedIndexValue(object value)
		{
			try
			{
				return (TypedIndexValue)value;
			}
			catch (InvalidCastException e)
			{
				throw new ArgumentException(String.Format(DAStringResources.ERR_TypedIndexValueRequired, value.GetType().FullName), "value", e);
			}
		}
		#region Implementation

		private const int INITIAL_CAPACITY = 4;

		[Serializable]
		private class IndexValueHolder
		{
			public int MetadataIndex;
			public int IndexCollectionIndex;
			public IndexValueAttributes Attributes;
			public TypedIndexValue IndexValue;
			/// <summary>
			/// The single-index constructors use the same number for the metadata slot and the
			/// collection position.
			/// </summary>
			public IndexValueHolder(int indexCollectionIndex, IndexValue indexValue)
			{
				this.MetadataIndex = indexCollectionIndex;
				this.IndexCollectionIndex = indexCollectionIndex;
				this.Attributes = IndexValueAttributes.None;
				this.IndexValue = TypedIndexCollection.AsTypedIndexValue(indexValue);
			}
			public IndexValueHolder(int indexCollectionIndex, TypedIndexValue indexValue)
			{
				this.MetadataIndex = indexCollectionIndex;
				this.IndexCollectionIndex = indexCollectionIndex;
				this.Attributes = IndexValueAttributes.None;
				this.IndexValue = indexValue;
			}
			public IndexValueHolder(int metadataIndex, int indexCollectionIndex, IndexValue indexValue)
			{
				this.MetadataIndex = metadataIndex;
				this.IndexCollectionIndex = indexCollectionIndex;
				this.Attributes = IndexValueAttributes.None;
				this.IndexValue = TypedIndexCollection.AsTypedIndexValue(indexValue);
			}
			public IndexValueHolder(int metadataIndex, int indexCollectionIndex, TypedIndexValue indexValue)
			{
				this.MetadataIndex = metadataIndex;
				this.IndexCollectionIndex = indexCollectionIndex;
				this.Attributes = IndexValueAttributes.None;
				this.IndexValue = indexValue;
			}
		}

		private int _indexValueHolderCount;
		private IndexValueHolder[] _items;
		private Object _syncRoot;

		private void Init( int initialCapacity )
		{
			if( initialCapacity <= 0 )
				initialCapacity = INITIAL_CAPACITY;

			_indexValueHolderCount = 0;
			_items = new IndexValueHolder[initialCapacity];
			_syncRoot = new Object();
		}

		private void EnsureCapacity( int min )
		{
			if( _items.Length < min )
			{
				// Grows by doubling, starting at INITIAL_CAPACITY when the array is empty, and
				// never to less than min: growing from 4 to hold 5 gives 8.
				int cap = (_items.Length == 0) ? INITIAL_CAPACITY : _items.Length * 2;
				if( cap < min )
					cap = min;
				this.Capacity = cap;
			}
		}

		private int Capacity
		{
			get { return _items.Length; }
			set
			{
				if( value != _items.Length )
				{
					// Shrinking below the live count would drop holders, so it is refused.
					if( value < _indexValueHolderCount )
						throw new ArgumentOutOfRangeException( "value", value, "Attempted to set TypedIndexCollection.Capacity to a value smaller than the current number of elements" );
		
					if( value > 0 )
					{
						IndexValueHolder[] newItems = new IndexValueHolder[value];
						if( _indexValueHolderCount > 0 )
							Array.Copy( _items, 0, newItems, 0, _indexValueHolderCount );
						_items = newItems;
					}
					else
						_items = new IndexValueHolder[0];
				}
			}
		}

		/// <summary>
		/// Do a binary search for the indexValueHolder for the specified index.
		/// Return >= 0 if found.  <code>~insertionPoint</code> if not found.
		/// </summary>
		/// <param name="indexCollectionIndex">index collection index to find the corresponding holder for</param>
		/// <returns>
		/// >= 0:  holder containing specified index
		/// < 0: the specified index wasn't found, ~retVal is the index into the holder array where the specified index should be inserted
		/// </returns>
		private int FindIndexValueHolder( int indexCollectionIndex )
		{
			// Relies on _items[0.._indexValueHolderCount) being sorted by IndexCollectionIndex
			// with no duplicates; every insert and shift below must keep that order.
			int lo = 0;
			int hi = _indexValueHolderCount - 1;

			while( lo <= hi )
			{
				//  Find middle.
				int mid = lo + ((hi - lo) >> 1);
				//  see if it's the one we're looking for...
				int diffVal = _items[mid].IndexCollectionIndex - indexCollectionIndex;
				if( diffVal == 0 )
					return mid;
				
				//  If we're searching for a value greater than the midpoint value...
				if( diffVal < 0 )
					lo = mid + 1;			//  Search half greater than midpoint...
				else
					hi = mid - 1;			//  Search other half less than midpoint...
			}

			// Not found: lo is where the index would be inserted, and the complement is always
			// negative, even for position 0, so callers recover it with ~.
			return ~lo;
		}

		private void _RemoveAt( int index )
		{
			//  Bounds-check index here...
			if( index >= _indexValueHolderCount )
				throw new ArgumentOutOfRangeException( "index", index, "Index to Remove doesn't exist" );

			_indexValueHolderCount--;
			if( index < _indexValueHolderCount )
				Array.Copy( _items, index + 1, _items, index, _indexValueHolderCount - index );

			// Remove the last element.
			_items[_indexValueHolderCount] = new IndexValueHolder( -1, (TypedIndexValue)null );
		}

		private void _Insert( int index, IndexValueHolder holder )
		{
			// Grows only when full; EnsureCapacity at least doubles, so repeated inserts are
			// amortised.
			if( _indexValueHolderCount == _items.Length )
				EnsureCapacity( _indexValueHolderCount + 1 );
			// Opens a gap by moving the tail up one; this is skipped when appending at the end.
			if( index < _indexValueHolderCount ) 
				Array.Copy( _items, index, _items, index + 1, _indexValueHolderCount - index );
			_items[index] = holder;
			_indexValueHolderCount++;
		}

		private void _Add( IndexValueHolder holder )
		{
			if( _indexValueHolderCount == _items.Length )
				EnsureCapacity( _indexValueHolderCount + 1 );
			_items[_indexValueHolderCount++] = holder;
		}

		private void CheckBounds( int index )
		{
			CheckBounds( "index", index );
		}

		private void CheckBounds( string paramName, int index )
		{
			if( IsFixedSize )
			{
				if( index < 0 || index >= MaxIndexValues )
					throw new ArgumentOutOfRangeException( paramName, index, String.Format( DAStringResources.ERR_MustBeNonNegativeAndLessThan, paramName, MaxIndexValues ) );
			}
			else
			{
				if( index < 0 )
					throw new ArgumentOutOfRangeException( paramName, index, String.Format( DAStringResources.ERR_MustBeNonNegative, paramName ) );
			}
		}

		private TypedIndexValue CheckType( object value )
		{
			if( value == null )
				throw new ArgumentNullException( "value" );
			return AsTypedIndexValue( value );
		}

		private TypedIndexValue CheckSuitability( IndexValue value )
		{
			if( value == null )
				throw new ArgumentNullException( "value", DAStringResources.ERR_NonNullIndexValueRequired );
			return AsTypedIndexValue( value );
		}

		private UInt32 GetSizeAsBlobs()
		{
			// The blob size is computed from this collection through its IBlobValueWriter
			// enumeration, which works on a copy.
			return BlobValueCollection.GetRequiredSize(this);
		}

		# region IFilter Members

		MatchOptions IFilter.GetMatchOptions()
		{
			return MatchOptions.MatchQuery;
		}

		#endregion
		
		#region IList Members

		Object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = CheckType( value ); }
		}
		int IList.Add( object value )
		{
			return this.Add( CheckType( value ) );
		}
		bool IList.Contains( object value )
		{
			return this.Contains( CheckType( value ) );
		}
		int IList.IndexOf( object value )
		{
			return this.IndexOf( CheckType( value ) );
		}
		void IList.Insert( int index, object value )
		{
			// Bounds are checked before the type, so a bad index is reported ahead of a bad value.
			CheckBounds( index );
			this.Insert( index, CheckType( value ) );
		}
		void IList.Remove( object value )
		{
			this.Remove( CheckType( value ) );
		}
		#endregion
		
		#endregion Implementation

		#region Internal
		internal override InvokeParameterBlock GetInvokeParameterBlock(
			IFilter filter,
			UInt32 appId, UInt32 gridId, UInt32 opCode,
			InvokeParamHolder paramHolder,
			int localInitOp, int invokeOp, int mergeOp,
			int methodListVersion,
			TimeSpan timeout
		)
		{
			if( paramHolder == null )
				paramHolder = new InvokeParamHolder( null, null );
			// Only query-style filters can be sent as blob values; metadata queries are rejected.
			if( filter.GetMatchOptions() != MatchOptions.MatchQuery )
				throw new NotSupportedException( DAStringResources.ASSERT_TypedIndexCollectionNotSupportedForMetadataQuery );
			// Locks so the block is built from a stable view of the values.
			lock( this.SyncRoot )
			{
				return new BlobValuedInvokeParameterBlock( 
					filter, appId, gridId, opCode, 
					paramHolder,
					localInitOp, invokeOp, mergeOp,
					methodListVersion,
					timeout );
			}
		}

		internal override void CopyTo(IArrayAccessor<SydavanIndexSpec> indexValues)
		{
			throw new NotSupportedException("Can't serialized TypedIndexCollection into fixed-length structure");
		}

		internal TypedIndexCollection( IArrayAccessor<SydavanIndexSpec> indexValues )
		{
			this.Init( INITIAL_CAPACITY );
			// Reads exactly eight fixed slots; only slots whose flag bit 1 is set become entries,
			// and slot position i becomes the collection index while the stored index field
			// becomes the metadata index.
			for( int i = 0; i < MaxIndexValues; i++ )
			{
				if( ( indexValues[i].flags & (UInt16)Cluster.TYPEOF_INDEX_SPEC.Used ) != 0 )
				{
					TypedIndexValue indexValue = new TypedIndexValue( indexValues[i].value );
					IndexValueHolder holder = new IndexValueHolder( indexValues[i].index, i, indexValue );
					int holderIndex = FindIndexValueHolder( i );
					if( holderIndex < 0 )
						_Insert( ~holderIndex, holder );
					else
						_items[holderIndex] = holder;
				}
			}
		}

		internal TypedIndexCollection( BlobValueCollection blobValues )
		{
			int numValues = blobValues.value_count;
			// A count of zero falls back to INITIAL_CAPACITY inside Init.
			this.Init( numValues );
			for( int i = 0; i < numValues; i++ )
			{
				TypedIndexValue indexValue = new TypedIndexValue( blobValues.values[i] );
				// Blob values are dense, so the position serves as both the metadata index and the
				// collection index.
				IndexValueHolder holder = new IndexValueHolder( i, indexValue );
				int holderIndex = FindIndexValueHolder( i );
				if( holderIndex < 0 )
					_Insert( ~holderIndex, holder );
				else
					_items[holderIndex] = holder;
			}
		}
		internal TypedIndexCollection( TypedIndexCollection copyFrom )
		{
			lock( copyFrom.SyncRoot )
			{
				int numValues = copyFrom._indexValueHolderCount;
				this.Init( numValues );
				// Holders are cloned, so later inserts, removals and attribute changes in the
				// source do not show in this copy.
				for( int i = 0; i < numValues; i++ )
				{
					IndexValueHolder holder = copyFrom._items[i];
					_items[i] = new IndexValueHolder( holder.MetadataIndex, holder.IndexCollectionIndex, holder.IndexValue );
					_items[i].Attributes = holder.Attributes;
				}
				_indexValueHolderCount = numValues;
			}
		}

		internal override int GetInUseIndexValues()
		{
			return _indexValueHolderCount;
		}

		internal override UInt32 GetListSize()
		{
			lock( this.SyncRoot )
			{
				return GetSizeAsBlobs();
			}
		}

		internal override int GetMetadataIndexSlot( int indexCollectionIndex )
		{
			if( indexCollectionIndex < 0 )
				throw new ArgumentOutOfRangeException( "indexCollectionIndex", indexCollectionIndex, DAStringResources.ERR_IndexMustBeNonNegative );
			int holderIndex = FindIndexValueHolder( indexCollectionIndex );
			if( holderIndex < 0 )
				return -1;
			return _items[holderIndex].MetadataIndex;
		}

		internal void SetAttributes( int index, IndexValueAttributes attributes )
		{
			CheckBounds( index );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				if( holderIndex >= 0 )
				{
					int val = (int)_items[holderIndex].Attributes;
					// Attributes are flags: setting ORs the given bits in, and clearing below
					// masks them out, leaving other bits unchanged.
					val |= (int)attributes;
					_items[holderIndex].Attributes = (IndexValueAttributes)val;
				}
			}
		}

		internal IndexValueAttributes GetAttributes( int index )
		{
			CheckBounds( index );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				if( holderIndex >= 0 )
					return _items[holderIndex].Attributes;
				// An empty position reports no attributes instead of throwing.
				return IndexValueAttributes.None;
			}
		}

		internal void ClearAttributes( int index, IndexValueAttributes attributes )
		{
			CheckBounds( index );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				if( holderIndex >= 0 )
				{
					int val = (int)_items[holderIndex].Attributes;
					val &= ~(int)attributes;
					_items[holderIndex].Attributes = (IndexValueAttributes)val;
				}
			}
		}

		internal virtual int Add( IndexValue value )
		{
			if( this.IsFixedSize )
				throw new NotSupportedException( DAStringResources.ERR_IndexCollectionIsFixedSize );
			TypedIndexValue typedValue = CheckSuitability( value );
			lock( this.SyncRoot )
			{
				int index = 0;
				if( _indexValueHolderCount > 0 )
					index = _items[_indexValueHolderCount-1].IndexCollectionIndex + 1;
				if( IsFixedSize && index >= MaxIndexValues )
					throw new NotSupportedException( String.Format( DAStringResources.ERR_FixedSizeCollectionCannotBeExpanded, MaxIndexValues ) );
				
				_Add( new IndexValueHolder( index, index, typedValue ) );
				return index;
			}
		}
		#endregion Internal

		#region IndexCollection Members

		/// <summary>
		/// Constructor
		/// </summary>
		public TypedIndexCollection()
		{
			this.Init( INITIAL_CAPACITY );
		}

		/// <summary>
		/// Clears the entire index value collection.
		/// </summary>
		public override void Clear()
		{
			lock( this.SyncRoot )
			{
				// Clears the whole backing array, not only the live part, so no references are
				// kept; capacity is left as it is.
				Array.Clear( _items, 0, _items.Length );
				_indexValueHolderCount = 0;
			}
		}
		/// <summary>
		/// Clears the entry at the specified index.
		/// </summary>
		public override void Clear( int index )
		{
			CheckBounds( index );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				if( holderIndex >= 0 )
					_RemoveAt( holderIndex );
			}
		}
		/// <summary>
		/// Determines if the IndexCollection contains the specified IndexValue.
		/// </summary>
		public override bool Contains( IndexValue value )
		{
			CheckType( value );
			lock( this.SyncRoot )
			{
				for( int i = 0 ; i < _indexValueHolderCount; i++ )
				{
					// Matches by Object.Equals on the value, not by reference, and stops at the
					// first match.
					if( Object.Equals( _items[i].IndexValue, value ) )
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Copies the elements of the IndexCollection to a System.Array.
		/// </summary>
		public override void CopyTo(Array destinationArray, int index)
		{
			if( destinationArray == null )
				throw new ArgumentNullException( "destinationArray" );
			if( destinationArray.Rank != 1 )
				throw new RankException( DAStringResources.ERR_DestinationMustBeOneDimensional );
			if( !typeof( IndexValue ).IsAssignableFrom( destinationArray.GetType().GetElementType() ) )
				throw new ArrayTypeMismatchException( DAStringResources.ERR_DestinationArryMustBeIndexValue );
			lock( this.SyncRoot )
			{
				int count = this.Count;
				// Checked under the lock, so Count cannot change between this check and the copy.
				if( index + count > destinationArray.Length )
					throw new ArgumentException( DAStringResources.ERR_DestinationArrayTooSmall );
				int holderIndex = 0;
				// Count is the highest occupied index plus one, so the loop walks every logical
				// slot, writes null for the gaps, and advances through the sorted holders in step.
				// Example: holders at 1 and 3 write null, v1, null, v3.
				for( int i = 0; i < count; i++ )
				{
					if( i == _items[holderIndex].IndexCollectionIndex )
					{
						destinationArray.SetValue( _items[holderIndex].IndexValue, i + index );
						holderIndex++;
					}
					else
						destinationArray.SetValue( null, i + index );
				}
			}
		}
		private class IndexCollectionEnumerator : System.Collections.IEnumerator
		{
			private TypedIndexCollection _collection;
			private int _current;

			public IndexCollectionEnumerator( TypedIndexCollection collection )
			{
				_collection = collection;
				Reset();
			}

			public virtual object Current
			{
				get
				{
					// current index is -1: enum pos not started...
					if (_current < 0)
						throw new InvalidOperationException(DAStringResources.ERR_EnumPositionNotStarted);
					// current index is past the last element...
					else if (_current >= _collection.Count)
						throw new InvalidOperationException(DAStringResources.ERR_EnumPositionPastEnd);
					// Reads from the enumerator's private copy, so changes to the source during
					// enumeration are not seen; gaps come back as null.
					return _collection[_current];
				}
			}

			public virtual bool MoveNext() 
			{ 
				// Stops advancing at Count, so calling MoveNext again after the end keeps
				// returning false.
				if( _current < _collection.Count )
					_current++;
				if( _current >= _collection.Count )
					return false;
				return true;
			}

			public virtual void Reset() 
			{ 
				_current = -1;
			}
		}

		/// <summary>
		/// Gets an enumerator for this IndexCollection.
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			// Clone our contents so we're stable during enumeration...
			return new IndexCollectionEnumerator( new TypedIndexCollection( this ) );
		}

		IEnumerator<IBlobValueWriter> IEnumerable<IBlobValueWriter>.GetEnumerator()
		{
			// Each value is cast to IBlobValueWriter; a gap yields null, which the cast lets
			// through.
			foreach( IBlobValueWriter writer in this )
				yield return writer;
		}

		/// <summary>
		/// Returns the position of the specified index value, or -1 if it is not found.
		/// </summary>
		/// <param name="value">Value to retrieve index of.</param>
		/// <returns>Position of the value, or -1 if not found.</returns>
		public override int IndexOf( IndexValue value )
		{
			CheckType( value );
			lock( this.SyncRoot )
			{
				for( int i = 0 ; i < _indexValueHolderCount; i++ )
				{
					if( Object.Equals( _items[i].IndexValue, value ) )
						return _items[i].IndexCollectionIndex;
				}
				return -1;
			}
		}

		/// <summary>
		/// Inserts a IndexValue at the specified index.
		/// </summary>
		/// <param name="index">Position to insert at.</param>
		/// <param name="value">IndexValue to insert.</param>
		public override void Insert( int index, IndexValue value )
		{
			CheckBounds( index );
			TypedIndexValue typedValue = CheckSuitability( value );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				// Insert at this location, ahead of any existing item...
				if( holderIndex < 0 )
				{
					holderIndex = ~holderIndex;
					_Insert( holderIndex, new IndexValueHolder( index, typedValue ) );
				}
				else
					_Insert( holderIndex, new IndexValueHolder( index, typedValue ) );
				// Move everyone else down...
				for( int i = holderIndex + 1; i < _indexValueHolderCount; i++ )
				{
					_items[i].IndexCollectionIndex++;
					_items[i].MetadataIndex++;
					if( IsFixedSize && _items[i].IndexCollectionIndex >= MaxIndexValues )
					{
						_indexValueHolderCount--;
						_items[i].IndexValue = null;
						_items[i].IndexCollectionIndex = 0;
					}
				}
			}
		}
		/// <summary>
		/// Removes the specified IndexValue.
		/// </summary>
		/// <param name="value">The IndexValue to remove.</param>
		public override void Remove( IndexValue value )
		{
			CheckType( value );
			// The lookup and the removal run under one lock, so no other thread can change the
			// collection between them.
			lock( this.SyncRoot )
			{
				int index = IndexOf( value );
				if( index >= 0 )
					RemoveAt( index );
			}
		}
		/// <summary>
		/// Removes the IndexValue at the specified index.
		/// </summary>
		/// <param name="index">Index to remove.</param>
		public override void RemoveAt( int index )
		{
			// No Fixed-size / Not writable check...
			CheckBounds( index );
			lock( this.SyncRoot )
			{
				int holderIndex = FindIndexValueHolder( index );
				if( holderIndex >= 0 )
					_RemoveAt( holderIndex );
				else
					holderIndex = ~holderIndex;
				// Move everyone else down...
				for( int i = holderIndex; i < _indexValueHolderCount; i++ )
				{
					_items[i].IndexCollectionIndex--;
					_items[i].MetadataIndex--;
				}
			}
		}

		/// <summary>
		/// Gets the total number of slots in the IndexCollection.
		/// </summary>
		public override int Count
		{ 
			get 
			{
				if( IsFixedSize )
					return MaxIndexValues;
				lock( this.SyncRoot )
				{
					if( _indexValueHolderCount > 0 )
						return _items[_indexValueHolderCount-1].IndexCollectionIndex + 1;
					return 0;
				}
			}
		}
		/// <summary>
		/// Gets whether the IndexCollection can be sized.
		/// </summary>
		public override bool IsFixedSize
		{ 
			get { return false; }
		}
		/// <summary>
		/// Gets whether the IndexCollection can be written to.
		/// </summary>
		public override bool IsReadOnly
		{ 
			get { return false; }
		}
		/// <summary>
		/// Gets whether the IndexCollection is synchronized.
		/// This is always true for TypedIndexCollections.
		/// </summary>
		public override bool IsSynchronized
		{ 
			get { return true; }
		}
		/// <summary>
		/// Sets or retrieves an IndexValue in the IndexCollection.
		/// </summary>
		public override IndexValue this[int index]
		{
			get 
			{
				CheckBounds( index );
				lock( this.SyncRoot )
				{
					int holderIndex = FindIndexValueHolder( index );
					if(	holderIndex < 0 )
						return null;
					return _items[holderIndex].IndexValue;
				}
			}
			set 
			{
				CheckBounds( index );
				// Assigning null clears the position rather than storing a null value.
				if( value == null )
				{
					Clear( index );
					return;
				}
				TypedIndexValue typedValue = CheckSuitability( value );
				lock( this.SyncRoot )
				{
					int holderIndex = FindIndexValueHolder( index );
					// If we already have a item at this location, replace it...
					if( holderIndex < 0 )
						_Insert( ~holderIndex, new IndexValueHolder( index, typedValue ) );
					else
						_items[holderIndex] = new IndexValueHolder( index, typedValue );
				}
			}
		}
		/// <summary>
		/// Gets the synchronization root used by this IndexCollection.
		/// </summary>
		public override object SyncRoot
		{
			get { return _syncRoot; }
		}

		/// <summary>
		/// Returns this collection.
		/// </summary>
		public override IndexCollection GetIndexCollection()
		{
			return this;
		}
		#endregion IndexCollection Members
	}
}

/*
 * Keeps a fixed set of eight IndexValue slots, where a null slot means the slot is unused, and
 * exposes them as a non-growing IList and as an IFilter that matches all. Mutators lock SyncRoot,
 * which is the backing array itself. Reads and searches do not take that lock. A second
 * constructor and CopyTo convert between the slots and a native array of index specs, using the
 * Used flag per slot. GetInvokeParameterBlock checks a filter's match options and builds the
 * parameter block for an invoke or query.
 */
using System;
using System.Collections;

namespace Sydavan.Client
{
	/// <summary>
	/// Defines a fixed size collection of index values (lightweight value collection)
	/// </summary>
	[Serializable]
	public class IndexCollection : IList, IFilter
	{
		/// <summary>
		/// Both constructors size this to MaxIndexValues and it is never reallocated, so SyncRoot
		/// keeps referring to the same object.
		/// </summary>
		private IndexValue[] _items;

		/// <summary>
		/// Invoke op codes: All queries, Node invokes a method, Count counts; Pmi is OR-ed onto Node.
		/// </summary>
		internal static class InvokeLocationFlags
		{
			internal const uint All = 1;
			internal const uint Node = 2;
			internal const uint Count = 4;
			internal const uint Pmi = 0x80000000;
		}
		
		private void CheckBounds(int index)
		{
			// Valid indexes are 0 through 7, because the array always has eight slots.
			if (index < 0 || index >= _items.Length)
			{
				throw new ArgumentOutOfRangeException("index", index, string.Format(DAStringResources.ERR_IndexOutOfRange, _items.Length));
			}
		}

		private void CheckType(object value)
		{
			// A null value passes this check, so a slot can be cleared through the IList indexer.
			if (value != null && !typeof(IndexValue).IsAssignableFrom(value.GetType()))
			{
				throw new ArgumentException(DAStringResources.ERR_MustBeTypedAsIndexValue, "value");
			}
		}

		object IList.this[int index]
		{
			get {return this[index];}
			set
			{
                CheckType(value);
                this[index] = (IndexValue)value;
			}
		}

		int IList.Add(object value)
		{
			throw new NotSupportedException(DAStringResources.ERR_IndexCollectionIsFixedSize);
		}

		bool IList.Contains(object value)
		{
			// Array.IndexOf matches by Equals, and a value of another type just yields false
			// instead of throwing.
			Array array = _items;
			return Array.IndexOf(array, value) >= 0;
		}

		int IList.IndexOf(object value)
		{
			Array array = _items;
			return Array.IndexOf(array, value);
		}

		void IList.Insert(int index, object value)
		{
			CheckType(value);
			this.Insert(index, (IndexValue)value);
		}

		void IList.Remove(object value)
		{
			int index;
			Array array = _items;
			if ((index = Array.IndexOf(array, value)) >= 0)
			{
				RemoveAt(index);
			}
		}

		internal virtual InvokeParameterBlock GetInvokeParameterBlock(IFilter filter, uint appId, uint gridId, uint opCode, 
			InvokeParamHolder paramHolder, Int32 localInitOp, Int32 invokeOp, Int32 mergeOp, Int32 methodListVersion, TimeSpan timeout)
		{
			if (paramHolder == null)
			{
				paramHolder = new InvokeParamHolder(null, null);
			}

			// Only None and MatchAll are accepted; this collection's own IFilter implementation
			// returns MatchAll and so passes.
			MatchOptions option = filter.GetMatchOptions();
			if (option != MatchOptions.None && option != MatchOptions.MatchAll)
			{
				throw new NotSupportedException(string.Format(
					"MatchOptions specified: {0} is not supported for metadata query operations.", option));
			}

			lock (this.SyncRoot)
			{
				return new IndexValuedInvokeParameterBlock(filter, appId, gridId, opCode, paramHolder, localInitOp, invokeOp, mergeOp, methodListVersion, timeout);
			}
		}

		internal virtual void CopyTo(IArrayAccessor<SydavanIndexSpec> indexValues)
		{
			lock(this.SyncRoot)
			{
				// Every one of the eight entries is written, so the destination must hold at least
				// eight; unused slots get the None flag and a cleared value, so no earlier
				// contents remain.
				for (int i=0; i<Sydavan.Client.IndexCollection.MaxIndexValues; i++)
				{
					indexValues[i].index = (UInt16)i;
					if (_items[i] != null)
					{
						indexValues[i].flags = (UInt16)Cluster.TYPEOF_INDEX_SPEC.Used;
						_items[i].CopyTo(indexValues[i].value);
					}
					else
					{
						indexValues[i].flags = (UInt16)Cluster.TYPEOF_INDEX_SPEC.None;
						indexValues[i].value.Clear();
					}
				}
			}
		}

		internal IndexCollection(IArrayAccessor<SydavanIndexSpec> indexValues)
		{
			_items = new IndexValue[Sydavan.Client.IndexCollection.MaxIndexValues];

			for (int i=0; i < Sydavan.Client.IndexCollection.MaxIndexValues; i++)
			{
				// Only the Used bit is tested; slots without it stay null.
				if ((indexValues[i].flags & (UInt16)Cluster.TYPEOF_INDEX_SPEC.Used) != 0)
				{
					_items[i] = new IndexValue(indexValues[i].value);
				}
			}
		}

		internal virtual int GetInUseIndexValues()
		{
			// Counts non-null slots only, for example slots 0 and 5 set gives 2, while Count still
			// reports 8.
			int count = 0;
			for (int x=0; x < _items.Length; x++)
				if (_items[x] != null)
					count++;
			return count++;
		}
		/// <summary>
		/// Example: three used slots give 3 × SydavanIndexSpec.NativeSize bytes.
		/// </summary>
		internal virtual uint GetListSize()
		{
			return (uint)Cluster.SydavanIndexSpec.NativeSize * (uint)GetInUseIndexValues();
		}
		internal virtual int GetMetadataIndexSlot(int indexCollectionSlot)
		{
			// The mapping is the identity here: collection slot n is metadata slot n.
			return indexCollectionSlot;
		}

		public static int MaxIndexValues
		{
			get { return 8; }
		}

		public IndexCollection() 
		{
			_items = new IndexValue[Sydavan.Client.IndexCollection.MaxIndexValues];
		}

		public virtual void Clear()
		{
			lock(this.SyncRoot)
			{
				// All slots become null, but the length stays eight.
				Array.Clear(_items, 0, _items.Length);
			}
		}

		public virtual void Clear(int index)
		{
			CheckBounds(index);
			lock(this.SyncRoot)
			{
				_items[index] = null;
			}
		}

		public virtual bool Contains(IndexValue value)
		{
			return (Array.IndexOf(_items, value) >= 0);
		}

		public virtual void CopyTo(Array array, int index)
		{
			// All eight slots are copied, including nulls, so the target needs eight free elements
			// from index onward.
			Array.Copy(_items, 0, array, index, _items.Length);
		}

		public virtual IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public virtual int IndexOf(IndexValue value)
		{
			return (Array.IndexOf(_items, value));
		}

		public virtual void Insert(int index, IndexValue value)
		{
			CheckBounds(index);
			lock(this.SyncRoot)
			{
				// Inserting shifts later slots right and drops the last one, for example inserting
				// at 2 moves slots 2..6 into 3..7 and loses the old slot 7; at index 7 nothing
				// shifts and the slot is overwritten.
				if (index < _items.Length - 1)
				{
					Array.Copy(_items, index, _items, index+1, _items.Length - index - 1);
				}
				_items[index] = value;
			}
		}

		public virtual void Remove(IndexValue value)
		{
			int index = Array.IndexOf(_items, value);
			if (index >= 0) 
			{
				RemoveAt(index);
			}			
		}

		public virtual void RemoveAt(int index)
		{
			CheckBounds(index);
			lock(this.SyncRoot)
			{
				// Removing at 2 moves slots 3..7 into 2..6 and then nulls slot 7; at index 7 zero
				// elements are copied.
				Array.Copy(_items, index+1, _items, index, _items.Length-(index+1));
				_items[_items.Length - 1] = null;
			}
		}

		public virtual int Count
		{
			// Always MaxIndexValues, not the number of used slots; GetInUseIndexValues gives that.
			get {return _items.Length;}
		}

		public virtual bool IsFixedSize
		{
			get {return true;}
		}

		public virtual bool IsReadOnly
		{
			get {return false;}
		}

		public virtual bool IsSynchronized
		{
			get {return true;}
		}

		public virtual IndexValue this[int index]
		{
			get 
			{
				CheckBounds(index);
				return _items[index];
			}
			set
			{
				CheckBounds(index);
				lock(this.SyncRoot)
				{
					_items[index] = value;
				}
			}
		}

		public virtual object SyncRoot
		{
			// The backing array is the lock object taken by every mutator here.
			get {return _items;}
		}

		public virtual IndexCollection GetIndexCollection()
		{ return this; }

		#region IFilter Members

		MatchOptions IFilter.GetMatchOptions()
		{
			return MatchOptions.MatchAll;
		}

		#endregion
	}
}

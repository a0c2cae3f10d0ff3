using System;
using System.Collections;

namespace Sydavan.Client
{
	/// <summary>
	/// Array of {@link StateServerKey} objects.  This class is immutable in the
	/// functional sense.
	/// </summary>
	public class StateServerKeyList : IList 
	{
		/// <summary>
		/// One shared empty instance. It is safe to share only because no method changes the array.
		/// </summary>
		private static StateServerKeyList _emptyList = new StateServerKeyList(new StateServerKey[0]);
		/// <summary>
		/// The caller's array is used as-is, not copied, so changes the caller makes to it show
		/// through this list.
		/// </summary>
		protected StateServerKey[] _innerList;
		
		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		int IList.Add(object value) 
		{
			// ThrowNotSupported always throws in this class, so the return values after it are
			// never reached unless a subclass overrides it.
			ThrowNotSupported();
			return 0;
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		bool IList.Contains(object value) 
		{ 
			ThrowNotSupported();
			return false;
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		int IList.IndexOf(object value) 
		{ 
			ThrowNotSupported();
			return 0;
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		void IList.Insert(int index, object value) 
		{ 
			ThrowNotSupported();
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		void IList.Remove(object value) 
		{ 
			ThrowNotSupported();
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		void IList.RemoveAt(int index) 
		{
			ThrowNotSupported(); 
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		void IList.Clear() 
		{
			ThrowNotSupported();
		}

		/// <summary>
		/// Not supported; this list is immutable in the functional sense.
		/// </summary>
		object IList.this[int index] 
		{
			get 
			{
				// The non-generic indexer skips the range check in the typed one; a bad index gets
				// the array's own exception.
				return _innerList[index];
			}

			set 
			{
				ThrowNotSupported();
			}
		}

		internal static StateServerKeyList EmptyList 
		{
			get 
			{
				return _emptyList;
			}
		}

		/// <summary>
		/// Protected constructor; use another constructor to create a  <see cref="StateServerKeyList"/>.
		/// </summary>
		protected StateServerKeyList() { }

		/// <summary>
		/// Throws a "not supported" operation.
		/// </summary>
		protected virtual void ThrowNotSupported() 
		{
			throw new NotSupportedException(DAStringResources.ERR_ReadOnly);
		}

        /// <summary>
        /// Constructor for creating a list of StateServerKeys without having
        /// to re-create the StateServerKey objects.
        /// </summary>
        /// <remarks>
        /// This will be useful for cheat methods which need to return key lists -- we can
        /// create a static StateServerKeyList in API methods.
        /// </remarks>
        /// <param name="keys"></param>
        public StateServerKeyList( StateServerKey[] keys )
        {
            // A null array is accepted here and fails later on first use.
            _innerList = keys;
        }
		
		/// <summary>
		/// Returns true if <code>value</code> is contained in the list.
		/// </summary>
		/// <param name="value">The key that is checked for inclusion.</param>
		public bool Contains(StateServerKey value) 
		{
			// Uses StateServerKey.Equals, so keys match by native key bytes.
			return Array.IndexOf(_innerList, value) >= 0;
		}
		
		/// <summary>
		/// Copies this list into an array.
		/// </summary>
		public void CopyTo(Array array, int index) 
		{
			// The whole list is copied; the destination must have room from index onward.
			System.Array.Copy(_innerList, 0, array, index, _innerList.Length);
		}

        // This function should not be used if it can be avoided.  It is used by the ADO
        // session provider to copy all of the keys into an array for sosslib.  This is because
        // System.Array.Copy will fail in some cases.
		internal void CopyTo(IArrayAccessor<SydavanObjKey> objKeys) 
		{
			// Locks on the inner array, which is also the SyncRoot given to callers.
			lock(SyncRoot) 
			{
				for (int i = 0; i < _innerList.Length; ++i) 
				{
					// Stores the live native key objects, not copies, so the receiver shares them
					// with these keys.
					objKeys[i] = _innerList[i].StorlibKey;
				}
			}
		}
		
		/// <summary>
		/// Returns an enumerator for this list.
		/// </summary>
		public IEnumerator GetEnumerator() 
		{
			return _innerList.GetEnumerator();
		}
		
		/// <summary>
		/// Returns the index of <code>value</code> in this list, -1 if it is not found.
		/// </summary>
		public int IndexOf(StateServerKey value) 
		{
			return Array.IndexOf(_innerList, value);
		}
	 
		/// <summary>
		/// Gets the number of keys in this collection.
		/// </summary>
		public int Count 
		{
			get 
			{
				return _innerList.Length;
			}
		}

		/// <summary>
		/// Returns <code>true</code>.
		/// </summary>
		public bool IsFixedSize 
		{
			get 
			{
				return true;
			}
		}

		/// <summary>
		/// Returns <code>true</code>.
		/// </summary>
		public bool IsReadOnly 
		{
			get 
			{
				return true;
			}
		}

		/// <summary>
		/// Returns <code>false</code>.
		/// </summary>
		public bool IsSynchronized 
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the key at the given position.    Throws <see cref="System.ArgumentOutOfRangeException"/> if the
		/// index is larger than or equal to Count or is less than 0.
		/// </summary>
		public StateServerKey this[int index] 
		{
			get 
			{
				// Checked here so callers get ArgumentOutOfRangeException with the library's
				// message.
				if (index < 0 || index >= _innerList.Length) 
				{
					throw new ArgumentOutOfRangeException("index", index, DAStringResources.ERR_IndexOutOfRange);
				}

				return _innerList[index];
			}

			set 
			{
				ThrowNotSupported();
			}
		}

		/// <summary>
		/// Gets the list that should be synchronized by consuming threads.
		/// </summary>
		public Object SyncRoot 
		{
			get 
			{
				// The inner array itself, shared with whoever supplied it to the constructor.
				return _innerList;
			}
		}
	}
}

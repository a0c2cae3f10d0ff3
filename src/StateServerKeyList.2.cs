namespace Sydavan.Client {
    using System;
    using System.Collections;
    using Sydavan.Client;
    using Sydavan.Client.Resources;
   
    /// <summary>
    /// A Strongly-typed collection of Sydavan.Client.StateServerKey instances.
    /// <remark>
    /// This class should not be instansiated by the programmer.
    /// </remark>
    /// </summary>
    unsafe public class StateServerKeyList : IList, ICollection, IEnumerable {
        static StateServerKeyList() {
            // One shared empty instance serves every empty result, so callers must not mutate its
            // inner array.
            _emptyList = new StateServerKeyList(new StateServerKey[0]);
        }
        /// <summary>
        /// Constructor that creates a state server key list consisting
        /// of the given keys.
        /// </summary>
        /// <param name="keys">The keys to place in this list.</param>
        unsafe public StateServerKeyList(StateServerKey[] keys) {
            // The array is stored as given, not copied, so changes the caller makes to it
            // afterwards show through this list.
            _innerList = keys;
        }
        /// <summary>
        /// Constructor that creates an empty key list.
        /// </summary>
        unsafe protected StateServerKeyList() {
        }
        /// <summary>
        /// Called to throw a NotSupportedException.
        /// </summary>
        unsafe protected virtual void ThrowNotSupported() {
            throw new NotSupportedException(StringResources.ERR_ReadOnly);
        }
        int IList.Add(object value) {
            ThrowNotSupported();
            // Never reached, since ThrowNotSupported always throws here; the return only satisfies
            // the signature.
            return 0;
        }
        void IList.Remove(object value) {
            ThrowNotSupported();
        }
        int IList.IndexOf(object value) {
            // The untyped IndexOf and Contains throw as well, unlike the typed overloads, which
            // search normally.
            ThrowNotSupported();
            return 0;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        bool IList.Contains(object value) {
            ThrowNotSupported();
            return false;
        }
        void IList.Insert(int index, object value) {
            ThrowNotSupported();
        }
        void IList.RemoveAt(int index) {
            ThrowNotSupported();
        }
        void IList.Clear() {
            ThrowNotSupported();
        }
        unsafe object IList.this[int index] {
            get {
                // Unlike the typed indexer there is no explicit range check here, so a bad index
                // surfaces as the array's own exception.
                return _innerList[index];
            }
            set {
                ThrowNotSupported();
            }
        }
        unsafe internal static StateServerKeyList EmptyList {
            get {
                return _emptyList;
            }
        }
        unsafe private static StateServerKeyList _emptyList;
        /// <summary>
        /// Checks if value is a typed <c>StateServerKey</c> instance contained in the collection.
        /// </summary>
        /// <param name="item">The <c>StateServerKey</c> instance to check for.</param>
        /// <returns><c>true</c> if <c>item</c> is contained in the collection, <c>false</c> if not.</returns>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe public bool Contains(StateServerKey value) {
            return(Array.IndexOf(_innerList, value) >= 0);
        }
        /// <summary>
        /// Copies the entire <c>StateServerKeyList</c> to a compatible one-dimensional <c>Array</c>, starting at the specified index of the target array.
        /// </summary> 
        unsafe public virtual void CopyTo(Array array, int index) {
            Array.Copy(_innerList, 0, array, index, _innerList.Length);
        }
        /// <summary>
        /// Gets an enumerator that can iterate through the collection.
        /// </summary>
        unsafe public virtual IEnumerator GetEnumerator() {
            return _innerList.GetEnumerator();
        }
        /// <summary>
        /// Gets the index of a given <c>StateServerKey</c> instance.
        /// </summary>
        unsafe public int IndexOf(StateServerKey value) {
            return(Array.IndexOf(_innerList, value));
        }
        /// <summary>
        /// Gets the total number of elements actually contained in the collection.
        /// </summary>
        unsafe public virtual int Count {
            get {
                return _innerList.Length;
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
        /// Gets a value indicating whether the collecton is readonly.
        /// </summary>
        unsafe public virtual bool IsReadOnly {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return true;
            }
        }
        /// <summary>
        /// Gets a value indicating whether access to the state server collection is synchronized (thread-safe).
        /// </summary>
        unsafe public virtual bool IsSynchronized {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                // Reports unsynchronized because nothing here locks; contents are fixed after
                // construction apart from direct array access.
                return false;
            }
        }
        /// <summary>
        /// Gets or sets a <c>StateServerKey</c> instance located at index.
        /// </summary>
        /// <param name="index">The 0-based offset of the underlying collection to be indexed.</param>
        /// <returns>A <c>StateServerKey</c> instance.</returns>
        /// <exception cref="ArgumentOutofRangeException">Thrown when <c>index</c> is out of range.</exception>
        unsafe public StateServerKey this[int index] {
            get {
                // Checks the range explicitly so the exception carries the library's own message
                // instead of the array's.
                if (index < 0 || index >= _innerList.Length)
                    throw new ArgumentOutOfRangeException("index", index, StringResources.ERR_IndexOutOfRange);
    
                return((StateServerKey)_innerList[index]);
            }
            set {
                ThrowNotSupported();
            }
        }
        /// <summary>
        /// Gets an object that can be used to synchronize access to this collection.
        /// </summary>
        unsafe public virtual object SyncRoot {
            get {
                return _innerList;
            }
        }
        /// <summary>
        /// The actual instance of state server keys.
        /// </summary>
        unsafe internal StateServerKey[] _innerList;
    }    
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sydavan.Client
{
	/// <summary>
	/// Contains a logical name for a SmallSYDAVAN cache.
	/// </summary>
	public class RemoteStore
	{
		private const int MaxRemoteStoreName = 79;

		private string _storeName;
		public RemoteStore(string storeName)
		{
			// A name must have 1 to 79 characters.
			if (string.IsNullOrEmpty(storeName) || storeName.Length > MaxRemoteStoreName)
			{
				throw new System.NotSupportedException(string.Format(DAStringResources.ERR_RemStoreNameInvalid, MaxRemoteStoreName));
			}
			_storeName = storeName;
		}
		
		public virtual string StoreName
		{
			get {return _storeName;}
		}
	}

	/// <summary>
	/// Collection of RemoteStores. Enforces sydavan restrictions of up to
	/// MaxRemoteStore (8) names, which should be unique.
	/// </summary>
	public class RemoteStoreCollection : Collection<RemoteStore>
	{
		private const int MaxRemoteStoreGrids = 8;

        /// <summary>
        /// Constructs an empty RemoteStoreCollection.
        /// </summary>
	    public RemoteStoreCollection()
	    {
	    }

        /// <summary>
        /// Constructs a RemoteStoreCollection from the contents of the specified list.
        /// </summary>
        /// <param name="list">The list of RemoteStore objects to initialize the collection with.</param>
        public RemoteStoreCollection(IList<RemoteStore> list)
        {
            // The whole list is checked before any item is added, so bad input leaves the
            // collection empty.
            if (list.Count > MaxRemoteStoreGrids)
            {
                throw new ArgumentOutOfRangeException("index", string.Format(DAStringResources.ERR_TooManyRemStores, MaxRemoteStoreGrids));
            }

            // Check for duplicate or missing RemoteStore entries...
            for (int currentItem = 0; currentItem < list.Count; currentItem++)
            {
                if (list[currentItem] == null)
                {
                    throw new ArgumentException("Null items are not allowed in the collection");
                }
            }
            for (int i = 0; i < list.Count - 1; i++)
            {
                for (int v = i + 1; v < list.Count; v++)
                {
                    // The comparison is case-sensitive, so names that differ only in case count as
                    // distinct.
                    if (string.Compare(list[i].StoreName, list[v].StoreName, false) == 0)
                    {
                        throw new ArgumentException(string.Format(DAStringResources.ERR_DuplicateRemStore, list[i].StoreName));
                    }
                }
            }

            foreach (RemoteStore store in list)
            {
                Add(store);
            }
        }

		protected override void InsertItem (int index, RemoteStore item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Allows at most 8 items, and no insert index beyond 7.
			if (Count >= MaxRemoteStoreGrids || index > (MaxRemoteStoreGrids - 1))
			{
				throw new ArgumentOutOfRangeException("index", string.Format(DAStringResources.ERR_TooManyRemStores, MaxRemoteStoreGrids));
			}

			// Check for duplicate names
			for (int i=0; i<Count; i++)
			{
				if (string.Compare(this[i].StoreName, item.StoreName, false) == 0)
				{
					throw new ArgumentException(string.Format(DAStringResources.ERR_DuplicateRemStore, item.StoreName));
				}
			}

			base.InsertItem(index, item);
		}
		/// <summary>
		/// No count check is needed, because replacing an item keeps the size. The item's own
		/// position is skipped, so it can be replaced by a store with the same name.
		/// </summary>
		protected override void SetItem (int index, RemoteStore item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Check for duplicate names
			for (int i=0; i < Count; i++)
			{
				// compare store name index with all other positions
				if (i != index && string.Compare(this[i].StoreName, item.StoreName, false) == 0)
				{
					throw new ArgumentException(string.Format(DAStringResources.ERR_DuplicateRemStore, item.StoreName));
				}
			}

			base.SetItem(index, item);
		}
	}
}

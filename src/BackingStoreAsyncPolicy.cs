namespace Sydavan.Client
{
	/// <summary>
	/// <c>BackingStoreAsyncPolicy</c> designates whether the loading and/or storing of a cache entry
	/// from or to a backing store is performed asynchronously.
	/// </summary>
	public enum BackingStoreAsyncPolicy {
        /// <summary>
        /// No policy defined.
        /// </summary>
        None = 0,
        /// <summary>
        /// The <b>RefreshAhead</b> policy refers to the practice of pre-loading a
        /// cache entry from a persistent store <b><i>BEFORE</i></b> a 
        /// requesting application actually requests the contents of the referenced cache entry.
        /// </summary>
        RefreshAhead = 1,
        /// <summary>
        /// The <b>WriteBehind</b> policy refers to the practice of preserving a
        /// cache entry in the persistent backing store after application has carried out a write to the 
        /// cache entry.
        /// </summary>
        WriteBehind = 2,
	}
}

namespace Sydavan.Client
{
	/// <summary>
	/// The <c>GeoServerCoherencyPolicy</c> defines the policy used to maintain
	/// cache coherency in the local in-process cache when updates are made to
	/// cached objects on the server.
	/// </summary>
	public enum GeoServerCoherencyPolicy{
        /// <summary>
        /// Three ways the local cache follows server updates; the value order is the wire meaning.
        /// </summary>
        NoAutoRefresh,
        Poll,
        Notify,
	}
}

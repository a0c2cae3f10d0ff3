namespace Sydavan.Client {
	/// <summary>
	/// <para>
	/// The <c>ObjectDisposition</c> enum specifies the action that the local object cache
	/// should take on a copy of an object stored in the local object cache after a
	/// registered expired callback is called.
	/// <list type="bullet">
	/// <item>
	/// <description>
	///	<c>ObjectDisposition.Save</c> causes the copy of the cached object stored in the local object
	/// cache to be preserved and not locally invalidated even if it's expired prior to the callback.
	/// </description>
	/// </item>
	///	<item>
	///	<description>
	///	<c>ObjectDisposition.Remove</c> causes the local cache to remove its copy of the expired cached object.
	///	</description>
	///	</item>
	///	<item>
	///	<description>
	///	<c>ObjectDisposition.NotHandled</c> is an internal flag ORed with the return result value to
	///	indicate to the serer side that the remote event is not handled by the client.	
	///	</description>
	///	</item>
	///	</list>	
	///	</para>
	/// </summary>	
    public enum ObjectDisposition{
        /// <summary>
        /// Save and Remove are returned from expired callbacks.
        /// </summary>
        Save = 1,				// Save the copy of the cached object stored in client-side cache object
        Remove = 2,				// Remove the copy of the cached object stored in client-side cache object
        /// <summary>
        /// Bits of -1 are all set, so ORing it into any result gives -1 and the Save or Remove
        /// value is lost.
        /// </summary>
        NotHandled = -1,		// internal: indicate to server that event is not handled by client
	}
}

using System;
using System.Runtime.InteropServices;

namespace Sydavan.Client {
	/// <summary>
	/// The <c>PutResult</c> flags are returned when putting an object into
	/// the cache.
	/// </summary>
	[Serializable]
	[ComVisible(true), Guid("5E4C4326-1C4C-4e98-8BE1-4393ADA1BE04")]
    public enum PutResult{
        /// <summary>
        /// Returned values 0 and 1 tell creation apart from update of an existing object.
        /// </summary>
        ObjectCreated = 0,
        ObjectUpdated = 1,
	}

}

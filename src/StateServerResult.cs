using System;
using System.Runtime.InteropServices;

namespace Sydavan.Client {
	/// <summary>
	/// <c>StateServerResult</c> enum is some expected results when dealing with the server.
    /// </summary>
	[ComVisible(true)]
	[Serializable]
	[Guid("1781bb6c-6855-4fd0-a995-677ec10be3e1")]
    public enum StateServerResult : byte {
        /// <summary>
        /// Backed by a byte, so values must stay within 0 to 255.
        /// </summary>
        Success = 0,
        ObjectNotFound = 1,
        ObjectAlreadyLocked = 2,
	}
}

using System;
using System.Runtime.InteropServices;

namespace Sydavan.Client {
	/// <summary>
    /// <c>ReadOptions</c> provides a way to specify read options that select behaviors
	/// associated with how the read operation is handled.
	/// </summary>	
	[ComVisible(true), Guid("99163D92-032B-43e2-8CDA-35C83D93850C")]
    [Serializable]
    [Flags]
    public enum ReadOptions {
        /// <summary>
        /// Bit flags; combine with OR, for example LockObject | ObjectMayNotExist gives 0x3.
        /// </summary>
        None = 0,
        LockObject = 0x1,					// Lock the object in the object grid after read.
        ObjectMayNotExist = 0x2,			// Object is allowed to not exist without error
        ObjectMayBeLocked = 0x04,			// Object is allowed to be locked
        ReturnCachedObjectIfValid = 0x08,	// Return cached object if it's cached in-process
        /// <summary>
        /// Separate bits, so each can be combined with the others.
        /// </summary>
        ReadThroughPoll = 0x10,
        ReadFromRemoteStoreOnly = 0x20,
        ForceReadThrough = 0x40,			// Invoke read through even if object is already cached locally
	}

}

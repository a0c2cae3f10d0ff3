using System;
using System.Runtime.InteropServices;

namespace Sydavan.Client
{
    /// <summary>
	/// <c>PutOptions</c> provides a way to specify options that apply when a cached
	/// object is stored or modified in a cache.
	/// </summary>
	[Serializable]
	[ComVisible(true), Guid("D60931D9-7895-45e7-82A2-EA50DD802264")]
	[Flags]
    public enum PutOptions : uint{
        /// <summary>
		/// Specifies that no special put options apply.
		/// </summary>
		None = 0,
		/// <summary>
		/// This option can be specified with any call for adding an object
		/// to a cache.  This option requests that a new object be created
		/// on the server.  If an object already exists on the server
		/// with the same key the request will fail.
		/// </summary>
		ObjectMustNotExist = 0x1,

		/// <summary>
		/// Specifies that the object must already exist on the server.
		/// If there is no object to update, the <c>Put</c> operation will fail.
		/// </summary>
		ObjectMustExist = 0x02,

		/// <summary>
		/// Convenience option for locked creation, for example an idiomatic STATICACHE idiom would be:
		/// <code>StateServerCache&lt;Object&gt; cache;
		///  object obj;
		///  Version version;
		///  cache.Get(key, ReadOptions.LockObject | ReadOptions.ObjectMayNotExist, out obj, out version);
		///  if (obj == null){
		///  	// call object factory method to obtain new or default instance ...
		///  	// now add object to cache, with the object remaining locked
		///  	cache.Put(key, obj, PutOptions.LockOnCreate, ref version);}
		///  // Now do desired work ...
		///  // Now unlock the object we just added and/or save modifications to the locked object	
		///  cache.Put(key, obj, PutOptions.UnlockAfterUpdate, ref version);
		/// </code>
		/// </summary>
		LockOnCreate = ObjectMustNotExist | 0x4,

		/// <summary>
		/// Convenience option for updating and modifying a locked object without automatically unlocking the object afterwards.
		/// </summary>
		UpdateLockedObject = ObjectMustExist | 0x8,

		/// <summary>
		/// Convenience option for updating and modifying a locked object and automatically unlocking the object afterwards.
		/// </summary>
		UnlockAfterUpdate = UpdateLockedObject | 0x10,

		/// <summary>
		/// Specifies that the server should only save the object if the object
		/// already exists on the server, and the specified version number matches
		/// the version number on the server.
		/// </summary>
		UpdateIfSameVersion = 0x20, // only update the server if the local version is the same version
		/// <summary>
		/// Separate bit; it can be combined with the other put flags.
		/// </summary>
		UpdateObjectTimeout = 0x0200,

		/// <summary>
		/// Specifies that the update must match the version supplied; cleared when no valid version is given.
		/// </summary>
		UseInMemoryVersionVerification = 0x0400,

	}
}

using System;

namespace Sydavan.Client
{
	#region ObjectVersion adjusting struct

	// Struct used to disambiguate an object version from anything else
	// Needed because object versions are unverifiable otherwise

	internal struct ObjectVersion
	{
		#region Private members

		/// <summary>
		/// A default ObjectVersion holds 0 with IsValidVersion false, which separates "no version
		/// given" from a real version 0.
		/// </summary>
		private readonly int _version;

		#endregion

		#region Construction

		// Constructor
		internal ObjectVersion(int version)
		{
			// Any int, including 0 or a negative value, is taken as valid, since only the
			// constructor's use is recorded.
			_version = version;
			// We cannot check if version is a valid version number
			IsValidVersion = true;
		}

		#endregion

		#region Test for validity

		// Check if we actually have set a version
		public bool IsValidVersion { get; }

		#endregion

		#region Cast operator

		// To int!
		public static implicit operator int(ObjectVersion objectVersion)
		{
			return objectVersion._version;
		}

		#endregion
	}

	#endregion

	#region Thread safe lock ticket

	// A ticket used to lock an object
	// Will have at most one value per thread

	[Serializable]
	public struct LockTicket
	{
		#region Private members

		private readonly int _lockTicket;

		#endregion

		#region Construction

		// Constructor
		internal LockTicket(int sydavanLockTicket)
		{
			_lockTicket = sydavanLockTicket;
		}

		#endregion

		#region Test for null

		// Check if a ticket is null
		public bool IsNullLockTicket
		{
			// Zero is the null ticket, which is also what a default LockTicket holds.
			get { return _lockTicket == 0; }
		}

		#endregion

		#region Cast operator

		// To int!
		public static implicit operator int(LockTicket lockTicket)
		{
			return lockTicket._lockTicket;
		}

		#endregion
	}

	#endregion
}

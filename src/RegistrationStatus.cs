namespace Sydavan.Client {
	/// <summary>
	/// <c>RegistrationStatus</c> is an internal enum with a set of possible states for
	/// the registration of a cache entry expiration callback.
	/// </summary>
	internal enum RegistrationStatus{
        /// <summary>
        /// The numbers are fixed states; code compares them by value.
        /// </summary>
        NoRegistration = 0, //No client-side registration has been attempted for server-side expiration dispatching.
        Pending = 1, // client-side registration is pending; No server-side registration has been attempted.
        Registered = 2, // client-side registration is succesful, and server-side registration has been attempted
        NoHandler = 3,  // there are zero client-side registrations for server-side expiration dispatching
        RegistrationFailed = 4, // server-side registration for server-side expiration dispatching has failed;
	}

}

namespace Sydavan.Client
{
	/// <summary>
	/// <c>LogoutScope</c> specifies what StateService authentication
	/// scope is affected by a LogOut operation.
	/// </summary>	
	public enum LogoutScope{
        /// <summary>
        /// Local logs out only this client; StoreWide logs out across the store.
        /// </summary>
        Local,
        StoreWide,
	}

}

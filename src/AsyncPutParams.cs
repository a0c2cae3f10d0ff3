namespace Sydavan.Client
{
	// Async Put Params implementation
	internal class AsyncPutParams : PutParams
	{
		// Shared usage
		public LockTicket LockTicket { get; set; }

		/// <summary>
		/// Set by the caller alongside the lock ticket.
		/// </summary>
		public bool AllowCaching { get; set; }

		// New api usage, hide from client.
		internal ObjectVersion ObjectVersion { get; set; }
	}
}

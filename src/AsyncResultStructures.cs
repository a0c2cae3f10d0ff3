/*
 * Wraps the results of asynchronous put, read and lock operations together with the lock ticket
 * and object version that came with them. Constructors that take AsyncCallbackArgs cast the
 * callback's raw ticket and version number to int and wrap them in LockTicket and ObjectVersion.
 * The other constructors take ready-made values or copy another result. AsyncReadObjectResult
 * copies an AsyncReadResult and adds an untyped object value. ObjectVersion stays internal, so
 * clients see only the operation result and the ticket.
 */
using Sydavan.Client.Async;

namespace Sydavan.Client
{
	// Put Results
	public class AsyncPutResult
	{
		internal AsyncPutResult(PutResult putResult, int objectVersion, LockTicket lockTicket)
		{
			PutResult = putResult;
			// Building ObjectVersion from an int sets IsValidVersion to true, which tells it apart
			// from a default ObjectVersion.
			ObjectVersion = new ObjectVersion(objectVersion);
			LockTicket = lockTicket;
		}

		// Readonly properties
		public PutResult PutResult { get; }

		internal ObjectVersion ObjectVersion { get; }

		public LockTicket LockTicket { get; }
	}

	// Read result structure
	public class AsyncReadResult
	{
		// Default constructor
		internal AsyncReadResult(ReadResult readResult, LockTicket lockTicket = new LockTicket(), 
			ObjectVersion objectVersion = new ObjectVersion())
		{
			ReadResult = readResult;
			// With the default arguments the version is a default ObjectVersion, whose
			// IsValidVersion is false, and the ticket holds 0, so IsNullLockTicket is true.
			ObjectVersion = objectVersion;
			LockTicket = lockTicket;
		}

		// Construction from other result
		internal AsyncReadResult(AsyncReadResult asyncReadResult)
		{
			ReadResult = asyncReadResult.ReadResult;
			ObjectVersion = asyncReadResult.ObjectVersion;
			LockTicket = asyncReadResult.LockTicket;
		}

		// Construction from data not available to client
		internal AsyncReadResult(ReadResult readResult, AsyncCallbackArgs cbArgs)
		{
			ReadResult = readResult;
			// A version built this way always reports IsValidVersion as true, whatever number the
			// callback carried.
			ObjectVersion = new ObjectVersion((int)cbArgs.VersionNumber);
			LockTicket = new LockTicket((int)cbArgs.LockTicket);
		}

		// Fields
		public ReadResult ReadResult { get; }

		/// <summary>
		/// The setter is internal, so library code can replace the ticket after the result has been
		/// built.
		/// </summary>
		public LockTicket LockTicket { get; internal set; }

		internal ObjectVersion ObjectVersion { get; }
	}

	// Read result that gets a non-cast pointer
	public class AsyncReadObjectResult : AsyncReadResult
	{
		// Conversion
		internal AsyncReadObjectResult(AsyncReadResult asyncReadResult, object value)
			: base(asyncReadResult)
		{
			Object = value;
		}

		// Value
		public object Object { get; internal set; }
	}

	// Read metadata result
	internal class AsyncReadMetadataResult
	{
		// Fields
		public ReadMetadataResult ReadMetadataResult { get; internal set; }

		public LockTicket LockTicket { get; internal set; }
	}

	// Lock results
	public class AsyncAcquireLockResult
	{
		// Private fields
		readonly LockTicket _lockTicket;

		// Constructors
		internal AsyncAcquireLockResult(StateServerResult stateServerResult)
		{
			LockResult = stateServerResult;
			// No callback args means no ticket, so this holds the zero ticket, for which
			// IsNullLockTicket is true.
			_lockTicket = new LockTicket();
		}

		// Constructors
		internal AsyncAcquireLockResult(StateServerResult stateServerResult, AsyncCallbackArgs callbackArgs)
		{
			LockResult = stateServerResult;
			_lockTicket = new LockTicket((int)callbackArgs.LockTicket);
		}

		// Fields
		public StateServerResult LockResult { get; }

		public LockTicket LockTicket
		{
			get { return _lockTicket; }
		}
	}
}

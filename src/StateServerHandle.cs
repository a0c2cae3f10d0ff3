/*
 * Wraps a native handle taken from HandlePool and returns it to the pool on Dispose or
 * finalization, unless Detach has handed it to the caller first. Interlocked.Exchange ensures that
 * only one of Dispose, the finalizer and Detach obtains the handle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydavan.Client
{
	/// <summary>
	/// Handle to sosslib taken from the handle pool
	/// </summary>
	internal sealed class StateServerHandle : System.IDisposable
	{
		/// <summary>
		/// Holds a handle taken from HandlePool. It is null after Dispose or Detach.
		/// </summary>
		private volatile SosslibHandle							_sosslibHandle;

		internal StateServerHandle()
		{
			_sosslibHandle = HandlePool.GetHandle();
		}

		StateServerHandle (SosslibHandle sosslibHandle)
		{
			_sosslibHandle = sosslibHandle;
		}

		internal async static Task<StateServerHandle> GetHandleAsync (CancellationToken cancellationToken = default(CancellationToken))
		{
			return new StateServerHandle (await HandlePool.GetHandleAsync (cancellationToken));
		}
		#region IDisposable Members

		public void Dispose()
		{
			SosslibHandle sosslibHandle = Interlocked.Exchange(ref _sosslibHandle, null);
			if (sosslibHandle != null)
			{
				HandlePool.ReleaseHandle(sosslibHandle);
			}
			GC.SuppressFinalize(this);
		}

		internal SosslibHandle Detach()
		{
			// After this call the caller owns the handle, and Dispose will no longer release it.
			return Interlocked.Exchange(ref _sosslibHandle, null);
		}

		internal uint AsyncContextId
		{
			// Goes through the implicit conversion, so it throws once the handle has been disposed
			// or detached.
			get { return ((SosslibHandle)this).AsyncContextId; }
		}

		public static implicit operator SosslibHandle(StateServerHandle src)
		{
			SosslibHandle sosslibHandle = src._sosslibHandle;
			if (sosslibHandle == null)
			{
				throw new HandleNullException("Underlying StateServer handle has been previously Detatched.");
			}
			return sosslibHandle;
		}
		#endregion

		~StateServerHandle()
		{
			// Returns the handle to the pool if it was never disposed or detached.
			Dispose();
		}
	}
}

using System;
using System.IO;
using Sydavan.Client.Native;

namespace Sydavan.Client
{
	/// <summary>
	/// Encapsulates the result of a method invocation. The user gets results through
	/// the StreamedResults property.
	/// </summary>
	internal sealed class MethodInvocationResult : IDisposable
	{
		private StateServerKey _resultKey;
		private Stream _streamedResult;
		private UInt32 _successCount;
		private UInt32 _failureCount;
		private StateServerKey _exceptionsListKey;
		private bool _isDisposed;


		/// <summary>
		/// Parses the native result header at the start of the bytes. If reserved is neither IsKey
		/// nor IsData, the streamed result stays null.
		/// </summary>
		internal MethodInvocationResult(Byte[] bytes)
		{
			_isDisposed = false;
			SydavanInvokeResult result = new SydavanInvokeResult(bytes);

			_resultKey = new StateServerKey(result.results_key);
			_exceptionsListKey = new StateServerKey(result.exceptions_key);

			_successCount = result.num_successful;
			_failureCount = result.num_failed;

			if (result.reserved == (uint) InvokeResultType.IsKey)
			{
				_streamedResult = null;
			}
			else if (result.reserved == (uint) InvokeResultType.IsData)
			{
				// Example: with a 100-byte payload after the header, the stream covers bytes
				// NativeSize through NativeSize + 99.
				if (bytes.Length > SydavanInvokeResult.NativeSize)
				{
					// The streamed result starts after the native result header.
					_streamedResult = new MemoryStream(bytes, SydavanInvokeResult.NativeSize, bytes.Length - SydavanInvokeResult.NativeSize);
				}
				else
				{
					// Use null to indicate no data (must use empty string to mean the same thing to client).
					_streamedResult = null;
				}
			}
		}

		/// <summary>
		/// The key of the results object. (The result of merge is stored in an object). 
		/// Use to delete successfully. 
		/// To read the result, see StreamedResults property.
		/// </summary>
		public StateServerKey ResultKey
		{
			get {return _resultKey;}
		}

		public Stream StreamedResult
		{
			get {return _streamedResult;}
		}

		/// <summary>
		/// The number of successes
		/// </summary>
		public UInt32 SuccessCount
		{
			get {return _successCount;}
		}

		/// <summary>
		/// The number of failures.
		/// </summary>
		public UInt32 FailureCount
		{
			get {return _failureCount;}
		}

		/// <summary>
		/// If there were any exceptions this key has a unique id which can be used to
		/// read any thrown exceptions.
		/// </summary>
		public StateServerKey ExceptionsListKey
		{
			get {return _exceptionsListKey;}
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes any exception output streams associated with this object.
		/// </summary>
		public void Dispose()
		{
			// Guards against repeated calls, so the remote objects are deleted at most once.
			if (_isDisposed == true)
				return;
			_isDisposed = true;

			// The remote exception list and results object are deleted here. A failed delete is
			// logged and not thrown, so the rest of the cleanup still runs.
			if (_exceptionsListKey.IsNullKey == false)
			{
				
				try 
				{
					DataAccessor exceptionsListAccessor = DataAccessor.CreateDataAccessor(_exceptionsListKey);
					exceptionsListAccessor.Delete();
				}
				catch (Exception ex)
				{
					MethodInvocationCallbackHelper.Log(DAStringResources.ERR_FailedToDeleteExceptionList + ex.ToString());
				}
			}

			if (_resultKey.IsNullKey == false)
			{
				try 
				{
					DataAccessor resultAccessor = DataAccessor.CreateDataAccessor(_resultKey);
					resultAccessor.Delete();
				}
				catch (Exception ex)
				{
					MethodInvocationCallbackHelper.Log(DAStringResources.ERR_FailedToDeleteResultsObject + ex.ToString());
				}
			}

			if (_streamedResult != null)
			{
				_streamedResult.Dispose();
			}
		} // public void Dispose()
		#endregion
	}
}

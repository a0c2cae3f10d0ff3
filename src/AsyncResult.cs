namespace Sydavan.Client
{
	using System;
	using System.Threading;

	/// <summary>
	/// Wraps an inner IAsyncResult so that the user sees their own state object and the user
	/// callback receives this wrapper, not the inner result.
	/// </summary>
	internal class AsyncResult : IAsyncResult
	{
		protected void ChainToUserCallback(IAsyncResult asyncResult)
		{
			if (userCallback != null)
				userCallback(this);
		}

		/// <summary>
		/// Pass to the inner begin call; it is null when the user gave no callback, so no extra
		/// chaining runs.
		/// </summary>
		protected AsyncCallback DelegateCallback
		{
            get { return userCallback == null ? (AsyncCallback) null : ChainToUserCallback; }
		}

		IAsyncResult _delegateAsyncResult = null;
		/// <summary>
		/// Must be set before completion members are read; until then they throw
		/// InvalidOperationException.
		/// </summary>
		protected IAsyncResult DelegateAsyncResult
		{
			get
			{
				if (_delegateAsyncResult == null)
				{
					throw new InvalidOperationException(DAStringResources.ERR_DelegateResultUnavailable);
				}
				return _delegateAsyncResult;
			}
			set
			{
				_delegateAsyncResult = value;
			}
		}

		internal AsyncResult(AsyncCallback userCallback, object userState)
		{
			this.userCallback = userCallback;
			this.userState = userState;
		}

		AsyncCallback userCallback;
		object userState;

		public virtual object AsyncState { get { return userState; } }

		/// <summary>
		/// Wait handle and completion status come from the inner operation.
		/// </summary>
		public virtual WaitHandle AsyncWaitHandle { get { return DelegateAsyncResult.AsyncWaitHandle;} }

		public virtual bool CompletedSynchronously { get { return DelegateAsyncResult.CompletedSynchronously;} }

		public virtual bool IsCompleted { get { return DelegateAsyncResult.IsCompleted;} }
	}

	[Serializable]
	internal class HandleNullException : InvalidOperationException
	{
		public HandleNullException()
		{
		}
		/// <summary>
		///  	Initializes a new instance of the <see cref="HandleNullException">HandleNullException</see> class 
		///  	with its message string set to <paramref name="message">message</paramref>.
		/// </summary>
		/// <param name="message">A <see cref="T:System.String">String</see> 
		///  	that describes the error. </param>
		public HandleNullException( String message ) :
			base(message){}

		/// <summary>
		///  	Initializes a new instance of the <see cref="HandleNullException">HandleNullException</see> class 
		///  	with its message string set to <paramref name="message">message</paramref> string with the inner
		///  	exception set to <paramref name="inner">inner</paramref>.
		/// </summary>
		/// <param name="message">A <see cref="T:System.String">String</see>
		///  	that describes the error. </param>
		/// <param name="inner">The exception that is the cause of this exception. If not null, 
		///  	the current exception is rasied in a catch block that handles the inner exception.</param>
		public HandleNullException( string message, Exception inner ) :
			base(message, inner){}

		/// <summary>
		///	Initializes a new instance of the <see cref="HandleNullException">HandleNullException</see>
		///  	class with serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///  	The <paramref name="info">info</paramref> parameter is null.
		/// </exception>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">
		///  	The class name is null or <see cref="P:System.Exception.HResult">HResult</see> is zero (0). 
		/// </exception>
		protected HandleNullException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context){} 
	}

}

using System;
using System.Web;
using System.Web.SessionState;

namespace Sydavan.Client
{
	/// <summary>
	/// Event args for Session Expiration processing.
	/// </summary>
	[Serializable]
	public class SessionExpiredEventArgs : ObjectExpiredEventArgs
	{
        public SessionExpiredEventArgs(StateServerKey key, StateServerEventCode eventCode) : 
			base(key, eventCode)
        {
			_sessionDictionary = null;
		}

		private ISessionDictionary _sessionDictionary;
		/// <summary>
		/// The session dictionary, allowing updates on expire.
		/// </summary>
		public ISessionDictionary SessionDictionary
		{
			// Reads the session on first access. This can throw ObjectLockedException or
			// ObjectNotFoundException.
			get 
			{
				if (_sessionDictionary == null)
				{
					_sessionDictionary = SessionExpirationManager.Read(DataAccessor);
				}
                return _sessionDictionary;
			}
		}

        /// <summary>
        /// The underlying Session ID. StateServerKey.ToString() is the sessionId
        /// </summary>
        public string SessionID
        {
            get {return Key.ToString();}
        }

		/// <summary>
		/// Writes nothing unless the session was read through SessionDictionary and has changed.
		/// Read always returns a SessionDictionary, so the cast holds.
		/// </summary>
		public void UpdateSession()
		{
			if (_sessionDictionary != null)
			{
                if ( ((SessionDictionary) _sessionDictionary).Dirty == true )
                {
                    SessionExpirationManager.Update(DataAccessor, SessionDictionary);
                }
			}
		}
	}
}

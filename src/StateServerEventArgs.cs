using System;
using System.Collections;
using System.Collections.Specialized;

namespace Sydavan.Client
{
	[Serializable]
	public class StateServerEventArgs : EventArgs
	{
		internal StateServerEventArgs(StateServerKey key, StateServerEventCode eventCode)
		{
			_key = key;
			_dataAccessor = null;
			_eventCode = eventCode;
			_extendedProperties = null;
		}

		/* Privates */
		private StateServerKey _key;
		private StateServerEventCode _eventCode;
		private DataAccessor _dataAccessor;
		private IDictionary _extendedProperties;

		/// <summary>
		/// Returns the key of the object which generated the event.
		/// </summary>
		public StateServerKey Key
		{
			get {return _key;}
		}

		/// <summary>
		/// Created from the key on first access and reused afterwards.
		/// </summary>
		public DataAccessor DataAccessor 
		{
			get 
			{
				if (_dataAccessor == null)
				{
					_dataAccessor = Sydavan.Client.DataAccessor.CreateDataAccessor(_key);
				}
				return _dataAccessor;
			}
		}

		/// <summary>
		/// Returns the current lifecycle state of the object
		/// </summary>
		public StateServerEventCode EventCode 
		{
			get {return _eventCode;}
		}

		/// <summary>
		/// Returns the AppId of the application that generated this event.
		/// </summary>
		public uint AppId
		{
			get {return Key.AppId;}
		}

		/// <summary>
		/// Created empty on first access, so this never returns null.
		/// </summary>
		public IDictionary ExtendedProperties
		{
			get
			{
				if (_extendedProperties == null)
				{
					_extendedProperties = new HybridDictionary();
				}
				return _extendedProperties;
			}
		}
	}
}

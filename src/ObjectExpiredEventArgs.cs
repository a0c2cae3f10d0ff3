using System;

namespace Sydavan.Client
{
	[Serializable]
	public class ObjectExpiredEventArgs: StateServerEventArgs
	{
		private ObjectDisposition _disposition;

        internal ObjectExpiredEventArgs(StateServerKey key, StateServerEventCode eventCode) : 
			base(key, eventCode)
		{
			// Defaults to Remove unless a handler sets another disposition.
			_disposition = ObjectDisposition.Remove;
		}

        /// <summary>
        /// Returns or sets the disposition (sosslib fate) of the object
        /// </summary>
        public ObjectDisposition ObjectDisposition
        {
            get { return _disposition; }
			set { _disposition = value; }
        }

	}
}

/*
 * Copies the fields of a native invoke parameter structure into managed values: callback context,
 * app ID, exception list key and timeout.
 */
using System;

namespace Sydavan.Client
{
    [Serializable]
    internal class InvocationArgs
    {
        private readonly uint _callbackContext;
        private readonly uint _appId;
        private readonly int _invokeTimeoutSeconds;
        private readonly StateServerKey _exceptionListKey;

        internal InvocationArgs( SosslibInvokeParams invokeParams )
        {
            this._appId = invokeParams.app_id;
            this._callbackContext = invokeParams.context;
            this._exceptionListKey = new StateServerKey( invokeParams.exceptions_key );
            // The native timeout is in seconds, cast to int.
            this._invokeTimeoutSeconds = (int) invokeParams.invoke_timeout;
        }

        internal uint CallbackContext
        {
            get
            {
                return this._callbackContext;
            }
        }
        public uint AppId
        {
            get
            {
                return this._appId;
            }
        }
        public StateServerKey ExceptionListKey
        {
            get
            {
                return this._exceptionListKey;
            }
        }
        public int InvokeTimeoutSeconds
        {
            get
            {
                return this._invokeTimeoutSeconds;
            }
        }
        /// <summary>
        /// Builds the span from whole seconds; 90 gives one minute thirty seconds.
        /// </summary>
        public TimeSpan InvokeTimeout
        {
            get
            {
                return new TimeSpan( 0, 0, this._invokeTimeoutSeconds );
            }
        }
    }
}

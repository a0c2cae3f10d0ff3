/*
 * Turns native state server status codes into a family of serializable exceptions, all derived
 * from StateServerException and so from IOException. Each exception carries the failed operation
 * name, the raw status code and, where one applies, the key. GetException is the factory: it picks
 * the subclass for a status and falls back to the base type carrying Sosslib's text for that code.
 * Messages come from resource format strings, and Init stores the fields and derives HResult from
 * the status. GetObjectData and the protected constructors carry these fields through
 * serialization, with EventRegistrationException adding its app id.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.Serialization;

namespace Sydavan.Client
{
    /// <summary>
    /// Base of every exception here; catching IOException also catches all of them. Key is null for
    /// errors not tied to one stored object.
    /// </summary>
    [Serializable]
    public class StateServerException : System.IO.IOException
    {
        private String _operation;
        /// <summary>
        /// Kept as the raw int so a code with no StatusCodes member is still stored exactly; the
        /// StatusCode property only casts it.
        /// </summary>
        private int _statusCode;
        private string _key;

        // native status for success, the not-authorized status, and the most remote store names
        internal const int SC_RETURN_TRUE = 1;
        internal const int SC_NOT_AUTHORIZED = (int)StatusCodes.NOT_AUTHORIZED;
        internal const int MAX_SITENAMES = 8;

        /// <summary>
        /// Builds the default message: the keyless format gets operation and code, the keyed format
        /// gets operation, key and code, and Sosslib's text for the code is appended after ": "
        /// when it can be fetched. Example: key null and no library text gives just the keyless
        /// format filled in.
        /// </summary>
        private static string GenerateMessage(string operation, int statusCode, string key)
        {
            string message = null;

            // A null key selects the keyless format, so no empty key slot appears in the text.
            if (key == null)
            {
                message = string.Format(DAStringResources.ERR_StateServerExceptionNoKey, operation,
                                        statusCode);
            }
            else
            {
                message = string.Format(DAStringResources.ERR_StateServerExceptionWithKey, operation,
                                        key, statusCode);
            }

            // Null here means the lookup failed or gave nothing, and the message then stays
            // without a suffix.
            string storlibMessage = StateServerException.GetStorlibMessage(statusCode);

            if (storlibMessage != null)
            {
                message += ": " + storlibMessage;
            }

            return message;
        }

        /// <summary>
        /// Shared by the three public constructors. The fields must be assigned before the HResult
        /// line, because that line reads the StatusCode property, which casts _statusCode.
        /// </summary>
        private void Init(string operation, int statusCode, string key)
        {
            _operation = operation;
            _statusCode = statusCode;
            _key = key;
            // Keeps the low 16 bits of the status and ORs in 0x80040000, the HRESULT failure bit
            // with facility 4. Example: status 5 gives 0x80040005; status -1 becomes 0xFFFFFFFF,
            // masked to 0xFFFF, giving 0x8004FFFF. unchecked lets the uint above int.MaxValue wrap
            // to a negative int.
            this.HResult = unchecked((int)(0x80040000u | (0xFFFFu & (uint)(int)StatusCode)));
        }

        /// <summary>
        /// Maps a raw native status to an exception. The branches are tested in order and the first
        /// match wins; a code not listed here gets a plain StateServerException.
        /// ReadThroughTimeoutException, EventRegistrationException and StaleDataException are never
        /// returned from here.
        /// </summary>
        internal static StateServerException GetException(string operation, int statusCode, string key)
        {
            // Compared as ints because callers pass the raw native code rather than the enum.
            if (statusCode == (int)StatusCodes.OBJ_NOT_FOUND)
            {
                return new ObjectNotFoundException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.OBJ_LOCKED)
            {
                return new ObjectLockedException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.OBJ_READING)
            {
                // The two-argument constructor fixes the code to OBJ_READING, which is the code
                // this branch matched, so the stored status is unchanged.
                return new ReadThroughPendingException(operation, key);
            }
            else if (statusCode == (int)StatusCodes.OBJ_EXISTS)
            {
                return new ObjectExistsException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.CANT_CONNECT)
            {
                // Operation and key are dropped: the result always reports S_Open as its
                // operation, a null key and CANT_CONNECT.
                return new LocalServiceUnavailableException();
            }
            else if (statusCode == (int)StatusCodes.NOT_LICENSED)
            {
                // This and the following keyless types take no key, so a key passed to
                // GetException is not stored on them.
                return new NotLicensedException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.NOT_READY)
            {
                return new NotReadyException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.TIMEOUT)
            {
                // TIMEOUT maps to this namespace's TimeoutException, not
                // ReadThroughTimeoutException, which shares the code.
                return new TimeoutException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.NOT_AUTHORIZED)
            {
                return new NotAuthorizedException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.AUTH_NOT_NEEDED)
            {
                return new AuthorizationNotNeededException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.MULTI_LOGIN)
            {
                return new MultipleLoginException(operation, statusCode);
            }
            else if (statusCode == (int)StatusCodes.VERSION_MISMATCH)
            {
                return new OptimisticLockException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.LCL_NAME_NOT_SET)
            {
                return new LocalStoreNameConfigurationException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.NO_ACTIVE_REM)
            {
                return new NoActiveRemoteStoreException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.CANT_ACCESS_REM)
            {
                return new RemoteStoreAccessException(operation, statusCode, key);
            }
            else if (statusCode == (int)StatusCodes.NOT_IMPLEMENTED)
            {
                return new OperationNotImplementedException(operation, statusCode, key);
            }
            else
            {
                // The message here is Sosslib's text alone, without operation or key, and is null
                // when the lookup fails; GenerateMessage is not used on this path.
                return new StateServerException(operation, statusCode, key,
                                                StateServerException.GetStorlibMessage(statusCode));
            }
        }

        /// <summary>
        /// Any exception thrown by the Sosslib call is swallowed and null is returned, so building
        /// a message never fails because of this lookup.
        /// </summary>
        internal static string GetStorlibMessage(int statusCode)
        {
            string storlibMessage = null;

            try
            {
                storlibMessage = Sosslib.GetErrorMsg(statusCode);
            }
            catch
            {
            }

            return storlibMessage;
        }

        /// <summary>
        /// Restores the three fields written by GetObjectData; the base IOException state is
        /// restored first by the base constructor.
        /// </summary>
        protected StateServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _operation = info.GetString(DAStringResources.S_Operation);
            _statusCode = info.GetInt32(DAStringResources.S_StatusCode);
            _key = info.GetString(DAStringResources.S_Key);
        }

        /// <summary>
        /// Writes the three fields and then the base IOException data; EventRegistrationException
        /// adds its own value before calling this.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("operation", _operation);
            info.AddValue("statusCode", _statusCode);
            info.AddValue("key", _key);
            base.GetObjectData(info, context);
        }


        /// <summary>
        /// The message is built from the operation, code and key by GenerateMessage.
        /// </summary>
        public StateServerException(String operation, int statusCode, string key)
            : base(GenerateMessage(operation, statusCode, key))
        {
            // Runs after the base constructor has built the message from the same arguments.
            Init(operation, statusCode, key);
        }

        /// <summary>
        /// Uses the given message as is, with no Sosslib text appended; GetException's fallback and
        /// most subclasses come through here.
        /// </summary>
        public StateServerException(String operation, int statusCode, string key,
                                    String message)
            : base(message)
        {
            Init(operation, statusCode, key);
        }

        /// <summary>
        /// Same as the overload above but also records innerException as the InnerException.
        /// </summary>
        public StateServerException(String operation, int statusCode, string key,
                                    String message, Exception innerException)
            : base(message, innerException)
        {
            Init(operation, statusCode, key);
        }

        public String Operation
        {
            get
            {
                return _operation;
            }
        }

        /// <summary>
        /// A code with no matching StatusCodes member still comes back, as that numeric value.
        /// </summary>
        public StatusCodes StatusCode
        {
            get
            {
                return ((StatusCodes)_statusCode);
            }
        }

        /// <summary>
        /// Null for keyless errors such as connection, licensing, readiness, timeout and
        /// authorization failures.
        /// </summary>
        public string Key
        {
            get
            {
                return _key;
            }
        }
    }

    /// <summary>
    /// GetException's type for OBJ_NOT_FOUND. Overloads either take the code explicitly or fix it
    /// to OBJ_NOT_FOUND, and either format the not-found resource with operation and key or use the
    /// caller's message.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : StateServerException
    {
        protected ObjectNotFoundException(SerializationInfo info,
                                         StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The explicit code is stored unchanged; nothing checks that it is OBJ_NOT_FOUND.
        /// </summary>
        public ObjectNotFoundException(String operation, int statusCode,
                                      string key)
            : base(operation, statusCode, key, String.Format(DAStringResources.ERR_StateServerExceptionObjectNotFound,
                                    operation, key, null))
        {
        }

        /// <summary>
        /// For callers without a status at hand; the fixed code keeps StatusCode and HResult the
        /// same as GetException's mapping.
        /// </summary>
        public ObjectNotFoundException(String operation, string key)
            : base(operation, (int)StatusCodes.OBJ_NOT_FOUND, key,
                   String.Format(DAStringResources.ERR_StateServerExceptionObjectNotFound,
                                    operation, key, null))
        {
        }

        /// <summary>
        /// Both code and message come from the caller unchanged.
        /// </summary>
        public ObjectNotFoundException(String operation, int statusCode,
                                      string key, String message)
            : base(operation, statusCode, key, message)
        {
        }

        public ObjectNotFoundException(String operation, string key, String message)
            : base(operation, (int)StatusCodes.OBJ_NOT_FOUND, key, message)
        {
        }

        /// <summary>
        /// Only this overload and the next take an inner exception; one keeps the given code, the
        /// other fixes it.
        /// </summary>
        public ObjectNotFoundException(String operation, int statusCode, string key,
                                      String message, Exception innerException)
            : base(operation, statusCode, key, message, innerException)
        {
        }

        public ObjectNotFoundException(String operation, string key,
                                      String message, Exception innerException)
            : base(operation, (int)StatusCodes.OBJ_NOT_FOUND, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for OBJ_LOCKED; it has the ObjectNotFoundException overloads except the
    /// one taking both an explicit code and an inner exception.
    /// </summary>
    [Serializable]
    public class ObjectLockedException : StateServerException
    {
        protected ObjectLockedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Fills the locked-object resource with operation and key, keeping the caller's code.
        /// </summary>
        public ObjectLockedException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_StateServerExceptionObjectLocked,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to OBJ_LOCKED so HResult matches the factory mapping.
        /// </summary>
        public ObjectLockedException(String operation, string key)
            : base(operation, (int)StatusCodes.OBJ_LOCKED, key,
                   String.Format(DAStringResources.ERR_StateServerExceptionObjectLocked,
                                        operation, key, null))
        {
        }

        public ObjectLockedException(String operation, int statusCode, string key,
                                    String message)
            : base(operation, statusCode, key, message)
        {
        }

        public ObjectLockedException(String operation, string key, String message)
            : base(operation, (int)StatusCodes.OBJ_LOCKED, key, message)
        {
        }

        public ObjectLockedException(String operation, string key,
                                    String message, Exception innerException)
            : base(operation, (int)StatusCodes.OBJ_LOCKED, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for OBJ_EXISTS, with the same overloads as ObjectNotFoundException and
    /// its own message resource.
    /// </summary>
    [Serializable]
    public class ObjectExistsException : StateServerException
    {
        protected ObjectExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ObjectExistsException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                  String.Format(DAStringResources.ERR_StateServerExceptionObjectExists,
                                operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to OBJ_EXISTS and formats the exists resource with operation and key.
        /// </summary>
        public ObjectExistsException(String operation, string key)
            : base(operation, (int)StatusCodes.OBJ_EXISTS, key,
                  String.Format(DAStringResources.ERR_StateServerExceptionObjectExists,
                                operation, key, null))
        {
        }

        public ObjectExistsException(String operation, int statusCode, string key,
                                     String message)
            : base(operation, statusCode, key, message)
        {
        }

        public ObjectExistsException(String operation, string key, String message)
            : base(operation, (int)StatusCodes.OBJ_EXISTS, key, message)
        {
        }

        public ObjectExistsException(String operation, int statusCode, string key,
                                     String message, Exception innerException)
            : base(operation, statusCode, key, message, innerException)
        {
        }

        public ObjectExistsException(String operation, string key,
                                     String message, Exception innerException)
            : base(operation, (int)StatusCodes.OBJ_EXISTS, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// Its only public constructor fixes every field, so each instance reports S_Open,
    /// CANT_CONNECT, no key and the unavailable message.
    /// </summary>
    [Serializable]
    public class LocalServiceUnavailableException : StateServerException
    {
        protected LocalServiceUnavailableException(SerializationInfo info,
                                                  StreamingContext context)
            : base(info, context)
        {
        }

        public LocalServiceUnavailableException()
            : base(DAStringResources.S_Open, (int)StatusCodes.CANT_CONNECT,
                   null, DAStringResources.ERR_LocalServiceUnavailable)
        {
        }
    }

    /// <summary>
    /// Keyless. The internal constructor is GetException's and keeps the caller's operation and
    /// code; the public ones report S_UnknownOperation with NOT_LICENSED.
    /// </summary>
    [Serializable]
    public class NotLicensedException : StateServerException
    {
        protected NotLicensedException(SerializationInfo info,
                                      StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The fixed resource message is used, so the operation name shows only in the Operation
        /// property.
        /// </summary>
        internal NotLicensedException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_NotLicensed)
        {
        }

        public NotLicensedException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_LICENSED,
                   null, DAStringResources.ERR_NotLicensed)
        {
        }

        /// <summary>
        /// The caller's message replaces the resource text; operation and code stay fixed.
        /// </summary>
        public NotLicensedException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_LICENSED,
                    null, message)
        {
        }

        public NotLicensedException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_LICENSED,
                    null, message, innerException)
        {
        }
    }

    /// <summary>
    /// Keyless, like NotLicensedException, for NOT_READY, with extra public overloads that accept
    /// an operation name with the message.
    /// </summary>
    [Serializable]
    public class NotReadyException : StateServerException
    {
        protected NotReadyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// GetException's path: keeps the caller's operation and code, with the not-ready resource
        /// as message.
        /// </summary>
        internal NotReadyException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_ServerNotReady)
        {
        }

        public NotReadyException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_READY,
                    null, DAStringResources.ERR_ServerNotReady)
        {
        }

        public NotReadyException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_READY,
                    null, message)
        {
        }

        /// <summary>
        /// Lets callers name the operation while the code stays NOT_READY.
        /// </summary>
        public NotReadyException(String operation, String message)
            : base(operation, (int)StatusCodes.NOT_READY, null, message)
        {
        }

        public NotReadyException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_READY,
                    null, message, innerException)
        {
        }

        public NotReadyException(String operation, String message,
                                 Exception innerException)
            : base(operation, (int)StatusCodes.NOT_READY, null, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// Inside Sydavan.Client this name hides System.TimeoutException, so code here that means the
    /// framework type must qualify it. It derives from StateServerException, not
    /// System.TimeoutException, so a catch for the framework type does not catch it.
    /// </summary>
    [Serializable]
    public class TimeoutException : StateServerException
    {
        protected TimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// GetException's path: keeps the caller's operation and code, with the timeout resource as
        /// message.
        /// </summary>
        internal TimeoutException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_Timeout)
        {
        }

        public TimeoutException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.TIMEOUT,
                    null, DAStringResources.ERR_Timeout)
        {
        }

        public TimeoutException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.TIMEOUT,
                   null, message)
        {
        }

        /// <summary>
        /// Names the operation while the code stays TIMEOUT.
        /// </summary>
        public TimeoutException(String operation, String message)
            : base(operation, (int)StatusCodes.TIMEOUT, null, message)
        {
        }

        public TimeoutException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.TIMEOUT,
                    null, message, innerException)
        {
        }

        public TimeoutException(String operation, String message,
                                  Exception innerException)
            : base(operation, (int)StatusCodes.TIMEOUT, null, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for OBJ_READING; its default message fills the pending resource with
    /// operation and key.
    /// </summary>
    [Serializable]
    public class ReadThroughPendingException : StateServerException
    {
        protected ReadThroughPendingException(SerializationInfo info,
                                             StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code while formatting the same resource as the fixed-code overload
        /// below.
        /// </summary>
        public ReadThroughPendingException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                  String.Format(DAStringResources.ERR_StateServerExceptionObjReading, operation, key))
        {
        }

        public ReadThroughPendingException(String operation, string key)
            : base(operation, (int)StatusCodes.OBJ_READING, key,
                  String.Format(DAStringResources.ERR_StateServerExceptionObjReading, operation, key))
        {
        }

        public ReadThroughPendingException(String operation, int statusCode, string key,
                                           String message)
            : base(operation, statusCode, key, message)
        {
        }

        public ReadThroughPendingException(String operation, string key, String message)
            : base(operation, (int)StatusCodes.OBJ_READING, key, message)
        {
        }

        public ReadThroughPendingException(String operation, int statusCode, string key,
                                           String message, Exception innerException)
            : base(operation, statusCode, key, message, innerException)
        {
        }

        public ReadThroughPendingException(String operation, string key,
                                           String message, Exception innerException)
            : base(operation, (int)StatusCodes.OBJ_READING, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// Shares TIMEOUT, and so HResult, with TimeoutException but carries a key; the two are sibling
    /// types, so status code alone does not tell them apart.
    /// </summary>
    [Serializable]
    public class ReadThroughTimeoutException : StateServerException
    {
        protected ReadThroughTimeoutException(SerializationInfo info,
                                             StreamingContext context)
            : base(info, context)
        {
        }

        public ReadThroughTimeoutException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                  String.Format(DAStringResources.ERR_ReadThroughTimeout,
                                operation, key))
        {
        }

        /// <summary>
        /// Fixes the code to TIMEOUT and fills the read-through timeout resource with operation and
        /// key.
        /// </summary>
        public ReadThroughTimeoutException(String operation, string key)
            : base(operation, (int)StatusCodes.TIMEOUT, key,
                   String.Format(DAStringResources.ERR_ReadThroughTimeout,
                                 operation, key))
        {
        }

        public ReadThroughTimeoutException(String operation, int statusCode, string key,
                                           String message)
            : base(operation, statusCode, key, message)
        {
        }

        public ReadThroughTimeoutException(String operation, string key, String message)
            : base(operation, (int)StatusCodes.TIMEOUT, key, message)
        {
        }

        public ReadThroughTimeoutException(String operation, int statusCode, string key,
                                           String message, Exception innerException)
            : base(operation, statusCode, key, message, innerException)
        {
        }

        public ReadThroughTimeoutException(String operation, string key,
                                           String message, Exception innerException)
            : base(operation, (int)StatusCodes.TIMEOUT, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// Keyless. GetException uses the internal constructor; the public ones fix operation to
    /// S_UnknownOperation and code to NOT_AUTHORIZED.
    /// </summary>
    [Serializable]
    public class NotAuthorizedException : StateServerException
    {
        protected NotAuthorizedException(SerializationInfo info,
                                               StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's operation and code, with the not-authorized resource as message.
        /// </summary>
        internal NotAuthorizedException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_NotAuthorized)
        {
        }

        public NotAuthorizedException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_AUTHORIZED,
                    null, DAStringResources.ERR_NotAuthorized)
        {
        }

        public NotAuthorizedException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_AUTHORIZED,
                    null, message)
        {
        }

        public NotAuthorizedException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NOT_AUTHORIZED,
                    null, message, innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for MULTI_LOGIN, following the same keyless pattern as
    /// NotAuthorizedException.
    /// </summary>
    [Serializable]
    public class MultipleLoginException : StateServerException
    {
        protected MultipleLoginException(SerializationInfo info,
                                               StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's operation and code, with the multiple-login resource as message.
        /// </summary>
        internal MultipleLoginException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_MultiLogin)
        {
        }

        public MultipleLoginException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.MULTI_LOGIN,
                    null, DAStringResources.ERR_MultiLogin)
        {
        }

        public MultipleLoginException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.MULTI_LOGIN,
                    null, message)
        {
        }

        public MultipleLoginException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.MULTI_LOGIN,
                    null, message, innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for AUTH_NOT_NEEDED, following the same keyless pattern as
    /// NotAuthorizedException.
    /// </summary>
    [Serializable]
    public class AuthorizationNotNeededException : StateServerException
    {
        protected AuthorizationNotNeededException(SerializationInfo info,
                                                StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's operation and code, with the not-needed resource as message.
        /// </summary>
        internal AuthorizationNotNeededException(String operation, int statusCode)
            : base(operation, statusCode, null, DAStringResources.ERR_AuthNotNeeded)
        {
        }

        public AuthorizationNotNeededException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.AUTH_NOT_NEEDED,
                    null, DAStringResources.ERR_AuthNotNeeded)
        {
        }

        public AuthorizationNotNeededException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.AUTH_NOT_NEEDED,
                    null, message)
        {
        }

        public AuthorizationNotNeededException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.AUTH_NOT_NEEDED,
                    null, message, innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for VERSION_MISMATCH. The keyed constructors are internal and format the
    /// first mismatch resource; the public ones carry no key.
    /// </summary>
    [Serializable]
    public class OptimisticLockException : StateServerException
    {
        protected OptimisticLockException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code and formats the first mismatch resource with operation and key.
        /// </summary>
        internal OptimisticLockException(String operation, int statusCode,
                                         string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_OptimisticLockVersionMismatch,
                                 operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to VERSION_MISMATCH while keeping the key.
        /// </summary>
        internal OptimisticLockException(String operation, string key)
            : base(operation, (int)StatusCodes.VERSION_MISMATCH,
                   key, String.Format(DAStringResources.ERR_OptimisticLockVersionMismatch,
                                      operation, key, null))
        {
        }

        /// <summary>
        /// Uses the second mismatch resource as is, unformatted, since there is no operation or key
        /// to insert.
        /// </summary>
        public OptimisticLockException()
            : base(DAStringResources.S_UnknownOperation,
                   (int)StatusCodes.VERSION_MISMATCH,
                   null, DAStringResources.ERR_OptimisticLockVersionMismatch2)
        {
        }

        public OptimisticLockException(String message)
            : base(DAStringResources.S_UnknownOperation,
                   (int)StatusCodes.VERSION_MISMATCH, null, message)
        {
        }

        public OptimisticLockException(String message, Exception innerException)
            : base(DAStringResources.S_UnknownOperation,
                   (int)StatusCodes.VERSION_MISMATCH, null, message, innerException)
        {
        }
    }

    /// <summary>
    /// Reports a failed operation on an application id. It stores the id alongside the base fields
    /// and builds a message naming the app when its namespace can be found.
    /// </summary>
    [Serializable]
    public class EventRegistrationException : StateServerException
    {
        /// <summary>
        /// Stays 0 when one of the public constructors is used.
        /// </summary>
        private uint _appId;

        /// <summary>
        /// Builds a prefix naming the operation and app id, plus the app name when the namespace
        /// lookup succeeds, then appends text explaining the status.
        /// </summary>
        private static string GenerateMessage(string operation, int statusCode,
                                              uint appId)
        {
            ApplicationNamespace appNamespace = null;

            // Any lookup failure is swallowed, leaving appNamespace null so the shorter prefix is
            // used.
            try
            {
                appNamespace = ApplicationNamespace.GetNamespaceFor(appId);
            }
            catch (Exception)
            {}

            string message;

            if (appNamespace == null)
            {
                message = String.Format("Unable to {0} AppId {1} with StateServer",
                                         operation, appId);
            }
            else
            {
                message = String.Format("Unable to {0} AppId {1} corresponding to AppName \"{2}\" with StateServer",
                                         operation, appId, appNamespace.AppName);
            }

            // Called only to borrow the mapped type's message text; this instance is not kept.
            StateServerException sse = StateServerException.GetException(operation,
                                                           statusCode, null);

            // A subclass carries its own specific message, so that is appended. The plain base
            // type's message would be only Sosslib's text, so that text is fetched directly and
            // skipped when null. Example: NOT_AUTHORIZED appends ERR_NotAuthorized; a code
            // GetException does not list appends Sosslib's text when it has any.
            if (sse.GetType() != typeof(StateServerException))
            {
                message = message + ": " + sse.Message;
            }
            else
            {
                string storlibMessage = StateServerException.GetStorlibMessage(statusCode);

                if (storlibMessage != null)
                {
                    message = message + ": " + storlibMessage;
                }
            }

            return message;
        }

        /// <summary>
        /// The base constructor restores the shared fields; _appId is read by the same literal name
        /// GetObjectData writes.
        /// </summary>
        protected EventRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _appId = info.GetUInt32("_appId");
        }

        /// <summary>
        /// The message comes from this class's GenerateMessage, and GetException runs again to
        /// build a fresh instance of the mapped type as the inner exception.
        /// </summary>
        internal EventRegistrationException(String operation, int statusCode,
                                            uint appId)
            : base(operation, statusCode, null, GenerateMessage(operation, statusCode,
                   appId), StateServerException.GetException(operation, statusCode, null))
        {
            _appId = appId;
            this.Data[appId] = this;
        }

        /// <summary>
        /// Writes _appId, then lets the base add its fields and the IOException data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_appId", _appId);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// With no id given, AppId is 0 and the status is NO_SUCH_APPID.
        /// </summary>
        public EventRegistrationException()
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NO_SUCH_APPID, null)
        {
            // Goes through the base three-argument constructor, so the message is the base
            // GenerateMessage keyless text, not the app id message above.
            _appId = 0;
        }

        /// <summary>
        /// The caller's message is used as given, with S_UnknownOperation, NO_SUCH_APPID and app id
        /// 0.
        /// </summary>
        public EventRegistrationException(String message)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NO_SUCH_APPID, null,
                   message)
        {
            _appId = 0;
        }

        public EventRegistrationException(String message,
                                          Exception innerException)
            : base(DAStringResources.S_UnknownOperation, (int)StatusCodes.NO_SUCH_APPID, null,
                   message, innerException)
        {
            _appId = 0;
        }

        public uint AppId
        {
            get
            {
                return _appId;
            }
        }
    }

    /// <summary>
    /// GetException's type for LCL_NAME_NOT_SET; it keeps the key and has the same overloads as
    /// ObjectLockedException with its own message resource.
    /// </summary>
    [Serializable]
    public class LocalStoreNameConfigurationException : StateServerException
    {
        protected LocalStoreNameConfigurationException(SerializationInfo info,
                                                StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code and formats the resource with operation and key.
        /// </summary>
        public LocalStoreNameConfigurationException(String operation, int statusCode,
                                                    string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_LocalStoreNameConfiguration,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to LCL_NAME_NOT_SET so HResult matches the factory mapping.
        /// </summary>
        public LocalStoreNameConfigurationException(String operation, string key)
            : base(operation, (int)StatusCodes.LCL_NAME_NOT_SET, key,
                   String.Format(DAStringResources.ERR_LocalStoreNameConfiguration,
                                        operation, key, null))
        {
        }

        public LocalStoreNameConfigurationException(String operation, int statusCode,
                                                    string key, String message)
            : base(operation, statusCode, key, message)
        {
        }

        public LocalStoreNameConfigurationException(String operation, string key,
                                                    String message)
            : base(operation, (int)StatusCodes.LCL_NAME_NOT_SET, key, message)
        {
        }

        public LocalStoreNameConfigurationException(String operation, string key,
                                                    String message, Exception innerException)
            : base(operation, (int)StatusCodes.LCL_NAME_NOT_SET, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for NO_ACTIVE_REM, with the same overloads as
    /// LocalStoreNameConfigurationException.
    /// </summary>
    [Serializable]
    public class NoActiveRemoteStoreException : StateServerException
    {
        protected NoActiveRemoteStoreException(SerializationInfo info,
                                                StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code and formats the no-active-store resource with operation and key.
        /// </summary>
        public NoActiveRemoteStoreException(String operation, int statusCode,
                                                    string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_NoActiveRemoteStore,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to NO_ACTIVE_REM.
        /// </summary>
        public NoActiveRemoteStoreException(String operation, string key)
            : base(operation, (int)StatusCodes.NO_ACTIVE_REM, key,
                   String.Format(DAStringResources.ERR_NoActiveRemoteStore,
                                        operation, key, null))
        {
        }

        public NoActiveRemoteStoreException(String operation, int statusCode,
                                                    string key, String message)
            : base(operation, statusCode, key, message)
        {
        }

        public NoActiveRemoteStoreException(String operation, string key,
                                                    String message)
            : base(operation, (int)StatusCodes.NO_ACTIVE_REM, key, message)
        {
        }

        public NoActiveRemoteStoreException(String operation, string key,
                                                    String message, Exception innerException)
            : base(operation, (int)StatusCodes.NO_ACTIVE_REM, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// GetException's type for CANT_ACCESS_REM, with the same overloads as
    /// LocalStoreNameConfigurationException.
    /// </summary>
    [Serializable]
    public class RemoteStoreAccessException : StateServerException
    {
        protected RemoteStoreAccessException(SerializationInfo info,
                                                StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code and formats the remote access resource with operation and key.
        /// </summary>
        public RemoteStoreAccessException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_RemoteStoreAccess,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to CANT_ACCESS_REM.
        /// </summary>
        public RemoteStoreAccessException(String operation, string key)
            : base(operation, (int)StatusCodes.CANT_ACCESS_REM, key,
                   String.Format(DAStringResources.ERR_RemoteStoreAccess,
                                        operation, key, null))
        {
        }

        public RemoteStoreAccessException(String operation, int statusCode,
                                                    string key, String message)
            : base(operation, statusCode, key, message)
        {
        }

        public RemoteStoreAccessException(String operation, string key,
                                                    String message)
            : base(operation, (int)StatusCodes.CANT_ACCESS_REM, key, message)
        {
        }

        public RemoteStoreAccessException(String operation, string key,
                                                    String message, Exception innerException)
            : base(operation, (int)StatusCodes.CANT_ACCESS_REM, key, message,
                   innerException)
        {
        }
    }

    /// <summary>
    /// Carries an object in StaleObject and records DA_NO_ERROR as its status, so StatusCode alone
    /// does not mark it as a failure; GetException never builds it.
    /// </summary>
    [Serializable]
    public class StaleDataException : StateServerException
    {
        /// <summary>
        /// GetObjectData does not write this field, so a deserialized instance has a null
        /// StaleObject.
        /// </summary>
        private object _staleObj;

        // Deserialization constructor.
        protected StaleDataException (SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _staleObj = null;
        }

        /// <summary>
        /// Formats the stale-data resource with operation and key and stores the object to hand
        /// back.
        /// </summary>
        public StaleDataException(String operation, string key, object staleObj)
            : base(operation, (int) StatusCodes.DA_NO_ERROR, key,
                   String.Format(DAStringResources.ERR_StaleDataRetrieved, operation, key))
        {
            _staleObj = staleObj;
        }

        /// <summary>
        /// Same, with the caller's message in place of the resource text.
        /// </summary>
        public StaleDataException(String operation, string key, String message,
                                  object staleObj)
            : base(operation, (int)StatusCodes.DA_NO_ERROR, key, message)
        {
            _staleObj = staleObj;
        }

        public StaleDataException(String operation, string key,
                                  String message, object staleObj,
                                  Exception innerException)
            : base(operation, (int)StatusCodes.DA_NO_ERROR, key, message,
                   innerException)
        {
            _staleObj = staleObj;
        }

        public object StaleObject
        {
            get
            {
                return _staleObj;
            }
        }

        /// <summary>
        /// Adds nothing beyond the base fields, leaving the stale object out of the serialized
        /// data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// GetException's type for NOT_IMPLEMENTED, with the same overloads as
    /// LocalStoreNameConfigurationException.
    /// </summary>
    [Serializable]
    public class OperationNotImplementedException : StateServerException
    {
        // Deserialization constructor.
        protected OperationNotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caller's code and formats the not-implemented resource with operation and key.
        /// </summary>
        public OperationNotImplementedException(String operation, int statusCode, string key)
            : base(operation, statusCode, key,
                   String.Format(DAStringResources.ERR_OperationNotImplemented,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Fixes the code to NOT_IMPLEMENTED so HResult matches the factory mapping.
        /// </summary>
        public OperationNotImplementedException(String operation, string key)
            : base(operation, (int)StatusCodes.NOT_IMPLEMENTED, key,
                   String.Format(DAStringResources.ERR_OperationNotImplemented,
                                        operation, key, null))
        {
        }

        /// <summary>
        /// Code and message come from the caller unchanged.
        /// </summary>
        public OperationNotImplementedException(String operation, int statusCode,
                                                    string key, String message)
            : base(operation, statusCode, key, message)
        {
        }

        public OperationNotImplementedException(String operation, string key,
                                                    String message)
            : base(operation, (int)StatusCodes.NOT_IMPLEMENTED, key, message)
        {
        }

        public OperationNotImplementedException(String operation, string key,
                                                    String message, Exception innerException)
            : base(operation, (int)StatusCodes.NOT_IMPLEMENTED, key, message,
                   innerException)
        {
        }
    }
}

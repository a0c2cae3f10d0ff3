/*
 * Sends keyed put, read, event-notification and remove requests to the server through Sosslib for
 * the single StateServerKey it holds, and turns the native status codes into result enums or
 * exceptions built by StateServerException.GetException. The keyed operations each open a fresh
 * StateServerHandle in a using block, so no native handle lives between calls. Both read paths
 * work in two phases on the same handle: the first call reports the data size and result flags,
 * then GetReadData copies the data into a managed array. If an exception comes after the first
 * phase succeeded but before the second returned, FlushReadData discards the pending data before
 * the exception is rethrown. The key is the only state, and it is serialized under the name "key".
 */
using System;
using Sydavan;
using System.Runtime.Serialization;

namespace Sydavan.Client 
{
    /// <summary>
    /// Kvcall accessor for the C/C++ agent API.
    /// </summary>
    [Serializable()]
    public class CMapKVAccessor : ISerializable, IDisposable
    {
        #region Constructors

        /// <summary>
        /// The key is stored as given, with no null check, and every operation reaches it through
        /// Key.
        /// </summary>
        public CMapKVAccessor(StateServerKey key)
        { 
            _key = key;
        }

        /// <summary>
        /// Writes the key under the name "key", which the deserialization constructor reads back;
        /// changing the name on one side only breaks the round trip.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            info.AddValue("key", _key, 
                    typeof(Sydavan.Client.StateServerKey));
        }
        #endregion

        #region Operation methods
        /// <summary>
        /// Argument checks run before any native call, so a rejected range never opens a handle.
        /// </summary>
        public virtual PutResult Put(byte[] bytes,
                int offset, int count,
                int effChunkSize, int numOfKeys,
                int flags, out int objectVersion, out int resultFlags)
        {
            if (offset < 0) 
            {
                throw new ArgumentOutOfRangeException("offset",
                       Sydavan.Client.DAStringResources.ERR_MustBeNonNegative);
            }
            if (count < 0) 
            {
                throw new ArgumentOutOfRangeException("count",
                       Sydavan.Client.DAStringResources.ERR_MustBeNonNegative);
            }
            // A zero count accepts a null array, so an empty put reaches Sosslib with null bytes.
            if (count > 0 && bytes == null) 
            {
                throw new ArgumentNullException("bytes");
            }
            // The bounds check runs only when count is positive; for example, length 10, offset 4
            // and count 7 gives 10 - 4 = 6 < 7 and throws.
            if (count > 0 && bytes.Length - offset < count)
            {
                throw new ArgumentException(
                         Sydavan.Client.DAStringResources.ERR_OffsetCountArrayBoundsMismatch);
            }
            int retVal;
            UInt32 resFlags;
            using (StateServerHandle handle = new StateServerHandle())
            {
                // numOfKeys, effChunkSize and flags are cast to UInt32 without checks, so -1 would
                // be passed as 4294967295.
                retVal =Sosslib.PutObjCmap( handle, Key.StorlibKey,
                        IntPtr.Zero, bytes, offset, (UInt32)count,
                        (UInt32)numOfKeys, (UInt32)effChunkSize, (UInt32)flags,
                        out resFlags, out objectVersion);
                resultFlags = (int)resFlags;
            }
            // A non-positive status throws, while a positive one is success. Bit
            // SIR_OBJECT_CREATED in the result flags then decides between Created and Updated.
            if (retVal <= 0) 
            {
                throw GetException("put", retVal, Key.ToString());
            } 
            else if ((resultFlags & SIR_OBJECT_CREATED) != 0) 
            {
                return PutResult.ObjectCreated;
            }
            return PutResult.ObjectUpdated;
        }

        public virtual ReadResult Read(byte[] klistBytes, int klistLength,
                StateServerKey mmfKey, int flags, out int resultFlags)
        {
            int statusLength = 0;
            UInt32 readDataSize = 0;
            UInt32 rFlags = 0;
            int retVal;
            int statusRetVal;
            bool hasMoreData;
            using (StateServerHandle handle = new StateServerHandle())
            {
                // These sentinels let the catch block tell whether the first call returned and
                // whether GetReadData was reached.
                retVal = UNUSED_SOSSLIB_ERRCODE;
                statusRetVal = UNUSED_SOSSLIB_ERRCODE;
                try
                {
                    // In the first phase the server fills readDataSize and rFlags; no data is
                    // copied yet.
                    retVal = Sosslib.ReadObjCmap(handle, Key.StorlibKey,
                     IntPtr.Zero, ref readDataSize, mmfKey.StorlibKey, 
                     (UInt32)klistLength, klistBytes, (UInt32)flags, ref rFlags);

                    hasMoreData = false;                    
                    if ((rFlags & SIR_MORE_DATA_IN_CACHE) != 0)
                    {
                        hasMoreData = true;
                    }

                    resultFlags = (int)rFlags;
                    if (retVal > 0)
                    {
                        // An empty result skips GetReadData and returns a zero-length array.
                        if (readDataSize == 0)
                        {
                            return new ReadResult(
                                    StateServerResult.Success, new byte[0],
                                    statusLength, hasMoreData);
                        }

                        // The buffer is sized exactly from the first phase, so GetReadData is
                        // asked for that many bytes.
                        byte[] readData = 
                            new byte[readDataSize];
                        
                        statusRetVal = 
                            Sosslib.GetReadData(handle, readData,
                                readDataSize);
                        
                        if (statusRetVal == OK_SYDAVAN_STATUS)
                        {
                            return new ReadResult(
                                StateServerResult.Success, readData,
                                statusLength, hasMoreData);
                        }
                    }
                }
                catch(Exception)
                {
                    // A flush happens only when the first call succeeded and GetReadData never
                    // returned a status, so buffered data is not left behind on the handle.
                    if (retVal > 0 && 
                            statusRetVal == UNUSED_SOSSLIB_ERRCODE)
                    {
                        Sosslib.FlushReadData(handle);
                    }
                    throw;
                }
                
                // Control reaches this line after a successful first call only when GetReadData
                // returned something other than OK, so that status becomes the one reported.
                if (retVal > 0)
                {
                    retVal = statusRetVal;
                }

                // A missing object is returned as ObjectNotFound rather than thrown, whichever of the
                // two calls reported it.
                if(retVal == SOSERR_OBJECT_NOT_FOUND)
                {
                    return new ReadResult(StateServerResult.ObjectNotFound);
                }
                else
                {
                    // Every other status, including a failing first call, throws with the
                    // operation named "read".
                    throw GetException("read", retVal, 
                            Key.ToString());
                }
            }
        }
            
        /// <summary>
        /// Passes a key emptied by SydavanKey.SetNull as mmfKey and otherwise behaves exactly like
        /// the full overload.
        /// </summary>
        public virtual ReadResult Read(byte[] klistBytes, 
                int klistLength, int flags, out int resultFlags)
        {
            SydavanObjKey nullSydavanKey = new SydavanObjKey();
            SydavanKey.SetNull(nullSydavanKey);
            return Read(klistBytes, klistLength, 
                new StateServerKey(nullSydavanKey),
                flags, out resultFlags);
        }

        /// <summary>
        /// Follows the same two-phase pattern and flush rule as Read. Here the first call sends the
        /// serialized request bytes instead of a key list, and errors are reported as "read".
        /// </summary>
        public virtual ReadResult GetEventNotifications(byte[] pSerializedData, int serializedDataLength, 
            int flags, out int resultFlags)
        {
            int statusLength = 0;
            UInt32 readDataSize = 0;
            UInt32 rFlags = 0;
            int retVal;
            int statusRetVal;
            bool hasMoreData;
            using (StateServerHandle handle = new StateServerHandle())
            {
                retVal = UNUSED_SOSSLIB_ERRCODE;
                statusRetVal = UNUSED_SOSSLIB_ERRCODE;
                try
                {
                    retVal = Sosslib.GetEventNotifications(handle, Key.StorlibKey,
                     IntPtr.Zero, ref readDataSize, (UInt32)serializedDataLength, 
                     pSerializedData, (UInt32)flags, ref rFlags);

                    hasMoreData = false;                    
                    if ((rFlags & SIR_MORE_DATA_IN_CACHE) != 0)
                    {
                        hasMoreData = true;
                    }

                    resultFlags = (int)rFlags;
                    if (retVal > 0)
                    {
                        if (readDataSize == 0)
                        {
                            return new ReadResult(
                                    StateServerResult.Success, new byte[0],
                                    statusLength, hasMoreData);
                        }

                        byte[] readData = 
                            new byte[readDataSize];
                        
                        statusRetVal = 
                            Sosslib.GetReadData(handle, readData,
                                readDataSize);
                        
                        if (statusRetVal == OK_SYDAVAN_STATUS)
                        {
                            return new ReadResult(
                                StateServerResult.Success, readData,
                                statusLength, hasMoreData);
                        }
                    }
                }
                catch(Exception)
                {
                    if (retVal > 0 && 
                            statusRetVal == UNUSED_SOSSLIB_ERRCODE)
                    {
                        Sosslib.FlushReadData(handle);
                    }
                    throw;
                }
                
                if (retVal > 0)
                {
                    retVal = statusRetVal;
                }

                if(retVal == SOSERR_OBJECT_NOT_FOUND)
                {
                    return new ReadResult(StateServerResult.ObjectNotFound);
                }
                else
                {
                    throw GetException("read", retVal, Key.ToString());
                }
            }
        }
        #endregion

        #region Other public methods

        /// <summary>
        /// Unlike Put, only the exact OK status counts as success. Object-not-found becomes a
        /// result, and any other value, positive ones included, throws.
        /// </summary>
        public DeleteResult Remove()
        {
            int retVal;
            using (StateServerHandle handle = new StateServerHandle())
            {
                retVal = Sosslib.RemoveObj(handle, Key.StorlibKey, IntPtr.Zero);
            }
            if (retVal == OK_SYDAVAN_STATUS) 
            {
                return DeleteResult.Success;
            } 
            else if (retVal == SOSERR_OBJECT_NOT_FOUND) 
            {
                return DeleteResult.ObjectNotFound;
            }
            throw GetException("delete", retVal, Key.ToString());
        }

        /// <summary>
        /// Needs no handle; Sosslib fills a fixed array of PARTMAP_SIZE entries. Any non-positive
        /// status throws with this accessor's key in the message.
        /// </summary>
        public virtual int[] GetPartMap()
        {
            int[] returnValue = new int[PARTMAP_SIZE];
            int retVal = UNUSED_SOSSLIB_ERRCODE;

            retVal = Sosslib.GetPartmap(returnValue);
            if (retVal <= 0)
            {
                throw GetException("GetPartMap", retVal, Key.ToString());
            }

            return returnValue;
        }

        public virtual int GetMaxSvrConn() {
            return (int)Sosslib.GetMaxSvrConn();
        }

        /// <summary>
        /// Static and key-independent. The name's length is passed with it, and appId is returned
        /// only when the status equals OK_SYDAVAN_STATUS.
        /// </summary>
        public static uint ConvertAppNameToAppId(string appName)
        {
            if (appName == null)
            {
                throw new ArgumentNullException("appName");
            }

            uint appId;
            Int32 sosslibRetVal = Sosslib.ConvertAppnameToAppId(
                            appName, (uint)appName.Length, out appId);
            if (sosslibRetVal != OK_SYDAVAN_STATUS)
            {
                throw GetException("ConvertAppNameToAppId", sosslibRetVal, "");
            }

            return appId;
        }
        #endregion

        #region Properties
        public StateServerKey Key
        {
            get { return _key; }
        }
        #endregion

        #region Private members
        private StateServerKey _key;
        #endregion

        #region IDisposable members
        /// <summary>
        /// Calls Dispose(true), which releases nothing, then suppresses finalization.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deserialization constructor; restores the key.
        /// </summary>
        protected CMapKVAccessor(SerializationInfo info, 
                    StreamingContext context) 
        {
            // Restores the key from the "key" entry written by GetObjectData.
            _key = (Sydavan.Client.StateServerKey)info.GetValue("key", 
                        typeof(Sydavan.Client.StateServerKey));
        }

        /// <summary>
        /// Internal dispose method.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            // Do nothing - we don't have anything to clean up internally.
        }
        #endregion

        #region Error processing and unexpected events
        /// <summary>
        /// Exception mapper based on operation, status code, and
        /// key, if any.
        /// </summary>
        /// <remarks>
        /// This overload static method is for internal calling when all the
        /// information is not available.
        /// </remarks>
        /// <param name="operation">The service about which the error occurred, or one of the 
        /// strings "read", "write", "putAttr", "getAttr", "delete", or "guid", indicating that
        /// the operation which failed was indicated by the string.</param>
        /// <param name="statusCode">The status code returned by the operation, if any.</param>
        /// <param name="key">The key involved in the error, if any.</param>
        private static StateServerException GetException(string operation, int statusCode, string key)
        {
            // The operation label and key passed in here become part of the exception built by
            // StateServerException.
            return StateServerException.GetException(operation, statusCode, key);
        } 
        #endregion

        /// <summary>
        /// Marks a status as not yet set by any Sosslib call; the catch blocks in both read paths
        /// test for it.
        /// </summary>
        private const int UNUSED_SOSSLIB_ERRCODE = -99;

        /// <summary>
        /// Remove, GetReadData and ConvertAppNameToAppId require exactly this value, while Put and
        /// GetPartMap accept any positive status.
        /// </summary>
        private const int OK_SYDAVAN_STATUS = 1;
        private const int SOSERR_OBJECT_NOT_FOUND = (int)StatusCodes.OBJ_NOT_FOUND;
        /// <summary>
        /// Fixes the length of the array GetPartMap allocates and hands to Sosslib.
        /// </summary>
        private const int PARTMAP_SIZE = 1024;
        /// <summary>
        /// The same bit value as SIR_MORE_DATA_IN_CACHE, but it is tested against Put's result
        /// flags and not against read flags.
        /// </summary>
        private const int SIR_OBJECT_CREATED = 1;
        /// <summary>
        /// When set in the read flags, the ReadResult is marked as having more data.
        /// </summary>
        private const uint SIR_MORE_DATA_IN_CACHE = 1;
      
    }
}

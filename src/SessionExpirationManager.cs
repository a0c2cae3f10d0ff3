/*
 * Reads and writes session objects in the store through a process-wide serializer, which
 * RegisterSessionSerializer must set before Read or Update can succeed. Read retries while the
 * object is locked. It returns the cached, already deserialized object when that is valid, and
 * otherwise deserializes the bytes. Update serializes the session and passes both the object and
 * the bytes, so the cached copy stays in step.
 */
using System;
using System.Web.SessionState;
using System.IO;
using System.Threading;


namespace Sydavan.Client
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class SessionExpirationManager
	{
		static ISessionSerializer _serializer;	

	    internal static ISessionDictionary Read(DataAccessor dataAccessor)
		{
			ReadOptions options = ReadOptions.ObjectMayNotExist | ReadOptions.ObjectMayBeLocked | ReadOptions.ReturnCachedObjectIfValid;
			int attempts = 0;
			ReadResult result = dataAccessor.Read(options);
			//backoff and retry if object is locked
			while (result.Status == StateServerResult.ObjectAlreadyLocked && attempts++ < 4)
			{
				Thread.Sleep(250);
				result = dataAccessor.Read(options);
			}

			if (result.Status == StateServerResult.ObjectAlreadyLocked)
			{
				throw new ObjectLockedException("read", (int)StatusCodes.OBJ_LOCKED, dataAccessor.ToString());
			}
			else if (result.Status != StateServerResult.Success)
			{
				// Any other failure, including an object that does not exist, is reported as not
				// found.
				throw new ObjectNotFoundException("read", (int)StatusCodes.OBJ_NOT_FOUND, dataAccessor.ToString());
			}
			else if (result.IsCachedObjectValid)
			{
				// The cachedObject is already deserialized by the SYDAVAN user callback.
				return new SessionDictionary((SessionStateStoreData) result.CachedObject);
			}
			else
			{
				MemoryStream memStream = new MemoryStream(result.Bytes);
				return new SessionDictionary(Serializer.Deserialize(memStream));
			}
		}

	    internal static void Update(DataAccessor dataAccessor, ISessionDictionary session)
		{
			// Marshal the session into a known locale buffer...
			MemoryStream memStream = new MemoryStream(8192);
			Serializer.Serialize((SessionStateStoreData) session, memStream);
			memStream.Flush();	// filled with current contents
			int cbContents = (int)memStream.Length;
			// GetBuffer returns the stream's whole internal array, which can be longer than the
			// data, so cbContents limits what is written.
			byte[] buffer = memStream.GetBuffer();
			
			// Set the cachedObject so the sydavan update operation can avoid re-deserializing the
			// that which we have already deserialize.
			dataAccessor.Update(session, buffer, 0, cbContents, true);
		}
		internal static ISessionSerializer Serializer
		{
			get	
			{
                // If no serializer is registered yet, waits once for up to 200 ms for
                // RegisterSessionSerializer's PulseAll on the same type object, then throws if it
                // is still unset.
                if (_serializer == null)
                {
                    object waitObj = typeof(SessionExpirationManager);
                    lock (waitObj)
                    {
                        if (_serializer == null)
                        {
                            Monitor.Wait(waitObj, 200);
                        }
                    }
                    if (_serializer == null)
                    {
                        throw new System.InvalidOperationException(DAStringResources.ERR_InsufficientlyInitialized);
                    }
                }
                return _serializer;
		    }
		}
		
		public static void RegisterSessionSerializer(ISessionSerializer serializer)
		{
			// The first registration wins and later calls change nothing; the second check inside
			// the lock keeps two concurrent callers from both setting it.
			if (_serializer == null)
			{
			    object waitObj = typeof(SessionExpirationManager);
				lock(waitObj)
				{
					if (_serializer == null)
					{
						_serializer = serializer;
						Monitor.PulseAll(waitObj);
					}
				}
				new StateServerHandle();
			}
		}
	}
}

  using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using System.Security.Principal;
using Sydavan.Client.Async;
using System.Threading.Tasks;

namespace Sydavan.Client
{
	/// <summary>
	/// The class to interact with the state server to
	/// create, read, update, delete and query objects
	/// </summary>
	/// <remarks>
	/// <para>
	/// Application can use DataAccessor API to read/write user-defined objects in Session.
	/// Each object in Session has a unique key. Objects are stored with a timeout. These
	/// objects are serialized before being stored. If objects are frequently updated,
	/// then it is desirable to keep the objects cached locally.
	/// </para><para>
	/// The API provides locking calls. If an application wants to have a consistent view
	/// of an object and wants to keep others from writing the object between its reads and
	/// writes then the application should use “locking” calls. Using locking calls is also
	/// efficient if the same application is going to both read the object and then update the
	/// object with new data. Note that objects are only locked for a short time on the server
	/// and they are guaranteed to be unlocked even if an application fails.
	/// </para><para>
	/// Certain applications may want to save objects but never unlock the objects. These
	/// applications should use the Put API and specify the LockNeverExpires option.
	/// When these applications new want to save another object they should again use the
	/// Put API but now specify the UpdateLockedObject and SaveChangesAndUnlock options.
	/// </para>
	/// <para>
	/// Application can query objects collection by using an Index. An index can be created
	/// using available operators on these data formats (and only on these data formats): <c>string</c>,
	///  <c>int</c>,   <c>bool</c>,  <c>byte[]</c>.
	/// </para>
	/// </remarks>
	/// 
	[Serializable]
	public class DataAccessor : ISerializable, IDisposable
	{
		/// <summary>
		/// Sentinel for "native call not made yet". The catch blocks compare against it to tell
		/// whether the second, data-fetching call ran.
		/// </summary>
		private const int UNUSED_SOSSLIB_ERRCODE = -99;
		#region Asynchronous Methods
		/// <summary>
		/// Packs resources into an array for a context to release when it is disposed.
		/// </summary>
		private static IDisposable[] Disposables(params IDisposable[] disposables) => disposables;

        internal Task<AsyncPutResult> PutAsync(
            AsyncPutParams putParams,
            object obj,
            CancellationToken cancellationToken = default)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            MemoryStream serializedStream = new MemoryStream();
            this.Serialize(serializedStream, obj);
            // GetBuffer returns the stream's whole internal array, which is usually longer than
            // the data. Only Length bytes are sent. Example: 300 serialized bytes sit in a
            // 512-byte buffer, so count is 300.
            var buf = serializedStream.GetBuffer();
            return this.PutAsync(putParams, obj, buf, 0, (int)serializedStream.Length, cancellationToken);
        }

        internal virtual async Task<AsyncPutResult> PutAsync(
            AsyncPutParams putParams,
            object obj,
            byte[] bytes,
            int offset,
            int count,
            CancellationToken cancellationToken = default)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), DAStringResources.ERR_MustBeNonNegative);
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), DAStringResources.ERR_MustBeNonNegative);
            if (count > 0 && bytes == null) throw new ArgumentNullException(nameof(bytes));
            if (count > 0 && bytes.Length - offset < count) throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);
            // CreateInfo may be omitted only when ObjectMustExist is set, because otherwise the
            // put may have to create the object.
            if (SysUtil.BitIsClear(putParams.PutOptions, PutOptions.ObjectMustExist) &&
                putParams.CreateInfo == null) throw new ArgumentException(DAStringResources.ERR_CreateInfoMustBeSpecified, nameof(putParams));
            if ((putParams.PutOptions & PutOptions.UpdateLockedObject) == PutOptions.UpdateLockedObject)
            {
                // Updating a locked object requires the ticket that holds the lock.
                if (putParams.LockTicket.IsNullLockTicket)
                    throw new ArgumentException(DAStringResources.ERR_LockTicketMustBeSpecified, nameof(putParams));
            }
            // Without a valid version there is nothing to verify against, so the in-memory
            // verification option is cleared. This writes to the caller's putParams.
            if (!putParams.ObjectVersion.IsValidVersion)
                putParams.PutOptions &= ~PutOptions.UseInMemoryVersionVerification;
            OnPutting();
            var helper = new SosslibPutHelper(this, putParams, bytes, offset, count);
            var putFlags = helper.GetPutFlags(putParams.PutOptions);
            int retval;
            // The context is registered before the native call, so a callback arriving at once can
            // find it through the cookie. The helper is owned by the context and released with it.
            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<AsyncPutResult>(
                (ctx, status, args) => this.FinishPut(ctx, status, args, obj, putFlags, count, putParams),
                cancellationToken,
                Disposables(helper),
                nameof(PutAsync));
            using (asyncContext.GetCancelBlocker())
            {
                try
                {
                    retval = Sosslib.PutObjExtOptAsync(
                        asyncContext.Handle,
                        this.Key.StorlibKey,
                        putParams.LockTicket,
                        asyncContext.Cookie,
                        helper.ExtendedData,
                        putFlags,
                        helper.GetParams(),
                        helper.GetMetadata(),
                        putParams.ObjectVersion);
                }
                catch
                {
                    // A throw or a rejected request means no callback will come. The context is
                    // disposed here so it does not stay registered.
                    asyncContext.Dispose();
                    throw;
                }
                if (retval <= 0)
                {
                    asyncContext.Dispose();
                    throw GetException("put", retval, this.Key.ToString());
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void FinishPut(
            AsyncContext<AsyncPutResult> ctx,
            int status,
            AsyncCallbackArgs callbackArgs,
            object obj,
            uint putFlags,
            int count,
            AsyncPutParams putParams)
        {
            if (status <= 0)
            {
                // -112: locked by another client, -109: object not found
                if (status == (int)StatusCodes.OBJ_LOCKED || status == (int)StatusCodes.OBJ_NOT_FOUND)
                {
                    // Both conditions mean any lock is gone. The ticket is cleared on this
                    // instance and in the caller's putParams before the exception is set.
                    this.LockTicket = 0;
                    putParams.LockTicket = default(LockTicket);
                }
                ctx.TaskCompletionSource.SetException(GetException("put", status, this.Key.ToString()));
                return;
            }

            // check whether the flags indicate that the lock was released
            if (SysUtil.BitIsSet(putFlags, 16u)) {
                // Bit 16 is tested first, so it wins over 4 and 8. The ticket is cleared both in
                // the caller's putParams and on this instance, so both report the object as
                // unlocked.
                putParams.LockTicket = default(LockTicket);
                this.LockTicket = putParams.LockTicket;
			} else if (SysUtil.BitIsSet(putFlags, 4u)) {
                // Bit 4 takes the ticket handed back by the callback as the new lock. Like the
                // other branches, this writes the caller's putParams as well as this instance.
                putParams.LockTicket = new LockTicket((int)callbackArgs.LockTicket);
                this.LockTicket = putParams.LockTicket;
            } else if (SysUtil.BitIsSet(putFlags, 8u)) {
                // Unlike the synchronous Put, bit 8 takes the ticket from the callback rather than
                // reassigning the current one. The setter still raises OnLockRefreshed when the
                // value is unchanged.
                putParams.LockTicket = new LockTicket((int)callbackArgs.LockTicket);
                this.LockTicket = putParams.LockTicket;
            }

            // Cache the deserialized copy of the object in the local ClientCache
            if (obj != null && putParams.AllowCaching)
                objectCache.Add(this.Key, obj, callbackArgs.VersionNumber, (uint)count);

            // The version returned by the server is written back into the caller's putParams,
            // ready for the next versioned put.
            putParams.ObjectVersion = new ObjectVersion((int)callbackArgs.VersionNumber);
            OnPutComplete();
#pragma warning disable CS0618 // Type or member is obsolete
            // Result bit 1 marks a create, so the result and counter say created rather than
            // updated.
            if ((callbackArgs.ResultFlags & 1u) != 0) {
                perfCounters.CountCreate(count);
                ctx.TaskCompletionSource.SetResult(new AsyncPutResult(PutResult.ObjectCreated,
                    (int)callbackArgs.VersionNumber,
                    putParams.LockTicket));
			} else {
                perfCounters.CountUpdate(count);
                ctx.TaskCompletionSource.SetResult(new AsyncPutResult(PutResult.ObjectUpdated,
                    (int)callbackArgs.VersionNumber,
                    putParams.LockTicket));
			}
#pragma warning restore CS0618 // Type or member is obsolete
        }

        internal virtual async Task<DeleteResult> DeleteAsync(
            DeleteOptions options,
            ObjectVersion version = default,
            LockTicket lockTicket = default,
            CancellationToken cancellationToken = default)
        {
            uint removeFlags = 0;
            if ((options & DeleteOptions.DeleteIfSameVersion) != 0)
            {
                // A version-checked delete without a valid version is rejected before any request
                // is made.
                if (!version.IsValidVersion)
                    throw new ArgumentException("DeleteOptions.DeleteIfSameVersion can only be used if a valid version is also supplied.");
                // Flag 2 is the version-check flag, the same one the synchronous Delete passes to
                // RemoveObjExt.
                removeFlags = 2u; // check version
            }
            
			OnDeleting();
            int status;
            var asyncContext = await AsyncContextManager.Instance
                .CreateAndRegisterContext<DeleteResult>(
                    (ctx, s, args) => this.FinishDelete(ctx, s, args, options),
                    cancellationToken,
                    null,
                    nameof(DeleteAsync));
            using (asyncContext.GetCancelBlocker())
            {
                try
                {
                    status = Sosslib.RemoveObjExtAsync(
                            asyncContext.Handle,
                            this.Key.StorlibKey,
                            lockTicket,
                            removeFlags,
                            version,
                            asyncContext.Cookie);
                }
                catch
                {
                    asyncContext.Dispose();
                    throw;
                }

                if (status <= 0)
                {
                    asyncContext.Dispose();
                    throw GetException("delete", status, this.Key.ToString());
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void FinishDelete(AsyncContext<DeleteResult> ctx, int status, AsyncCallbackArgs callbackArgs, DeleteOptions options)
        {
            // Only a plain success clears the ticket and the cache. "Not found" leaves both alone.
            if (status == StateServerException.SC_RETURN_TRUE) {
                this.LockTicket = 0;
                objectCache.Remove(this.Key);
                perfCounters.CountDelete();
                OnDeleted();
                ctx.TaskCompletionSource.SetResult(DeleteResult.Success);
            } else if (status == (int)StatusCodes.OBJ_NOT_FOUND) {
                if ((options & DeleteOptions.ObjectMayNotExist) != 0)
                    ctx.TaskCompletionSource.SetResult(DeleteResult.ObjectNotFound);
                else
                    ctx.TaskCompletionSource.SetException(GetException("delete", status, this.Key.ToString()));
            } else {
                ctx.TaskCompletionSource.SetException(GetException("delete", status, this.Key.ToString()));
            }
        }

        internal virtual async Task<AsyncReadObjectResult> ReadObjectAsync(ReadOptions readOptions, LockTicket lockTicket = default, CancellationToken cancellationToken = default)
        {
            AsyncReadResult readResult = await this.ReadAsync(readOptions, lockTicket, cancellationToken).ConfigureAwait(false);
            // Only Success, ObjectNotFound and ObjectAlreadyLocked are expected. Any other status
            // throws InvalidOperationException.
            if (readResult.ReadResult.Status == StateServerResult.Success)
            {
                if (readResult.ReadResult.IsCachedObjectValid)
                {
                    return new AsyncReadObjectResult(readResult, readResult.ReadResult.CachedObject);
                }
                var bytes = readResult.ReadResult.Bytes;
                if (bytes == null)
                {
                    // A successful read without bytes yields null rather than a result object.
                    return null;
                }

                var obj = this.Deserialize(new MemoryStream(bytes));
                // Caching here follows the read option rather than AllowCaching.
                if ((readOptions & ReadOptions.ReturnCachedObjectIfValid) != 0)
                {
                    objectCache.Add(this.Key, obj, (uint)readResult.ReadResult.ObjectVersion, (uint)bytes.Length);
                }

                return new AsyncReadObjectResult(readResult, obj);
            }
            else if (readResult.ReadResult.Status == StateServerResult.ObjectNotFound)
            {
                return new AsyncReadObjectResult(readResult, null);
            }
            else if (readResult.ReadResult.Status == StateServerResult.ObjectAlreadyLocked)
            {
                return new AsyncReadObjectResult(readResult, null);
            }
            else
            {
                throw new InvalidOperationException(DAStringResources.ERR_UnexpectedReadStatus);
            }
        }

        internal virtual async Task<AsyncReadResult> ReadAsync(ReadOptions readOptions, LockTicket lockTicket = default, CancellationToken cancellationToken = default)
        {
            this.OnReading();
            int clientObjectVersion = 0;
            int versionIsValid = 0;
            CacheEntry ce = null;
            // The cache is consulted only when asked. A null entry means the request carries no
            // version.
            if ((readOptions & ReadOptions.ReturnCachedObjectIfValid) != 0)
                ce = objectCache[this.Key];
            if (ce != null) {
                // We have a cached copy that we can use to send the object version
                clientObjectVersion = (int)ce.ObjectVersion;
                versionIsValid = 1;
            }

            uint readFlags = 0;
            // Unlike the synchronous Read, the lock bit here comes only from LockObject or a
            // supplied ticket. LockWhenReading and IsLocked are not consulted.
            if ((readOptions & ReadOptions.LockObject) != 0 || !lockTicket.IsNullLockTicket)
                readFlags |= 1u;  // acquire lock
            if ((readOptions & ReadOptions.ForceReadThrough) != 0)
                readFlags |= 32u; // force read-through
            if ((readOptions & ReadOptions.ReadThroughPoll) != 0)
                readFlags |= 2u;  // poll read-through
            if ((readOptions & ReadOptions.ReadFromRemoteStoreOnly) != 0)
                readFlags |= 16u; // remote store only

            // The cache entry found now is captured for the callback, which compares its version
            // with the server's.
            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<AsyncReadResult>(
                (ctx, status, args) => this.StartReadingData(ctx, status, args, readOptions, ce),
                cancellationToken, null, nameof(ReadAsync));

            int retval = UNUSED_SOSSLIB_ERRCODE;
            using (asyncContext.GetCancelBlocker())
            {
                try
                {
                    retval = Sosslib.ReadObjExtOptAsync(
                        asyncContext.Handle,
                        this.Key.StorlibKey,
                        lockTicket,
                        asyncContext.Cookie,
                        versionIsValid,
                        clientObjectVersion,
                        readFlags);
                }
                catch
                {
                    asyncContext.Dispose();
                    throw;
                }

                if (retval <= 0)
                {
                    asyncContext.Dispose();
                    throw GetException("read", retval, this.Key.ToString());
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void StartReadingData(
            AsyncContext<AsyncReadResult> ctx, int status, AsyncCallbackArgs args,
            ReadOptions options, CacheEntry ce)
        {
            uint resultFlags = args.ResultFlags;
            bool wasStale = false;
            if ((resultFlags & 1u) != 0)
            {
                wasStale = true;
            }

            if (status > 0)
            {
                uint bytesRead = args.BytesRead;
                perfCounters.CountRead((int)bytesRead);

                // Zero bytes with a matching version means the cached object is still current.
                // With no match, an empty array is returned in its place.
                if (bytesRead == 0)
                {
                    // Ok so we have a cached copy, check whether it's valid and store the result 
                    // If cached copy is not valid, then just create a new empty cache object
                    // (empty objects cannot be saved so you have to update it later anyway)
                    if (ce != null &&
                        args.VersionNumber == ce.ObjectVersion)
                    {
                        var readResult = new ReadResult(StateServerResult.Success, ce.CachedObject, (int)args.VersionNumber, (int)ce.ObjectSize, wasStale);
                        ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(readResult, args));
                        this.OnRead();
                        return;
                    }
                    else
                    {
                        var readResult = new ReadResult(StateServerResult.Success, new byte[0], (int)args.VersionNumber, wasStale);
                        ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(readResult, args));
                        this.OnRead();
                        return;
                    }
                }

                // Second phase of the read: the data is fetched into a pinned buffer. The context
                // is re-registered with a new callback and owns the pin until the context is
                // disposed.
                var bytes = new byte[bytesRead];
                var pinnedBuffer = new PinnedBuffer(bytes);
                ctx = AsyncContextManager.Instance.CloneAndReregisterContext(ctx,
                    (cxt, s, cbargs) => this.FinishReadingData(cxt, s, cbargs, bytes, options, ce, resultFlags),
                    Disposables(pinnedBuffer),
                    nameof(StartReadingData));

                int retval = Sosslib.GetReadDataAsync(
                    ctx.Handle,
                    pinnedBuffer,
                    ctx.Cookie,
                    bytesRead);

                // A positive return means FinishReadingData will complete the task. Only a
                // rejected fetch is reported here.
                if (retval > 0) return;

                ctx.TaskCompletionSource.TrySetException(GetException("read", retval, this.Key.ToString()));
                this.OnRead();
            }
            else
            {
                // "Not found" clears the ticket and drops any cached copy, then becomes a result
                // only with ObjectMayNotExist. Otherwise it falls through to the exception.
                if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
                {
                    this.LockTicket = 0;
                    if (ce != null)
                    {
                        objectCache.Remove(ce.CacheKey);
                    }
                    if ((options & ReadOptions.ObjectMayNotExist) != 0)
                    {
                        var readResult = new ReadResult(StateServerResult.ObjectNotFound);
                        ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(readResult, default(LockTicket), default(ObjectVersion)));
                        return;
                    }
                } else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
                {
                    this.LockTicket = 0;
                    if ((options & ReadOptions.ObjectMayBeLocked) != 0)
                    {
                        var readResult = new ReadResult(StateServerResult.ObjectAlreadyLocked);
                        ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(readResult, default(LockTicket), default(ObjectVersion)));
                        return;
                    }
                }

                ctx.TaskCompletionSource.TrySetException(GetException("read", status, this.Key.ToString()));
            }
        }

        private void FinishReadingData(
            AsyncContext<AsyncReadResult> ctx,
            int status, AsyncCallbackArgs args,
            byte[] bytes, ReadOptions options, CacheEntry ce,
            uint readObjResultFlags)
        {
            if (status == StateServerException.SC_RETURN_TRUE)
            {   // got the data back
                var wasStale = (readObjResultFlags & 1u) != 0;
                var readResult = new ReadResult(StateServerResult.Success, bytes, (int)args.VersionNumber, wasStale);
                ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(readResult, args));
                OnRead();
            }
            else if (status == (int)StatusCodes.OBJ_NOT_FOUND) // the object did not exist
            {
                this.LockTicket = 0;
                if (ce != null)
                {
                    objectCache.Remove(ce.CacheKey);
                }
                if ((options & ReadOptions.ObjectMayNotExist) != 0)
                {
                    ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(
                        new ReadResult(StateServerResult.ObjectNotFound), default(LockTicket), default(ObjectVersion)));
                }
                else
                {
                    ctx.TaskCompletionSource.TrySetException(GetException("read", status, this.Key.ToString()));
                }
            }
            else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
            {
                this.LockTicket = 0;
                if ((options & ReadOptions.ObjectMayBeLocked) != 0)
                {
                    ctx.TaskCompletionSource.TrySetResult(new AsyncReadResult(
                        new ReadResult(StateServerResult.ObjectAlreadyLocked), default(LockTicket), default(ObjectVersion)));
                } else
                {
                    ctx.TaskCompletionSource.TrySetException(GetException("read", status, this.Key.ToString()));
                }
            } else
            {
                ctx.TaskCompletionSource.TrySetException(GetException("read", status, this.Key.ToString()));
            }
        }
        internal virtual async Task<AsyncReadMetadataResult> ReadMetadataAsync(
            ReadOptions options,
            LockTicket lockTicket = default,
            CancellationToken cancellationToken = default)
        {
            uint readFlags = 0;
            // make sure metadata read doesn't do any locking unless asked to lock
            if ((options & ReadOptions.LockObject) != 0 || !lockTicket.IsNullLockTicket)
                readFlags |= 1u;  // acquire lock
            if ((options & ReadOptions.ReadFromRemoteStoreOnly) != 0)
                readFlags |= 16u; // remote store only

            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<AsyncReadMetadataResult>(
                (ctx, status, args) => this.StartReadingMetadata(ctx, status, args, options, readFlags),
                cancellationToken, null, nameof(ReadMetadataAsync));
            using (asyncContext.GetCancelBlocker())
            {
                int retval;
                try
                {
                    retval = Sosslib.ReadMetadataExtAsync(
                        asyncContext.Handle,
                        this.Key.StorlibKey,
                        lockTicket,
                        asyncContext.Cookie,
                        readFlags);
                } catch (Exception)
                {
                    asyncContext.Dispose();
                    throw;
                }

                if (retval <= 0)
                {
                    asyncContext.Dispose();
                    throw GetException("read metadata", retval, this.Key.ToString());
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void StartReadingMetadata(
            AsyncContext<AsyncReadMetadataResult> ctx, int status, AsyncCallbackArgs callbackArgs,
            ReadOptions options, uint flags)
        {
            uint resultFlags = callbackArgs.ResultFlags;
            bool isStale = false;
            if ((resultFlags & 1u) != 0)
            {
                isStale = true;
            }

            var result = new AsyncReadMetadataResult();

            if (status == StateServerException.SC_RETURN_TRUE)
            {
                // A lock ticket is taken from the callback only when the lock bit was sent.
                if ((flags & 1u) != 0)
                {
                    result.LockTicket = new LockTicket((int)callbackArgs.LockTicket);
                    this.LockTicket = result.LockTicket;
                }

                int bytesRead = (int)callbackArgs.BytesRead;
                perfCounters.CountRead(bytesRead);

                // Zero metadata bytes still count as success, with null metadata.
                if (bytesRead == 0)
                {
                    result.ReadMetadataResult = new ReadMetadataResult(StateServerResult.Success, null, isStale);
                    ctx.TaskCompletionSource.TrySetResult(result);
                    return;
                }

                var bytes = new byte[bytesRead];
                var pinnedBuffer = new PinnedBuffer(bytes);
                ctx = AsyncContextManager.Instance.CloneAndReregisterContext(ctx,
                    (cxt, s, cbargs) => this.FinishReadingMetadata(cxt, s, cbargs, bytes, isStale, resultFlags, result),
                    Disposables(pinnedBuffer),
                    nameof(StartReadingMetadata));

                int retval = Sosslib.GetReadDataAsync(
                    ctx.Handle,
                    pinnedBuffer,
                    ctx.Cookie,
                    (uint)bytesRead);

                if (retval > 0) return;

                ctx.TaskCompletionSource.TrySetException(GetException("read metadata", retval, this.Key.ToString()));
                this.OnRead();
            }
            else
            {
                if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
                {
                    this.LockTicket = 0;
                    if ((options & ReadOptions.ObjectMayNotExist) != 0)
                    {
                        result.ReadMetadataResult = new ReadMetadataResult(StateServerResult.ObjectNotFound);
                        ctx.TaskCompletionSource.TrySetResult(result);
                        return;
                    }
                } else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
                {
                    this.LockTicket = 0;
                    if ((options & ReadOptions.ObjectMayBeLocked) != 0)
                    {
                        result.ReadMetadataResult = new ReadMetadataResult(StateServerResult.ObjectAlreadyLocked);
                        ctx.TaskCompletionSource.TrySetResult(result);
                        return;
                    }
                }

                ctx.TaskCompletionSource.TrySetException(GetException("read metadata", status, this.Key.ToString()));
            }
        }

        private void FinishReadingMetadata(
            AsyncContext<AsyncReadMetadataResult> ctx,
            int status, AsyncCallbackArgs callbackArgs,
            byte[] bytes, bool isStale, uint resultFlags, AsyncReadMetadataResult result)
        {
            if (status == StateServerException.SC_RETURN_TRUE)
            {   // got the data back
                result.ReadMetadataResult = new ReadMetadataResult(StateServerResult.Success, bytes, isStale);
                ctx.TaskCompletionSource.TrySetResult(result);
            }
            else
            {
                ctx.TaskCompletionSource.TrySetException(GetException("read metadata", status, this.Key.ToString()));
            }
        }

        /// <summary>
        /// Performs a query for the specified indexes in the default application namespace
        /// </summary>
        /// <param name="indexCollection">Collection of indices used for the query</param>
        /// <remarks>
        /// Application uses indexes to query the objects
        /// collection. An index specifies the index key name and an index operator
        /// to use during the query.  Caller can combine multiple indexes using
        /// <c>IndexCollection</c> class .  The <see cref='IndexCollection'/> uses index
        /// conjunction operators to calculate the result of the query. Query
        /// definition is incrementally refined using regular and conjunction
        /// index operators.  
        /// </remarks>
        internal static async Task<QueryResult> QueryAsync(IndexCollection indexCollection, CancellationToken cancellationToken = default)
            => await ApplicationNamespace.DefaultNamespace.QueryAsync(indexCollection, cancellationToken);

        /// <summary>
        /// Performs a query for the specified indexes in the specified application namespace
        /// </summary>
        /// <remarks>
        /// Application uses indexes to query the objects
        /// collection. An index specifies the index key name and an index operator
        /// to use during the query.  Caller can combine multiple indexes using
        /// <c>IndexCollection</c> class .  The <see cref='IndexCollection'/> uses index
        /// conjunction operators to calculate the result of the query. Query
        /// definition is incrementally refined using regular and conjunction
        /// index operators.  
        /// </remarks>
        internal static async Task<QueryResult> QueryAsync(string appName, IndexCollection indexCollection, CancellationToken cancellationToken = default)
            => await ApplicationNamespace.GetNamespaceFor(appName, false).QueryAsync(indexCollection, cancellationToken);

        /// <summary>
        /// Query across all objects in the session for the specified indexes
        /// </summary>
        /// <param name="indexCollection">Collection of indices used for the query</param>
        /// <remarks>
        /// This API supports queries which span different namespaces.  It is a global
        /// query across all objects in the session
        /// </remarks>
        internal static async Task<QueryResult> QueryAllObjectsAsync(IndexCollection indexCollection, CancellationToken cancellationToken = default)
            => await ApplicationNamespace.GlobalNamespace.QueryAsync(indexCollection, cancellationToken);
        internal static async Task<byte[]> InvokeAsync(InvokeParameterBlock parameters, CancellationToken cancellationToken = default)
        {

            if (parameters.GetBlockLength() == 0)
                throw new ArgumentException(DAStringResources.ERR_InvokeParameterDataMissing);
            // Opcodes 1 to 3 name the operation in error messages. Any other opcode is reported as
            // "Invoke".
            Func<int, Exception> exceptionGenerator = (status) => {
                string opName;
                switch (parameters.GetOpCode())
                {
                    case 1:
                        opName = "Query";
                        break;
                    case 2:
                        opName = "InvokeMethod";
                        break;
                    case 3:
                        opName = "SingleObjectInvoke";
                        break;
                    default:
                        opName = "Invoke";
                        break;
                }
                return DataAccessor.GetException("process " + opName + " on", status, null);
            };

            // The parameter block is handed to the context and released with it.
            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<byte[]>(
                (ctx, status, args) => StartReadingInvokeData(ctx, status, args, exceptionGenerator),
                cancellationToken, Disposables(parameters), nameof(InvokeAsync));
            using (asyncContext.GetCancelBlocker())
            {
                int retval = UNUSED_SOSSLIB_ERRCODE;
                try
                {
                    retval = Sosslib.InvokeAsync(
                        asyncContext.Handle,
                        asyncContext.Cookie,
                        parameters.SydavanIndexList,
                        parameters.GetBlockLength());
                } catch (Exception)
                {
                    asyncContext.Dispose();
                    throw;
                }

                if (retval <= 0)
                {
                    asyncContext.Dispose();
                    throw exceptionGenerator(retval);
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private static void StartReadingInvokeData(
            AsyncContext<byte[]> ctx, int status, AsyncCallbackArgs args,
            Func<int, Exception> exceptionGenerator)
        {
            if (status > 0)
            {
                uint bytesToRead = args.BytesRead;
                // An empty reply completes with an empty array, not null.
                if (bytesToRead == 0)
                {
                    ctx.TaskCompletionSource.TrySetResult(new byte[0]);
                    return;
                }

                var bytes = new byte[bytesToRead];
                var pinnedBuffer = new PinnedBuffer(bytes);
                ctx = AsyncContextManager.Instance.CloneAndReregisterContext(ctx,
                    (cxt, s, cbargs) => FinishReadingInvokeData(cxt, s, cbargs, exceptionGenerator, bytes),
                    Disposables(pinnedBuffer),
                    nameof(StartReadingInvokeData));

                int retval = Sosslib.GetReadDataAsync(
                    ctx.Handle,
                    pinnedBuffer,
                    ctx.Cookie,
                    bytesToRead);

                if (retval > 0) return;

                // A rejected data fetch replaces the callback status, so the fetch's own error
                // code is the one reported.
                status = retval;
            }

            ctx.TaskCompletionSource.TrySetException(exceptionGenerator(status));
        }

        private static void FinishReadingInvokeData(
            AsyncContext<byte[]> ctx,
            int status, AsyncCallbackArgs cbargs,
            Func<int, Exception> exceptionGenerator,
            byte[] bytes)
        {
            if (status == StateServerException.SC_RETURN_TRUE)
            {   // got the data back
                ctx.TaskCompletionSource.TrySetResult(bytes);
            }
            else
            {
                ctx.TaskCompletionSource.TrySetException(exceptionGenerator(status));
            }
        }

        internal virtual async Task<AsyncAcquireLockResult> AcquireOrUpdateLockAsync(
            bool throwOnError,
            LockTicket lockTicket = default,
            CancellationToken cancellationToken = default)
        {
            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<AsyncAcquireLockResult>(
                (ctx, status, args) => this.FinishAcquireOrUpdateLock(ctx, status, args, throwOnError),
                cancellationToken, null, nameof(AcquireOrUpdateLockAsync));

            using (asyncContext.GetCancelBlocker())
            {
                int retval;
                try
                {
                    retval = Sosslib.LockObjAsync(
                        asyncContext.Handle,
                        this.Key.StorlibKey,
                        lockTicket,
                        asyncContext.Cookie);
                } catch
                {
                    asyncContext.Dispose();
                    throw;
                }
                if (retval <= 0)
                {
                    asyncContext.Dispose();
                    throw GetException("lock", retval, this.Key.ToString());
                }

                return await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void FinishAcquireOrUpdateLock(
            AsyncContext<AsyncAcquireLockResult> ctx,
            int status, AsyncCallbackArgs args,
            bool throwOnError)
        {
            if (status > 0)
            {
                // A positive status means the lock was granted. The ticket comes from the
                // callback.
                this.LockTicket = (int)args.LockTicket;
                ctx.TaskCompletionSource.TrySetResult(new AsyncAcquireLockResult(StateServerResult.Success, args));
                return;
            }

            if (!throwOnError)
            {
                if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
                {
                    this.LockTicket = 0;
                    ctx.TaskCompletionSource.TrySetResult(new AsyncAcquireLockResult(StateServerResult.ObjectNotFound));
                    return;
                }
                else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
                {
                    this.LockTicket = 0;
                    ctx.TaskCompletionSource.TrySetResult(new AsyncAcquireLockResult(StateServerResult.ObjectAlreadyLocked));
                    return;
                }
            }

            ctx.TaskCompletionSource.TrySetException(GetException("lock", status, this.Key.ToString()));
        }

        internal virtual async Task ReleaseLockAsync(LockTicket lockTicket, CancellationToken cancellationToken = default)
        {
            // A release needs a real ticket. A null ticket is rejected before any request.
            if (lockTicket.IsNullLockTicket)
            {
                throw new ArgumentException("LockTicket supplied is invalid", nameof(lockTicket));
            }

            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<StateServerResult>(
                (ctx, s, args) => this.FinishReleaseLock(ctx, s, args),
                cancellationToken, null, nameof(ReleaseLockAsync));

            using (asyncContext.GetCancelBlocker())
            {
                int status;
                try
                {
                    status = Sosslib.UnlockObjAsync(
                        asyncContext.Handle,
                        this.Key.StorlibKey,
                        lockTicket,
                        asyncContext.Cookie);
                } catch (HandleNullException)
                {
                    // A HandleNullException raised while cancellation is requested is reported as
                    // an OperationCanceledException.
                    asyncContext.Dispose();
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                    throw;
                }

                // Here only an exact SC_RETURN_TRUE counts as accepted. The other async calls
                // accept any positive value.
                if (status != StateServerException.SC_RETURN_TRUE)
                {
                    asyncContext.Dispose();
                    throw GetException("unlock", status, this.Key.ToString());
                }

                await asyncContext.TaskCompletionSource.Task;
            }
        }

        private void FinishReleaseLock(AsyncContext<StateServerResult> ctx, int status, AsyncCallbackArgs args)
        {
            if (status == StateServerException.SC_RETURN_TRUE)
            {
                this.LockTicket = 0;
                ctx.TaskCompletionSource.TrySetResult(StateServerResult.Success);
            }
            else
            {
                ctx.TaskCompletionSource.TrySetException(GetException("unlock", status, this.Key.ToString()));
            }
        }

        /// <summary>
        /// Update the object's metadata and optionally unlock the object.
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="unlock"></param>
        /// <remarks>
        /// <para>
        /// An application can use this method to extend the time that the server will maintain the
        /// object or to update any of the other metadata associated with the object.
        /// </para>
        /// <para>
        /// Besides lengthening the life of an object, an application may need to lengthen the life
        /// of an object for a different reason, such as to gain ownership of the object by
        /// refreshing the ObjectMetadata. This is done by creating a new ObjectMetadata
        /// containing the new number of minutes until the object will be automatically discarded,
        /// and specifying the lockTicket.  Once ownership of the object is established, the
        /// object is updated as usual. 
        /// </para>
        /// </remarks>                    
        internal virtual async Task UpdateMetadataAsync(
            ObjectMetadata metadata,
            bool unlock,
            LockTicket lockTicket = default,
            CancellationToken cancellationToken = default)
        {
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));
            // Unlocking after the update needs the ticket that holds the lock.
            if (unlock && lockTicket.IsNullLockTicket)
                throw new ArgumentException("lockTicket must be valid if unlock after update is requested", nameof(lockTicket));
            uint flags = 0;
            var ssm = new SydavanObjMetadata();
            metadata.CopyTo(ssm);

            var asyncContext = await AsyncContextManager.Instance.CreateAndRegisterContext<StateServerResult>(
                (ctx, s, args) => this.FinishUpdateMetadata(ctx, s, args),
                cancellationToken,
                Disposables(ssm),
                nameof(UpdateMetadataAsync));

            int status;
            try
            {
                status = Sosslib.UpdateMetadataExtAsync(
                    asyncContext.Handle,
                    this.Key.StorlibKey,
                    lockTicket,
                    unlock,
                    asyncContext.Cookie,
                    ssm,
                    flags);
            } catch
            {
                asyncContext.Dispose();
                throw;
            }

            if (status != StateServerException.SC_RETURN_TRUE)
            {
                asyncContext.Dispose();
                throw GetException("update metadata", status, this.Key.ToString());
            }

            await asyncContext.TaskCompletionSource.Task;
        }

        private void FinishUpdateMetadata(
            AsyncContext<StateServerResult> ctx,
            int status,
            AsyncCallbackArgs args)
        {
            if (status != StateServerException.SC_RETURN_TRUE)
                throw GetException("update metadata", status, this.Key.ToString());
            perfCounters.CountUpdate(SydavanObjMetadata.NativeSize);
            ctx.TaskCompletionSource.SetResult(StateServerResult.Success);
        }

        #endregion

        /// <summary>
        /// The ObjectExpired event is raised when an object with an interested Client expires.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Callbacks are only issued for Clients with the same UserToken specified when Open() was called.
        /// </para>
        /// <para>
        /// To receive callbacks, the client must create a class derived from the <see cref="DataAccessor"/> class
        /// and call the <see cref="DataAccessor.DataAccessorFactory"/> setter using the derived class.
        /// Event delegates handling this event will be called with an instance of the derived class.
        /// This event will be raised for expired objects created using the <see cref='DataAccessorFactory.Create(Guid)'/>
        /// method that pass in the client's unique identifier, and objects created with
        /// the <see cref="DataAccessor.Create(CreateInfo,object)"/> method.  The object's
        /// <see cref="CreateInfo.Key"/> property will be set to a <see cref="StateServerKey"/> specifying the timed-out object.
        /// This lets the handler restore the object under the same key.
        /// </para>
        /// </remarks>
        // Event handlers may be added and removed from multiple threads simultaneously.
        // The registration ref count is kept in step with the handler count.
        public static event ObjectExpiredEventHandler ObjectExpired
        {
            add
            {
                // The handler count is raised before the delegate is combined. Remove lowers it
                // only when a handler was actually taken out.
                CallbackManager.IncrementEventHandlerCount();

                ObjectExpiredEventHandler localObjectExpired, oldObjectExpired, newObjectExpired;
                // Lock-free update. If another thread swapped _objectExpired between the read and
                // the CompareExchange, the loop retries with the new value.
                do
                {
                    localObjectExpired = _objectExpired;
                    newObjectExpired = (ObjectExpiredEventHandler)Delegate.Combine(localObjectExpired, value);
                    oldObjectExpired = Interlocked.CompareExchange(ref _objectExpired, newObjectExpired, localObjectExpired);
                } while (oldObjectExpired != localObjectExpired);
            }

            remove
            {
                ObjectExpiredEventHandler localObjectExpired, oldObjectExpired, newObjectExpired;
                // Same compare-and-swap retry as add. If value is not registered, Delegate.Remove
                // returns the original delegate and nothing changes.
                do
                {
                    localObjectExpired = _objectExpired;
                    newObjectExpired = (ObjectExpiredEventHandler)Delegate.Remove(localObjectExpired, value);
                    oldObjectExpired = Interlocked.CompareExchange(ref _objectExpired, newObjectExpired, localObjectExpired);
                } while (oldObjectExpired != localObjectExpired);

                // Don't decrement when user calls -= on a non-existing e-handler
                if (localObjectExpired != newObjectExpired)
                {
                    // The handler has already been removed at this point. A failure while lowering
                    // the count is swallowed so that -= does not throw.
                    try
                    {
                        CallbackManager.DecrementEventHandlerCount();
                    }
                    catch (StateServerException)
                    {
                    }
                }
            }
        }

        private static PerfCounters perfCounters = new PerfCounters();
        private static ClientCache objectCache = null;
        private static int _poolSize;
        private static DataAccessorFactory _dataAccessorFactory = null;
        private static void StaticInit()
        {
            // The default is 64, capped at HandlePool.MaxClientPoolSize when that is smaller.
            _poolSize = 64;
            _poolSize = Math.Min(_poolSize, HandlePool.MaxClientPoolSize);
            // The client cache is one shared instance. Every accessor reads and writes the same
            // entries by key.
            objectCache = ClientCache.Instance;
        }

        static DataAccessor()
        {
            // Static field initializers have already run, so perfCounters exists before
            // StaticInit.
            _objectExpired = null;
            StaticInit();
        }

        private static ObjectExpiredEventHandler _objectExpired;

        private StateServerKey _key;
		private bool _lockWhenReading;
		private bool _allowCaching;
		private int _lockTicket;

        private static StateServerException GetException(string operation, int statusCode, string key)
        {
            return StateServerException.GetException(operation, statusCode, key);
        }

        private void Init(bool lockWhenReading, bool getTypeIndex) {
            _lockWhenReading = lockWhenReading;
            _lockTicket = 0;
            _allowCaching = true;

            if (getTypeIndex) {
                Type myType = GetType();
                // Only types derived from DataAccessor, other than SessionAccessor, record a type
                // index in the key. CreateDataAccessor later uses that index to rebuild the
                // derived type.
                if (myType != typeof(DataAccessor) && myType != typeof(SessionAccessor)) {
                    _key.TypeIndex = DataAccessorFactory.GetTypeIndexFor(myType);
                }
            }

        }

        internal static ObjectDisposition RaiseStateServerEvent(ref StateServerKey key, StateServerEventCode eventCode)
        {
            switch (eventCode)
            {
                case StateServerEventCode.ObjectTimeout:
                case StateServerEventCode.LowMemory:
                case StateServerEventCode.Dependency:
                case StateServerEventCode.LoadFromBackingStore:
                case StateServerEventCode.StoreInBackingStore:
                case StateServerEventCode.EraseFromBackingStore:
                case StateServerEventCode.StopInvocationGrid:
                case StateServerEventCode.SignalInvocationGrid:
                case StateServerEventCode.SignalMetaInvocationGrid:
                    // Session keys are raised through SessionAccessor and all others through
                    // ObjectExpired. Either way, a Remove disposition also evicts the cached copy.
                    ObjectDisposition disposition = key.IsSessionKey
                        ? SessionAccessor.RaiseSessionExpiredEvent(key, eventCode)
                        : RaiseObjectExpiredEvent(key, eventCode);

                    // Remove also drops the client cache's copy of the object.
                    if (disposition == ObjectDisposition.Remove)
                        objectCache.Remove(key);
                    return disposition;
                default:
                    break;
            }

            // Event codes not listed above are never raised and report NotHandled.
            return ObjectDisposition.NotHandled;
        }

        internal static ObjectDisposition RaiseObjectExpiredEvent(StateServerKey key, StateServerEventCode eventCode)
        {
            // The handler list is copied once, so a concurrent remove cannot null it between the
            // check and the call.
            ObjectExpiredEventHandler localObjectExpired = _objectExpired;

            // If there are no event handlers to call, just return
            if (null == localObjectExpired)
            {
                return ObjectDisposition.NotHandled;
            }

            ObjectExpiredEventArgs e = new ObjectExpiredEventArgs(key, eventCode);
            // Handlers get a null sender and report their decision by setting ObjectDisposition on
            // the shared args.
            localObjectExpired(null, e);

            return e.ObjectDisposition;
        }
		#region Internal properties

		protected int LockTicket
        {
			get { return _lockTicket; }
			// The lock events fire only from this setter. A change to zero raises OnUnlocked and a
			// change to any non-zero value raises OnLocked. Assigning the same non-zero ticket
			// again raises OnLockRefreshed, and assigning zero when already zero raises nothing.
			// Callers that reassign the current ticket on purpose rely on this to signal a
			// refresh.
			private set
			{
				if (_lockTicket != value)
				{
					_lockTicket = value;
					if (value == 0)
						OnUnlocked();
					else if (value != 0)
						OnLocked();
				}
				else if (value != 0)
				{
					OnLockRefreshed();
				}
			}
		}

        #endregion

        #region Protected constructors, methods and properties

        private bool SetupExtendedData(
			SosslibExtdataDescr extData, 
			SydavanObjKey sydavanKey, 
			CreateInfo createInfo,
            ref byte[] ptr0,
            ref byte[] ptr1)
        {
            return false;
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="key"></param>
		protected DataAccessor(StateServerKey key)
		{
			_key = key;
			Init(true, true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="lockWhenReading"></param>
		protected DataAccessor(StateServerKey key, bool lockWhenReading)
		{
			_key = key;
			Init(lockWhenReading, true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="lockWhenReading"></param>
		/// <param name="updateTypeIndex"></param>
		protected DataAccessor(StateServerKey key, bool lockWhenReading, bool updateTypeIndex)
		{
			_key = key;
			Init(lockWhenReading, updateTypeIndex);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DataAccessor(SerializationInfo info, StreamingContext context)
		{
            _key = (StateServerKey)info.GetValue("key", typeof(StateServerKey));
			// Init resets the lock ticket to zero and caching to true. The serialized values for
			// both must therefore be restored after Init, never before, or they would be
			// overwritten. Init also recomputes the type index from the runtime type rather than
			// trusting the stored key.
			Init(info.GetBoolean("lockWhenReading"), true);
			_lockTicket          = info.GetInt32( "lockTicket" );
			_allowCaching        = info.GetBoolean( "allowCaching" );
		}

		/// <summary>
		/// Virtual method to serialize an object.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="obj"></param>
		/// <remarks>
		/// <para>
		/// The default method uses BinaryFormatter to serialize the specified object into
		/// a binary stream. Objects moved to State Service must be serializable.
		/// Remoting objects by value require the same serialization.  If for some
		/// reason the default serialization is insufficient (for example, if you 
		/// cannot make all the members of a data structure serializable), then a
		/// derived class can override <c>Serialize()</c> and <c>Deserialize()</c>
		/// to customize the serialization of data objects.
		/// </para><para>
		/// If you override Serialize, you must also override Deserialize.
		/// </para>
		/// </remarks>
		protected virtual void Serialize(Stream stream, object obj)
		{
			SerializeWithDefaultSerializer(stream, obj);
		}

		internal static void SerializeWithDefaultSerializer(Stream stream, object obj)
		{
			BinaryFormatter formatter   = new BinaryFormatter();
			formatter.Serialize(stream, obj);
		}

		/// <summary>
		/// Virtual method to deserialize an object.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		/// <remarks>
		/// <para>
		/// If you override Serialize, you must also override Deserialize.
		/// </para>
		/// </remarks>
		protected virtual object Deserialize(Stream stream)
		{
			return DeserializeWithDefaultSerializer(stream);
		}

		internal static object DeserializeWithDefaultSerializer(Stream stream)
		{
			BinaryFormatter formatter   = new BinaryFormatter();
			return formatter.Deserialize(stream);
		}

		/// <summary>
		/// The call goes through the virtual method, so derived serializers also apply to internal
		/// callers.
		/// </summary>
		internal void InternalSerialize(Stream stream, object obj)
		{
			this.Serialize(stream, obj);
		}

		internal object InternalDeserialize(Stream stream)
		{
			return this.Deserialize(stream);
		}

		/// <summary>
		/// Virtual method called from <c>Dispose()</c>.
		/// </summary>
		/// <param name="isDisposing"></param>
		/// <remarks>
		/// <para>
		/// The default method releases the lock if it holds one.  If you override this,
		/// you should also call the base method in your override.
		/// </para>
		/// </remarks>
		protected virtual void Dispose( bool isDisposing )
		{
			// Only a held lock is released. A StateServerException from the release is swallowed,
			// so Dispose does not throw for it.
			if (isDisposing && this.IsLocked)
			{
				try
				{
					this.ReleaseLockFromDispose();
				}
				catch( StateServerException )
				{	// Ignore possible timeout exception
				}
				// The ticket is cleared even when the release failed, so IsLocked is false after
				// Dispose.
				this.LockTicket = 0;
			}
		}

		internal virtual void ReleaseLockFromDispose() 
		{
			this.ReleaseLock();
		}

		#endregion

		#region Internal static methods

		/// <summary>
		/// Delegates to the Agent to execute code close to the state server data
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns>A set of serialized objects, one per index found.</returns>
		internal static byte[] Invoke(InvokeParameterBlock parameters)
		{
			if (parameters.GetBlockLength() == 0)
				throw new ArgumentException(DAStringResources.ERR_InvokeParameterDataMissing);
	
			uint bytesToRead = 0;
			int status = UNUSED_SOSSLIB_ERRCODE;
			int readStatus = UNUSED_SOSSLIB_ERRCODE;
			using(StateServerHandle h = new StateServerHandle())
			{
			    try
			    {
				    // Each call uses its own handle, disposed when the call ends. The first call
				    // reports the reply size through bytesToRead.
				    status = Sosslib.Invoke(h, IntPtr.Zero, parameters.SydavanIndexList, parameters.GetBlockLength(), ref bytesToRead);
				    if (status > 0)
				    {
					    if (bytesToRead == 0)
						    return new byte[0];
					    byte[] retBlob = new byte[bytesToRead];
					    readStatus = Sosslib.GetReadData(h, retBlob, bytesToRead);
					    if (readStatus == StateServerException.SC_RETURN_TRUE)
						    return retBlob;
				    }
		        }
                catch (Exception)
                {
					// The data was announced but never fetched, so it is flushed from the handle
					// before rethrowing.
					if (status > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE)
					{
						Sosslib.FlushReadData(h);
					}
                    throw;
                }
				// After a successful first call, any failure came from GetReadData, so its code is
				// reported.
				if (status > 0)
					status = readStatus;

				string opName;
				switch(parameters.GetOpCode())
				{
					case 1:
						opName = "Query";
						break;
					case 2:
						opName = "InvokeMethod";
						break;
					case 3:
						opName = "SingleObjectInvoke";
						break;
					default:
						opName = "Invoke";
						break;
				}
				// Invoke is not tied to one object, so no key is passed to the exception.
				throw GetException("process " + opName + " on", status, null);
			}
		}

		/// <summary>
		/// Begins an asynchronous request to delegate to the state server
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns>An <c>IAsyncResult</c> for the <c>Invoke</c> operation.</returns>
		internal static IAsyncResult BeginInvoke(
			InvokeParameterBlock parameters,
			AsyncCallback callback,
			Object asyncState)
		{
			return new InvokeAsyncResult(parameters, callback, asyncState);
		}

		/// <summary>
		/// Completes an asynchronous Invoke operation.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		internal static byte[] EndInvoke(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			InvokeAsyncResult invokeAsyncResult = (InvokeAsyncResult)asyncResult;
			return invokeAsyncResult.EndInvoke();
		}

		#endregion

		#region Public static properties

		/// <summary>
		///  Gets or sets the size of the pool of handles that are created for requests
		///  </summary>
		
		public static int ConcurrentRequests
		{
			get { return _poolSize; }
			set
			{
				// The size is fixed once the handle pool exists, so it must be set before the
				// first request.
				if (HandlePool.IsPoolCreated())
					throw new InvalidOperationException(DAStringResources.ERR_ReadOnlyPoolSize);
				// Valid sizes run from 1 to HandlePool.MaxClientPoolSize inclusive.
				if (value < 1 || value > HandlePool.MaxClientPoolSize)
					throw new ArgumentOutOfRangeException("value", string.Format(DAStringResources.ERR_PoolSizeOutOfRange, HandlePool.MaxClientPoolSize));
				_poolSize = value;
			}
		}

		/// <summary>
		/// Returns <c>InfiniteTimeout</c> (0) which may be used as a
		/// value for timeout properties.
		/// </summary>
        public static int InfiniteTimeout
        {
            get { return 0; }
        }

		/// <summary>
		/// Static property to get and set DataAccessorFactory
		/// </summary>
		public static DataAccessorFactory DataAccessorFactory
		{
			get 
			{ 
				if (_dataAccessorFactory == null) 
				{
					_dataAccessorFactory = new DataAccessorFactory();
				}
				return _dataAccessorFactory; 
			}
			// Once a factory exists it can never be replaced. The getter creates a default factory
			// on first read, and Init reads this property when any derived accessor is
			// constructed. So a custom factory must be assigned before the first derived instance
			// is built or the property is read, otherwise this throws.
			set 
			{ 
				if (_dataAccessorFactory != null)
				{
					throw new InvalidOperationException(DAStringResources.ERR_DataAccessorFactoryAlreadyRegistered);
				}
				_dataAccessorFactory = value; 
			}
		}
		#endregion

		#region Public constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uniqueIdentifier"></param>
		public DataAccessor(Guid uniqueIdentifier)
		{
			_key = new StateServerKey(uniqueIdentifier);
			Init(true, true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uniqueIdentifier"></param>
		/// <param name="lockWhenReading"></param>
		public DataAccessor(Guid uniqueIdentifier, bool lockWhenReading)
		{
			_key = new StateServerKey(uniqueIdentifier);
			Init(lockWhenReading, true);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// It populates the <see cref='SerializationInfo'/> with the data needed to serialize the current <see cref='DataAccessor'/>.
		/// </summary>
		/// <param name="info">Serialization instance to populate with data</param>
		/// <param name="context">Description of the source and destination of the serialized stream</param>
		public virtual void GetObjectData(
			SerializationInfo info, StreamingContext context)
		{
            // These names must match the ones read by the deserialization constructor.
            info.AddValue("key", _key, typeof(StateServerKey));
            info.AddValue("lockWhenReading", _lockWhenReading);
			info.AddValue("lockTicket", _lockTicket);
			info.AddValue("allowCaching", _allowCaching);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the key that is used to identify the object in the State Service.
		/// </summary>
		public StateServerKey Key
		{
            get { return _key; }
		}

		#endregion

		#region Public methods, section Create

		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The object is
		/// not locked on the server when it is created.
		/// The Create methods are used to instantiate and save a serialized object to the server.
		/// Create fails if the object already exists in the data store.  Thus
		/// concurrency errors are impossible if the program is only using Create once
		/// and Update thereafter.  
		/// </remarks>
		public virtual void Create(int timeoutMinutes, byte[] bytes, int offset, int count)
		{
			Create(timeoutMinutes, bytes, offset, count, false);
		}

		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example).
		/// Create fails if the object already exists in the data store.  Thus
		/// concurrency errors are impossible if the program is only using Create once
		/// and Update thereafter.  
		/// </remarks>
		public virtual void Create(int timeoutMinutes, byte[] bytes, int offset, int count, bool createLocked)
		{
			Create(new CreateInfo(timeoutMinutes), bytes, offset, count, createLocked);
		}

		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example).
		/// Create fails if the object already exists in the data store.  Thus
		/// concurrency errors are impossible if the program is only using Create once
		/// and Update thereafter.  
		/// </remarks>
		public virtual void Create(CreateInfo createInfo, byte[] bytes, int offset, int count, bool createLocked)
		{
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", DAStringResources.ERR_MustBeNonNegative);
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", DAStringResources.ERR_MustBeNonNegative);
			if (count > 0 && bytes == null)
				throw new ArgumentNullException("bytes");
			if (count > 0 && bytes.Length - offset < count)
				throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);
            if (createInfo == null)
				throw new ArgumentNullException("createInfo");

			OnCreating();

			int retval;
			uint resultFlags;
			int verNum = 0;

			SosslibPutHelper helper = new SosslibPutHelper(this, createInfo, bytes, offset, count);
			using(helper)
			{
				using(StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.PutObjExtOpt(h, this.Key.StorlibKey, 0, IntPtr.Zero, helper.ExtendedData, helper.GetCreateFlags(createLocked), helper.GetParams(), null, out resultFlags, ref verNum);
				}
			}

			if ( retval <= 0 )
				throw GetException("create", retval, this.Key.ToString());

			// With createLocked, the positive return value of the create call is the lock ticket.
			// Without it, the ticket is left as it was.
			if ( createLocked == true )
				this.LockTicket = retval;
			perfCounters.CountCreate(count);

			OnCreated();

        }

		/// <summary>
		/// Creates a session object on the server from the specified bytes and
		/// puts the cached object in the client cache for future reads.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="cachedObject"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <remarks>
		/// This method performs the same operation as the Create method that takes
		/// an application object as input.  The difference in motivation is that the
		/// bytes array is supplied separately rather than generated from the application 
		/// object.
		/// </remarks>
		///
		public virtual void Create(CreateInfo createInfo, object cachedObject, byte[] bytes, int offset, int count, bool createLocked)
		{
			// cachedObject is required even when caching is off. In that case it is then ignored
			// and the bytes-only Create runs.
			if (cachedObject == null)
				throw new ArgumentNullException("cachedObject");
			if (this.AllowCaching == false)
			{
				this.Create(createInfo, bytes, offset, count, createLocked);
				return;
			}

			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", DAStringResources.ERR_MustBeNonNegative);
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", DAStringResources.ERR_MustBeNonNegative);
			if (count > 0 && bytes == null)
				throw new ArgumentNullException("bytes");
			if (count > 0 && bytes.Length - offset < count)
				throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);
            if (createInfo == null)
				throw new ArgumentNullException("createInfo");

			OnCreating();

			int retval;
			uint resultFlags;
			int verNum = 0;

			SosslibPutHelper helper = new SosslibPutHelper(this, createInfo, bytes, offset, count);
			using(helper)
			{
				using(StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.PutObjExtOpt(h, this.Key.StorlibKey, 0, IntPtr.Zero, helper.ExtendedData, helper.GetCreateFlags(createLocked), helper.GetParams(), null, out resultFlags, ref verNum);
				}
			}

			if ( retval <= 0 )
				throw GetException("create", retval, this.Key.ToString());

			if ( createLocked == true )
				this.LockTicket = retval;
			
			// The server-assigned version from verNum is cached with the object, so a later read
			// can compare versions without a transfer.
			objectCache.Add(this.Key, cachedObject, (uint)verNum, (uint)count);
			perfCounters.CountCreate(count);

			OnCreated(); 
		}


		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The object is not
		/// locked on the server when it is created. 
		/// </remarks>
        public virtual IAsyncResult BeginCreate(
            int timeoutMinutes, 
            byte[] bytes, 
            int offset, 
            int count, 
            AsyncCallback callback,
            Object asyncState)
        {
            CreateInfo newCreateInfo = new CreateInfo();
            newCreateInfo.TimeoutMinutes = timeoutMinutes;
            return BeginCreate(newCreateInfo, bytes, offset, count, false, callback, asyncState);
        }


		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example). 
		/// </remarks>
        public virtual IAsyncResult BeginCreate(
            int timeoutMinutes, 
            byte[] bytes, 
            int offset, 
            int count, 
            bool createLocked, 
            AsyncCallback callback,
            Object asyncState)
        {
            CreateInfo newCreateInfo = new CreateInfo();
            newCreateInfo.TimeoutMinutes = timeoutMinutes;
            return BeginCreate(newCreateInfo, bytes, offset, count, createLocked, callback, asyncState);
        }


		/// <summary>
		/// Creates a session object on the server from the specified bytes.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example). 
		/// </remarks>
		public virtual IAsyncResult BeginCreate(
			CreateInfo createInfo, 
			byte[] bytes, 
			int offset, 
			int count, 
			bool createLocked,
			AsyncCallback callback,
			Object asyncState)
		{
			return new CreateAsyncResult(this
				, createInfo
				, bytes
				, offset
				, count
				, createLocked
				, callback
				, asyncState);
		}


		/// <summary>
		/// Creates a session object on the server from the specified bytes and
		/// puts the cached object in the client cache for future reads.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="cachedObject"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="createLocked"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		/// <remarks>
		/// This method performs the same operation as the Create method that takes
		/// an application object as input.  The difference in motivation is that the
		/// bytes array is supplied separately rather than generated from the application 
		/// object.
		/// </remarks>
		///
		public virtual IAsyncResult BeginCreate(
			CreateInfo createInfo, 
			object cachedObject, 
			byte[] bytes, 
			int offset, 
			int count, 
			bool createLocked,
			AsyncCallback callback,
			Object asyncState)
		{
			return new CreateWithCacheAsyncResult(this
				, createInfo
				, cachedObject
				, bytes
				, offset
				, count
				, createLocked
				, callback
				, asyncState);
		}

		/// <summary>
		/// Completes an asynchronous Create operation.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		public virtual void EndCreate(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			CreateAsyncResult createAsyncResult = (CreateAsyncResult)asyncResult;
			createAsyncResult.EndInvoke();
		}
		#endregion

		#region Public methods, section Create, base on application object

		/// <summary>
		/// Creates a session object from the specified object.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="obj"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The object is
		/// not locked on the server when it is created.
		/// Create fails if the object already exists in the data store.
		/// <p>
		/// This method obtains an array of bytes through Serialization of the object.
		/// </p></remarks>
		public virtual void Create(int timeoutMinutes, object obj)
		{
			Create(timeoutMinutes, obj, false);
		}

		/// <summary>
		/// Creates a session object on the server from the specified object.
		/// </summary>
		/// <param name="timeoutMinutes"></param>
		/// <param name="obj"></param>
		/// <param name="createLocked"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example).
		/// Create fails if the object already exists in the data store.
		/// <p>
		/// This method obtains an array of bytes through Serialization of the object.
		/// </p></remarks>
		public virtual void Create(int timeoutMinutes, object obj, bool createLocked)
		{
			Create(new CreateInfo(timeoutMinutes), obj, createLocked);
		}

		/// <summary>
		/// Creates a session object from the specified object.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="obj"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The object is
		/// not locked on the server when it is created.
		/// Create fails if the object already exists in the data store.
		/// <p>
		/// This method obtains an array of bytes through Serialization of the object.
		/// </p></remarks>
		public virtual void Create(CreateInfo createInfo, object obj)
		{
			Create(createInfo, obj, false);
		}

		/// <summary>
		/// Creates a session object from the specified object.
		/// </summary>
		/// <param name="createInfo"></param>
		/// <param name="obj"></param>
		/// <param name="createLocked"></param>
		/// <remarks>
		/// An application uses this method to Create serialized applications data. The caller has the
		/// option of creating the object with a read lock so no other application can see the object
		/// and modify it until after the caller releases the lock (by updating the object, for
		/// example).
		/// Create fails if the object already exists in the data store.
		/// <p>
		/// This method obtains an array of bytes through Serialization of the object.
		/// </p></remarks>
		public virtual void Create(CreateInfo createInfo, object obj, bool createLocked)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The buffer can be longer than the serialized data, so Length, not buf.Length, is the
			// count.
			MemoryStream serializedStream = new MemoryStream();
			this.Serialize(serializedStream, obj);
			byte[] buf = serializedStream.GetBuffer();
			Create(createInfo, obj, buf, 0, (int)serializedStream.Length, createLocked);
		}

		#endregion

		#region Public methods, section Read

		/// <summary>
		/// Reads the session object off the server.
		/// </summary>
		/// <remarks>
		/// An application uses this method to Read serialized applications data. 
		/// When <see cref="LockWhenReading"/> is true or the object is already locked,
		/// the object is read and locked; otherwise it is only read.
		/// </remarks>
		public virtual byte[] Read() 
		{
			return Read(true);
		}

		/// <summary>
		/// Reads the session object off the server, throws an exception if the object doesn't exist.
		/// </summary>
		/// <param name="objectMustExist"></param>
		/// <remarks>
		/// An application uses this method to Read serialized applications data. 
		/// When <see cref="LockWhenReading"/> is true or the object is already locked,
		/// the object is read and locked; otherwise it is only read.
		/// If the object does not exist and <paramref name="objectMustExist"/> is false,
		/// null is returned.
		/// </remarks>
		public virtual byte[] Read(bool objectMustExist)
		{
			uint bytesToRead = 0;
			int status = UNUSED_SOSSLIB_ERRCODE;
			int readStatus = UNUSED_SOSSLIB_ERRCODE;
			using(StateServerHandle h = new StateServerHandle())
			{
				OnReading();
			    try
			    {
                    if (this.LockWhenReading || IsLocked)
                    {
                        // The current ticket is passed so that a lock this instance already holds
                        // is reused. A positive status is the lock ticket and replaces it. This
                        // goes through the setter, so a same-value ticket raises OnLockRefreshed.
                        status = Sosslib.ReadAndLockObj(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero, ref bytesToRead);
                        if (status > 0)
                            this.LockTicket = status;
                    }
                    else
                    {
                        status = Sosslib.ReadObj(h, this.Key.StorlibKey, IntPtr.Zero, ref bytesToRead);
                    }

					// For a zero-length object, the read raises OnRead and returns an empty array
					// without a second native call.
					if (status > 0)
					{
						perfCounters.CountRead((int)bytesToRead);
						if (bytesToRead == 0)
						{
							byte[] zeroBuffer = new byte[0];
							OnRead();
							return zeroBuffer;
						}

						byte[] retBlob = new byte[bytesToRead];
						readStatus = Sosslib.GetReadData(h, retBlob, bytesToRead);
						if (readStatus == StateServerException.SC_RETURN_TRUE)
						{
							OnRead();
							return retBlob;
						}
					}
			    }
                catch (Exception)
                {
					// The first call succeeded but GetReadData never returned. The pending read
					// data is flushed from the handle before it is disposed and the exception
					// rethrown.
					if (status > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE)
					{
						Sosslib.FlushReadData(h);
					}
                    throw;
                }
				// Once the first call succeeded, any failure came from GetReadData, so its code is
				// the one reported. A readStatus still at the sentinel cannot reach here, because
				// that path either returned or threw.
				if (status > 0)
					status = readStatus;
				if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
				{
					this.LockTicket = 0;
					if (!objectMustExist)
						return null;
				} else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
				{
					this.LockTicket = 0;
				}
				throw GetException("read", status, this.Key.ToString());
			}
		}

		/// <summary>
		/// Reads the session object off the server. With additional options.
		/// </summary>
		/// <remarks>
		/// <para>
		/// An application uses this method to Read serialized applications data.
		/// When <see cref="LockWhenReading"/> is true, the object is already locked or
		/// <see cref="ReadOptions.LockObject"/> is specified, the object is read and locked.
		/// </para><para>
		/// Options modify the characteristics of read. For example, the user can specify that
		/// the object is to be locked for the duration	of the read.
		/// 
		/// When options specify ReturnCachedObjectIfValid and an object was cached for this key
		/// before, the cached version is sent to the server. If the object has not changed,
		/// the server does not transfer the entire object and the cached object is returned.
		/// </para>
		/// </remarks>
		public virtual ReadResult Read(ReadOptions options)
		{
			OnReading();

			int clientObjectVersion = 0;
			int versionIsValid = 0;
			CacheEntry ce = null;
			if ((options & ReadOptions.ReturnCachedObjectIfValid) != 0)
				ce = objectCache[this.Key];
			if (ce != null)
			{
				// We have a cached copy that we can use to send the version
				// along with the network request so that the state server
				// doesn't waste resources transferring
				// the full object if it hasn't changed.
				clientObjectVersion = (int)ce.ObjectVersion;
				versionIsValid = 1;
			}
			// The version is passed by ref. It goes out as the cached version and comes back as
			// the server's current version. clientObjectVersion keeps the original so the two can
			// be compared after the call.
			int correlatedObjectVersion = clientObjectVersion;

			uint bytesToRead = 0;
			uint readFlags = 0;
			uint readObjResultFlags = 0;
			int status = UNUSED_SOSSLIB_ERRCODE;
			int readStatus = UNUSED_SOSSLIB_ERRCODE;
			using(StateServerHandle h = new StateServerHandle())
			{
			    try
			    {
				    // The lock bit is sent when requested, when LockWhenReading is set, or when a
				    // lock is already held. Passing the current ticket lets a held lock be reused.
				    if ((options & ReadOptions.LockObject) != 0 || this.LockWhenReading || IsLocked)
					    readFlags |= 1u;  // acquire lock
					if ((options & ReadOptions.ForceReadThrough) != 0)
						readFlags |= 32u; // force read-through
					if ((options & ReadOptions.ReadThroughPoll) != 0)
						readFlags |= 2u;  // poll read-through
					if ((options & ReadOptions.ReadFromRemoteStoreOnly) != 0) 
						readFlags |= 16u; // remote store only

		           status = Sosslib.ReadObjExtOpt(
						       h,
						       this.Key.StorlibKey,
						       this.LockTicket, 
						       IntPtr.Zero,
                                     ref bytesToRead,
						       versionIsValid,
						       ref correlatedObjectVersion, 
						       readFlags, 
						       ref readObjResultFlags
					);

					// A positive status becomes the lock ticket only when the lock bit was
					// requested. A plain read leaves the ticket untouched.
					if (status > 0 && (readFlags & 1u) != 0)
						this.LockTicket = status;

					bool wasStale = false;
					if ((readObjResultFlags & 1u) != 0)
					{
						wasStale = true;
					}

					if (status > 0)
					{
						perfCounters.CountRead((int)bytesToRead);
						if (bytesToRead == 0)
						{
							// Ok so we have a cached copy, check whether it's valid and store the result 
							// If cached copy is not valid, then just create a new empty cache object
							// (empty objects cannot be saved so you have to update it later anyway)
							if (versionIsValid != 0 &&
								correlatedObjectVersion == clientObjectVersion)
							{
								// ce is non-null here, because versionIsValid is set to 1 only
								// when a cache entry was found. Example: cached version 7 and
								// server answers 7 with zero bytes, so the cached object is
								// returned. Server answers 8 with zero bytes, so an empty array is
								// returned.
								ReadResult zeroReadResult = new ReadResult(StateServerResult.Success, ce.CachedObject, correlatedObjectVersion, (int)ce.ObjectSize, wasStale);
								OnRead();
								return zeroReadResult;
							}
							else
							{
								ReadResult emptyReadResult = new ReadResult(StateServerResult.Success, new byte[0], correlatedObjectVersion, wasStale);
								OnRead();
								return emptyReadResult;
							}
						}

						byte[] retBlob = new byte[bytesToRead];
						readStatus = Sosslib.GetReadData(h, retBlob, bytesToRead);
						if (readStatus == StateServerException.SC_RETURN_TRUE)
						{
							ReadResult readResult = new ReadResult(StateServerResult.Success, retBlob, correlatedObjectVersion, wasStale);
							OnRead();
							return readResult;
						}
					}
			    }
                catch (Exception)
                {
					if (status > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE)
					{
						Sosslib.FlushReadData(h);
					}
                    throw;
                }
				if (status > 0)
					status = readStatus;
				if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
				{
					this.LockTicket = 0;
					// The cache entry is dropped only when one was used for this read. A read
					// without ReturnCachedObjectIfValid leaves any cached copy alone.
					if (versionIsValid != 0)
						objectCache.Remove(this.Key);
					if ((options & ReadOptions.ObjectMayNotExist) != 0)
					{
						return new ReadResult(StateServerResult.ObjectNotFound);
					}
				} else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
				{
					this.LockTicket = 0;
					if ((options & ReadOptions.ObjectMayBeLocked) != 0)
					{
						return new ReadResult(StateServerResult.ObjectAlreadyLocked);
					}
				}
				throw GetException("read", status, this.Key.ToString());
			}
		}

		/// <summary>
		/// Begins an asynchronous Read operation.
		/// </summary>
		/// <param name="options"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns>An <c>IAsyncResult</c> for the <c>Read</c> operation.</returns>
		public virtual IAsyncResult BeginRead(
			ReadOptions options,
			AsyncCallback callback,
			Object asyncState)
		{
			return new ReadAsyncResult(this, options, callback, asyncState);
		}

		/// <summary>
		/// Completes an asynchronous Read operation.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		public virtual ReadResult EndRead(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			ReadAsyncResult readAsyncResult = (ReadAsyncResult)asyncResult;
			return readAsyncResult.EndInvoke();
		}
		#endregion

		#region Public methods, section Read, based on custom objects

		/// <summary>
		/// Reads the session object off the server.
		/// </summary>
		/// <param name="objectMustExist"></param>
		/// <returns></returns>
		public virtual object ReadObject(bool objectMustExist)
		{
			ReadOptions options = ReadOptions.ReturnCachedObjectIfValid;
			if (objectMustExist == false)
				options |= ReadOptions.ObjectMayNotExist;
			ReadResult readResult = Read(options);
			if(readResult.Status == StateServerResult.Success)
			{
				if(readResult.IsCachedObjectValid)
				{
					return readResult.CachedObject;
				}

				byte[] buffer = readResult.Bytes;
				if(buffer == null)
				{
					return null;
				}
				
				object obj  = this.Deserialize(new MemoryStream(buffer));

				// Here caching follows AllowCaching. The ReadObject overload taking options caches
				// only when ReturnCachedObjectIfValid was requested.
				if (this.AllowCaching)
				{
					objectCache.Add(this.Key, obj, (uint)readResult.ObjectVersion, (uint)buffer.Length);
				}

				return obj;

			}
			else if (readResult.Status == StateServerResult.ObjectNotFound)
			{
				return null;
			}

			throw new InvalidOperationException(DAStringResources.ERR_UnexpectedReadStatus);
		}

		/// <summary>
		/// Reads the session object off the server, throws an exception if the object doesn't exist.
		/// </summary>
		/// <returns></returns>
		public virtual object ReadObject()
		{
			return ReadObject(true);
		}	
		
		/// <summary>
		/// Reads the session object off the server and checks the cache before reading.
		/// </summary>
		/// <param name="options"></param>
		/// <param name="versionToMatch"></param>
		/// <param name="readResult"></param>
		/// <returns></returns>
		internal object ReadObject(ReadOptions options, int versionToMatch, out ReadResult readResult)
		{		
			CacheEntry ce = null;
			// The server is skipped entirely only for non-locking reads whose cached version
			// equals versionToMatch. A locking read always goes to the server, because only the
			// server can grant the lock.
			if ((options & ReadOptions.ReturnCachedObjectIfValid) != 0 &&
				(options & ReadOptions.LockObject) == 0)
			{
				ce = objectCache[Key];
				if (ce != null &&
					versionToMatch == (int)ce.ObjectVersion)
				{
				    readResult = new ReadResult(StateServerResult.Success, ce.CachedObject, versionToMatch, (int)ce.ObjectSize, false);
					return ce.CachedObject;
				}
			}
			return ReadObject(options, out readResult);
		}

		/// <summary>
		/// Reads the session object off the server.
		/// </summary>
		/// <param name="readOptions"></param>
		/// <param name="readResult"></param>
		/// <returns></returns>
		public virtual object ReadObject(ReadOptions readOptions, out ReadResult readResult)
		{
			readResult = Read(readOptions);
			if (readResult.Status == StateServerResult.Success)
			{
				if (readResult.IsCachedObjectValid)
				{ 
					return readResult.CachedObject;
				}

				byte[] buffer = readResult.Bytes;
				if(buffer == null)
				{
					return null;
				}
				object obj  = this.Deserialize(new MemoryStream(buffer));
				// Caching here follows the read option, not AllowCaching. A caller asking for
				// cached objects gets the fresh object stored for the next read.
				if ((readOptions & ReadOptions.ReturnCachedObjectIfValid) != 0)
				{
					objectCache.Add(this.Key, obj, (uint)readResult.ObjectVersion, (uint)buffer.Length);
				}
				return obj;
			}
			else if (readResult.Status == StateServerResult.ObjectNotFound)
			{
				return null;
			}
			else if (readResult.Status == StateServerResult.ObjectAlreadyLocked)
			{
				return null;
			}
			throw new InvalidOperationException(DAStringResources.ERR_UnexpectedReadStatus);
		}

		#endregion

		#region Public methods, section Update

		/// <summary>
		/// Updates a serialized object.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The object is
		/// unlocked on the server after the update.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual void Update(byte[] bytes, int offset, int count)
		{
			Update(bytes, offset, count, true);
		}

		/// <summary>
		/// Updates a session object from the specified bytes.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="unlock"></param>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The caller
		/// can either upadte and unlock or update and keep the object locked.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual void Update(byte[] bytes, int offset, int count, bool unlock)
		{
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", DAStringResources.ERR_MustBeNonNegative);
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", DAStringResources.ERR_MustBeNonNegative);
			if (count > 0 && bytes == null)
				throw new ArgumentNullException("bytes");
			if (count > 0 && bytes.Length - offset < count)
				throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);

			OnUpdating();

			int retval;
			uint resultFlags;
			int verNum;
			// Bit 2 is always sent, bit 8 only while a lock is held, and bit 16 only when a held
			// lock should be released. Unlock on an unlocked object therefore sends no release
			// bit.
			uint transferFlags = 2u;
			if (this.IsLocked)
				transferFlags |= 8u;
			if (this.IsLocked && unlock)
				transferFlags |= 16u;
			using(StateServerHandle h = new StateServerHandle())
			{
				retval = Sosslib.PutObjExtOpt(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero, bytes, (uint)offset, (uint)count, transferFlags, null, null, out resultFlags, out verNum);
			}

			// Both "locked by another client" and "not found" mean this instance no longer holds a
			// lock. The ticket is cleared before the exception is thrown.
			if (retval == (int)StatusCodes.OBJ_LOCKED)
				this.LockTicket = 0;
			if (retval == (int)StatusCodes.OBJ_NOT_FOUND)
				this.LockTicket = 0;
			if ( retval != StateServerException.SC_RETURN_TRUE )
				throw GetException("update", retval, this.Key.ToString());
			// After a successful update, unlock drops the ticket. Otherwise, when still locked,
			// the same ticket is assigned back on purpose, which makes the setter raise
			// OnLockRefreshed rather than change any state.
			if (unlock) 
				this.LockTicket = 0; 
			else if (this.IsLocked == true)
				this.LockTicket = _lockTicket;

			perfCounters.CountUpdate(count);

			OnUpdated();
		}
 
		/// <summary>
		/// Updates a session object from the specified bytes and
		/// puts the cached object in the client cache for future reads.
		/// </summary>
		/// <param name="cachedObject"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="unlock"></param>
		/// <remarks>
		/// This method performs the same operation as the Update method that takes
		/// an application object as input.  The difference in motivation is that the
		/// bytes array is supplied separately rather than generated from the application 
		/// object.
		/// </remarks>
		public virtual void Update(object cachedObject, byte[] bytes, int offset, int count, bool unlock)
		{
			if (cachedObject == null)
				throw new ArgumentNullException("cachedObject");
			if (this.AllowCaching == false)
			{
				this.Update(bytes, offset, count, unlock);
				return;
			}

			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", DAStringResources.ERR_MustBeNonNegative);
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", DAStringResources.ERR_MustBeNonNegative);
			if (count > 0 && bytes == null)
				throw new ArgumentNullException("bytes");
			if (count > 0 && bytes.Length - offset < count)
				throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);

			OnUpdating();

			int retval;
			uint resultFlags;
			int verNum;
			uint transferFlags = 2u;
			if (this.IsLocked)
				transferFlags |= 8u;
			if (this.IsLocked && unlock)
				transferFlags |= 16u;
			using(StateServerHandle h = new StateServerHandle())
			{
				retval = Sosslib.PutObjExtOpt(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero, bytes, (uint)offset, (uint)count, transferFlags, null, null, out resultFlags, out verNum);
			}

			if (retval == (int)StatusCodes.OBJ_LOCKED)
				this.LockTicket = 0;
			if (retval == (int)StatusCodes.OBJ_NOT_FOUND)
				this.LockTicket = 0;
			if ( retval != StateServerException.SC_RETURN_TRUE )
				throw GetException("update", retval, this.Key.ToString());
			// Same ticket handling as the bytes-only Update. Unlock clears the ticket, and keeping
			// the lock reassigns the same ticket so that OnLockRefreshed fires.
			if (unlock) 
				this.LockTicket = 0; 
			else if (this.IsLocked == true)
				this.LockTicket = _lockTicket;

			objectCache.Add(this.Key, cachedObject, (uint)verNum, (uint)count);

			perfCounters.CountUpdate(count);

			OnUpdated();
		}

		/// <summary>
		/// Updates the Client Cache with the given object
		/// </summary>
		/// <param name="readResult"></param>
		/// <param name="cachedObject"></param>
		/// <remarks>
		/// This provides a convenient way to wrap up the update process when the caller 
		/// is doing manual reads and updates
		/// </remarks>
		public virtual void UpdateCache(ReadResult readResult, object cachedObject)
		{
			if (this.AllowCaching == true)
			{
				objectCache.Add(this.Key, cachedObject, (uint)readResult.ObjectVersion, (uint)readResult.Bytes.Length);
			}
		}

		/// <summary>
		/// Begins an asynchronous update operation.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns>An <c>IAsyncResult</c> for the <c>Update</c> operation.</returns>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The object is
		/// unlocked on the server after the update.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual IAsyncResult BeginUpdate(
			byte[] bytes, 
			int offset, 
			int count, 
			AsyncCallback callback,
			Object asyncState)
		{
			return BeginUpdate(bytes, offset, count, true, callback, asyncState);
		}

		/// <summary>
		/// Begins an asynchronous update operation.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="unlock"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns>An <c>IAsyncResult</c> for the <c>Update</c> operation.</returns>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The caller
		/// can either upadte and unlock or update and keep the object locked.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual IAsyncResult BeginUpdate(
			byte[] bytes, 
			int offset, 
			int count, 
			bool unlock, 
			AsyncCallback callback,
			Object asyncState)
		{
			return new UpdateAsyncResult(this, bytes, offset, count, unlock, callback, asyncState);
		}

		/// <summary>
		/// Begins an asynchronous Update operation.
		/// </summary>
		/// <param name="cachedObject"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="unlock"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns>An <c>IAsyncResult</c> for the <c>Update</c> operation.</returns>
		public virtual IAsyncResult BeginUpdate(
			object cachedObject, 
			byte[] bytes, 
			int offset, 
			int count, 
			bool unlock, 
			AsyncCallback callback,
			Object asyncState)
		{
			return new UpdateWithCacheAsyncResult(this
				, cachedObject
				, bytes
				, offset
				, count
				, unlock
				, callback
				, asyncState);
		}

		/// <summary>
		/// Completes an asynchronous Update operation.
		/// </summary>
		/// <param name="asyncResult"></param>
		public virtual void EndUpdate(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			UpdateAsyncResult updateAsyncResult = (UpdateAsyncResult)asyncResult;
			updateAsyncResult.EndInvoke();
		}
		#endregion

		#region Public methods, section Update, based on application object

	    /// <summary>
		/// Updates a session object from the specified object.
		/// </summary>
		/// <param name="obj"></param>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The object
		/// is unlocked after the update.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual void Update(object obj)
		{
			Update(obj, true);
		}

		/// <summary>
		/// Updates a session object from the specified object.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="unlockAfterUpdate"></param>
		/// <remarks>
		/// An application uses this method to Update serialized applications data. The caller
		/// can either upadte and unlock or update and keep the object locked.
		/// 
		/// An application may also use the method when it needs to re-store changed
		/// application data or refresh the expiration time maintained by the server. 
		/// </remarks>		
		public virtual void Update(object obj, bool unlockAfterUpdate)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			MemoryStream serializedStream = new MemoryStream();
			this.Serialize(serializedStream, obj);
			// Only the first Length bytes of the returned buffer hold serialized data.
			byte[] buf = serializedStream.GetBuffer();
			this.Update(obj, buf, 0, (int)serializedStream.Length, unlockAfterUpdate);
		}

		#endregion

		#region Public methods - Put

		public PutResult Put(CreateInfo createInfo, object obj, ObjectMetadata metadata)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			MemoryStream serializedStream = new MemoryStream();
			this.Serialize(serializedStream, obj);
			byte[] buf = serializedStream.GetBuffer();

			PutParams p = new PutParams();
			p.CreateInfo = createInfo;
			p.ObjectMetadata = metadata;

			// Length, not buf.Length, bounds the data, because GetBuffer can return spare
			// capacity.
			return Put(p, obj, buf, 0, (int)serializedStream.Length);
		}

		/// <summary>
		/// Puts the data. Creates the object if it does not exist.
		/// </summary>
		/// <param name="createInfo">Information that is set on the object when it's created</param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="metadata"></param>
		/// <returns></returns>
		public PutResult Put(CreateInfo createInfo, byte[] bytes, int offset, int count, ObjectMetadata metadata)
		{
			PutParams p = new PutParams();
			p.CreateInfo = createInfo;
			p.ObjectMetadata = metadata;
			return Put(p, null, bytes, offset, count);
		}

		public PutResult Put(CreateInfo createInfo, object cachedObject, byte[] bytes, int offset, int count, ObjectMetadata metadata )
		{
			if (cachedObject == null)
				throw new ArgumentNullException("cachedObject");
			
			PutParams p = new PutParams();
			p.CreateInfo = createInfo;
			p.ObjectMetadata = metadata;

			return Put(p, cachedObject, bytes, offset, count);
		}

		/// <summary>
		/// Puts the data. Creates the object if it does not exist.
		/// </summary>
		/// <remarks>
		/// The object is modified and versioned atomically.
		/// </remarks>
		/// <param name="putParams"></param>
		/// <param name="bytes"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public virtual PutResult Put(PutParams putParams, object obj, byte[] bytes, int offset, int count)
		{
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", DAStringResources.ERR_MustBeNonNegative);
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", DAStringResources.ERR_MustBeNonNegative);
			if (count > 0 && bytes == null)
				throw new ArgumentNullException("bytes");
			if (count > 0 && bytes.Length - offset < count)
				throw new ArgumentException(DAStringResources.ERR_OffsetCountArrayBoundsMismatch);
			// CreateInfo may be left null only when ObjectMustExist guarantees no create can
			// happen.
			if (SysUtil.BitIsClear(putParams.PutOptions, PutOptions.ObjectMustExist) && putParams.CreateInfo == null)
				throw new ArgumentException( DAStringResources.ERR_CreateInfoMustBeSpecified, "putParams");

			OnPutting();

			// objectVersion is sent as the expected version and returns the new one. It is written
			// back into putParams after success.
			int objectVersion = putParams.ObjectVersion;
			int retval;
			uint resultFlags;
			uint putFlags;

			using (SosslibPutHelper helper = new SosslibPutHelper(this, putParams, bytes, offset, count))
			{
				putFlags = helper.GetPutFlags(putParams.PutOptions);
				using (StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.PutObjExtOpt(
						h
						, this.Key.StorlibKey
						, this.LockTicket
						, IntPtr.Zero
						, helper.ExtendedData
						, putFlags
						, helper.GetParams()
						, helper.GetMetadata()
						, out resultFlags
						, ref objectVersion
					);
				}
			}

			// On success the put flags decide the lock state. Bit 16 clears the ticket. Bit 4
			// takes retval as the new ticket. Bit 8 reassigns the current ticket, which only
			// raises OnLockRefreshed. Update sets 16u only when locked and unlocking, matching the
			// clear here.
			if (retval <= 0)
			{
				if (retval == (int)StatusCodes.OBJ_LOCKED ||
					retval == (int)StatusCodes.OBJ_NOT_FOUND)
					this.LockTicket = 0;
				throw GetException( "put", retval, this.Key.ToString() );
			}

			// check whether the flags indicate that the lock was released
			if ( SysUtil.BitIsSet(putFlags, 16u))
				this.LockTicket = 0;
			else if (SysUtil.BitIsSet(putFlags, 4u)) 
				this.LockTicket = retval;
			else if (SysUtil.BitIsSet(putFlags, 8u)) 
				this.LockTicket = _lockTicket;

			// Cache the deserialized copy of the object in the local ClientCache
			if (obj != null && this.AllowCaching == true)
				objectCache.Add(this.Key, obj, (uint)objectVersion, (uint)count);

			putParams.ObjectVersion = objectVersion;
			OnPutComplete();

#pragma warning disable CS0618 // Type or member is obsolete
            if ((resultFlags & 1u) != 0)
			{
				perfCounters.CountCreate(count);
				return PutResult.ObjectCreated;
			}
			else
			{
				perfCounters.CountUpdate(count);
				return PutResult.ObjectUpdated;
			}
#pragma warning restore CS0618 // Type or member is obsolete
		}

		public PutResult Put(PutParams putParams, object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			MemoryStream serializedStream = new MemoryStream();
			this.Serialize(serializedStream, obj);
			byte[] buf = serializedStream.GetBuffer();

			return Put(putParams, obj, buf, 0, (int)serializedStream.Length);
		}

		#endregion

		#region Public methods, section Delete

		/// <summary>
		/// Deletes the session object off the server.
		/// </summary>
		public virtual void Delete()
		{
			// Version 0 is passed only as a placeholder, because DeleteIfSameVersion is not set.
			this.Delete( DeleteOptions.None, 0);
		}

		public virtual DeleteResult Delete(DeleteOptions options)
		{
			// Without a version argument the version check cannot be honoured, so the flag is
			// rejected here.
			if ((options & DeleteOptions.DeleteIfSameVersion) != 0)
				throw new ArgumentException("DeleteOptions.DeleteIfSameVersion can only be used if a version is also supplied.");
			return Delete(options, 0);
		}

		/// <summary>
		/// Deletes the session object off the server.
		/// </summary>
		/// <returns>The object deletion result</returns>
		/// <remarks>
		/// When locking the object, the lock is dropped.
		/// If the object doesn't exist and <see cref="DeleteOptions.ObjectMayNotExist"/> is not
		/// specified, a StateServerException is thrown. 
		/// </remarks>
		/// <seealso cref='StateServerException'/>
		/// <seealso cref="Delete()"/>
		/// <seealso cref="DeleteOptions"/>
		public virtual DeleteResult Delete(DeleteOptions options, int version)
		{
			// An optimistic version check cannot be combined with a pessimistic lock already held.
			if (IsLocked && (options & DeleteOptions.DeleteIfSameVersion) != 0)
				throw new ArgumentException("The object is already locked with a pessimistic lock. The optimistic DeleteOptions.DeleteIfSameVersion flag cannot be used.");

			OnDeleting();
			int retval;
			// Locked objects are removed with the ticket. Version-checked deletes pass flag 2 and
			// the version, the same flag DeleteAsync uses. All others are removed unconditionally.
			if (IsLocked)
			{
				using (StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.RemoveLockedObj(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero);
				}
			}
			else if ((options & DeleteOptions.DeleteIfSameVersion) != 0)
			{
				using (StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.RemoveObjExt(h, this.Key.StorlibKey, 2u, version, IntPtr.Zero);
				}
			}
			else
			{
				using (StateServerHandle h = new StateServerHandle())
				{
					retval = Sosslib.RemoveObj(h, this.Key.StorlibKey, IntPtr.Zero);
				}
			}

			// A successful delete clears the lock state and drops the cached copy, so no stale
			// object is served later.
			if (retval == StateServerException.SC_RETURN_TRUE)
			{
					this.LockTicket = 0;
					objectCache.Remove(Key);
					perfCounters.CountDelete();
					OnDeleted();
					return DeleteResult.Success;
			}
			else if (retval == (int)StatusCodes.OBJ_NOT_FOUND)
			{
				// "Not found" leaves the ticket untouched. It is either returned or thrown,
				// depending on ObjectMayNotExist.
				if ((options & DeleteOptions.ObjectMayNotExist) != 0)
					return DeleteResult.ObjectNotFound;
				else
					throw GetException("delete", retval, this.Key.ToString());
			}
			else
			{
				throw GetException("delete", retval, this.Key.ToString());
			}
		}

		/// <summary>
		/// Begins an asynchronous delete operation.
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public virtual IAsyncResult BeginDelete(
			AsyncCallback callback,
			Object asyncState)
		{
			return new DeleteAsyncResult(this, callback, asyncState);
		}

		/// <summary>
		/// Completes an asynchronous Delete operation.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		public virtual void EndDelete(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			DeleteAsyncResult deleteAsyncResult = (DeleteAsyncResult)asyncResult;
			deleteAsyncResult.EndInvoke();
		}

		#endregion

		#region Public methods, section Query

		/// <summary>
		/// Performs a query for the specified indexes in the specified application namespace
		/// </summary>
		/// <param name="appName">Application name used to determine which namespace to query</param>
		/// <param name="indexCollection">Collection of indices used for the query</param>
		/// <remarks>
		/// Application uses indexes to query the objects
		/// collection. An index specifies the index key name and an index operator
		/// to use during the query.  Caller can combine multiple indexes using
		/// <c>IndexCollection</c> class .  The <see cref='IndexCollection'/> uses index
		/// conjunction operators to calculate the result of the query. Query
		/// definition is incrementally refined using regular and conjunction
		/// index operators.  
		/// </remarks>
		public static QueryResult Query(string appName, IndexCollection indexCollection)
			=> ApplicationNamespace.GetNamespaceFor(appName, false).Query(indexCollection);

		/// <summary>
		/// Performs a query for the specified indexes in the default application namespace
		/// </summary>
		/// <param name="indexCollection">Collection of indices used for the query</param>
		/// <remarks>
		/// Application uses indexes to query the objects
		/// collection. An index specifies the index key name and an index operator
		/// to use during the query.  Caller can combine multiple indexes using
		/// <c>IndexCollection</c> class .  The <see cref='IndexCollection'/> uses index
		/// conjunction operators to calculate the result of the query. Query
		/// definition is incrementally refined using regular and conjunction
		/// index operators.  
		/// </remarks>
		public static QueryResult Query(IndexCollection indexCollection)
			=> ApplicationNamespace.DefaultNamespace.Query(indexCollection);

		/// <summary>
		/// Performs a query for the specified indexes in the specified application namespace
		/// </summary>
		/// <param name="appId">Application id used to determine which namespace to query</param>
		/// <param name="indexCollection">Collection of indices used for the query</param>
		/// <remarks>
		/// Application uses indexes to query the objects
		/// collection. An index specifies the index key name and an index operator
		/// to use during the query.  Caller can combine multiple indexes using
		/// <c>IndexCollection</c> class .  The <see cref='IndexCollection'/> uses index
		/// conjunction operators to calculate the result of the query. Query
		/// definition is incrementally refined using regular and conjunction
		/// index operators.  
		/// </remarks>
		public static QueryResult Query(uint appId, IndexCollection indexCollection)
			=> ApplicationNamespace.GetNamespaceFor(appId).Query(indexCollection);

        /// <summary>
		/// Query across all objects in the session for the specified indexes
		/// </summary>
		/// <param name="indexCollection">Collection of indices used for the query</param>
		/// <remarks>
		/// This API supports queries which span different namespaces.  It is a global
		/// query across all objects in the session
		/// </remarks>
        public static QueryResult QueryAllObjects(IndexCollection indexCollection)
            => ApplicationNamespace.GlobalNamespace.Query(indexCollection);

		#endregion

		#region Public methods, section MetaData

		/// <summary>
		/// Reads the metadata for the current object.
		/// </summary>
		/// <param name="options">Additional options to modify the read behaviour</param>
		/// <remarks>
		/// <para>
		/// The Metadata method allows reading of the metadata for specified objects. The main
		/// purpose for the metadata reas it to get the version number of the object for further
		/// optimistic writes. Another reason to read the metadata is to verify that the object
		/// still exists and has a requred timeout.
		/// </para><para>
		/// Options modify the characteristics of read. For example, the user can specify that
		/// the object is to be locked for the duration	of the read.
		/// </para>
		/// </remarks>
		/// <seealso cref='DataAccessor.Read(ReadOptions)'/>
		/// <seealso cref="ObjectMetadata"/>
		public virtual ReadMetadataResult ReadMetadata(ReadOptions options)
		{
			uint metadataSize = 0;
			uint flags = 0;
			uint readObjResultFlags = 0;
			int status = UNUSED_SOSSLIB_ERRCODE;
			int readStatus = UNUSED_SOSSLIB_ERRCODE;
			using(StateServerHandle h = new StateServerHandle())
			{
			    try
			    {
					// The same lock rule as Read(ReadOptions). The metadata read takes or reuses a
					// lock when any of the three conditions holds.
					if ((options & ReadOptions.LockObject) != 0 || this.LockWhenReading || IsLocked)
						flags |= 1u;  // acquire lock
					if ((options & ReadOptions.ReadFromRemoteStoreOnly) != 0) 
						flags |= 16u; // remote store only

					status = Sosslib.ReadMetadataExt(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero, ref metadataSize, flags, ref readObjResultFlags);
					// The ticket is updated only when the lock bit was sent.
					if (status > 0 && (flags & 1u) != 0)
						this.LockTicket = status;

					bool isStale = false;
					if ((readObjResultFlags & 1u) != 0)
					{
						isStale = true;
					}

					if (status > 0)
					{
						perfCounters.CountRead((int)metadataSize);
						if (metadataSize == 0)
						{
							return new ReadMetadataResult(StateServerResult.Success, null, isStale);
						}

						byte[] retBlob = new byte[metadataSize];
						readStatus = Sosslib.GetReadData(h, retBlob, metadataSize);
						if (readStatus == StateServerException.SC_RETURN_TRUE)
						{
							return new ReadMetadataResult(StateServerResult.Success, retBlob, isStale);
						}
					}
			    }
                catch (Exception)
                {
					if (status > 0 && readStatus == UNUSED_SOSSLIB_ERRCODE)
					{
						Sosslib.FlushReadData(h);
					}
                    throw;
                }
				if (status > 0)
					status = readStatus;
				if (status == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
				{
					this.LockTicket = 0;
					if ((options & ReadOptions.ObjectMayNotExist) != 0)
					{
						return new ReadMetadataResult(StateServerResult.ObjectNotFound);
					}
				} else if (status == (int)StatusCodes.OBJ_LOCKED) // object locked
				{
					this.LockTicket = 0;
					if ((options & ReadOptions.ObjectMayBeLocked) != 0)
					{
						return new ReadMetadataResult(StateServerResult.ObjectAlreadyLocked);
					}
				}
				throw GetException("read metadata", status, this.Key.ToString());
			}
		}

		/// <summary>
		/// Changes the metadata for the current object.
		/// </summary>
		/// <param name="metadata">Metadata to set on the object</param>
		/// <param name="unlock"></param>
		/// <remarks>
		/// <para>
		/// An application can use this method to extend the time that the server will maintain the
		/// object or to update any of the other metadata associated with the object. 
		/// </para>
		/// <para>
		/// Besides lengthening the life of an object, an application may need to lengthen the life
		/// of an object for a different reason, such as to gain ownership of the object by
		/// refreshing the ObjectMetadata. This is done by creating a new ObjectMetadata
		/// containing the new number of minutes until the object will be automatically discarded,
		/// and specifying the lockTicket.  Once ownership of the object is established, the
		/// object is updated as usual. 
		/// </para>
		/// </remarks>				
		public virtual void UpdateMetadata(ObjectMetadata metadata, bool unlock)
		{
			if (metadata == null) 
				throw new ArgumentNullException("metadata");

			SydavanObjMetadata ssm = new SydavanObjMetadata();
			metadata.CopyTo(ssm);

			int retval;
			using(StateServerHandle h = new StateServerHandle())
			{
				retval = Sosslib.UpdateMetadata(h, this.Key.StorlibKey, this.LockTicket, unlock, IntPtr.Zero, ssm);
			}

			// "Locked by another client" means this instance does not hold the lock, so the ticket
			// is cleared before throwing.
			if (retval == (int)StatusCodes.OBJ_LOCKED)
				this.LockTicket = 0;
			if ( retval != StateServerException.SC_RETURN_TRUE )
				throw GetException("update metadata", retval, this.Key.ToString() );
			// The ticket is cleared only on success with unlock. A failed call throws before
			// reaching here.
			if (unlock) 
				this.LockTicket = 0;

			perfCounters.CountUpdate(SydavanObjMetadata.NativeSize);
		}

		/// <summary>
		/// Resets the object timeout.
		/// </summary>
		/// <param name="timeout">Time after which the item will expire</param>
		/// <remarks>
		/// This method allows you to change the amount of time that an object remains active.
		/// This object will continue to exist at least until the specified time after this call.
		/// Of course, future updates of this object, either locked or unlocked, will reset 
		/// the timeout to the originally specified value.
		/// </remarks>
		public void ResetObjectTimeout(TimeSpan timeout)
		{
			// ReadMetadata with LockObject takes the lock, and LockTicket is set from it. The
			// current metadata is then copied, so only the timeout fields change.
			ReadMetadataResult result = this.ReadMetadata(ReadOptions.LockObject);
			SydavanObjMetadata ssm = new SydavanObjMetadata();
			result.Metadata.CopyTo(ssm);

			// Zero is sent as a raw 0, the same value InfiniteTimeout returns.
			if (timeout == TimeSpan.Zero)
			{
				ssm.timeout = 0;
			}
			else
			{
				// Convert.ToUInt32 rounds to the nearest second, ties to even. Example: 90.5 s
				// gives 90 and 91.5 s gives 92. A negative timeout below -0.5 s throws
				// OverflowException.
				ssm.timeout = Sosslib.EncodeTimeoutSeconds(Convert.ToUInt32(timeout.TotalSeconds));
			}
			ssm.timeout_granularity = (byte)TimeoutGranularity.Second;

			int retval;
			using(StateServerHandle h = new StateServerHandle())
			{
				// unlock is true, so this update also releases the lock taken by ReadMetadata
				// above.
				retval = Sosslib.UpdateMetadataExt(h, this.Key.StorlibKey, this.LockTicket, true, IntPtr.Zero, ssm, (uint)PutOptions.UpdateObjectTimeout);
			}

			if (retval == (int)StatusCodes.OBJ_LOCKED)
				this.LockTicket = 0;
			if (retval != StateServerException.SC_RETURN_TRUE)
				throw GetException("ResetObjectTimeout", retval, this.Key.ToString());

			// A successful update released the lock, so the ticket is cleared.
			this.LockTicket = 0;

			perfCounters.CountUpdate(SydavanObjMetadata.NativeSize);
			return;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Specifies whether the object read object off the server will get read-locked
		/// during the read of the object.
		/// </summary>
		/// <seealso cref="IsLocked"/>
		/// 
		public virtual bool LockWhenReading
		{
			get { return _lockWhenReading; }
			set { _lockWhenReading = value; }
		}
		
		/// <summary>
        /// True If this session is the current owner of a object read lock, otherwise false.
		/// </summary>
		public virtual bool IsLocked
		{
            get { return (_lockTicket != 0); }
		}

		/// <summary>
		/// Specifies whether the this instance of the data accessor should cache an object when
		/// fetched or inserted to the server.</summary>
		/// <remarks>
		/// The default value for caching is <c>True</c>.  Using a local cache helps prevents unnecessary transfers
		/// of a session objects from the server.</remarks>
		/// <seealso cref="DataAccessor.MaxCacheKB"/>
		/// <seealso cref="DataAccessor.ClearObjects()"/>
		public virtual bool AllowCaching
		{
			get { return _allowCaching; }
			set 
			{ 
				_allowCaching = value;

				// Turning caching off also evicts this key's entry from the shared cache, so no
				// earlier copy can be returned later.
				if (value == false)
				{
					// remove any keys for this instance of this class from the client cache
					objectCache.Remove(this.Key);
				}
			}
		}

		/// <summary>
		/// The maximum size of an in-process local cache or objects.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This setting will apply to all DataAccessor instances associated with an application.
		/// </para>
		/// </remarks>
		public static int MaxCacheKB
		{
			get
			{
				// Integer division truncates. Example: 1,500 bytes reads as 1 KB.
				return (int)(objectCache.MaxCacheSize / 1024);     // convert to KB
			}
			set
			{
				// Negative sizes are rejected. Example: 64 is stored as 65,536 bytes.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(DAStringResources.ERR_MaxCacheCannotBeNegative);
				}
				objectCache.MaxCacheSize = (uint)(value * 1024);   // convert to bytes
			}
		}

		#endregion

		#region Public methods, section Lock, Unlock

		/// <summary>
		/// Acquires a lock on an existing object or updates the existing lock.
		/// </summary>
		public virtual StateServerResult AcquireOrUpdateLock(bool throwOnError)
		{
			int retval;
			using (StateServerHandle h = new StateServerHandle())
			{
				// The current ticket is passed so that a lock already held is updated rather than
				// a second one requested. Reassigning the same ticket raises OnLockRefreshed.
				retval = Sosslib.LockObj(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero);
			}

			if (retval > 0)
			{
				this.LockTicket = retval;
				return StateServerResult.Success;
			}

			// With throwOnError false, only "not found" and "locked elsewhere" become results.
			// Every other status still throws.
			if (!throwOnError)
			{
				if (retval == (int)StatusCodes.OBJ_NOT_FOUND) // object not found
				{
					this.LockTicket = 0;
					return StateServerResult.ObjectNotFound;
				}
				else if (retval == (int)StatusCodes.OBJ_LOCKED) // object locked
				{
					this.LockTicket = 0;
					return StateServerResult.ObjectAlreadyLocked;
				}
			}

			throw GetException("lock", retval, this.Key.ToString());
		}
		public virtual void ReleaseLock()
		{
            // Unlocking without a ticket is a silent no-op.
            if (IsLocked == false)
			{
				return;
			}
			int retval;
			using (StateServerHandle h = new StateServerHandle())
			{
				retval = Sosslib.UnlockObj(h, this.Key.StorlibKey, this.LockTicket, IntPtr.Zero);
			}
			if ( retval == StateServerException.SC_RETURN_TRUE )
			{
				this.LockTicket = 0;
				return;
			}
			throw GetException("unlock", retval, this.Key.ToString());
		}
		#endregion

		#region Public methods - Static Clear functions

		/// <summary>
		/// Removes all objects off the server from the application's namespace 
		/// and clears the cache.
		/// </summary>
		/// <param name="appName">Name of the application to clear</param>
		public static void ClearObjects(string appName)
			=> ApplicationNamespace.GetNamespaceFor(appName, false).Clear();

		/// <summary>
		/// Removes all objects off the server for the default application 
		/// and clears the cache.
		/// </summary>
		public static void ClearObjects()
			=> ApplicationNamespace.DefaultNamespace.Clear();

		/// <summary>
		/// Removes all objects  off the server for the specified application id 
		/// and clears the cache.
		/// </summary>
		/// <param name="appId">Application ID of the application to clear</param>
		public static void ClearObjects(uint appId)
			=> ApplicationNamespace.GetNamespaceFor(appId).Clear();

        /// <summary>
        /// Removes all objects from the server in all applications, and
        /// clears the caches.
        /// </summary>
        public static void ClearAllObjects()
        {
            ApplicationNamespace.GlobalNamespace.Clear();

			using (new StateServerHandle())
			{
			}
        }

		#endregion

		#region IDisposable Interface
		/// <summary>
		/// Releases all resources used by the <see cref="DataAccessor"/>.
		/// </summary>
        public virtual void Dispose()
        {
            Dispose(true);		
			GC.SuppressFinalize(this);
        }
		#endregion

		#region Public static methods for create derived accessors
		/// <summary>
		/// Creates a data accessor for the specified key, locking when reading.
		/// </summary>
		/// <param name="key"></param>
		/// <returns>a type derived from DataAccessor</returns>
		public static DataAccessor CreateDataAccessor( StateServerKey key )
		{
			// The default is to lock when reading.
			return CreateDataAccessor(key, true);
		}

		/// <summary>
		/// Creates a data accessor for the specified key. If the key carries a registered
		/// type index, the factory creates an instance of the registered type.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="lockWhenReading"></param>
		/// <returns>a type derived from DataAccessor</returns>
		public static DataAccessor CreateDataAccessor( StateServerKey key, bool lockWhenReading )
		{
			DataAccessor newDataAccessor;
			int currentTypeIndex = key.TypeIndex;
			// A zero type index means no registered derived type. The key alone decides between
			// SessionAccessor and DataAccessor.
			if (currentTypeIndex == 0)
			{
				if (key.IsSessionKey)
				{
					newDataAccessor = new SessionAccessor(key);
				}
				else
				{
					newDataAccessor = new DataAccessor(key);
				}
			}
			else
			{
				// The factory receives the key by ref, so the fallback below uses the key as the
				// factory left it.
				newDataAccessor = DataAccessorFactory.CreateDataAccessor(currentTypeIndex, ref key);
				if (newDataAccessor == null) 
				{
					newDataAccessor = new DataAccessor(key);
				}
			}
			/*
			 * clone the LockWhenReading because this can be set by the app a
			 * after the constructor completes
			 */
			newDataAccessor.LockWhenReading = lockWhenReading;

			return newDataAccessor;

		}

		#endregion

        #region virtual on events

        /// <summary>
        /// Called by Create before the object is created.
        /// </summary>
        protected virtual void OnCreating()
        {
        }

        /// <summary>
        /// Called by Create exit.
        /// </summary>
        protected virtual void OnCreated()
        {
        }

        /// <summary>
        /// Called by Read before the object is read.
        /// </summary>
        protected virtual void OnReading()
        {
        }

        /// <summary>
        /// Called by Read exit.
        /// </summary>
        protected virtual void OnRead()
        {
        }

        /// <summary>
        /// Called by Update before the object is updated.
        /// </summary>
        protected virtual void OnUpdating()
        {
        }

        /// <summary>
        /// Called by Update exit.
        /// </summary>
        protected virtual void OnUpdated()
        {
        }

        /// <summary>
        /// Called by Put before the object is stored.
        /// </summary>
        protected virtual void OnPutting()
        {
        }

        /// <summary>
        /// Called by Put exit.
        /// </summary>
        protected virtual void OnPutComplete()
        {
        }

        /// <summary>
        /// Called by Delete before the object is removed.
        /// </summary>
        protected virtual void OnDeleting()
        {
        }

        /// <summary>
        /// Called by Delete exit.
        /// </summary>
        protected virtual void OnDeleted()
        {
        }

        /// <summary>
        /// Called when the object becomes locked.
        /// </summary>
        protected virtual void OnLocked()
        {
        }

        /// <summary>
        /// Called when the object becomes unlocked.
        /// </summary>
        protected virtual void OnUnlocked()
        {
        }

        /// <summary>
        /// Called when an existing lock is refreshed.
        /// </summary>
        protected virtual void OnLockRefreshed()
        {
        }

        #endregion
    }
}

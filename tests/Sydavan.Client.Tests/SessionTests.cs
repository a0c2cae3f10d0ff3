/*
 * Session objects are created with a one-second absolute timeout, and the tests wait up to five
 * seconds for their expiry event. Handlers check three things: that changes saved in the handler
 * reach the store, that a session given at create is served without deserializing, and that a lock
 * held elsewhere makes the dictionary throw. The event is static, so each handler ignores keys
 * other than its own. Each handler detaches itself in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web.SessionState;
using Sydavan.Client;
using Xunit;

// Session keys whose objects expire raise SessionAccessor.SessionExpired; the handler reads the
// session and may write it back.
public class SessionTests
{
    /// <summary>
    /// Upper bound on every wait for an expiry event or object removal.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Starts at the low 16 bits of the tick count, 0 to 65535, and is raised atomically for each
    /// new key.
    /// </summary>
    static int nextPartition = Environment.TickCount & 0xFFFF;

    /// <summary>
    /// Writes the session's timeout as an Int32 and then its items; Deserialize reads them back in
    /// that order. Each Deserialize call is counted, so a test can see whether the library
    /// deserialized.
    /// </summary>
    class ItemsSerializer : ISessionSerializer
    {
        internal int Deserialized;

        public SessionStateStoreData Deserialize(Stream stream)
        {
            Interlocked.Increment(ref Deserialized);
            var reader = new BinaryReader(stream);
            int timeout = reader.ReadInt32();
            return new SessionStateStoreData(SessionStateItemCollection.Deserialize(reader), null, timeout);
        }

        public void Serialize(SessionStateStoreData item, Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(item.Timeout);
            ((SessionStateItemCollection)item.Items).Serialize(writer);
            writer.Flush();
        }
    }

    // Only the first registration in the process takes effect.
    static readonly ItemsSerializer Serializer = new ItemsSerializer();

    static SessionTests()
    {
        // Done in the static constructor so the serializer is registered before any test creates a
        // session object.
        SessionExpirationManager.RegisterSessionSerializer(Serializer);
    }

    static StateServerKey NewSessionKey()
    {
        var ns = ApplicationNamespace.GetNamespaceFor("SessionTests." + Guid.NewGuid());
        // Each call takes the next partition number in a new namespace, so no two tests share a
        // key.
        return new StateServerKey(ns.AppId, Interlocked.Increment(ref nextPartition), 1, false);
    }

    static SessionStateStoreData NewSession(string name, object value)
    {
        var items = new SessionStateItemCollection();
        items[name] = value;
        // 20 is the session's own timeout, written by the serializer; it is separate from the
        // store object's one-second timeout.
        return new SessionStateStoreData(items, null, 20);
    }

    static byte[] Serialize(SessionStateStoreData session)
    {
        var stream = new MemoryStream();
        Serializer.Serialize(session, stream);
        return stream.ToArray();
    }

    static CreateInfo OneSecond()
    {
        // Absolute, so the second counts from creation.
        return new CreateInfo(TimeSpan.FromSeconds(1)) { IsAbsoluteTimeout = true };
    }

    [Fact]
    public void ExpiringSessionIsReadAndWrittenBack()
    {
        var key = NewSessionKey();
        Assert.True(key.IsSessionKey);
        var accessor = DataAccessor.CreateDataAccessor(key, false);
        Assert.IsType<SessionAccessor>(accessor);
        byte[] bytes = Serialize(NewSession("count", 1));
        accessor.Create(OneSecond(), bytes, 0, bytes.Length, false);

        object seen = null;
        var fired = new ManualResetEventSlim();
        SessionExpiredEventHandler handler = (s, e) =>
        {
            // Save is set on every event for this key, repeats included, so the object stays
            // stored. Only the first event changes the count.
            if (e.Key != key) return;
            e.ObjectDisposition = ObjectDisposition.Save;
            if (fired.IsSet) return;
            seen = e.SessionDictionary["count"];
            e.SessionDictionary["count"] = 2;
            // Writes the changed dictionary back; the read below deserializes the stored bytes and
            // finds 2.
            e.UpdateSession();
            fired.Set();
        };
        SessionAccessor.SessionExpired += handler;
        try
        {
            Assert.True(fired.Wait(Wait));
            Assert.Equal(1, seen);
            var stored = Serializer.Deserialize(new MemoryStream(accessor.Read(ReadOptions.None).Bytes));
            Assert.Equal(2, stored.Items["count"]);
        }
        finally
        {
            SessionAccessor.SessionExpired -= handler;
        }
    }

    [Fact]
    public void SessionDictionaryComesFromTheCachedSessionWithoutDeserializing()
    {
        var key = NewSessionKey();
        var accessor = DataAccessor.CreateDataAccessor(key, false);
        var session = NewSession("name", "cached");
        byte[] bytes = Serialize(session);
        // Passing session beside the bytes gives the library a cached session to build the
        // dictionary from.
        accessor.Create(OneSecond(), session, bytes, 0, bytes.Length, false);

        object seen = null;
        int deserialized = -1;
        var fired = new ManualResetEventSlim();
        SessionExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != key || fired.IsSet) return;
            int before = Serializer.Deserialized;
            seen = e.SessionDictionary["name"];
            // The serializer's count difference across the dictionary access; 0 means the library
            // did not deserialize.
            deserialized = Serializer.Deserialized - before;
            fired.Set();
        };
        SessionAccessor.SessionExpired += handler;
        try
        {
            Assert.True(fired.Wait(Wait));
            Assert.Equal("cached", seen);
            Assert.Equal(0, deserialized);
        }
        finally
        {
            SessionAccessor.SessionExpired -= handler;
        }

        // Removed at expiry, so a new session under the same key is not taken for the cached one.
        var watch = Stopwatch.StartNew();
        // Polls every 20 ms until the object is gone or Wait runs out.
        while (accessor.Read(ReadOptions.ObjectMayNotExist).Status == StateServerResult.Success && watch.Elapsed < Wait)
            Thread.Sleep(20);
        byte[] newBytes = Serialize(NewSession("name", "new"));
        accessor.Create(new CreateInfo(), newBytes, 0, newBytes.Length, false);
        // The new object was created without a cached session, so ReturnCachedObjectIfValid finds
        // no valid cached object.
        Assert.False(accessor.Read(ReadOptions.ReturnCachedObjectIfValid).IsCachedObjectValid);
    }

    [Fact]
    public void SessionLockedByAnotherHolderIsReportedAsLocked()
    {
        var key = NewSessionKey();
        var holder = DataAccessor.CreateDataAccessor(key, false);
        byte[] bytes = Serialize(NewSession("count", 1));
        // The trailing true creates the object locked by holder, so the handler's dictionary
        // access meets the lock.
        holder.Create(OneSecond(), bytes, 0, bytes.Length, true);

        Exception caught = null;
        var fired = new ManualResetEventSlim();
        SessionExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != key || fired.IsSet) return;
            try
            {
                // Only the property access matters; its value is discarded.
                var unused = e.SessionDictionary;
            }
            catch (Exception ex)
            {
                // The exception is kept for the test thread, which checks its type after the event
                // fires.
                caught = ex;
            }
            fired.Set();
        };
        SessionAccessor.SessionExpired += handler;
        try
        {
            Assert.True(fired.Wait(Wait));
            Assert.IsType<ObjectLockedException>(caught);
        }
        finally
        {
            SessionAccessor.SessionExpired -= handler;
        }
    }
}

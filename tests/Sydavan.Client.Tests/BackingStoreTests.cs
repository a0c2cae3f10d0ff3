/*
 * Tests of the backing-store events that the static DataAccessor.ObjectExpired event delivers.
 * Each test puts a namespace into a backing-store mode and subscribes a handler that reacts only
 * to its own key and event code. It then drives the store with a read, create or delete. The
 * handler answers load events by creating or updating the object through e.DataAccessor, and it
 * reports back to the test thread through ManualResetEventSlim objects or shared fields. Every
 * test removes its handler in finally, because the event is static and would otherwise keep firing
 * during later tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sydavan.Client;
using Xunit;

// Read-through and write-behind events reach DataAccessor.ObjectExpired with their event codes.
public class BackingStoreTests
{
    /// <summary>
    /// Upper bound on each wait for an event or a poll, so a missing event fails an assert instead
    /// of hanging the test.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    static ApplicationNamespace NewNamespace()
    {
        // A new Guid in the name gives each call its own namespace, so objects and backing-store
        // modes set by one test never reach another.
        return ApplicationNamespace.GetNamespaceFor("BackingStoreTests." + Guid.NewGuid());
    }

    [Fact]
    public void ForceReadThroughLoadsTheObjectThroughTheHandler()
    {
        var ns = NewNamespace();
        ns.SetBackingStoreMode(true, false, true);
        var accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            // The handler sees events from every test that is running, so it filters on both its
            // key and the load code.
            if (e.Key == accessor.Key && e.EventCode == StateServerEventCode.LoadFromBackingStore)
                e.DataAccessor.Create(new CreateInfo(), new byte[] { 5 }, 0, 1, false);
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            Assert.Equal(new byte[] { 5 }, accessor.Read(ReadOptions.ForceReadThrough).Bytes);

            // This namespace never had SetBackingStoreMode called, so the same forced read finds
            // nothing, and ObjectMayNotExist lets it come back as an ObjectNotFound status.
            var withoutReadThrough = DataAccessor.CreateDataAccessor(NewNamespace().CreateKey(Guid.NewGuid()), false);
            Assert.Equal(StateServerResult.ObjectNotFound,
                withoutReadThrough.Read(ReadOptions.ForceReadThrough | ReadOptions.ObjectMayNotExist).Status);
        }
        finally
        {
            // Removing the handler in finally means a failed assert cannot leave it attached to
            // the static event.
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void ReadOfAMissingObjectLoadsItThroughTheHandler()
    {
        var ns = NewNamespace();
        ns.SetBackingStoreMode(true, false, true);
        var plain = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        var polled = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        // The handler reads its own key first; a load offered inside a load would recurse until
        // the handle pool is empty, so the handler notes it and stops there.
        int loading = 0;
        bool nested = false;
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if ((e.Key != plain.Key && e.Key != polled.Key) || e.EventCode != StateServerEventCode.LoadFromBackingStore)
                return;
            // Exchange sets the flag and returns the old value in one step. A 1 back means this
            // handler is already loading, so the call was raised by the Read inside it.
            if (Interlocked.Exchange(ref loading, 1) == 1)
            {
                nested = true;
                return;
            }
            // The handler reads first so it does not overwrite an object that is already there. A
            // missing object comes back as ObjectNotFound, and the handler answers it by creating
            // byte 7.
            if (e.DataAccessor.Read(ReadOptions.ObjectMayNotExist).Status == StateServerResult.ObjectNotFound)
                e.DataAccessor.Create(new CreateInfo(), new byte[] { 7 }, 0, 1, false);
            // Clearing the flag lets the second key's load run through the same path later.
            loading = 0;
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            // A plain read of the missing object returns only after the handler's load has created
            // byte 7.
            Assert.Equal(new byte[] { 7 }, plain.Read(false));

            // The first poll of a missing object only starts the load and throws
            // ReadThroughPendingException instead of waiting.
            Assert.Throws<ReadThroughPendingException>(() => polled.Read(ReadOptions.ReadThroughPoll));
            DateTime deadline = DateTime.UtcNow + Wait;
            byte[] bytes = null;
            // Polls every 50 ms. The when filter stops catching once the deadline has passed, so
            // the exception escapes and fails the test instead of looping forever.
            while (bytes == null)
            {
                try { bytes = polled.Read(ReadOptions.ReadThroughPoll).Bytes; }
                catch (ReadThroughPendingException) when (DateTime.UtcNow < deadline) { Thread.Sleep(50); }
            }
            Assert.Equal(new byte[] { 7 }, bytes);
            // This stays false only if the handler's own Read never raised a second load.
            Assert.False(nested);
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void RefreshAheadObjectIsReloadedAndDeleteErasesIt()
    {
        var ns = NewNamespace();
        ns.SetBackingStoreMode(true, true, true);
        var accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        // RefreshAhead with a 1-second interval has the store raise LoadFromBackingStore for the
        // live object, which the handler uses to refresh it.
        var info = new CreateInfo
        {
            BackingStoreMode = BackingStoreAsyncPolicy.RefreshAhead,
            BackingStoreInterval = TimeSpan.FromSeconds(1)
        };
        var refreshed = new ManualResetEventSlim();
        var erased = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != accessor.Key) return;
            if (e.EventCode == StateServerEventCode.LoadFromBackingStore)
            {
                // The refresh writes byte 2 over the byte 1 given at create, so the read below
                // shows whether the handler ran.
                e.DataAccessor.Update(new byte[] { 2 }, 0, 1);
                refreshed.Set();
            }
            if (e.EventCode == StateServerEventCode.EraseFromBackingStore)
                erased.Set();
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            accessor.Create(info, new byte[] { 1 }, 0, 1, false);
            Assert.True(refreshed.Wait(Wait));
            Assert.Equal(new byte[] { 2 }, accessor.Read());
            // A refresh must not raise the erase event; only the Delete that follows should.
            Assert.False(erased.IsSet);
            accessor.Delete();
            Assert.True(erased.Wait(Wait));
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void WriteBehindObjectRaisesStoreOncePerInterval()
    {
        var ns = NewNamespace();
        ns.SetBackingStoreMode(false, true, true);
        var accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        // WriteBehind with a 1-second interval should produce a StoreInBackingStore event about
        // once per interval.
        var info = new CreateInfo
        {
            BackingStoreMode = BackingStoreAsyncPolicy.WriteBehind,
            BackingStoreInterval = TimeSpan.FromSeconds(1)
        };
        var stores = new List<DateTime>();
        var twice = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != accessor.Key || e.EventCode != StateServerEventCode.StoreInBackingStore) return;
            // The handler runs on event threads while the test thread reads the list, so both
            // sides lock it.
            lock (stores)
            {
                stores.Add(DateTime.UtcNow);
                // The event is set exactly at the second store, so the wait ends once two
                // timestamps exist.
                if (stores.Count == 2) twice.Set();
            }
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            DateTime created = DateTime.UtcNow;
            accessor.Create(info, new byte[] { 1 }, 0, 1, false);
            // Reading the metadata back shows that the policy and interval were kept with the
            // object.
            var metadata = accessor.ReadMetadata(ReadOptions.None).Metadata;
            Assert.Equal(BackingStoreAsyncPolicy.WriteBehind, metadata.BackingStoreMode);
            Assert.Equal(TimeSpan.FromSeconds(1), metadata.BackingStoreInterval);

            Assert.True(twice.Wait(Wait));
            lock (stores)
            {
                // The bound is 0.9 s instead of 1 s to leave slack for timer and clock jitter. The
                // first store must come about an interval after create, and the second about an
                // interval after the first.
                Assert.True(stores[0] - created >= TimeSpan.FromSeconds(0.9));
                Assert.True(stores[1] - stores[0] >= TimeSpan.FromSeconds(0.9));
            }
            // Store events leave the object in the store.
            Assert.True(accessor.Read(ReadOptions.ObjectMayNotExist).Status == StateServerResult.Success);
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }
}

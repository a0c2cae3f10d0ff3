using System;
using System.Collections.Generic;
using System.Threading;
using Sydavan.Client;
using Xunit;

// Read-through and write-behind events reach DataAccessor.ObjectExpired with their event codes.
public class BackingStoreTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    static ApplicationNamespace NewNamespace()
    {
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
            if (e.Key == accessor.Key && e.EventCode == StateServerEventCode.LoadFromBackingStore)
                e.DataAccessor.Create(new CreateInfo(), new byte[] { 5 }, 0, 1, false);
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            Assert.Equal(new byte[] { 5 }, accessor.Read(ReadOptions.ForceReadThrough).Bytes);

            var withoutReadThrough = DataAccessor.CreateDataAccessor(NewNamespace().CreateKey(Guid.NewGuid()), false);
            Assert.Equal(StateServerResult.ObjectNotFound,
                withoutReadThrough.Read(ReadOptions.ForceReadThrough | ReadOptions.ObjectMayNotExist).Status);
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
            lock (stores)
            {
                stores.Add(DateTime.UtcNow);
                if (stores.Count == 2) twice.Set();
            }
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            DateTime created = DateTime.UtcNow;
            accessor.Create(info, new byte[] { 1 }, 0, 1, false);
            var metadata = accessor.ReadMetadata(ReadOptions.None).Metadata;
            Assert.Equal(BackingStoreAsyncPolicy.WriteBehind, metadata.BackingStoreMode);
            Assert.Equal(TimeSpan.FromSeconds(1), metadata.BackingStoreInterval);

            Assert.True(twice.Wait(Wait));
            lock (stores)
            {
                Assert.True(stores[0] - created >= TimeSpan.FromSeconds(0.9));
                Assert.True(stores[1] - stores[0] >= TimeSpan.FromSeconds(0.9));
            }
            Assert.True(accessor.Read(ReadOptions.ObjectMayNotExist).Status == StateServerResult.Success);
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }
}

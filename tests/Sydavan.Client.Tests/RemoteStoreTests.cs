/*
 * Checks remote store settings. A RemoteStoreCollection refuses a duplicate name and holds at most
 * eight stores, and a store name runs from 1 to 79 characters. A remote-only read fails in one of
 * two ways depending on whether the namespace has stores set. Coherency settings given at create
 * come back in the object's metadata.
 */
using System;
using Sydavan.Client;
using Xunit;

public class RemoteStoreTests
{
    [Fact]
    public void CollectionRefusesDuplicateNameAndNinthStore()
    {
        var stores = new RemoteStoreCollection();
        stores.Add(new RemoteStore("store0"));
        // A second store0 throws ArgumentException. After store1 to store7 the collection holds 8,
        // and store8 throws ArgumentOutOfRangeException without changing the count.
        Assert.Throws<ArgumentException>(() => stores.Add(new RemoteStore("store0")));
        for (int i = 1; i < 8; i++)
            stores.Add(new RemoteStore("store" + i));
        Assert.Throws<ArgumentOutOfRangeException>(() => stores.Add(new RemoteStore("store8")));
        Assert.Equal(8, stores.Count);
    }

    [Fact]
    public void StoreNameMustBeOneTo79Characters()
    {
        // Both length limits are enforced in the constructor with NotSupportedException.
        Assert.Throws<NotSupportedException>(() => new RemoteStore(""));
        Assert.Throws<NotSupportedException>(() => new RemoteStore(new string('a', 80)));
        Assert.Equal(new string('a', 79), new RemoteStore(new string('a', 79)).StoreName);
    }

    [Fact]
    public void RemoteOnlyReadAnswersByTheNamespacesStores()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("remote-" + Guid.NewGuid(), false);
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false))
        {
            accessor.Create(5, new byte[] { 1 }, 0, 1);
            // With no stores set, a remote-only read throws NoActiveRemoteStoreException.
            Assert.Throws<NoActiveRemoteStoreException>(() => accessor.Read(ReadOptions.ReadFromRemoteStoreOnly));
            var stores = new RemoteStoreCollection();
            stores.Add(new RemoteStore("east"));
            stores.Add(new RemoteStore("west"));
            ns.SetRemoteStoreAccess(stores);
            // Once east and west are set, remote-only reads of data and of metadata throw
            // RemoteStoreAccessException instead, while a plain read still returns the local byte.
            Assert.Throws<RemoteStoreAccessException>(() => accessor.Read(ReadOptions.ReadFromRemoteStoreOnly));
            Assert.Throws<RemoteStoreAccessException>(() => accessor.ReadMetadata(ReadOptions.ReadFromRemoteStoreOnly));
            Assert.Equal(new byte[] { 1 }, accessor.Read(ReadOptions.None).Bytes);
            // An empty collection puts the namespace back in the no-store state.
            ns.SetRemoteStoreAccess(new RemoteStoreCollection());
            Assert.Throws<NoActiveRemoteStoreException>(() => accessor.Read(ReadOptions.ReadFromRemoteStoreOnly));
        }
    }

    [Fact]
    public void CoherencySettingsComeBackInMetadata()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("remote-" + Guid.NewGuid(), false);
        DataAccessor accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        var info = new CreateInfo();
        // Poll, a 30-second interval and remote access are stored with the object and read back
        // unchanged through ReadMetadata.
        info.DefaultCoherencyPolicy = GeoServerCoherencyPolicy.Poll;
        info.CoherencyInterval = TimeSpan.FromSeconds(30);
        info.AllowRemoteAccess = true;
        accessor.Create(info, new byte[] { 1, 2 }, 0, 2, false);
        ExtendedObjectMetadata metadata = accessor.ReadMetadata(ReadOptions.None).Metadata;
        Assert.Equal(GeoServerCoherencyPolicy.Poll, metadata.DefaultCoherencyPolicy);
        Assert.Equal(TimeSpan.FromSeconds(30), metadata.CoherencyInterval);
        Assert.True(metadata.AllowRemoteAccess);
        // A zero coherency interval is refused by the setter with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => info.CoherencyInterval = TimeSpan.Zero);
    }
}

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
        Assert.Throws<ArgumentException>(() => stores.Add(new RemoteStore("store0")));
        for (int i = 1; i < 8; i++)
            stores.Add(new RemoteStore("store" + i));
        Assert.Throws<ArgumentOutOfRangeException>(() => stores.Add(new RemoteStore("store8")));
        Assert.Equal(8, stores.Count);
    }

    [Fact]
    public void StoreNameMustBeOneTo79Characters()
    {
        Assert.Throws<NotSupportedException>(() => new RemoteStore(""));
        Assert.Throws<NotSupportedException>(() => new RemoteStore(new string('a', 80)));
        Assert.Equal(new string('a', 79), new RemoteStore(new string('a', 79)).StoreName);
    }
}

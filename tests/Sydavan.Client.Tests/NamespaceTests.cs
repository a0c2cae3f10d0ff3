/*
 * Exercises ApplicationNamespace against the store. Two named namespaces keep equal key names
 * apart and each counts only its own objects. Built-in namespaces have fixed app ids. ClearObjects
 * and ClearAllObjects empty one namespace or every namespace and call a subclass's hooks. Local
 * stats total a namespace's objects and bytes. Only the global namespace takes a log string.
 */
using System;
using Sydavan.Client;
using Xunit;

public class NamespaceTests
{
    /// <summary>
    /// Stores size zero bytes under a new key with a timeout of 5, then disposes the accessor at
    /// once; callers depend only on the object's existence and size.
    /// </summary>
    private static void CreateObject(ApplicationNamespace ns, int size)
    {
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false))
            accessor.Create(5, new byte[size], 0, size);
    }

    [Fact]
    public void NamedNamespacesKeepTheirKeysApart()
    {
        string name = "ns-" + Guid.NewGuid();
        ApplicationNamespace a = ApplicationNamespace.GetNamespaceFor(name);
        ApplicationNamespace b = ApplicationNamespace.GetNamespaceFor("ns-" + Guid.NewGuid(), false);
        // Lookup by app id returns the very instance the name lookup gave, so GetNamespaceFor
        // registers a namespace on first use.
        Assert.Same(a, ApplicationNamespace.GetNamespaceFor(a.AppId));
        Assert.Equal(name, a.ToString());

        StateServerKey keyA = a.CreateKey("same name"), keyB = b.CreateKey("same name");
        Assert.NotEqual(keyA, keyB);
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(keyA, false))
            accessor.Create(5, new byte[] { 1 }, 0, 1);
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(keyB, false))
        {
            // keyB reports no object although an object was just created under the same name in
            // namespace a.
            Assert.Equal(StateServerResult.ObjectNotFound, accessor.Read(ReadOptions.ObjectMayNotExist).Status);
            accessor.Create(5, new byte[] { 2 }, 0, 1);
            Assert.Equal(new byte[] { 2 }, accessor.Read(true));
        }
        Assert.Equal(1, a.Count(null));
        Assert.Equal(1, b.Count(null));
    }

    [Fact]
    public void BuiltInNamespaces()
    {
        Assert.Equal(StateServerKey.DefaultAppId, ApplicationNamespace.DefaultNamespace.AppId);
        Assert.Equal(StateServerKey.AspSessionAppId, ApplicationNamespace.AspSessionNamespace.AppId);
        Assert.Throws<NotSupportedException>(() => ApplicationNamespace.GlobalNamespace.CreateKey(Guid.NewGuid()));
        Assert.Throws<ArgumentOutOfRangeException>(() => ApplicationNamespace.GetNamespaceFor(0x10000000u));
    }

    private class CountingNamespace : ApplicationNamespace
    {
        internal int Clearing, Cleared;
        internal CountingNamespace(uint appId) : base(appId) { }
        protected override void OnClearing() { Clearing++; }
        protected override void OnCleared() { Cleared++; }
    }

    [Fact]
    public void ClearRemovesTheNamespacesObjectsOrAll()
    {
        string name = "ns-" + Guid.NewGuid();
        ApplicationNamespace a = ApplicationNamespace.GetNamespaceFor(name);
        ApplicationNamespace b = ApplicationNamespace.GetNamespaceFor("ns-" + Guid.NewGuid());
        // A subclass built from a new name's app id is registered too, as the Assert.Same shows,
        // so clearing by its app id reaches its overridden hooks.
        CountingNamespace c = new CountingNamespace(StateServerKey.AppNameToId("ns-" + Guid.NewGuid()));
        Assert.Same(c, ApplicationNamespace.GetNamespaceFor(c.AppId));
        CreateObject(a, 1);
        CreateObject(b, 1);
        CreateObject(c, 1);

        DataAccessor.ClearObjects(name);
        Assert.Equal(0, a.Count(null));
        // Clearing a by name leaves b's object in place.
        Assert.Equal(1, b.Count(null));
        DataAccessor.ClearObjects(c.AppId);
        Assert.Equal(0, c.Count(null));
        Assert.Equal(1, b.Count(null));
        Assert.Equal(1, c.Cleared);

        CreateObject(c, 1);
        DataAccessor.ClearAllObjects();
        Assert.Equal(0, b.Count(null) + c.Count(null));
        // Two clears of c in total, one by app id and one of all objects, give two calls of each
        // hook.
        Assert.Equal(2, c.Clearing);
        Assert.Equal(2, c.Cleared);
    }

    [Fact]
    public void LocalStatsCountTheNamespacesObjectsAndBytes()
    {
        string name = "ns-" + Guid.NewGuid();
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor(name);
        CreateObject(ns, 3);
        CreateObject(ns, 5);
        CreateObject(ApplicationNamespace.GetNamespaceFor("ns-" + Guid.NewGuid()), 7);
        uint objects, bytes;
        Assert.Equal(1, ApplicationNamespace.ReadLocalDTStats(name, out objects, out bytes));
        // Only the 3-byte and 5-byte objects belong to name: 2 objects and 3 + 5 = 8 bytes. The
        // 7-byte object sits in another namespace.
        Assert.Equal(2u, objects);
        Assert.Equal(8u, bytes);
    }

    [Fact]
    public void LogStringIsSetOnlyThroughTheGlobalNamespace()
    {
        ApplicationNamespace.GlobalNamespace.SetLogString("%s %d");
        ApplicationNamespace.GlobalNamespace.ClearLogString();
        Assert.Throws<ArgumentNullException>(() => ApplicationNamespace.GlobalNamespace.SetLogString(null));
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("ns-" + Guid.NewGuid());
        // For a namespace other than the global one, both log-string calls throw
        // NotImplementedException.
        Assert.Throws<NotImplementedException>(() => ns.SetLogString("%s"));
        Assert.Throws<NotImplementedException>(() => ns.ClearLogString());
    }
}

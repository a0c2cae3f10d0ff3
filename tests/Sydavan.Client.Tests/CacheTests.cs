/*
 * Tests the client's cache of deserialized objects and the process-wide DataAccessor settings. It
 * checks when a cached object comes back from a read, how UpdateCache, AllowCaching and MaxCacheKB
 * decide what gets cached, and how the accessor factory and ConcurrentRequests become fixed.
 * Settings that can be set only once per AppDomain are tested in a fresh AppDomain.
 * RunInNewAppDomain runs a static method there and reads back the string it stored with SetData.
 * MaxCacheKB is restored in finally because every test shares it.
 */
using System;
using System.IO;
using Sydavan.Client;
using Xunit;

public class CacheTests
{
    [Fact]
    public void CachedObjectAnswersUntilAnotherAccessorUpdatesIt()
    {
        Guid id = Guid.NewGuid();
        using (DataAccessor reader = new DataAccessor(id, false))
        using (DataAccessor writer = new DataAccessor(id, false) { AllowCaching = false })
        {
            reader.Create(5, (object)"one");
            ReadResult result;
            object first = reader.ReadObject(ReadOptions.ReturnCachedObjectIfValid, out result);
            // The second read returns the same instance instead of a newly deserialized copy, and
            // it reports the cache as valid.
            Assert.Same(first, reader.ReadObject(ReadOptions.ReturnCachedObjectIfValid, out result));
            Assert.True(result.IsCachedObjectValid);

            // The writer has caching turned off, so only the reader holds a cached copy, and the
            // writer's update makes that copy stale.
            writer.Update((object)"two");
            Assert.Equal("two", reader.ReadObject(ReadOptions.ReturnCachedObjectIfValid, out result));
            // After another accessor's update, the reader gets the new value and the result says
            // the cached object was not valid.
            Assert.False(result.IsCachedObjectValid);
        }
    }

    [Fact]
    public void UpdateCacheAndAllowCachingDecideWhatIsCached()
    {
        using (DataAccessor accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            accessor.Create(5, new byte[] { 1, 2, 3 }, 0, 3);
            object mine = new object();
            // UpdateCache stores the given object against this read's result, and a later read
            // with ReturnCachedObjectIfValid hands back that same instance.
            accessor.UpdateCache(accessor.Read(ReadOptions.None), mine);
            Assert.Same(mine, accessor.Read(ReadOptions.ReturnCachedObjectIfValid).CachedObject);

            // With caching off, the read returns the stored bytes, and the UpdateCache after it
            // leaves no valid cached object.
            accessor.AllowCaching = false;
            Assert.Equal(new byte[] { 1, 2, 3 }, accessor.Read(ReadOptions.ReturnCachedObjectIfValid).Bytes);
            accessor.UpdateCache(accessor.Read(ReadOptions.None), mine);
            Assert.False(accessor.Read(ReadOptions.ReturnCachedObjectIfValid).IsCachedObjectValid);
        }
    }

    [Fact]
    public void MaxCacheKBLimitsTheCache()
    {
        int before = DataAccessor.MaxCacheKB;
        Assert.Equal(100000, before);   // the default when the store configures no size
        // A negative size is refused with ArgumentOutOfRangeException before anything changes.
        Assert.Throws<ArgumentOutOfRangeException>(() => DataAccessor.MaxCacheKB = -1);
        try
        {
            // Zero is accepted, and then nothing fits in the cache, so the UpdateCache below
            // leaves no valid cached object.
            DataAccessor.MaxCacheKB = 0;
            Assert.Equal(0, DataAccessor.MaxCacheKB);
            using (DataAccessor accessor = new DataAccessor(Guid.NewGuid(), false))
            {
                accessor.Create(5, new byte[] { 1 }, 0, 1);
                accessor.UpdateCache(accessor.Read(ReadOptions.None), new object());
                Assert.False(accessor.Read(ReadOptions.ReturnCachedObjectIfValid).IsCachedObjectValid);
            }

            // An object too large for the cache drops the cached one it replaces: after a clear,
            // the new object has the old one's version.
            DataAccessor.MaxCacheKB = 1;
            ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("cache-" + Guid.NewGuid());
            using (DataAccessor accessor = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false))
            {
                accessor.Create(5, (object)"small");
                ns.Clear();
                // A string of 2000 characters is larger than the 1 KB limit, so the cache cannot
                // hold it in place of "small".
                string large = new string('x', 2000);
                accessor.Create(5, (object)large);
                ReadResult result;
                // The read must return the large string and not the cached "small", even though
                // after the clear both objects have the same version.
                Assert.Equal(large, accessor.ReadObject(ReadOptions.ReturnCachedObjectIfValid, out result));
            }
        }
        finally
        {
            // Restores the shared limit even if an assert failed.
            DataAccessor.MaxCacheKB = before;
        }
    }

    // The handle pool and the accessor factory are set once per AppDomain, so these run in a new one.
    private static string RunInNewAppDomain(CrossAppDomainDelegate body, string configFile)
    {
        // ApplicationBase points at the test assembly's folder so the new domain can load it.
        // ConfigurationFile supplies that domain's appSettings, or none when it is null.
        AppDomainSetup setup = new AppDomainSetup
        {
            ApplicationBase = Path.GetDirectoryName(typeof(CacheTests).Assembly.Location),
            ConfigurationFile = configFile
        };
        AppDomain domain = AppDomain.CreateDomain("fresh", null, setup);
        try
        {
            // DoCallBack runs the static method inside the new domain. Its result comes back as a
            // string through the domain's "result" data slot.
            domain.DoCallBack(body);
            return (string)domain.GetData("result");
        }
        finally
        {
            // Unloading the domain in finally throws away its handle pool and factory, so they
            // never affect other tests.
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// Forwards only the key. The config file below registers this type, while UnregisteredAccessor
    /// stays unregistered.
    /// </summary>
    public class OrderAccessor : DataAccessor
    {
        public OrderAccessor(StateServerKey key) : base(key) { }
    }

    public class UnregisteredAccessor : DataAccessor
    {
        public UnregisteredAccessor(StateServerKey key) : base(key) { }
    }

    /// <summary>
    /// Has no members and is used only to try to replace a factory that already exists.
    /// </summary>
    private class OtherFactory : DataAccessorFactory
    {
    }

    private static void CreateAccessorsBack()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("accessors");
        StateServerKey order = ns.CreateKey(Guid.NewGuid()), other = ns.CreateKey(Guid.NewGuid());
        using (DataAccessor accessor = new OrderAccessor(order))
            accessor.Create(5, new byte[] { 1 }, 0, 1);
        using (DataAccessor accessor = new UnregisteredAccessor(other))
            accessor.Create(5, new byte[] { 2 }, 0, 1);
        // Query returns keys from the store, and IndexOf finds each created key among them.
        QueryResult found = ns.Query(null);
        // Recreating accessors from the queried keys gives OrderAccessor for the registered
        // subtype and plain DataAccessor for the other, so the string starts "OrderAccessor
        // DataAccessor".
        string result = DataAccessor.CreateDataAccessor(found[found.IndexOf(order)]).GetType().Name + " "
            + DataAccessor.CreateDataAccessor(found[found.IndexOf(other)]).GetType().Name;
        try
        {
            // The CreateDataAccessor calls above already made a factory, so this set throws
            // InvalidOperationException and " set once" is appended.
            DataAccessor.DataAccessorFactory = new OtherFactory();
        }
        catch (InvalidOperationException)
        {
            result += " set once";
        }
        AppDomain.CurrentDomain.SetData("result", result);
    }

    [Fact]
    public void RegisteredSubtypeIsCreatedBackFromItsKey()
    {
        string config = Path.GetTempFileName();
        // The appSettings entry names OrderAccessor by its assembly-qualified name, which the new
        // domain reads as its configuration.
        File.WriteAllText(config, "<configuration><appSettings><add key=\"sydavan_RegisteredDataAccessorSubtype_7\" value=\""
            + typeof(OrderAccessor).AssemblyQualifiedName + "\"/></appSettings></configuration>");
        try
        {
            Assert.Equal("OrderAccessor DataAccessor set once", RunInNewAppDomain(CreateAccessorsBack, config));
        }
        finally
        {
            // The temporary config file is deleted even when the assert fails.
            File.Delete(config);
        }
    }

    private static void SizeThePool()
    {
        string result = "";
        // Both 0 and 1025 are refused with ArgumentOutOfRangeException, and each refusal adds
        // "<size> refused, " to the result.
        foreach (int size in new[] { 0, 1025 })
        {
            try
            {
                DataAccessor.ConcurrentRequests = size;
            }
            catch (ArgumentOutOfRangeException)
            {
                result += size + " refused, ";
            }
        }
        // A size of 2 is accepted, and the Create that follows makes the pool exist.
        DataAccessor.ConcurrentRequests = 2;
        using (DataAccessor accessor = new DataAccessor(Guid.NewGuid(), false))
            accessor.Create(5, new byte[] { 1 }, 0, 1);
        try
        {
            // Once the pool exists the size cannot change, so this throws
            // InvalidOperationException and the value is still 2.
            DataAccessor.ConcurrentRequests = 3;
        }
        catch (InvalidOperationException)
        {
            result += "fixed at " + DataAccessor.ConcurrentRequests;
        }
        AppDomain.CurrentDomain.SetData("result", result);
    }

    [Fact]
    public void PoolSizeIsCheckedAndFixedOnceThePoolExists()
    {
        // The string comes from the two refusals followed by "fixed at 2" from the refused change.
        Assert.Equal("0 refused, 1025 refused, fixed at 2", RunInNewAppDomain(SizeThePool, null));
    }
}

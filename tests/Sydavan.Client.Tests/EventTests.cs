/*
 * Tests expiry and dependency events raised through the static DataAccessor.ObjectExpired event.
 * The static constructor tries to install TypedFactory for the whole process. CreateExpiring makes
 * objects with a 1-second absolute timeout, and each handler filters events by key, records what
 * it saw and signals a ManualResetEventSlim or counter that the test thread waits on. GoneSoon
 * then polls until the store has removed the object. The tests also check that adding and removing
 * a handler switches the namespace's IsRegisteredForEvents on and off, and that registration can
 * be changed by hand.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Sydavan.Client;
using Xunit;

// Objects expire on the store's timer (every 100 ms); timeouts are whole seconds, so each test uses
// 1-second timeouts and waits a few seconds at most for the event.
public class EventTests
{
    /// <summary>
    /// Upper bound for waiting on an event or on an object's removal, several times the 1-second
    /// timeout.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    public class TypedAccessor : DataAccessor
    {
        public TypedAccessor(StateServerKey key) : base(key, false) { }
    }

    // A caller's factory that maps type index 9 to its accessor type.
    class TypedFactory : DataAccessorFactory
    {
        protected override Type GetTypeFor(int typeIndex)
        {
            // Any other index goes to the base factory's mapping.
            return typeIndex == 9 ? typeof(TypedAccessor) : base.GetTypeFor(typeIndex);
        }
    }

    // The factory is process-wide and can be set only while no factory exists yet.
    static EventTests()
    {
        // If a factory already exists, the set throws and the empty catch swallows the exception.
        // The IsType check in EventGivesAccessorOfTheRegisteredType then fails and reports it.
        try
        {
            DataAccessor.DataAccessorFactory = new TypedFactory();
        }
        catch (InvalidOperationException)
        {
        }
    }

    static ApplicationNamespace NewNamespace()
    {
        return ApplicationNamespace.GetNamespaceFor("EventTests." + Guid.NewGuid());
    }

    // An absolute timeout, so that reading the object does not put off its expiry.
    static CreateInfo OneSecond()
    {
        return new CreateInfo(TimeSpan.FromSeconds(1)) { IsAbsoluteTimeout = true };
    }

    static DataAccessor CreateExpiring(StateServerKey key)
    {
        var accessor = DataAccessor.CreateDataAccessor(key, false);
        accessor.Create(OneSecond(), new byte[] { 7 }, 0, 1, false);
        return accessor;
    }

    static bool Exists(DataAccessor accessor)
    {
        // ObjectMayNotExist turns a missing object into a status instead of a thrown error, so the
        // method just returns false.
        return accessor.Read(ReadOptions.ObjectMayNotExist).Status == StateServerResult.Success;
    }

    // The store removes an object right after its handler returns: poll briefly for that.
    static bool GoneSoon(DataAccessor accessor)
    {
        // Polls every 20 ms and returns false if the object is still there after Wait.
        var watch = Stopwatch.StartNew();
        while (Exists(accessor))
        {
            if (watch.Elapsed > Wait)
                return false;
            Thread.Sleep(20);
        }
        return true;
    }

    [Fact]
    public void ExpiredObjectRaisesEventWithKeyAndCode()
    {
        var ns = NewNamespace();
        var key = ns.CreateKey(Guid.NewGuid());
        // Starts at 0 so that only the handler can set ObjectTimeout, and a missed event fails the
        // Equal below.
        StateServerEventCode code = 0;
        var fired = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != key) return;
            code = e.EventCode;
            fired.Set();
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            // Adding the handler has already registered this brand-new namespace for events.
            Assert.True(ns.IsRegisteredForEvents);
            var accessor = CreateExpiring(key);
            Assert.True(fired.Wait(Wait));
            Assert.Equal(StateServerEventCode.ObjectTimeout, code);
            // The handler sets no disposition, so the store removes the object once the handler
            // returns.
            Assert.True(GoneSoon(accessor));
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void SaveKeepsTheObjectAndRemoveLetsItGo()
    {
        var ns = NewNamespace();
        var key = ns.CreateKey(Guid.NewGuid());
        int calls = 0;
        var saved = new ManualResetEventSlim();
        var removed = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != key) return;
            // Increment returns the new count, so only the first call picks Save and any later
            // call takes the other branch.
            if (Interlocked.Increment(ref calls) == 1)
            {
                // Save keeps the object through this expiry. It times out again a second later,
                // and that second event sets no disposition, so the object is removed.
                e.ObjectDisposition = ObjectDisposition.Save;
                saved.Set();
            }
            else
            {
                removed.Set();
            }
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            var accessor = CreateExpiring(key);
            Assert.True(saved.Wait(Wait));
            // Between the two events the object is still readable with its original byte.
            Assert.Equal(new byte[] { 7 }, accessor.Read(ReadOptions.None).Bytes);
            Assert.True(removed.Wait(Wait));
            Assert.True(GoneSoon(accessor));
            // Exactly two events arrive: the saved expiry and the one that removes the object.
            Assert.Equal(2, calls);
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void RemoveDropsTheCachedCopy()
    {
        var ns = NewNamespace();
        var key = ns.CreateKey(Guid.NewGuid());
        var cached = DataAccessor.CreateDataAccessor(key, false);
        // This Create also takes the object "old", which the accessor can later hand back as a
        // cached copy.
        cached.Create(OneSecond(), "old", new byte[] { 1 }, 0, 1, false);
        var removed = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key == key) removed.Set();
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            Assert.True(removed.Wait(Wait));
            Assert.True(GoneSoon(cached));
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
        // A new object under the same key, created through a different accessor after the removal.
        DataAccessor.CreateDataAccessor(key, false).Create(new CreateInfo(), new byte[] { 2 }, 0, 1, false);
        var result = cached.Read(ReadOptions.ReturnCachedObjectIfValid);
        // The old accessor must not return its cached "old" for the new object. It returns the new
        // bytes instead.
        Assert.False(result.IsCachedObjectValid);
        Assert.Equal(new byte[] { 2 }, result.Bytes);
    }

    [Fact]
    public void UnsubscribingStopsTheEvents()
    {
        var ns = NewNamespace();
        var key = ns.CreateKey(Guid.NewGuid());
        int calls = 0;
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key == key) Interlocked.Increment(ref calls);
        };
        DataAccessor.ObjectExpired += handler;
        Assert.True(ns.IsRegisteredForEvents);
        // Removing the handler also unregisters the namespace, so the expiry below raises no event
        // for it.
        DataAccessor.ObjectExpired -= handler;
        Assert.False(ns.IsRegisteredForEvents);

        Assert.True(GoneSoon(CreateExpiring(key)));
        Assert.Equal(0, calls);
    }

    [Fact]
    public void NamespaceRegistrationChoosesWhichAppIdsDeliverEvents()
    {
        var ns = NewNamespace();
        var quietKey = ns.CreateKey(Guid.NewGuid());
        var heardKey = ns.CreateKey(Guid.NewGuid());
        int quietCalls = 0;
        var heard = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key == quietKey) Interlocked.Increment(ref quietCalls);
            if (e.Key == heardKey) heard.Set();
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            // Switching registration off by hand silences this namespace even while the handler
            // stays subscribed.
            ns.IsRegisteredForEvents = false;
            Assert.False(ns.IsRegisteredForEvents);
            Assert.True(GoneSoon(CreateExpiring(quietKey)));
            Assert.Equal(0, quietCalls);

            // Registering the namespace's AppId through StateServerKey switches it back on, and
            // the namespace's own property shows this.
            StateServerKey.RegisterForEvents(ns.AppId);
            Assert.True(ns.IsRegisteredForEvents);
            CreateExpiring(heardKey);
            Assert.True(heard.Wait(Wait));
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void EventGivesAccessorOfTheRegisteredType()
    {
        // Holds only if the static constructor managed to install TypedFactory.
        Assert.IsType<TypedFactory>(DataAccessor.DataAccessorFactory);
        var ns = NewNamespace();
        // The object is created by a TypedAccessor. The accessor the event hands over is built
        // separately, and its type shows whether the factory's mapping was used.
        var accessor = new TypedAccessor(ns.CreateKey(Guid.NewGuid()));
        DataAccessor fromEvent = null;
        var fired = new ManualResetEventSlim();
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.Key != accessor.Key) return;
            fromEvent = e.DataAccessor;
            fired.Set();
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            accessor.Create(OneSecond(), new byte[] { 1 }, 0, 1, false);
            Assert.True(fired.Wait(Wait));
            Assert.IsType<TypedAccessor>(fromEvent);
            Assert.True(fromEvent.Key == accessor.Key);
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }

    [Fact]
    public void DependentsRemovedWithTheirParentRaiseDependency()
    {
        var ns = NewNamespace();
        var parent = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        parent.Create(new CreateInfo(), new byte[] { 1 }, 0, 1, false);
        var kept = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        var dropped = DataAccessor.CreateDataAccessor(ns.CreateKey(Guid.NewGuid()), false);
        // Both dependents share one CreateInfo that names the parent as their only dependency.
        var withParent = new CreateInfo { Dependencies = new[] { parent.Key } };
        kept.Create(withParent, new byte[] { 2 }, 0, 1, false);
        dropped.Create(withParent, new byte[] { 3 }, 0, 1, false);

        int keptCalls = 0, droppedCalls = 0;
        ObjectExpiredEventHandler handler = (s, e) =>
        {
            if (e.EventCode != StateServerEventCode.Dependency) return;
            if (e.Key == kept.Key)
            {
                Interlocked.Increment(ref keptCalls);
                e.ObjectDisposition = ObjectDisposition.Save;
            }
            if (e.Key == dropped.Key) Interlocked.Increment(ref droppedCalls);
        };
        DataAccessor.ObjectExpired += handler;
        try
        {
            // The asserts straight after Delete do no waiting, so both Dependency handlers must
            // have run by the time Delete returns.
            parent.Delete();
            Assert.Equal(1, keptCalls);
            Assert.Equal(1, droppedCalls);
            // Save keeps the dependent that chose it, while the other one is removed along with
            // its parent.
            Assert.True(Exists(kept));
            Assert.False(Exists(dropped));
        }
        finally
        {
            DataAccessor.ObjectExpired -= handler;
        }
    }
}

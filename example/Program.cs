// A caller's first use of Sydavan.Client: one object from creation to deletion, a query by an
// index value, and an expiry event.
using System;
using System.Threading;
using Sydavan.Client;

class Program
{
    static void Main()
    {
        // The same id opens a second accessor below, so both refer to one object.
        Guid id = Guid.NewGuid();
        using (var accessor = new DataAccessor(id, false))
        {
            var metadata = new ObjectMetadata();
            // The query below uses this slot 0 value to find the object.
            metadata.IndexCollection[0] = new IndexValue("example");
            accessor.Put(new CreateInfo(20), "hello", metadata);
            Console.WriteLine("created:  " + accessor.ReadObject());

            accessor.Update("hello again");
            Console.WriteLine("updated:  " + accessor.ReadObject());

            accessor.AcquireOrUpdateLock(true);
            // A second accessor on the same id shows what another caller gets while the first
            // holds the lock.
            using (var other = new DataAccessor(id, false))
                Console.WriteLine("locked:   " + accessor.IsLocked + ", another accessor gets " + other.AcquireOrUpdateLock(false));
            accessor.ReleaseLock();
            Console.WriteLine("unlocked: " + !accessor.IsLocked);

            ExtendedObjectMetadata m = accessor.ReadMetadata(ReadOptions.None).Metadata;
            Console.WriteLine("metadata: timeout " + m.TimeoutTimeSpan + ", " + m.ObjectSize + " bytes, "
                + m.UpdateCount + " update(s), " + m.ReadCount + " read(s)");

            var query = new IndexCollection();
            query[0] = new IndexValue("example");
            // Query is static, so each key found is compared with this accessor's key to mark
            // which one is this object.
            foreach (StateServerKey key in DataAccessor.Query(query))
                Console.WriteLine("query:    found " + key + (key.Equals(accessor.Key) ? " (this object)" : ""));

            accessor.Delete();
            // After Delete, a null from ReadObject(false) prints as "null".
            Console.WriteLine("deleted:  read gives " + (accessor.ReadObject(false) ?? "null"));
        }

        using (var expired = new AutoResetEvent(false))
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            // ObjectExpired is static, so the handler ignores keys of other objects.
            ObjectExpiredEventHandler handler = (sender, e) =>
            {
                if (e.Key.Equals(accessor.Key))
                {
                    Console.WriteLine("expired:  " + e.Key + " (" + e.EventCode + ")");
                    expired.Set();
                }
            };
            // Subscribing before Create means an expiry within the one-second timeout cannot be
            // missed.
            DataAccessor.ObjectExpired += handler;
            accessor.Create(new CreateInfo(TimeSpan.FromSeconds(1)), "short-lived");
            // The wait is capped at ten seconds; a missed event sets exit code 1 instead of
            // blocking forever.
            if (!expired.WaitOne(TimeSpan.FromSeconds(10)))
            {
                Console.WriteLine("expired:  no event within 10 seconds");
                Environment.ExitCode = 1;
            }
            // Removing the handler drops the static event's reference to the lambda and what it
            // captures.
            DataAccessor.ObjectExpired -= handler;
        }
    }
}

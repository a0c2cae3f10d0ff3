/*
 * Runs the main DataAccessor operations against the store and checks what each leaves behind. It
 * covers create in byte, object and asynchronous forms, the read overloads for present and missing
 * objects, update that keeps or gives up the lock, put, delete, explicit locking, metadata reads
 * and metadata updates. An object passed beside the bytes comes back by reference from ReadObject,
 * while Read still returns the stored bytes.
 */
using System;
using System.Threading;
using Sydavan.Client;
using Xunit;

public class ObjectTests
{
    static readonly byte[] Data = { 1, 2, 3 };

    [Fact]
    public void CreatedObjectReadsBack()
    {
        var id = Guid.NewGuid();
        using (var creator = new DataAccessor(id, false))
        using (var other = new DataAccessor(id, false))
        {
            // Offset 1 and count 3 store bytes 1, 2, 3 of the four-byte array, which equals Data.
            // The trailing true leaves creator holding the lock.
            creator.Create(new CreateInfo(TimeSpan.FromMinutes(5)), new byte[] { 9, 1, 2, 3 }, 1, 3, true);
            Assert.True(creator.IsLocked);
            // A non-throwing lock request sees creator's lock as ObjectAlreadyLocked, yet a plain
            // Read from this accessor, built with false, still succeeds.
            Assert.Equal(StateServerResult.ObjectAlreadyLocked, other.AcquireOrUpdateLock(false));
            Assert.Equal(Data, other.Read());
            Assert.Throws<ObjectExistsException>(() => other.Create(5, Data, 0, 3));
        }
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            // A string given to Create comes back equal from ReadObject.
            accessor.Create(5, "text");
            Assert.Equal("text", accessor.ReadObject());
        }
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            var cached = new object();
            // The asynchronous create takes a cached object beside the bytes. ReadObject then
            // returns that same instance, and Read returns the stored bytes.
            accessor.EndCreate(accessor.BeginCreate(new CreateInfo(5), cached, Data, 0, 3, false, null, null));
            Assert.Same(cached, accessor.ReadObject());
            Assert.Equal(Data, accessor.Read());
        }
    }

    [Fact]
    public void ReadFormsAnswerPresentAndMissingObjects()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            // For a missing object, Read(false) and ReadObject(false) give null, the parameterless
            // forms and ReadOptions.None throw ObjectNotFoundException, and ObjectMayNotExist
            // reports ObjectNotFound as a status.
            Assert.Null(accessor.Read(false));
            Assert.Throws<ObjectNotFoundException>(() => accessor.Read());
            Assert.Equal(StateServerResult.ObjectNotFound, accessor.Read(ReadOptions.ObjectMayNotExist).Status);
            Assert.Throws<ObjectNotFoundException>(() => accessor.Read(ReadOptions.None));
            Assert.Null(accessor.ReadObject(false));
            Assert.Throws<ObjectNotFoundException>(() => accessor.ReadObject());

            accessor.Create(5, "value");
            Assert.Equal("value", accessor.ReadObject(false));
            ReadResult result;
            Assert.Equal("value", accessor.ReadObject(ReadOptions.None, out result));
            Assert.False(accessor.IsLocked);
            using (var done = new ManualResetEvent(false))
            {
                ReadResult locked = default(ReadResult);
                // The callback finishes the read and sets the event. The test waits at most 5
                // seconds, and LockObject leaves the accessor holding the lock.
                accessor.BeginRead(ReadOptions.LockObject, ar => { locked = accessor.EndRead(ar); done.Set(); }, null);
                Assert.True(done.WaitOne(5000));
                Assert.Equal(StateServerResult.Success, locked.Status);
            }
            Assert.True(accessor.IsLocked);
        }
    }

    [Fact]
    public void UpdateReplacesTheObjectAndKeepsOrReleasesTheLock()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), true))
        {
            accessor.Create(5, Data, 0, 3);
            // Read from this accessor, built with true, leaves it holding the lock, which the
            // update with false then keeps.
            accessor.Read();
            accessor.Update(new byte[] { 4, 5 }, 0, 2, false);
            Assert.True(accessor.IsLocked);
            Assert.Equal(new byte[] { 4, 5 }, accessor.Read());
            var cached = new object();
            // The asynchronous update with true gives up the lock and stores cached as the object
            // ReadObject returns.
            accessor.EndUpdate(accessor.BeginUpdate(cached, new byte[] { 6 }, 0, 1, true, null, null));
            Assert.False(accessor.IsLocked);
            Assert.Same(cached, accessor.ReadObject());
            // The two updates give UpdateCount 2; the create adds nothing to it.
            Assert.Equal(2u, accessor.ReadMetadata(ReadOptions.None).Metadata.UpdateCount);
        }
    }

    [Fact]
    public void PutCreatesOrUpdatesWithMetadata()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            var metadata = new ObjectMetadata();
            metadata.IndexCollection[2] = new IndexValue("red");
            var p = new PutParams { CreateInfo = new CreateInfo(5), ObjectMetadata = metadata };
            Assert.Equal(PutResult.ObjectCreated, accessor.Put(p, "first"));
            // The same params create on the first put and update on the second, depending on
            // whether the object exists; the metadata's slot 2 value is kept.
            Assert.Equal(PutResult.ObjectUpdated, accessor.Put(p, "second"));
            Assert.Equal("second", accessor.ReadObject());
            Assert.Equal(new IndexValue("red"), accessor.ReadMetadata(ReadOptions.None).Metadata.IndexCollection[2]);
        }
    }

    [Fact]
    public void DeleteRemovesTheObject()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            accessor.Create(5, Data, 0, 3);
            accessor.Delete();
            Assert.Null(accessor.Read(false));
            // ObjectMayNotExist turns a delete of a missing object into
            // DeleteResult.ObjectNotFound, while a plain delete throws.
            Assert.Equal(DeleteResult.ObjectNotFound, accessor.Delete(DeleteOptions.ObjectMayNotExist));
            Assert.Throws<ObjectNotFoundException>(() => accessor.Delete());

            accessor.Create(5, Data, 0, 3);
            accessor.EndDelete(accessor.BeginDelete(null, null));
            Assert.Null(accessor.Read(false));

            // Deleting an object while holding its lock succeeds and clears IsLocked.
            accessor.Create(5, Data, 0, 3, true);
            accessor.Delete();
            Assert.False(accessor.IsLocked);
            Assert.Null(accessor.Read(false));
        }
    }

    [Fact]
    public void LockKeepsOtherAccessorsOutUntilReleasedOrDisposed()
    {
        var id = Guid.NewGuid();
        using (var other = new DataAccessor(id, false))
        {
            using (var holder = new DataAccessor(id, false))
            {
                holder.Create(5, Data, 0, 3);
                Assert.Equal(StateServerResult.Success, holder.AcquireOrUpdateLock(true));
                Assert.True(holder.IsLocked);
                Assert.Throws<ObjectLockedException>(() => other.AcquireOrUpdateLock(true));
                holder.ReleaseLock();
                Assert.False(holder.IsLocked);
                Assert.Equal(StateServerResult.Success, other.AcquireOrUpdateLock(true));
                other.ReleaseLock();
                // holder takes the lock again and is disposed without releasing it. other's later
                // non-throwing request returns Success, so disposal freed the lock.
                holder.AcquireOrUpdateLock(true);
            }
            Assert.Equal(StateServerResult.Success, other.AcquireOrUpdateLock(false));
        }
    }

    [Fact]
    public void ReadMetadataTellsHowTheObjectWasCreated()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            // CreateTime is accepted within a window two seconds wider on each side than the
            // create call.
            var before = DateTime.UtcNow.AddSeconds(-2);
            accessor.Create(new CreateInfo(TimeSpan.FromMinutes(7)) { IsAbsoluteTimeout = true }, new byte[10], 0, 10, false);
            accessor.Read();
            ExtendedObjectMetadata m = accessor.ReadMetadata(ReadOptions.None).Metadata;
            Assert.Equal(TimeSpan.FromMinutes(7), m.TimeoutTimeSpan);
            Assert.Equal(TimeoutType.Absolute, m.TimeoutType);
            Assert.Equal(10, m.ObjectSize);
            // The one Read gives ReadCount 1, and the create leaves UpdateCount at 0.
            Assert.Equal(1u, m.ReadCount);
            Assert.Equal(0u, m.UpdateCount);
            Assert.InRange(m.CreateTime, before, DateTime.UtcNow.AddSeconds(2));
            Assert.False(accessor.IsLocked);

            // The copy keeps the timeout type and read count of m and reports AllowRemoteAccess as
            // true.
            var copy = new CopiedMetadata(m);
            Assert.Equal(TimeoutType.Absolute, copy.TimeoutType);
            Assert.Equal(1u, copy.ReadCount);
            Assert.True(copy.AllowRemoteAccess);
        }
    }

    /// <summary>
    /// Subclass whose only purpose is to reach ExtendedObjectMetadata's copy constructor.
    /// </summary>
    private class CopiedMetadata : ExtendedObjectMetadata
    {
        public CopiedMetadata(ExtendedObjectMetadata copyFrom) : base(copyFrom) { }
    }

    [Fact]
    public void UpdateMetadataAndResetTimeoutChangeTheObject()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            accessor.Create(5, Data, 0, 3);
            var metadata = new ObjectMetadata();
            metadata.IndexCollection[0] = new IndexValue(42);
            accessor.UpdateMetadata(metadata, false);
            // ResetObjectTimeout replaces the 5-minute timeout with 90 minutes, and neither this
            // call nor UpdateMetadata leaves a lock.
            accessor.ResetObjectTimeout(TimeSpan.FromMinutes(90));
            ExtendedObjectMetadata m = accessor.ReadMetadata(ReadOptions.None).Metadata;
            Assert.Equal(new IndexValue(42), m.IndexCollection[0]);
            Assert.Equal(TimeSpan.FromMinutes(90), m.TimeoutTimeSpan);
            Assert.False(accessor.IsLocked);
        }
    }
}

/*
 * Checks the rules the store enforces through DataAccessor. These cover a lock held by another
 * accessor, put options that require or forbid an existing object, and version checks on put and
 * delete. They also cover not-found reporting, offset and count bounds, and the accepted timeout
 * range. Each test keys its object by a new GUID, so the object starts absent.
 */
using System;
using Sydavan.Client;
using Xunit;

public class ObjectRuleTests
{
    /// <summary>
    /// Three-byte payload for calls where the content does not matter.
    /// </summary>
    static readonly byte[] Data = { 1, 2, 3 };

    [Fact]
    public void LockHeldByOneAccessorRefusesAnother()
    {
        var id = Guid.NewGuid();
        using (var holder = new DataAccessor(id, true))
        using (var other = new DataAccessor(id, true))
        {
            // The trailing true creates the object locked by holder, so other's read, update,
            // delete and metadata update are each refused below.
            holder.Create(5, Data, 0, 3, true);
            Assert.Throws<ObjectLockedException>(() => other.Read());
            // ObjectMayBeLocked turns the refusal into an ObjectAlreadyLocked status instead of an
            // ObjectLockedException.
            Assert.Equal(StateServerResult.ObjectAlreadyLocked, other.Read(ReadOptions.ObjectMayBeLocked).Status);
            Assert.Throws<ObjectLockedException>(() => other.Update(Data, 0, 3));
            Assert.Throws<ObjectLockedException>(() => other.Delete());
            Assert.Throws<ObjectLockedException>(() => other.UpdateMetadata(new ObjectMetadata(), false));
            // The refused calls leave other without the lock.
            Assert.False(other.IsLocked);
            holder.Update(new byte[] { 7 }, 0, 1);
            // holder's update without a final argument lets go of the lock, so other can now read
            // the new single byte.
            Assert.Equal(new byte[] { 7 }, other.Read());
        }
    }

    [Fact]
    public void PutOptionsRequireOrForbidAnExistingObject()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            var mustExist = new PutParams { PutOptions = PutOptions.ObjectMustExist };
            // ObjectMustExist on an absent object throws ObjectNotFoundException. A PutParams with
            // neither options nor CreateInfo is refused with ArgumentException.
            Assert.Throws<ObjectNotFoundException>(() => accessor.Put(mustExist, "x"));
            Assert.Throws<ArgumentException>(() => accessor.Put(new PutParams(), "x"));
            var mustNotExist = new PutParams { PutOptions = PutOptions.ObjectMustNotExist, CreateInfo = new CreateInfo(5) };
            Assert.Equal(PutResult.ObjectCreated, accessor.Put(mustNotExist, "x"));
            // ObjectMustNotExist creates once and then throws ObjectExistsException, because "x"
            // is already stored.
            Assert.Throws<ObjectExistsException>(() => accessor.Put(mustNotExist, "y"));
            Assert.Equal(PutResult.ObjectUpdated, accessor.Put(mustExist, "z"));
            Assert.Equal("z", accessor.ReadObject());
            // The create's CreateInfo(5) set a 5-minute timeout, and the plain ObjectMustExist
            // update kept it.
            Assert.Equal(TimeSpan.FromMinutes(5), accessor.ReadMetadata(ReadOptions.None).Metadata.TimeoutTimeSpan);
            // With UpdateObjectTimeout added, the update also applies the CreateInfo timeout, here
            // 44 minutes.
            mustExist.PutOptions |= PutOptions.UpdateObjectTimeout;
            mustExist.CreateInfo = new CreateInfo(44);
            accessor.Put(mustExist, "t");
            Assert.Equal(TimeSpan.FromMinutes(44), accessor.ReadMetadata(ReadOptions.None).Metadata.TimeoutTimeSpan);
        }
    }

    [Fact]
    public void StaleVersionIsRefused()
    {
        var id = Guid.NewGuid();
        using (var mine = new DataAccessor(id, false))
        using (var theirs = new DataAccessor(id, false))
        {
            var p = new PutParams { CreateInfo = new CreateInfo(5) };
            mine.Put(p, "v1");
            // From here mine's puts succeed only if no other accessor has written since mine's own
            // last write. The "theirs" update therefore makes v3 fail.
            p.PutOptions = PutOptions.UpdateIfSameVersion;
            Assert.Equal(PutResult.ObjectUpdated, mine.Put(p, "v2"));
            theirs.Update("theirs");
            Assert.Throws<OptimisticLockException>(() => mine.Put(p, "v3"));
            Assert.Equal("theirs", theirs.ReadObject());

            // DeleteIfSameVersion without a version throws ArgumentException. After the three
            // writes v1, v2 and "theirs", version 2 is refused and version 3 deletes.
            Assert.Throws<ArgumentException>(() => mine.Delete(DeleteOptions.DeleteIfSameVersion));
            Assert.Throws<OptimisticLockException>(() => mine.Delete(DeleteOptions.DeleteIfSameVersion, 2));
            Assert.Equal(DeleteResult.Success, mine.Delete(DeleteOptions.DeleteIfSameVersion, 3));
            // Once deleted, a version-checked put finds nothing and throws
            // ObjectNotFoundException.
            Assert.Throws<ObjectNotFoundException>(() => mine.Put(p, "v4"));
            Assert.Null(mine.Read(false));
        }
    }

    [Fact]
    public void MissingObjectIsReportedAsNotFound()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            Assert.Throws<ObjectNotFoundException>(() => accessor.Update(Data, 0, 3));
            Assert.Throws<ObjectNotFoundException>(() => accessor.UpdateMetadata(new ObjectMetadata(), false));
            Assert.Throws<ObjectNotFoundException>(() => accessor.ResetObjectTimeout(TimeSpan.FromMinutes(1)));
            Assert.Throws<ObjectNotFoundException>(() => accessor.ReadMetadata(ReadOptions.None));
            Assert.Equal(StateServerResult.ObjectNotFound, accessor.ReadMetadata(ReadOptions.ObjectMayNotExist).Status);
            // AcquireOrUpdateLock(false) reports a missing object as a status, while true makes it
            // throw.
            Assert.Equal(StateServerResult.ObjectNotFound, accessor.AcquireOrUpdateLock(false));
            Assert.Throws<ObjectNotFoundException>(() => accessor.AcquireOrUpdateLock(true));
        }
    }

    [Fact]
    public void OffsetAndCountMustLieInsideTheArray()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            var info = new CreateInfo(5);
            // A negative offset or count throws ArgumentOutOfRangeException. Offset 1 with count 3
            // overruns the 3-byte array (1 + 3 > 3) and throws ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => accessor.Create(info, Data, -1, 1, false));
            Assert.Throws<ArgumentOutOfRangeException>(() => accessor.Create(info, Data, 0, -1, false));
            Assert.Throws<ArgumentException>(() => accessor.Create(info, Data, 1, 3, false));
            Assert.Throws<ArgumentNullException>(() => accessor.Create(info, null, 0, 1, false));
            Assert.Throws<ArgumentException>(() => accessor.Update(Data, 2, 2));
            // Offset 3 with count 1 overruns too. None of the refused calls stored anything, as
            // the null read confirms.
            Assert.Throws<ArgumentException>(() => accessor.Put(info, Data, 3, 1, null));
            Assert.Null(accessor.Read(false));
            // An offset equal to the length with count 0 is in range and stores an empty object.
            accessor.Create(info, Data, 3, 0, false);
            Assert.Equal(new byte[0], accessor.Read());
        }
    }

    [Fact]
    public void TimeoutRangeIsInMinutes()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            // A timeout of 4194303 is accepted, and Metadata.Timeout returns it unchanged.
            accessor.Create(4194303, Data, 0, 3);
            Assert.Equal(4194303, accessor.ReadMetadata(ReadOptions.None).Metadata.Timeout);
        }
        // One more, or a negative span, is refused when the CreateInfo is built, before any store
        // call.
        Assert.Throws<ArgumentOutOfRangeException>(() => new CreateInfo(4194304));
        Assert.Throws<ArgumentOutOfRangeException>(() => new CreateInfo(TimeSpan.FromSeconds(-1)));
    }
}

/*
 * Tests CMapKVAccessor, an accessor built on a StateServerKey whose put, read and remove calls
 * return status values and give back version and flags through out parameters. One test takes an
 * object through create, update, read, a notification read and two removes. Another checks the
 * store-level calls and the name-to-id conversion, and a third checks how Put handles bad
 * arguments. Each test uses a new Guid key so the tests never see each other's objects.
 */
using System;
using Sydavan.Client;
using Xunit;

public class CMapTests
{
    [Fact]
    public void PutReadRemoveThroughTheAgentAccessor()
    {
        var accessor = new CMapKVAccessor(new StateServerKey(Guid.NewGuid()));
        int version, resultFlags;
        // Offset 1 and count 3 store the bytes 1, 2, 3 and skip the leading 9. The first put on
        // the key creates the object at version 1.
        Assert.Equal(PutResult.ObjectCreated, accessor.Put(new byte[] { 9, 1, 2, 3 }, 1, 3, 0, 1, 0, out version, out resultFlags));
        Assert.Equal(1, version);
        // A second put on the same key updates it, and the version goes from 1 to 2.
        Assert.Equal(PutResult.ObjectUpdated, accessor.Put(new byte[] { 4, 5 }, 0, 2, 0, 1, 0, out version, out resultFlags));
        Assert.Equal(2, version);

        ReadResult read = accessor.Read(null, 0, 0, out resultFlags);
        Assert.Equal(StateServerResult.Success, read.Status);
        Assert.Equal(new byte[] { 4, 5 }, read.Bytes);
        // A read that passes another key still returns this object's current bytes {4, 5}.
        read = accessor.Read(null, 0, new StateServerKey(Guid.NewGuid()), 0, out resultFlags);
        Assert.Equal(new byte[] { 4, 5 }, read.Bytes);

        read = accessor.GetEventNotifications(new byte[] { 1 }, 1, 0, out resultFlags);
        Assert.Equal(StateServerResult.Success, read.Status);
        // With nothing pending, the notification read succeeds and returns an empty array.
        Assert.Empty(read.Bytes);

        Assert.Equal(DeleteResult.Success, accessor.Remove());
        // A second remove reports ObjectNotFound instead of throwing, and a read after it sees no
        // object.
        Assert.Equal(DeleteResult.ObjectNotFound, accessor.Remove());
        Assert.Equal(StateServerResult.ObjectNotFound, accessor.Read(null, 0, 0, out resultFlags).Status);
    }

    [Fact]
    public void StoreLevelCallsAnswer()
    {
        var accessor = new CMapKVAccessor(new StateServerKey(Guid.NewGuid()));
        // The test expects the part map to hold 1024 entries.
        Assert.Equal(1024, accessor.GetPartMap().Length);
        Assert.True(accessor.GetMaxSvrConn() > 0);
        string name = "cmap-" + Guid.NewGuid();
        // The accessor's conversion must give the same id as StateServerKey.AppNameToId with
        // false, so both paths address the same application.
        Assert.Equal(StateServerKey.AppNameToId(name, false), CMapKVAccessor.ConvertAppNameToAppId(name));
        Assert.NotEqual(CMapKVAccessor.ConvertAppNameToAppId(name), CMapKVAccessor.ConvertAppNameToAppId(name + "x"));
    }

    [Fact]
    public void PutRefusesBadOffsetAndCount()
    {
        var accessor = new CMapKVAccessor(new StateServerKey(Guid.NewGuid()));
        int version, resultFlags;
        Assert.Throws<ArgumentOutOfRangeException>(() => accessor.Put(new byte[2], -1, 1, 0, 1, 0, out version, out resultFlags));
        Assert.Throws<ArgumentOutOfRangeException>(() => accessor.Put(new byte[2], 0, -1, 0, 1, 0, out version, out resultFlags));
        // Offset 1 with count 2 runs past a 2-byte array. Each value is valid alone, so the
        // refusal is a plain ArgumentException.
        Assert.Throws<ArgumentException>(() => accessor.Put(new byte[2], 1, 2, 0, 1, 0, out version, out resultFlags));
        Assert.Throws<ArgumentNullException>(() => accessor.Put(null, 0, 1, 0, 1, 0, out version, out resultFlags));
        // None of the refused puts created the object.
        Assert.Equal(DeleteResult.ObjectNotFound, accessor.Remove());
    }
}

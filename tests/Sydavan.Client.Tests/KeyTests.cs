/*
 * Tests StateServerKey: how string, Guid and byte-array values become the key's bytes and its
 * display string, and what a key read back from a store query carries. It also checks which key
 * values are refused and how application names map to ids and back. Keys compare by value, so a
 * key from a query equals the key it was created from, and a display string does not affect
 * equality.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Sydavan.Client;
using Xunit;

public class KeyTests
{
    [Fact]
    public void StringKeyIsHashedAndItsStringReadsBackFromTheStore()
    {
        string appName = "keys-" + Guid.NewGuid();
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor(appName);
        StateServerKey key = ns.CreateKey("customer 42");
        // A string key displays as the string itself.
        Assert.Equal("customer 42", key.ToString());
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(key, false))
            accessor.Create(5, new byte[] { 1 }, 0, 1);

        // The key the query returns holds no string of its own: it comes from the store.
        StateServerKey found = ns.Query(null)[0];
        Assert.Equal(key, found);
        Assert.Equal("customer 42", found.GetKeyString());
        // The queried key displays as the application name followed by a bracketed part.
        Assert.StartsWith(appName + "[", found.ToString());
        byte[] hash = SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes("customer 42"));
        // The 32 bytes after the key's first four are the SHA-256 hash of the string's UTF-16
        // bytes, as produced by Encoding.Unicode.
        Assert.Equal(hash, found.ToByteArray().Skip(4).Take(32));

        // The C/C++ agent's put stores no key string: the key then reads back none.
        int version, resultFlags;
        new CMapKVAccessor(ns.CreateKey("customer 43")).Put(new byte[] { 1 }, 0, 1, 0, 1, 0, out version, out resultFlags);
        // Single picks the one key that differs from the first, which is the key the agent's put
        // created.
        StateServerKey agentKey = ns.Query(null).Cast<StateServerKey>().Single(k => !k.Equals(key));
        Assert.Null(agentKey.GetKeyString());
    }

    [Fact]
    public void GuidAndByteKeysCarryTheirValueAndDisplay()
    {
        Guid id = Guid.NewGuid();
        StateServerKey guidKey = new StateServerKey(id);
        Assert.Equal(StateServerKey.DefaultAppId, guidKey.AppId);
        // A Guid key carries the default AppId, and its 16 Guid bytes follow the first four bytes.
        Assert.Equal(id.ToByteArray(), guidKey.ToByteArray().Skip(4).Take(16));
        Assert.Equal(guidKey, ApplicationNamespace.DefaultNamespace.CreateKey(id));

        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("keys-" + Guid.NewGuid());
        StateServerKey plain = ns.CreateKey(new byte[] { 0xAB, 0xCD });
        StateServerKey shown = ns.CreateKey(new byte[] { 0xAB, 0xCD }, "my key");
        // The display string "my key" does not take part in equality.
        Assert.Equal(plain, shown);
        Assert.Equal("my key", shown.ToString());
        // Without a display string, the value shows as hex inside brackets after the namespace
        // name, with ABCD followed by 24 zeros.
        Assert.Equal(ns.AppName + "[ABCD" + new string('0', 24) + "]", plain.ToString());
    }

    [Fact]
    public void EmptyOrTooLongKeyValuesAreRefused()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("keys-" + Guid.NewGuid());
        Assert.Throws<ArgumentException>(() => ns.CreateKey(new byte[0]));
        // Byte keys of 0 and of 35 bytes are refused, while 34 bytes are accepted below.
        Assert.Throws<ArgumentException>(() => ns.CreateKey(Enumerable.Repeat((byte)1, 35).ToArray()));
        Assert.Throws<ArgumentException>(() => ns.CreateKey(""));
        byte[] longest = Enumerable.Repeat((byte)1, 34).ToArray();
        // A 34-byte value comes back unchanged after the key's first four bytes.
        Assert.Equal(longest, ns.CreateKey(longest).ToByteArray().Skip(4));
    }

    [Fact]
    public void AppNamesMapToStableDistinctIds()
    {
        string name = "keys-" + Guid.NewGuid();
        uint id = StateServerKey.AppNameToId(name);
        // The one-argument form and the form with false give the same id for this name.
        Assert.Equal(id, StateServerKey.AppNameToId(name, false));
        Assert.NotEqual(id, StateServerKey.AppNameToId("keys-" + Guid.NewGuid(), false));
        // Looking up the namespace by id returns the name, so creating the id also recorded the
        // name for it.
        Assert.Equal(name, ApplicationNamespace.GetNamespaceFor(id).AppName);
        Assert.Equal(id, new StateServerKey(name, new byte[] { 1 }, null).AppId);
        // An id that no name was registered for is shown as a number.
        Assert.StartsWith("<268435440>[", new StateServerKey(0x0FFFFFF0u, new byte[] { 1 }, null).ToString());
        // So is an id the store holds an empty name for.
        uint unnamed = CMapKVAccessor.ConvertAppNameToAppId("");
        Assert.StartsWith("<" + unnamed + ">[", new StateServerKey(unnamed, new byte[] { 1 }, null).ToString());
    }
}

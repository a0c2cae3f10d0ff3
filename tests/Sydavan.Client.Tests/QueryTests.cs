/*
 * Checks index queries against the store. Objects given index values by put or by UpdateMetadata
 * are found by Query and counted by Count within their namespace, and every given slot must match.
 * The default and global scopes reach further. A FilterCollection is taken only with its default
 * or None match options. Helpers build index collections from alternating slot and value arguments
 * and store objects whose content is the key's text.
 */
using System;
using Sydavan.Client;
using Xunit;

public class QueryTests
{
    private static IndexCollection Fill(IndexCollection indexes, object[] slotsAndValues)
    {
        // Arguments come in pairs, slot then value: (2, red) sets slot 2 to red.
        for (int i = 0; i < slotsAndValues.Length; i += 2)
            indexes[(int)slotsAndValues[i]] = (IndexValue)slotsAndValues[i + 1];
        return indexes;
    }

    private static IndexCollection Indexes(params object[] slotsAndValues)
    {
        return Fill(new IndexCollection(), slotsAndValues);
    }

    private static ObjectMetadata Metadata(params object[] slotsAndValues)
    {
        ObjectMetadata metadata = new ObjectMetadata();
        Fill(metadata.IndexCollection, slotsAndValues);
        return metadata;
    }

    private static void Put(StateServerKey key, ObjectMetadata metadata)
    {
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(key, false))
            accessor.Put(new PutParams { CreateInfo = new CreateInfo(), ObjectMetadata = metadata }, key.ToString());
    }

    [Fact]
    public void ObjectsWithIndexValuesAreFoundAndCounted()
    {
        string name = "query-" + Guid.NewGuid();
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor(name);
        // put gets its index value through Put; updated gets it through UpdateMetadata after a
        // plain create. Both must be found.
        StateServerKey put = ns.CreateKey(Guid.NewGuid()), updated = ns.CreateKey(Guid.NewGuid());
        Put(put, Metadata(2, new IndexValue("red")));
        Put(ns.CreateKey(Guid.NewGuid()), Metadata(2, new IndexValue("blue")));
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(updated, false))
        {
            accessor.Create(5, new byte[] { 1 }, 0, 1);
            accessor.UpdateMetadata(Metadata(2, new IndexValue("red")), false);
        }

        IndexCollection red = Indexes(2, new IndexValue("red"));
        // The blue object uses slot 2 with another value, so the red query yields 2 of the
        // namespace's 3 objects.
        QueryResult found = ns.Query(red);
        Assert.Equal(2, found.Count);
        Assert.True(found.Contains(put) && found.Contains(updated));
        Assert.Equal(2, ns.Count(red));
        // Querying by name and by app id returns the same count as the namespace's own Query.
        Assert.Equal(2, DataAccessor.Query(name, red).Count);
        Assert.Equal(2, DataAccessor.Query(ns.AppId, red).Count);
        // The result holds keys: IndexOf finds put's position, and the key at that position reads
        // back put's text.
        using (DataAccessor accessor = DataAccessor.CreateDataAccessor(found[found.IndexOf(put)], false))
            Assert.Equal(put.ToString(), accessor.ReadObject());
    }

    [Fact]
    public void EveryGivenIndexValueMustMatch()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("query-" + Guid.NewGuid());
        IndexValue tag = new IndexValue(Guid.NewGuid());
        Put(ns.CreateKey(Guid.NewGuid()), Metadata(0, new IndexValue(42), 7, tag));

        // The object holds 0 = 42 and 7 = tag. Slot 7 alone matches, adding 0 = 43 matches
        // nothing, and tag in slot 1 matches nothing, because values are compared slot by slot.
        Assert.Equal(1, ns.Query(Indexes(7, tag)).Count);
        Assert.Equal(1, ns.Count(Indexes(0, new IndexValue(42), 7, tag)));
        Assert.Equal(0, ns.Query(Indexes(0, new IndexValue(43), 7, tag)).Count);
        Assert.Equal(0, ns.Count(Indexes(0, new IndexValue(43), 7, tag)));
        Assert.Equal(0, ns.Query(Indexes(1, tag)).Count);
        // Count with null counts every object in the namespace.
        Assert.Equal(1, ns.Count(null));
    }

    [Fact]
    public void DefaultNamespaceAndAllObjectsQueries()
    {
        IndexValue tag = new IndexValue(Guid.NewGuid());
        Put(new StateServerKey(Guid.NewGuid()), Metadata(4, tag));
        Put(ApplicationNamespace.GetNamespaceFor("query-" + Guid.NewGuid()).CreateKey(Guid.NewGuid()), Metadata(4, tag));

        // The tag is a new GUID, so only these two objects carry it. The default-namespace query
        // sees 1, while QueryAllObjects and the global namespace see both.
        Assert.Equal(1, DataAccessor.Query(Indexes(4, tag)).Count);
        Assert.Equal(2, DataAccessor.QueryAllObjects(Indexes(4, tag)).Count);
        Assert.Equal(2, ApplicationNamespace.GlobalNamespace.Count(Indexes(4, tag)));
    }

    [Fact]
    public void FilterCollectionMatchesAllOrIsRefused()
    {
        ApplicationNamespace ns = ApplicationNamespace.GetNamespaceFor("query-" + Guid.NewGuid());
        IndexValue tag = new IndexValue("tagged");
        Put(ns.CreateKey(Guid.NewGuid()), Metadata(3, tag));
        FilterCollection filter = new FilterCollection();
        filter[3] = tag;

        Assert.Equal(1, ns.Query(filter).Count);
        // The default options and None are both accepted; MatchAny and MatchQuery throw
        // NotSupportedException for both Query and Count.
        filter.MatchOptions = MatchOptions.None;
        Assert.Equal(1, ns.Count(filter));
        filter.MatchOptions = MatchOptions.MatchAny;
        Assert.Throws<NotSupportedException>(() => ns.Query(filter));
        filter.MatchOptions = MatchOptions.MatchQuery;
        Assert.Throws<NotSupportedException>(() => ns.Count(filter));
    }
}

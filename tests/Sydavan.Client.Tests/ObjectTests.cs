using System;
using Sydavan.Client;
using Xunit;

public class ObjectTests
{
    [Fact]
    public void CreatedObjectReadsBack()
    {
        using (var accessor = new DataAccessor(Guid.NewGuid(), false))
        {
            accessor.Create(5, new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(new byte[] { 1, 2, 3 }, accessor.Read());
        }
    }
}

namespace Sydavan.Client {
    using System;
    using System.Reflection;
    using Sydavan.Client.Resources;

    /// <summary>
    /// Contains the state servers returned from a StateServerQuery
    /// object.
    /// </summary>
    [DefaultMemberAttribute("Item")]
    unsafe public class QueryResult : StateServerKeyList {
        protected override void ThrowNotSupported() {
            // Only the message differs from the base class; all the same operations are rejected.
            throw new NotSupportedException(StringResources.ERR_QueryResultIsReadOnly);
        }
    }
}

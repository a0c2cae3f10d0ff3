namespace Sydavan.Client {
    using System;
    using System.Reflection;
    
    /// <summary>
    /// Represents an index collection with a match criteria attached.
    /// <remarks>
    /// A given filter object is used in a query of state
    /// servers to identify which state server the client
    /// is interested in. A filter is created when you provide 
    /// an index collection when the client needs to hide
    /// instances of multiple state server registrations of
    /// a given state server service.
    /// <example>
    /// This example shows how to query for a state server
    /// that maps to a nickame of a given state server
    /// service.
    /// <code>
    /// // Compose the index collection.
    /// StringIndex nickNameIndex = new StringIndex("nickName", "buddy42");
    /// IndexCollection indexes = new IndexCollection();
    /// indexes[0] = nickNameIndex;
    /// // Get hold of a service
    /// using (ServiceControl sc = new ServiceControl()) {
    ///     sc.Attach();
    ///     StateServerKey[] keys = sc.GetStateServer(indexes);
    ///     // Do something with the key(s) here.
    /// }
    /// </code>
    /// </example>
    /// </remarks>
    /// </summary>
    unsafe public class FilterCollection : IndexCollection, IFilter {
        private MatchOptions _matchOptions;
        /// <summary>
        /// Constructs a new filter collection.
        /// </summary>
        unsafe public FilterCollection() {
            // Matches the base class, which always filters with MatchAll, so a default filter
            // behaves like a plain index collection.
            _matchOptions = MatchOptions.MatchAll;
        }
        /// <summary>
        /// Constructs a new filter collection with an explicit match criteria.
        /// </summary>
        /// <param name="matchOptions">
        /// The match option(s) to set for this collection.
        /// </param>
        unsafe public FilterCollection(MatchOptions matchOptions) {
            // This constructor does not validate the value, unlike the setter, so an undefined
            // option can be stored this way.
            _matchOptions = matchOptions;
        }
        /// <summary>
        /// Gets or sets the match criteria of this collection.
        /// <remarks>
        /// In cases where a single <c>IndexValue</c> would not be
        /// precise enough to determine how to filter state servers,
        /// custom filters might be needed. A filter is defined on
        /// a collection of index values which is the same as this
        /// class.
        /// </remarks>
        /// <example>
        /// This example shows how to provide a general condition
        /// saying if a state server has any of two given indexes
        /// set he should match.
        /// <code>
        /// IntIndex id = new IntIndex("id", 9993);
        /// StringIndex nickname = new StringIndex("nickName", "data");
        /// 
        /// // Fill the index collection.
        /// FilterCollection indexes = new FilterCollection();
        /// indexes[0] = id;
        /// indexes[1] = nickname;
        /// indexes.MatchOptions = MatchOptions.MatchAny;
        /// 
        /// // Get the key for what we are looking for.
        /// ServiceControl sc = new ServiceControl();
        /// sc.Attach();
        /// 
        /// // This is the result
        /// StateServerKey[] keys = sc.GetStateServer(indexes);
        /// </code>
        /// </example>
        /// <example>
        /// This example shows how to access all members in both
        /// indexes.
        /// <code>
        /// DateTime dateTime1 = ...;
        /// DateTime dateTime2 = ...;
        /// DateTimeIndex index1 = new DateTimeIndex("time", dateTime1);
        /// DateTimeIndex index2 = new DateTimeIndex("time", dateTime2);
        /// 
        /// FilterCollection indexes = new FilterCollection();
        /// indexes[0] = index1;
        /// indexes[1] = index2;
        /// indexes.MatchOptions = MatchOptions.MatchAll;
        /// 
        /// // Find one state server with time match
        /// ServiceControl sc = new ServiceControl();
        /// sc.Attach();
        /// StateServerKey[] keys = sc.GetStateServer(indexes);
        /// </code>
        /// </example>
        /// <c cref="MatchOptions.MatchAll"/> is the default.
        unsafe public virtual MatchOptions MatchOptions {
            get {
                return _matchOptions;
            }
            set {
                // Rejects values outside the defined enum members, since the option is passed on
                // when the query runs; combined flags that are not defined members are rejected
                // too.
                if (!Enum.IsDefined(typeof(MatchOptions), value))
                    throw new ArgumentOutOfRangeException("value");
                _matchOptions = value;
            }
        }
        unsafe MatchOptions IFilter.MatchOptions() {
            // Routes the interface call through the virtual property, so an override of
            // MatchOptions also changes what queries use.
            return MatchOptions;
        }
    }
}

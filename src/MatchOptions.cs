using System;

namespace Sydavan.Client
{
	/// <summary>
	/// <c>MatchOptions</c> describes how filters are composed when performing cache queries based
	/// on indexed attributes.
	/// </summary>
	[Serializable]
	public enum MatchOptions{
        /// <summary>
        /// The order sets the numeric values each filter mode sends.
        /// </summary>
        MatchAny, 				//retreive objects matching any of the filters
        MatchAll, 				//retreive objects matching all of the filters
        MatchQuery,				//retrieve objects matching a SOQL (SQL-Like) query expression.
        None = -1,				//no match mode given; outside the values above.
	}

}

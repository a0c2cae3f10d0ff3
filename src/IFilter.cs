using System;
using System.Runtime.InteropServices;
namespace Sydavan.Client {
	/// <summary>
    /// The <c>IFilter</c> interface supplies the index values and match options
    /// used when querying the cache.
	/// </summary>
	/// <example>
	/// <code>
    /// class MyIntFilter : Sydavan.Client.IFilter{
    ///		public IndexCollection GetIndexCollection(){
    ///		    Console.WriteLine(" In MyIntFilter::GetIndexCollection" );
    ///		    return new IndexCollection(new object[]{77, 33, 44, 55, 100, 1010, 3});
    ///		}
    ///
    ///		public MatchOptions GetMatchOptions(){
    ///		    Console.WriteLine(" In MyIntFilter::GetMatchOption" );
    ///		    return MatchOptions.MatchAll;
    ///		}
    /// }
	/// </code>
	/// </example>
    public interface IFilter{
        /// <summary>
        /// Supplies the index values to match, combined as GetMatchOptions says.
        /// </summary>
        IndexCollection GetIndexCollection();
        /// <summary>
        /// The filter composition, such as MatchAll.
        /// </summary>
        MatchOptions GetMatchOptions();
    }
}

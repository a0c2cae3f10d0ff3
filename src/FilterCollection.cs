using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Collection class to simplify management of indexing arrays.
    /// </summary>
    public class FilterCollection
        : IndexCollection, IFilter
    {
        private MatchOptions _matchOptions;

        /// <summary>
        /// Explicit interface implementation, so filter code reads the options through the virtual
        /// property and sees any subclass override.
        /// </summary>
        MatchOptions IFilter.GetMatchOptions()
        {
            return this.MatchOptions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterCollection" /> class.
        /// </summary>
        public FilterCollection()
        {
            _matchOptions = MatchOptions.MatchAll;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterCollection" /> class.
        /// </summary>
        /// <param name="matchOptions">The match options for the filter.</param>
        public FilterCollection( MatchOptions matchOptions )
        {
            _matchOptions = matchOptions;
        }

        /// <summary>
        /// Gets or sets the match options.
        /// </summary>
        /// <value>The match options.</value>
        public virtual MatchOptions MatchOptions
        {
            get
            {
                return _matchOptions;
            }

            set
            {
                // Rejects any undefined numeric value cast to MatchOptions. Only the setter checks
                // this; the constructor argument is stored without validation.
                if ( !Enum.IsDefined( typeof( MatchOptions ), value ) )
                {
                    throw new ArgumentOutOfRangeException( "value" );
                }

                _matchOptions = value;
            }
        }
    }
}

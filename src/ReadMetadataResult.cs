using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Contains information about the result of reading the metadata of an existing object in the Scale-Out State Service.
    /// </summary>
    /// <remarks>
    /// If <seealso cref="Status"/> is <c>StateServerResult.Ok</c>, use <seealso cref="Metadata"/> to access the ObjectMetadata.
    /// </remarks>
    [Serializable]
    public struct ReadMetadataResult
    {
        private StateServerResult _status;
        private ExtendedObjectMetadata _metadata;
        private bool _isStale;

        /// <summary>
        /// Status-only result: Metadata is null and IsStale is false, so callers must check Status
        /// before using Metadata.
        /// </summary>
        internal ReadMetadataResult(StateServerResult status)
        {
            _status = status;
            _metadata = null;
            _isStale = false;
        }

        internal ReadMetadataResult(StateServerResult status, byte[] serializedMetadata, bool isStale)
        {
            _status = status;
            // Null or empty serialized metadata is accepted here and gives metadata with no index
            // collection rather than a null Metadata.
            _metadata = new ExtendedObjectMetadata(serializedMetadata);
            _isStale = isStale;
        }

        /// <summary>
        /// Read status for result. <c>StateServerResult.Ok</c> value indicates success.
        /// </summary>
        public StateServerResult Status { get { return _status; } }

        /// <summary>
        /// Object with object metadata read from a SYDAVAN object.
        /// </summary>
        public ExtendedObjectMetadata Metadata { get { return _metadata; } }

        /// <summary>
        /// If true, retrieved object metadata is not necessarily current.
        /// </summary>
        public bool IsStale { get { return _isStale; } }
    }
}

using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Contains information about the result of reading a SYDAVAN object.
    /// </summary>
    /// <remarks>
    /// If <seealso cref="Status"/> is <c>StateServerResult.Success</c>, if the CachedObject is still valid, use <seealso cref="CachedObject"/>, otherwise use <seealso cref="Bytes"/> to access the serialized data.
    /// </remarks>
    [Serializable]
    public struct ReadResult
    {
        private StateServerResult _status;
        private bool _resultIsCachedObject;
        private object _readResult;
        private int _objectVersion;
        private int _byteStreamSize;
        private bool _isStale;

        internal ReadResult(StateServerResult status)
        {
            _status = status;
            _resultIsCachedObject = false;
            _readResult = null;
            _objectVersion = 0;
            _byteStreamSize = 0;
            _isStale = false;
        }

        internal ReadResult(StateServerResult status, byte[] bytes, int objectVersion, bool isStale)
        {
            _status = status;
            _resultIsCachedObject = false;
            _readResult = bytes;
            _objectVersion = objectVersion;
            // A null byte array is kept as null and gives a size of 0.
            _byteStreamSize = bytes == null ? 0 : bytes.Length;
            _isStale = isStale;
        }

        /// <summary>
        /// In the cached-object form, the size is passed in because no byte array is held; Bytes
        /// throws for this form.
        /// </summary>
        internal ReadResult(StateServerResult status, object cachedObject, int objectVersion, int byteStreamSize, bool isStale)
        {
            _status = status;
            _resultIsCachedObject = true;
            _readResult = cachedObject;
            _objectVersion = objectVersion;
            _byteStreamSize = byteStreamSize;
            _isStale = isStale;
        }

        internal int ObjectVersion
        {
            get { return _objectVersion; }
        }

        /// <summary>
        /// Read status for result. <seealso cref="StateServerResult.Success"/> value indicates success.
        /// </summary>
        public StateServerResult Status { get { return _status; } }

        /// <summary>
        /// Byte stream read from a SYDAVAN object.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                if (_resultIsCachedObject)
                {
                    throw new InvalidOperationException(DAStringResources.ERR_ByteStreamUnavailable);
                }
                return (byte[])_readResult;
            }
        }

        /// <summary>
        /// Cached .NET object version of SYDAVAN object state.
        /// </summary>
        /// <remarks>
        /// If the result is not a cached object, an InvalidOperationException is thrown.
        /// </remarks>
        public object CachedObject
        {
            get
            {
                if (!_resultIsCachedObject)
                {
                    throw new InvalidOperationException(DAStringResources.ERR_CachedObjectUnavailable);
                }
                return _readResult;
            }
        }

        /// <summary>
        /// True when data object has a valid cached .NET object, otherwise false.
        /// </summary>
        /// <remarks>
        /// When false, use Bytes to access the serialized data object.
        /// </remarks>
        public bool IsCachedObjectValid
        {
            // Also false for a cached object when the status is not OK, even though CachedObject
            // would still return it.
            get { return _status == StateServerResult.Success && _resultIsCachedObject; }
        }

        /// <summary>
        /// Size of data object in server, expressed in bytes.
        /// </summary>
        /// <remarks>
        /// Reserved for internal use.
        /// </remarks>
        public int ByteStreamSize { get { return _byteStreamSize; } }

        /// <summary>
        /// If true, retrieved data is not necessarily current.
        /// </summary>
        public bool IsStale { get { return _isStale; } }
    }
}

// Stand-in for the native client library's connection handle (see README: stubs/). The real one
// is a connection to the local state server; this one belongs to the in-process store in Sosslib.
using System.Threading;

namespace Sydavan.Client
{
    internal sealed class SosslibHandle
    {
        private static int _lastId;

        internal SosslibHandle()
        {
            AsyncContextId = (uint)Interlocked.Increment(ref _lastId);
        }

        internal uint AsyncContextId { get; private set; }

        /// <summary>
        /// The reply of the last read-type call, until GetReadData copies it or FlushReadData
        /// drops it.
        /// </summary>
        internal byte[] PendingData;

        /// <summary>
        /// The lock ticket and version of the asynchronous read that left PendingData, which
        /// GetReadDataAsync reports.
        /// </summary>
        internal uint PendingLockTicket, PendingVersion;

        internal bool IsClosed;
    }
}

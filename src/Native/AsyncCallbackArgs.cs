using System;

namespace Sydavan.Client.Async
{
    /// <summary>
    /// What the native library reports with the completion of an asynchronous operation.
    /// </summary>
    internal sealed class AsyncCallbackArgs
    {
        internal AsyncCallbackArgs(uint lockTicket, uint versionNumber, uint resultFlags, uint bytesRead)
        {
            LockTicket = lockTicket;
            VersionNumber = versionNumber;
            ResultFlags = resultFlags;
            BytesRead = bytesRead;
        }

        internal uint LockTicket { get; private set; }

        internal uint VersionNumber { get; private set; }

        internal uint ResultFlags { get; private set; }

        internal uint BytesRead { get; private set; }
    }
}

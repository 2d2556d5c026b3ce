using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// Reads a file region into memory in the background, completing an IAsyncResult.
    /// </summary>
    public interface IFastFileLoader
    {
        /// <summary>
        /// Starts reading length bytes of fileName from offset into destination (a primitive array, or a new
        /// byte array when null); callback runs when the read is done.
        /// </summary>
        IAsyncResult SetupRequest(string fileName, Array destination, int offset, int length, AsyncCallback callback, object state);

        /// <summary>Makes a pending read go faster, because a reader now waits for it.</summary>
        void BoostPriority(IAsyncResult request);
    }
}

using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads any segment of a bulk into unmanaged memory.
    /// </summary>
    public interface IBulkDataRandomAccessUnsafe : IBulkDataRandomAccess
    {
        /// <summary>Copies length bytes from offset in the bulk to buffer plus offsetInBuffer; returns the byte count.</summary>
        long GetBulkSegmentUnsafe(long offset, long length, IntPtr buffer, long offsetInBuffer);
    }
}

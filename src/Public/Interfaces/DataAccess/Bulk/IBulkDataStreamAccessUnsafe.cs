using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads a bulk front to back into unmanaged memory.
    /// </summary>
    public interface IBulkDataStreamAccessUnsafe : IBulkDataStreamAccess
    {
        /// <summary>As ReadNext, writing to buffer plus offsetInBuffer.</summary>
        long ReadNextUnsafe(long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offsetInBuffer, out bool atEnd);
    }
}

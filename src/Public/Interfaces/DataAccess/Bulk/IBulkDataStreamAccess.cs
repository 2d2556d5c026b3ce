using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads a bulk front to back, as a forward-only stream.
    /// </summary>
    public interface IBulkDataStreamAccess : IBulkData
    {
        /// <summary>
        /// Reads at least numToReadMinimum (unless the end comes first) and at most numToReadMaximum bytes
        /// into buffer at offsetInBuffer; atEnd tells whether the end of the bulk was reached.
        /// </summary>
        long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd);

        /// <summary>Skips length bytes (fewer at the end); returns the number skipped.</summary>
        long SkipNext(long length, out bool atEnd);

        /// <summary>Number of bytes read or skipped so far.</summary>
        long NrOfBytesRead { get; }
    }
}

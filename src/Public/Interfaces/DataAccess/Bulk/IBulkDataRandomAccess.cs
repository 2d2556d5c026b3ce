using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads any segment of a bulk.
    /// </summary>
    public interface IBulkDataRandomAccess : IBulkData
    {
        /// <summary>Copies length bytes from offset in the bulk into bulk at offsetInBulk; returns the byte count.</summary>
        long GetBulkSegment(long offset, long length, ref byte[] bulk, long offsetInBulk);
    }
}

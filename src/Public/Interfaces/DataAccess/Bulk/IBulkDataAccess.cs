using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads the whole bulk at once into a caller buffer.
    /// </summary>
    public interface IBulkDataAccess : IBulkData
    {
        /// <summary>Copies the whole bulk into bulk (at index 0); max must be at least Size. Returns the byte count.</summary>
        long GetBulk(long max, ref byte[] bulk);
    }
}

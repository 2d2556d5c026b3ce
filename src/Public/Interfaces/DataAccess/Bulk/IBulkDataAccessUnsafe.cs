using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads the whole bulk at once into unmanaged memory.
    /// </summary>
    public interface IBulkDataAccessUnsafe : IBulkDataAccess
    {
        /// <summary>Copies the whole bulk to buffer; max must be at least Size. Returns the byte count.</summary>
        long GetBulkUnsafe(long max, IntPtr buffer);
    }
}

using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Fills an unsealed bulk front to back from unmanaged memory.
    /// </summary>
    public interface IBulkDataStreamPutUnsafe : IBulkDataStreamPut
    {
        /// <summary>Appends size bytes from buffer.</summary>
        void PutBulkUnsafe(long size, IntPtr buffer);
    }
}

using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Fills an unsealed bulk front to back, then fixes or aborts it.
    /// </summary>
    public interface IBulkDataStreamPut : IBulkData
    {
        /// <summary>Appends the first size bytes of buffer.</summary>
        void PutBulk(long size, byte[] buffer);

        /// <summary>Seals the bulk at the bytes put so far.</summary>
        void FixStream();

        /// <summary>Drops a half-written bulk.</summary>
        void AbortStream();
    }
}

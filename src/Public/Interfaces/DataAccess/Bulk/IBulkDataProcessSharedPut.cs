using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Fills an unsealed bulk directly in its managed array, then fixes (seals) or aborts it.
    /// </summary>
    public interface IBulkDataProcessSharedPut : IBulkData
    {
        /// <summary>The array to write into; adds one reference like ProcessSharedBulkRef.</summary>
        byte[] ProcessSharedBulkPutRef { get; }

        /// <summary>The number of bytes actually written, when smaller than the allocation; set before fixing.</summary>
        long ActualSizeProcessShared { set; }

        /// <summary>Seals the bulk: it becomes readable and no longer writable.</summary>
        void FixProcessShared();

        /// <summary>Drops a half-written bulk.</summary>
        void AbortProcessShared();
    }
}

using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Fills an unsealed bulk through a pointer to its process memory, then fixes or aborts it.
    /// </summary>
    public interface IBulkDataProcessSharedPutUnsafe : IBulkData
    {
        /// <summary>Pointer to write to; adds one reference.</summary>
        IntPtr ProcessSharedUnsafeBulkPutRef { get; }

        /// <summary>The number of bytes actually written, when smaller than the allocation; set before fixing.</summary>
        long ActualSizeProcessSharedUnsafe { set; }

        /// <summary>Seals the bulk.</summary>
        void FixProcessSharedUnsafe();

        /// <summary>Drops a half-written bulk.</summary>
        void AbortProcessSharedUnsafe();
    }
}

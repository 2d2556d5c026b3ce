using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Fills an unsealed bulk through a pointer to its system shared memory, then fixes or aborts it.
    /// </summary>
    public interface IBulkDataSystemSharedPutUnsafe : IBulkData
    {
        /// <summary>Pointer to write to; adds one reference.</summary>
        IntPtr SystemSharedUnsafeBulkPutRef { get; }

        /// <summary>The number of bytes actually written, when smaller than the allocation; set before fixing.</summary>
        long ActualSizeSystemSharedUnsafe { set; }

        /// <summary>Seals the bulk.</summary>
        void FixSystemSharedUnsafe();

        /// <summary>Drops a half-written bulk.</summary>
        void AbortSystemSharedUnsafe();
    }
}

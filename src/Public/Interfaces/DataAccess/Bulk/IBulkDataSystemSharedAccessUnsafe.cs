using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads a bulk through a counted pointer to its system shared memory.
    /// </summary>
    public interface IBulkDataSystemSharedAccessUnsafe : IBulkData
    {
        /// <summary>Pointer to the bulk's shared memory; each get adds one reference.</summary>
        IntPtr SystemSharedUnsafeBulkRef { get; }

        /// <summary>Releases one reference.</summary>
        void ReleaseSystemSharedUnsafeBulkRef();
    }
}

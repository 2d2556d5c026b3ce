using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads a bulk through a counted pointer to its (pinned) process memory.
    /// </summary>
    public interface IBulkDataProcessSharedAccessUnsafe : IBulkData
    {
        /// <summary>Pointer to the bulk's bytes; each get adds one reference.</summary>
        IntPtr ProcessSharedUnsafeBulkRef { get; }

        /// <summary>Releases one reference.</summary>
        void ReleaseProcessSharedUnsafeBulkRef();
    }
}

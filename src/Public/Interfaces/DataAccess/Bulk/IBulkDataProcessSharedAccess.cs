using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Reads a bulk through a reference to its managed array; each reference is counted and must be
    /// released.
    /// </summary>
    public interface IBulkDataProcessSharedAccess : IBulkData
    {
        /// <summary>The bulk's own array; each get adds one reference.</summary>
        byte[] ProcessSharedBulkRef { get; }

        /// <summary>Releases one reference.</summary>
        void ReleaseProcessSharedBulkRef();
    }
}

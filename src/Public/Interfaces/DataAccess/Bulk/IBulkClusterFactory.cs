using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Allocates bulk clusters of a nominal size.
    /// </summary>
    public interface IBulkClusterFactory
    {
        /// <summary>Allocates a cluster with room for at least size bytes.</summary>
        IBulkDataCluster AllocBulkCluster(long size);
    }
}

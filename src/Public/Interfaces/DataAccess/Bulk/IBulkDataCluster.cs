using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A storage region (e.g. a part of a repository file) in which bulk data is allocated.
    /// </summary>
    public interface IBulkDataCluster
    {
        /// <summary>Allocates a new, unsealed bulk of size bytes in the cluster.</summary>
        IBulkData CreateBulkData(long size);

        /// <summary>Grows the cluster by size bytes.</summary>
        void Extend(long size);

        /// <summary>Gives the unused rest of the cluster back.</summary>
        void Truncate();
    }
}

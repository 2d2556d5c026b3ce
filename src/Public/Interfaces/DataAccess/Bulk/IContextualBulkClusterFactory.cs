using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Allocates bulk clusters tied to a common (persistent) object, so bulk of one object stays
    /// together.
    /// </summary>
    public interface IContextualBulkClusterFactory
    {
        /// <summary>Allocates a cluster of size bytes for the attribute attributeTag of the object commonObjectROID.</summary>
        IBulkDataCluster AllocContextualBulkCluster(long size, string commonObjectROID, uint attributeTag);
    }
}

using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Database.DataAccess.Bulk
{
    /// <summary>
    /// A bulk cluster in a repository file that can tell how much room it has left.
    /// </summary>
    public interface IDbBulkCluster
    {
        /// <summary>Bytes left unused in the cluster.</summary>
        long LeftOverSize { get; }
    }
}

using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Database.DataAccess.Bulk
{
    /// <summary>
    /// Free space of the storage that holds a repository's bulk clusters.
    /// </summary>
    public interface IDbBulkAdmin
    {
        /// <summary>Bytes still free for bulk.</summary>
        long UsableFreeSpace { get; }
    }
}

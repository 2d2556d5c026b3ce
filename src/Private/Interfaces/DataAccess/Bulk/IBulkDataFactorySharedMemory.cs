using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk factory over system shared memory; it is also its own cluster.
    /// </summary>
    public interface IBulkDataFactorySharedMemory : IBulkDataFactory, IBulkDataCluster, IConfigSharedMemoryFactory
    {
        /// <summary>New sealed bulk holding a copy of bulkBytes.</summary>
        IBulkData AllocBulkWith(byte[] bulkBytes);

        /// <summary>New sealed bulk holding a copy of length bytes of bulkBytes from offset.</summary>
        IBulkData AllocBulkWith(byte[] bulkBytes, long offset, long length);

        /// <summary>New sealed bulk holding a copy of bulk.</summary>
        IBulkData AllocBulkWith(IBulkData bulk);

        /// <summary>Wraps an existing shared memory block (no copy).</summary>
        IBulkData GetBulkWith(ISharedMemory bulkSharedBytes);

        /// <summary>A cluster to allocate from (the factory itself).</summary>
        IBulkDataCluster AllocBulkCluster(long size);
    }
}

using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk factory over a memory manager's primitive arrays; it is also its own cluster.
    /// </summary>
    public interface IBulkDataFactoryManagedMemory : IBulkDataFactory, IBulkDataCluster, IConfigSharedMemoryFactory
    {
        /// <summary>New sealed bulk holding a copy of bulkBytes.</summary>
        IBulkData AllocBulkWith(byte[] bulkBytes);

        /// <summary>New sealed bulk holding a copy of length bytes of bulkBytes from offset.</summary>
        IBulkData AllocBulkWith(byte[] bulkBytes, long offset, long length);

        /// <summary>New sealed bulk holding a copy of bulk.</summary>
        IBulkData AllocBulkWith(IBulkData bulk);

        /// <summary>Wraps an existing primitive array (no copy).</summary>
        IBulkData GetBulkWith(IPrimitiveArray bulkManagedBytes);

        /// <summary>A cluster to allocate from (the factory itself).</summary>
        IBulkDataCluster AllocBulkCluster(long size);

        /// <summary>The memory manager the arrays come from.</summary>
        IPrimitiveArrayFactory PrimitiveArrayFactory { get; set; }
    }
}

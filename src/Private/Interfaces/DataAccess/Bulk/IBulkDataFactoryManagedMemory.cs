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
    }
}

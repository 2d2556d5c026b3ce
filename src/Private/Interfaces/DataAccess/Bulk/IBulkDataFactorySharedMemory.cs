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
    }
}

using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk in a memory manager's primitive array, with every read and put route.
    /// </summary>
    public interface IBulkDataManagedMemory : IPkgDataAttributeValue, IBulkDataAccessUnsafe, IBulkDataStreamAccessUnsafe,
        IBulkDataRandomAccessUnsafe, IBulkDataProcessSharedAccess, IBulkDataProcessSharedAccessUnsafe,
        IBulkDataProcessSharedPut, IBulkDataProcessSharedPutUnsafe, IBulkDataStreamPutUnsafe, IDisposable
    {
    }
}

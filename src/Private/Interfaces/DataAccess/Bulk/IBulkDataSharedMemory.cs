using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk in a block of system shared memory, with stream, random, shared and put routes.
    /// </summary>
    public interface IBulkDataSharedMemory : IBulkDataStreamAccessUnsafe, IBulkDataRandomAccessUnsafe,
        IBulkDataSystemSharedAccessUnsafe, IBulkDataSystemSharedPutUnsafe, IBulkDataStreamPutUnsafe, IBulkDataIdent, IDisposable
    {
    }
}

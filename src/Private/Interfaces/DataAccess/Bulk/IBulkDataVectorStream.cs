using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// One forward-only bulk made of a list of bulks streamed one after the other.
    /// </summary>
    public interface IBulkDataVectorStream : IBulkDataStreamAccess
    {
    }
}

using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A read-only view on a segment of another bulk.
    /// </summary>
    public interface IBulkDataWindow : IBulkData
    {
        /// <summary>Views length bytes of baseBulk from offset.</summary>
        void Init(long offset, long length, IBulkData baseBulk);
    }
}

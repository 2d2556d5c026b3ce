using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk held in one plain byte array that callers may use directly.
    /// </summary>
    public interface IBulkDataMemory : IBulkData
    {
        /// <summary>Takes the given array as the bulk (no copy); only once per instance.</summary>
        void Init(byte[] bulk);

        /// <summary>The array holding the bulk itself (no copy).</summary>
        byte[] BulkDataByReference { get; }
    }
}

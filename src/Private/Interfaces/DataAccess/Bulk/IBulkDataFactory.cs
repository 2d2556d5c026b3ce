using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Allocates bulk for an attribute of a data object being filled.
    /// </summary>
    public interface IBulkDataFactory
    {
        /// <summary>Allocates an unsealed bulk of size bytes for attribute tag of objectBeingFilled.</summary>
        IBulkData AllocBulkData(IDataObject objectBeingFilled, uint tag, long size);
    }
}

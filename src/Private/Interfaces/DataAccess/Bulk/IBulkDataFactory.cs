using System;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Allocates bulk for an attribute of a data object being filled.
    /// </summary>
    public interface IBulkDataFactory
    {
    }
}

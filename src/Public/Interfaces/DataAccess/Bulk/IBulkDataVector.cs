using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// One bulk made of a list of bulks read one after the other.
    /// </summary>
    public interface IBulkDataVector : IBulkData
    {
    }
}

using System;
using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// One bulk made of a list of bulks read one after the other.
    /// </summary>
    public interface IBulkDataVector : IBulkData
    {
        /// <summary>The bulks (IBulkData) in order.</summary>
        ArrayList BulkObjects { get; }
    }
}

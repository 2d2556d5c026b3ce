using System;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk that can name its source uniquely (file and offset, label), for logging and caching.
    /// </summary>
    public interface IBulkDataIdent
    {
        /// <summary>Unique name of the bulk's source.</summary>
        string Ident { get; }
    }
}

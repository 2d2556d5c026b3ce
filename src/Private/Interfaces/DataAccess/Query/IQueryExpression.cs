using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query
{
    /// <summary>
    /// An expression that carries the store's own form of itself and the tags it asks for.
    /// </summary>
    public interface IQueryExpression
    {
        /// <summary>The expression as the store's factory built it.</summary>
        IDataQueryExpression QueryExpression { get; }

        /// <summary>The tags the expression tests (a copy; empty when none).</summary>
        IList RequestedTags { get; }
    }
}

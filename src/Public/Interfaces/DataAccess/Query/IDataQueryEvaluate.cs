using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>Evaluates a query synchronously.</summary>
    public interface IDataQueryEvaluate
    {
        /// <summary>The objects matching the query, or null when none.</summary>
        IList Evaluate(IDataQuery dataQuery);

        /// <summary>The matching objects at or below the objects of domain, or null when none.</summary>
        IList EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain);
    }
}

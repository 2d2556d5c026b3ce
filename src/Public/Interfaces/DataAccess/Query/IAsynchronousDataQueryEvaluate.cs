using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>Evaluates a query on a worker thread, handing out the results in parts.</summary>
    public interface IAsynchronousDataQueryEvaluate
    {
        /// <summary>Starts evaluating the query.</summary>
        void StartEvaluate(IDataQuery dataQuery);

        /// <summary>Starts evaluating the query at or below the objects of domain.</summary>
        void StartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain);

        /// <summary>Cancels the running evaluation.</summary>
        void StopEvaluate();

        /// <summary>
        /// Waits up to milliseconds (negative: until the end) and hands out the results found since
        /// the previous call; true when the evaluation has finished.
        /// </summary>
        bool GetTimedOutQueryResult(int milliseconds, out IList resultsSincePreviousCall);
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query
{
    /// <summary>Evaluates queries over a repository connection by walking its object tree.</summary>
    public interface IQueryController
    {
        /// <summary>
        /// Binds the controller to the connection; with doPreventRecursion false the connection's
        /// own query interfaces are used where it has them.
        /// </summary>
        void Init(IDataRepositoryConnection theConnection, bool doPreventRecursion);

        /// <summary>Binds the controller to the connection with the given dictionary and native query parts (each may be null).</summary>
        void Init(IDataRepositoryConnection theConnection,
                  IDataDictionary theDataDictionary,
                  IDataQueryEvaluate theNativeQueryEvaluator,
                  IDataQueryExpressionFactory theNativeQueryExpressionFactory,
                  IDataQueryItemsFactory theNativeQueryItemsFactory,
                  IIntermediateQueryResult theIntermediateQueryResult);
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query
{
    /// <summary>A query expression evaluated in process, on the objects themselves.</summary>
    public interface IPkgDataQueryExpression : IDataQueryExpression
    {
        /// <summary>
        /// Whether the object matches. Above the lowest level (lowestLevel false) an object
        /// without the attribute passes, as a descendant may still match.
        /// </summary>
        bool Evaluate(IDataObject dataObject, bool lowestLevel);

        /// <summary>The same expression built by another factory; this one when factory is null.</summary>
        IDataQueryExpression Convert(IDataQueryExpressionFactory factory);
    }
}

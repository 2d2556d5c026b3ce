using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>A query expression that can be tested against one object.</summary>
    public interface IDataQueryExpressionMatch
    {
        /// <summary>Whether the object matches the expression.</summary>
        bool Matches(IHierarchicalDataObject dataObject);
    }
}

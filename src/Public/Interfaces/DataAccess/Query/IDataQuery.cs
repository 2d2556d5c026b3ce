using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>
    /// A query: the object type of the results, the expression they must match and the sort
    /// attributes (IDataSortAttribute) that order them.
    /// </summary>
    public interface IDataQuery
    {
        /// <summary>The object type of the result objects.</summary>
        string ObjectType { get; set; }

        /// <summary>The expression the results match.</summary>
        IDataQueryExpression Expression { get; set; }

        /// <summary>The IDataSortAttribute list that orders the result, or null.</summary>
        IList SortAttributes { get; set; }
    }
}

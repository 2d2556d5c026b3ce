using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query
{
    /// <summary>A store that hands out query results one at a time while it evaluates.</summary>
    public interface IIntermediateQueryResult
    {
        /// <summary>Switches the store to handing out intermediate results.</summary>
        void SetIntermediateQueryResultMode();

        /// <summary>The next intermediate result, or null when there is none.</summary>
        IHierarchicalDataObject NextIntermediateQueryResult { get; }
    }
}

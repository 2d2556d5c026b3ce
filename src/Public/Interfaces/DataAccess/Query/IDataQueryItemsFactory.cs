namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>Creates empty queries and sort attributes.</summary>
    public interface IDataQueryItemsFactory
    {
        /// <summary>A new, empty query.</summary>
        IDataQuery CreateDataQuery();

        /// <summary>A new sort attribute.</summary>
        IDataSortAttribute CreateDataSortAttribute();
    }
}

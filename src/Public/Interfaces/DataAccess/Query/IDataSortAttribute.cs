namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>One sort key of a query: the attribute tag and the order.</summary>
    public interface IDataSortAttribute
    {
        /// <summary>The tag whose values are compared.</summary>
        uint Tag { get; set; }

        /// <summary>The sort order: 0 ascending, otherwise descending.</summary>
        int SortOrder { get; set; }
    }
}

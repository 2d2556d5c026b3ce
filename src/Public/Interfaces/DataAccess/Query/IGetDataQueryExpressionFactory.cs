namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>A connection or controller that hands out its query expression factory.</summary>
    public interface IGetDataQueryExpressionFactory
    {
        /// <summary>The factory for expressions this object evaluates.</summary>
        IDataQueryExpressionFactory DataQueryExpressionFactory { get; }
    }
}

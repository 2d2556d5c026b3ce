namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>
    /// A query expression as an IDataQueryExpressionFactory builds it; its evaluation belongs to
    /// the factory that made it.
    /// </summary>
    public interface IDataQueryExpression
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>A query expression that can be tested against one object.</summary>
    public interface IDataQueryExpressionMatch
    {
    }
}

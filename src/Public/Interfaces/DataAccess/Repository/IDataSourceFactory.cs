namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Creates configured data sources by repository id.
    /// </summary>
    public interface IDataSourceFactory
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Creates configured data sources by repository id.
    /// </summary>
    public interface IDataSourceFactory
    {
        /// <summary>Creates and initializes the source configured under the id.</summary>
        IDataSource CreateDataSource(string repositoryId);
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Creates configured repositories by repository id.
    /// </summary>
    public interface IDataRepositoryFactory
    {
        /// <summary>Creates and initializes the repository configured under the id.</summary>
        IDataRepository CreateDataRepository(string repositoryId);
    }
}

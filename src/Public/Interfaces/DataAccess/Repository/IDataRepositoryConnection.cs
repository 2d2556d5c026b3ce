namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A connection to a repository, as IDataRepository.ConnectToRepository hands it out.
    /// </summary>
    public interface IDataRepositoryConnection
    {
    }
}

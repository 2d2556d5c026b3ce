using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Opens repository clients by configured id, definition or connection.</summary>
    public interface IRepositoryClientFactory
    {
        IList RepositoryDefinitions();
        IRepositoryClient GetRepositoryClient(string repositoryID);
        IRepositoryClient GetRepositoryClient(IRepositoryDefinition repositoryDefinition);
        IRepositoryClient GetRepositoryClient(IDataRepositoryConnection connection);
        ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(string repositoryID);
        ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(IRepositoryDefinition repositoryDefinition);
        ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(IDataRepositoryConnection connection);
    }
}

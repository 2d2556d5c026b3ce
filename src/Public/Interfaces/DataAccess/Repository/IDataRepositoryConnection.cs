using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A connection to a repository, as IDataRepository.ConnectToRepository hands it out.
    /// </summary>
    public interface IDataRepositoryConnection
    {
        /// <summary>The root object of the repository's tree.</summary>
        IHierarchicalDataObject Root { get; }

        /// <summary>Closes the connection and releases what it holds.</summary>
        void CloseRepositoryConnection();
    }
}

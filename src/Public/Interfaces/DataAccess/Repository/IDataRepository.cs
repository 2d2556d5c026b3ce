using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A configured repository: initialized from its configuration record, it opens connections.
    /// </summary>
    public interface IDataRepository
    {
        /// <summary>Initializes the repository from its configuration record.</summary>
        void Init(IDataObject initializationData);

        /// <summary>Opens a connection to the repository.</summary>
        IDataRepositoryConnection ConnectToRepository();
    }
}

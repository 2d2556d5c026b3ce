using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.FileRepository
{
    /// <summary>
    /// Keeps a file repository's tree in memory, loaded from and saved to its file; its
    /// connections pass access, create, store, delete and the cache calls on to it.
    /// </summary>
    public interface IFileRepositoryAdministration : IDataAccess, IDataCreate, IDataStore, IDataDelete, ISaveCache, IManageCache, IBrokerContext
    {
        /// <summary>
        /// Loads the repository file (".apf" binary, else XML) into the cache; the factory makes
        /// the objects, the verifier and dictionary check them, filtering drops invalid ones.
        /// </summary>
        void Init(string repFileName, IDataObjectFactory doFactory, IDataObjectVerifier objectVerifier, IDataDictionary theDictionary, bool filtering);

        /// <summary>The root object of the tree.</summary>
        IHierarchicalDataObject Root { get; }

        /// <summary>The repository file's name (the full path once loaded from disk).</summary>
        string RepositoryFile { get; }

        /// <summary>The repository's dictionary.</summary>
        IDataDictionary Dictionary { get; }

        /// <summary>Releases the cache.</summary>
        void CloseAdministration();
    }
}

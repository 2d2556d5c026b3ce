using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Builds a tree of new objects in memory (linked parents and children) and stores it
    /// through the client's connection.
    /// </summary>
    public interface IRepositoryStoreCreate : IDataRepositoryConnection, IDataStore, IDataDelete, IDataStoreAnnotateConstruction, IContextualBulkClusterFactory, IGetDataDictionary
    {
        IDataObject CreateDataObject(string type);
        bool LinkChildToParent(IDataObject parentAsDataObject, IDataObject childAsDataObject);
    }
}

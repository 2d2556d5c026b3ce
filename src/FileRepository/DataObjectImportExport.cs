namespace Zentevik.EvvaVex.Private.Base.FileRepository;

using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

/// <summary>
/// Interface for the data object cache
/// </summary>
public interface IDataObjectCache
{
    /// <summary>
    /// The root object supplied to Init, from which cached objects are reached.
    /// </summary>
    IHierarchicalDataObject Root
    {
        get;
    }

    /// <summary>
    /// Initializes the cache
    /// </summary>
    /// <param name="root">The root object of the cache</param>
    /// <param name="dictionary">The dictionary to evaluate invariants against</param>
    /// <param name="doFactory">Factory used to recreate inserted objects (i.e. from within MediaModify)</param>
    /// <param name="objectVerifier">Verifier to be used onsert or oninsert</param>
    /// <param name="filterInvalidObjects">Whether or not to filter invalid objects</param>
    void Init(IPersistentDataObject root, IDataDictionary dictionary, IDataObjectFactory doFactory, IDataObjectVerifier objectVerifier, bool filterInvalidObjects);

    /// <summary>
    /// Whether or not the cache has the given ROID
    /// </summary>
    /// <param name="roid"></param>
    /// <returns></returns>
    bool HasROID(string roid);

    /// <summary>
    /// Release all resoureces held; subsequent calls to HasROID should fail
    /// </summary>
    void Close();

    // Access, create, store and delete (under the write lock), as FileDataAdministration calls them.
    IPersistentDataObject AccessObject(string roid);
    IList AccessObjects(IList roids);
    void CreateObject(IDataObject dataObject, IPersistentDataObject parentDataObject, out IPersistentDataObject createdObject);
    void CreateObjectWithBulk(IDataObject dataObject, IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IPersistentDataObject createdObject);
    void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject);
    void DeleteObject(IPersistentDataObject dataObject);
    void DeleteObjects(IList objects, out IList deletedObjects);

    // The write lock, held across a batch or a save.
    void BeginWrite();
    void EndWrite();
}

public interface IDataObjectCacheModify
{
    /// <summary>
    /// Replaces the root used by the cache without going through Init again.
    /// </summary>
    void ReinitializeRoot(IPersistentDataObject newRoot);
}

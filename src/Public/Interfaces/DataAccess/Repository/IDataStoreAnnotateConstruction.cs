using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Stores new objects marked as under construction (not yet visible as complete).</summary>
    public interface IDataStoreAnnotateConstruction
    {
        void StoreObjectAnnotateUnderConstruction(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject);
        void StoreObjectsAnnotateUnderConstruction(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjectCltn);
    }
}

using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Stores new objects under a stored parent; the store assigns their ROIDs.</summary>
    public interface IDataStore
    {
        /// <summary>Stores dataObject as a child of parent and gives the stored object.</summary>
        void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject);

        /// <summary>Stores the objects as children of parent and gives the stored objects.</summary>
        void StoreObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjectCltn);
    }
}

using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Creates new stored objects under a parent, optionally in a bulk cluster.</summary>
    public interface IDataCreate
    {
        void CreateObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject createdObject);
        void CreateObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList createdObjectCltn);
        void CreateObjectWithBulk(IDataObject dataObject, IPersistentDataObject parent, IBulkDataCluster cluster, out IPersistentDataObject createdObject);
        void CreateObjectsWithBulk(IList dataObjectCltn, IPersistentDataObject parent, IBulkDataCluster cluster, out IList createdObjectCltn);
    }
}

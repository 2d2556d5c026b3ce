using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Creates new objects under a stored parent, optionally referring to a bulk data cluster.</summary>
    public interface IDataCreate
    {
        /// <summary>Creates dataObject as a child of parentDataObject and gives the created object.</summary>
        void CreateObject(IDataObject dataObject, IPersistentDataObject parentDataObject, out IPersistentDataObject createdObject);

        /// <summary>Creates the objects as children of parentDataObject and gives the created objects.</summary>
        void CreateObjects(IList dataObjects, IPersistentDataObject parentDataObject, out IList createdObjectCltn);

        /// <summary>Creates dataObject, whose bulk data is in the cluster, as a child of parent.</summary>
        void CreateObjectWithBulk(IDataObject dataObject, IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IPersistentDataObject createdObject);

        /// <summary>Creates the objects, whose bulk data is in the cluster, as children of parent.</summary>
        void CreateObjectsWithBulk(IList dataObjectCltn, IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IList createdObjectCltn);
    }
}

using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Gives stored objects by ROID.</summary>
    public interface IDataAccess
    {
        /// <summary>The stored object with this ROID.</summary>
        IPersistentDataObject AccessObject(string roid);

        /// <summary>The stored objects for the ROIDs of the list; unknown ROIDs are left out.</summary>
        IList AccessObjects(IList roidCltn);
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>A hierarchical object that can forget one child it holds a reference to.</summary>
    public interface IDropChild
    {
        void DropChildReference(IDataObject child);
    }
}

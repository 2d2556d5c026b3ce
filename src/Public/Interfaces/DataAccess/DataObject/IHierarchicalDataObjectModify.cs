using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Changes the tree of a hierarchical data object: its parent and its children.
    /// </summary>
    public interface IHierarchicalDataObjectModify : IHierarchicalDataObject
    {
        /// <summary>Gets or sets the parent.</summary>
        new IHierarchicalDataObject Parent { get; set; }

        /// <summary>Adds a child.</summary>
        void AddChild(IDataObject dataObject);

        /// <summary>Adds each data object of the list as a child.</summary>
        void AddChildren(IList dataObjects);

        /// <summary>Removes a child.</summary>
        void RemoveChild(IDataObject dataObject);
    }
}

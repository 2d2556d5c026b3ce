using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// A data object in a tree: a parent and child data objects.
    /// </summary>
    public interface IHierarchicalDataObject : IDataObject
    {
        /// <summary>The parent, or null for a root.</summary>
        IHierarchicalDataObject Parent { get; }

        /// <summary>The number of children.</summary>
        int NumberOfChildren { get; }

        /// <summary>The children (IDataObject items).</summary>
        IList Children { get; }

        /// <summary>The number of children that are of the type.</summary>
        int GetNumberOfChildrenOfType(string dataObjectType);

        /// <summary>The children that are of the type.</summary>
        IList GetChildrenOfType(string dataObjectType);
    }
}

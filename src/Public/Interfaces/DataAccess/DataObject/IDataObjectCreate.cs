namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates empty data objects and data attributes of the kinds an attribute may hold.
    /// </summary>
    public interface IDataObjectCreate
    {
        /// <summary>Creates a persistent data object.</summary>
        IPersistentDataObject CreateIPersistentDataObject();

        /// <summary>Creates a hierarchical data object.</summary>
        IHierarchicalDataObject CreateIHierarchicalDataObject();

        /// <summary>Creates a modifiable hierarchical data object.</summary>
        IHierarchicalDataObjectModify CreateIHierarchicalDataObjectModify();

        /// <summary>Creates a data object.</summary>
        IDataObject CreateIDataObject();

        /// <summary>Creates a data attribute.</summary>
        IDataAttribute CreateIDataAttribute();
    }
}

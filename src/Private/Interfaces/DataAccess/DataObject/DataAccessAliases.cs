/*
 * Four string constants, each the bare interface name without namespace, matching the constant's
 * own name minus its Alias suffix.
 */
namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// The Broker names of the data-object kinds.
    /// </summary>
    public static class DataAccessAliases
    {
        public const string IPersistentDataObjectAlias = "IPersistentDataObject";
        public const string IHierarchicalDataObjectAlias = "IHierarchicalDataObject";
        /// <summary>
        /// Differs from the hierarchical key only by its Modify suffix.
        /// </summary>
        public const string IHierarchicalDataObjectModifyAlias = "IHierarchicalDataObjectModify";
        public const string IDataAttributeAlias = "IDataAttribute";
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// A hierarchical data object stored in a repository under its ROID.
    /// </summary>
    public interface IPersistentDataObject : IHierarchicalDataObject
    {
        /// <summary>The object's repository identifier.</summary>
        string ROID { get; }

        /// <summary>The parent's ROID, or null.</summary>
        string ParentROID { get; }

        /// <summary>Loads the object's data from the repository.</summary>
        void Load();

        /// <summary>Loads the object's data, including data loaded lazily otherwise.</summary>
        void ForceLoad();

        /// <summary>Saves the object to the repository.</summary>
        void Save();
    }
}

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>One configured repository: its id, type and display name.</summary>
    public interface IRepositoryDefinition
    {
        string RepositoryID { get; }
        string RepositoryType { get; }
        string RepositoryHumanReadableName { get; }
        /// <summary>The configuration data object of the repository.</summary>
        Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject Definition { get; }
    }
}

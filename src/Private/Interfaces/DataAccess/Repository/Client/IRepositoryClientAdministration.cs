namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Administration data of a repository client.</summary>
    public interface IRepositoryClientAdministration
    {
        /// <summary>The value at tag of the repository's usage settings, or null.</summary>
        object GetRepositoryUsageSettings(uint tag);
    }
}

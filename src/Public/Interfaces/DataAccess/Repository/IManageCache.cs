namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A repository that keeps its objects in memory, reloadable from its backing store.</summary>
    public interface IManageCache
    {
        /// <summary>Drops the objects held in memory and reloads them from the backing store; unsaved changes are lost.</summary>
        void ClearCache();
    }
}

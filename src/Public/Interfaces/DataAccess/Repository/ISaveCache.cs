namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A repository that keeps its objects in memory and saves them to its backing store on request.</summary>
    public interface ISaveCache
    {
        /// <summary>Writes the objects held in memory to the backing store.</summary>
        void SaveCache();
    }
}

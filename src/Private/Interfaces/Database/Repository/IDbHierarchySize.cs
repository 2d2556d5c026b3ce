namespace Zentevik.EvvaVex.Private.Interfaces.Database.Repository
{
    /// <summary>A database connection that gives the stored size of an object's hierarchy.</summary>
    public interface IDbHierarchySize
    {
        long GetHierarchySize(string roid, bool uncompressed);
    }
}

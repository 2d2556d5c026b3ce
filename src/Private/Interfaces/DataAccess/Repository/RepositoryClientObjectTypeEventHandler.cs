namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Objects of objectType with the given ROIDs were created, updated or deleted.</summary>
    public delegate void RepositoryClientObjectTypeEventHandler(ISynchronizedRepositoryClient client, string objectType, string[] roids);
}

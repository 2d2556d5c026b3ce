namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>A cached object of a synchronized client, kept in step with repository events.</summary>
    public interface ISynchronizedStorableObject : IStorableObject
    {
        void Refresh();
    }
}

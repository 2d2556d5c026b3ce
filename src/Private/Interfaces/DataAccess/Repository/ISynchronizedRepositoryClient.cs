namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A repository client that is safe to share between threads and forwards the repository's
    /// object-type events to handlers added per object type.
    /// </summary>
    public interface ISynchronizedRepositoryClient : IRepositoryClient
    {
        bool EventingSupported { get; }
        void MarkDeleted(string roid);
        void AddDataObjectTypeCreatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeCreatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler);
    }
}

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A repository that tells when it changed as a whole.</summary>
    public interface IRepositoryUpdatedEvent
    {
        event RepositoryUpdatedEventHandler RepositoryUpdated;
    }
}

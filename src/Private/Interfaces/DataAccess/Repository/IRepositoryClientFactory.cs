namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Opens repository clients by configured id, definition or connection.</summary>
    public interface IRepositoryClientFactory
    {
    }
}

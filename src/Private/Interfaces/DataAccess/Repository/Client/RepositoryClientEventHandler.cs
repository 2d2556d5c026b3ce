using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A repository client is opening, opened, closing or closed.</summary>
    public delegate void RepositoryClientEventHandler(IRepositoryClient client);
}

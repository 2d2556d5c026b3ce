using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.FileRepository
{
    /// <summary>Binds a file repository connection to its repository and administrator.</summary>
    public interface IFileRepositoryConnectionInit
    {
        /// <summary>Binds the connection; called once, before any other member.</summary>
        void Init(IDataRepository fileRepository, IFileRepositoryAdministration fileAdministrator);
    }
}

using System;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.Applications.Services
{
    /// <summary>Bulk data handling for one open repository client.</summary>
    public interface IBulkDataService : IDisposable
    {
        void Init(IRepositoryClient client);
    }
}

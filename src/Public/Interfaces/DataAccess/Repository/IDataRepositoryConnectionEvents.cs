using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A connection that tells when it is being closed.</summary>
    public interface IDataRepositoryConnectionEvents
    {
        event EventHandler<EventArgs> ClosingConnection;
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// Raises the status changes of a service.
    /// </summary>
    public interface IServiceStatusEvents
    {
        /// <summary>Raised each time the status is set.</summary>
        event ServiceStatusEventHandler ServiceStatusChanged;
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// Setting the status of a service.
    /// </summary>
    public interface IServiceStatusUpdate
    {
        /// <summary>Sets the status and raises ServiceStatusChanged.</summary>
        int Status { set; }
    }
}

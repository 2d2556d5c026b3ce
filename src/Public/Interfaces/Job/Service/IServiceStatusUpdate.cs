namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// Setting the status of a service.
    /// </summary>
    public interface IServiceStatusUpdate
    {
    }
}

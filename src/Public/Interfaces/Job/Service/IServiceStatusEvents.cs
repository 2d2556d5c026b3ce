namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// Raises the status changes of a service.
    /// </summary>
    public interface IServiceStatusEvents
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// The status of a service.
    /// </summary>
    public interface IServiceStatus
    {
    }
}

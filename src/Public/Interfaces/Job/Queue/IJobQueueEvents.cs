namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// The events of a job queue.
    /// </summary>
    public interface IJobQueueEvents
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// The events of a job queue.
    /// </summary>
    public interface IJobQueueEvents
    {
        /// <summary>Raised when a job is submitted.</summary>
        event JobQueueEventHandler JobQueueJobAdded;

        /// <summary>Raised when a job is deleted.</summary>
        event JobQueueEventHandler JobQueueJobRemoved;

        /// <summary>Raised when the queue's status changes.</summary>
        event JobQueueStatusEventHandler JobQueueStatusChanged;
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A job needs a scheduler's attention (a new front eligible job, a cancel or abort request);
    /// a null job means the queue's own state changed.
    /// </summary>
    public delegate void JobQueueEligibleJobEventHandler(IJobQueue jobQueue, IJob job);
}

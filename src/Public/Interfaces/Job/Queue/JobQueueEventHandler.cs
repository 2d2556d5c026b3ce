namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A job was added to or removed from a queue.
    /// </summary>
    public delegate void JobQueueEventHandler(IJobQueue jobQueue, IJob job);
}

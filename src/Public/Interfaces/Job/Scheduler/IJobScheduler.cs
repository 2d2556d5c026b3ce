namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    /// <summary>
    /// Runs the jobs of its queues through performers, under a concurrency limit.
    /// </summary>
    public interface IJobScheduler
    {
        /// <summary>The number of jobs under control with this JobStatus number.</summary>
        int this[int jobStatus] { get; }
    }
}

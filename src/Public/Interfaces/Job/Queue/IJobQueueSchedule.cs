namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// What a scheduler takes from a job queue.
    /// </summary>
    public interface IJobQueueSchedule
    {
        /// <summary>The job at the front of the eligible jobs, or null (also while disabled).</summary>
        IJob EligibleJob { get; }
    }
}

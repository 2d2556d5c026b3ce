namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Tells a scheduler when a job needs its attention.
    /// </summary>
    public interface IJobQueueEligibleJobEvents
    {
        /// <summary>Raised when a job needs the scheduler's attention.</summary>
        event JobQueueEligibleJobEventHandler JobQueueEligibleJob;
    }
}

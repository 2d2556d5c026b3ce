namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    /// <summary>
    /// Raises the state changes of a scheduler.
    /// </summary>
    public interface IJobSchedulerEvents
    {
        /// <summary>Raised when the scheduler is disabled, enabled or its disabling mode changes.</summary>
        event JobSchedulerEventHandler JobSchedulerChanged;
    }
}

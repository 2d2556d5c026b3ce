namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    /// <summary>
    /// Raises the state changes of a scheduler.
    /// </summary>
    public interface IJobSchedulerEvents
    {
    }
}

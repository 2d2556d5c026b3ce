namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    /// <summary>
    /// A scheduler's state changed; disabled is its disabled state.
    /// </summary>
    public delegate void JobSchedulerEventHandler(IJobScheduler jobScheduler, bool disabled);
}

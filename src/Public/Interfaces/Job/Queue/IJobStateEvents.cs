namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Raises the state changes of a job (not its progress ticks).
    /// </summary>
    public interface IJobStateEvents
    {
        /// <summary>Raised when the job's state changes.</summary>
        event JobStateEventHandler JobStateChanged;
    }
}

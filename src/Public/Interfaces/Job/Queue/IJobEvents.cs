namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Raises every change of a job, progress included.
    /// </summary>
    public interface IJobEvents
    {
        /// <summary>Raised when the job changes.</summary>
        event JobEventHandler JobChanged;
    }
}

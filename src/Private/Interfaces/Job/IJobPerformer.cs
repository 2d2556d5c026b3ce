using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;

namespace Zentevik.EvvaVex.Private.Interfaces.Job
{
    /// <summary>
    /// The performer that runs a job, as the scheduler hands it to the job.
    /// </summary>
    public interface IJobPerformer
    {
        /// <summary>The performer, or null when none runs the job.</summary>
        IPerformer Performer { get; set; }
    }
}

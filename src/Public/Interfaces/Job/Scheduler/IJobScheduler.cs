using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    /// <summary>
    /// Runs the jobs of its queues through performers, under a concurrency limit.
    /// </summary>
    public interface IJobScheduler
    {
        /// <summary>Sets the number of jobs run at once and the number of retries.</summary>
        void Init(int maxConcurrencyIn, int maxRetryCountIn);

        /// <summary>Takes the jobs of the queue under control.</summary>
        void AddQueue(IJobQueue jobQueue);

        /// <summary>The queues.</summary>
        IList Queues { get; }

        /// <summary>The performers of the running and waiting jobs.</summary>
        IList Performers { get; }

        /// <summary>The performer that runs the job.</summary>
        IPerformer GetPerformer(IJob job);

        /// <summary>The job the performer runs.</summary>
        IJob GetJob(IPerformer performer);

        /// <summary>True while disabled.</summary>
        bool IsDisabled { get; }

        /// <summary>What disabling holds back.</summary>
        DisablingMode DisablingMode { get; set; }

        /// <summary>The number of jobs run at once.</summary>
        int MaxConcurrency { get; }

        /// <summary>The number of jobs under control with this JobStatus number.</summary>
        int this[int jobStatus] { get; }

        /// <summary>Disables the scheduler.</summary>
        void DisabledMode();

        /// <summary>Enables the scheduler.</summary>
        void EnabledMode();
    }
}

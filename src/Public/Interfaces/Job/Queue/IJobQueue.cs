using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A named queue of jobs, optionally kept in a persistency directory: submitting, listing and
    /// deleting jobs, and enabling or disabling the queue.
    /// </summary>
    public interface IJobQueue : IGetJobQueueExtendedProperties, IJobQueueSchedule
    {
        /// <summary>
        /// Sets up the queue: its name, how many completed, cancelled and failed jobs it keeps, the
        /// directory it is saved in (null: memory only), and whether completed jobs may be redone.
        /// Jobs saved in the directory are restored.
        /// </summary>
        void Init(string jobQueueName, int theMaxNrCompletedJobs, int theMaxNrCancelledJobs, int theMaxNrFailedJobs,
                  string thePersistencyDir, bool theRedoCompletedJobs);

        /// <summary>The name given to Init.</summary>
        string JobQueueName { get; }

        /// <summary>True while the queue is disabled.</summary>
        bool IsDisabled { get; }

        /// <summary>What disabling holds back.</summary>
        DisablingMode DisablingMode { get; set; }

        /// <summary>All jobs of the queue.</summary>
        IList AllJobs { get; }

        /// <summary>The jobs of any of the types and any of the states (null or empty: any).</summary>
        IList GetJobs(string[] jobType, JobStatus[] jobStatus);

        /// <summary>How many completed jobs are kept.</summary>
        int MaxNrCompletedJobs { get; }

        /// <summary>How many failed jobs are kept.</summary>
        int MaxNrFailedJobs { get; }

        /// <summary>How many cancelled jobs are kept.</summary>
        int MaxNrCancelledJobs { get; }

        /// <summary>True when completed jobs may be redone.</summary>
        bool CanRedoCompletedJobs { get; }

        /// <summary>Disables the queue.</summary>
        void DisabledMode();

        /// <summary>Enables the queue.</summary>
        void EnabledMode();

        /// <summary>Submits a job with a copy of the in parameters.</summary>
        IJob SubmitJob(string jobName, string jobType, IDataObject inParameters, int priority, string submitterName,
                       string earliestTime, string latestTime, int retainTime);

        /// <summary>Submits a job that keeps the caller's in parameters object.</summary>
        IJob SubmitContextJob(string jobName, string jobType, IDataObject inParameters, int priority, string submitterName,
                              string earliestTime, string latestTime, int retainTime);

        /// <summary>Deletes a completed, failed or cancelled job.</summary>
        void DeleteJob(IJob job);
    }
}

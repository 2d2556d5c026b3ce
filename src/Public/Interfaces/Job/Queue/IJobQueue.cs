using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A named queue of jobs, optionally kept in a persistency directory: submitting, listing and
    /// deleting jobs, and enabling or disabling the queue.
    /// </summary>
    public interface IJobQueue : IGetJobQueueExtendedProperties, IJobQueueSchedule
    {
        /// <summary>The name given to Init.</summary>
        string JobQueueName { get; }

        /// <summary>True while the queue is disabled.</summary>
        bool IsDisabled { get; }

        /// <summary>What disabling holds back.</summary>
        DisablingMode DisablingMode { get; set; }

        /// <summary>All jobs of the queue.</summary>
        IList AllJobs { get; }
    }
}

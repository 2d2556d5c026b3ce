using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A job in a job queue: what to do (type and in parameters), its scheduling values, its
    /// state and progress, and the requests a caller may make of it. Times are DICOM DT strings.
    /// </summary>
    public interface IJob : ICancel
    {
        /// <summary>The job's unique id.</summary>
        string ID { get; }

        /// <summary>The job type, which names the performer that does the work.</summary>
        string Type { get; }

        /// <summary>The job's own copy of the in parameters.</summary>
        IDataObject InParameters { get; }

        /// <summary>The performer's out parameters as last reported.</summary>
        IDataObject OutParameters { get; }

        /// <summary>The job's state.</summary>
        JobStatus Status { get; }

        /// <summary>True while the job is disabled.</summary>
        bool IsDisabled { get; }

        /// <summary>True while the performer reports it is hanging.</summary>
        bool IsHanging { get; }

        /// <summary>Steps done.</summary>
        int Progress { get; }

        /// <summary>Steps in all.</summary>
        int Completion { get; }

        /// <summary>The priority; higher runs first.</summary>
        int Priority { get; set; }

        /// <summary>The earliest time the job may start, or null.</summary>
        string EarliestStartTime { get; set; }

        /// <summary>The queue that holds the job.</summary>
        IJobQueue Queue { get; }

        /// <summary>How often the job has been retried.</summary>
        int RetryCount { get; set; }
    }
}

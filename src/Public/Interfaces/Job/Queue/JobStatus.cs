namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// The state of a job. The queue, the job and the scheduler each name the six states in their
    /// own words; the names of one state share its number, which is what a job file stores.
    /// </summary>
    public enum JobStatus
    {
        /// <summary>Waiting to be started (the job's name).</summary>
        Scheduled = 0,
        /// <summary>The queue's name for Scheduled.</summary>
        Submitted = Scheduled,
        /// <summary>The scheduler's name for Scheduled.</summary>
        SUBMITTED = Scheduled,

        /// <summary>Running with a performer (the job's name).</summary>
        Started = 1,
        /// <summary>The queue's name for Started.</summary>
        Running = Started,
        /// <summary>The scheduler's name for Started.</summary>
        ACTIVE = Started,

        /// <summary>Started, then made to wait with its performer parked (the job's name).</summary>
        Suspended = 2,
        /// <summary>The queue's name for Suspended.</summary>
        Hanging = Suspended,
        /// <summary>The scheduler's name for Suspended.</summary>
        WAITING = Suspended,

        /// <summary>Finished successfully (the job's name).</summary>
        Complete = 3,
        /// <summary>The queue's name for Complete.</summary>
        Completed = Complete,
        /// <summary>The scheduler's name for Complete.</summary>
        COMPLETED = Complete,

        /// <summary>Finished with a failure (the job's name).</summary>
        Fail = 4,
        /// <summary>The queue's name for Fail.</summary>
        Failed = Fail,
        /// <summary>The scheduler's name for Fail.</summary>
        FAILED = Fail,

        /// <summary>Stopped by a cancel or abort (the job's name).</summary>
        Stop = 5,
        /// <summary>The queue's name for Stop.</summary>
        Cancelled = Stop,
        /// <summary>The scheduler's name for Stop.</summary>
        DESTROYED = Stop
    }
}

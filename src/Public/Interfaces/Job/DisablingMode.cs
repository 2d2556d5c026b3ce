namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// What disabling a job queue or scheduler holds back. Stored as its number in a queue's
    /// persistency file.
    /// </summary>
    public enum DisablingMode
    {
        /// <summary>Only submitted jobs are held back; started jobs run on (step by step).</summary>
        singleStepMode = 0,

        /// <summary>The queue's name for singleStepMode.</summary>
        DisableSubmittedJobs = singleStepMode,

        /// <summary>Started jobs are also made to wait.</summary>
        waitMode = 1
    }
}

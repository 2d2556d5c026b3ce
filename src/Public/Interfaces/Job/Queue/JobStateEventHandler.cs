namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A job's state changed: its status and whether it hangs.
    /// </summary>
    public delegate void JobStateEventHandler(IJob job, JobStatus status, bool hanging);
}

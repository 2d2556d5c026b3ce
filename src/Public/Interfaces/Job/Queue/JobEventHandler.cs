namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A job changed: its status and progress.
    /// </summary>
    public delegate void JobEventHandler(IJob job, JobStatus status, int progress, int completion);
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// A queue's status changed; disabled is its new disabled state.
    /// </summary>
    public delegate void JobQueueStatusEventHandler(IJobQueue jobQueue, bool disabled);
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Disabling a queue automatically when one of its jobs fails.
    /// </summary>
    public interface IJobQueueAutoDisable
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Disabling a queue automatically when one of its jobs fails.
    /// </summary>
    public interface IJobQueueAutoDisable
    {
        /// <summary>True when a failed job disables the queue.</summary>
        bool AutoDisabled { get; set; }
    }
}

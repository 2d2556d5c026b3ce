namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Properties of a job queue beyond its name.
    /// </summary>
    public interface IGetJobQueueExtendedProperties
    {
        /// <summary>The queue's id: its filtered name and hash code.</summary>
        string ID { get; }
    }
}

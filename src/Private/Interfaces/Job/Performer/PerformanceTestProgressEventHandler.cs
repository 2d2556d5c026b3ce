namespace Zentevik.EvvaVex.Private.Interfaces.Job.Performer
{
    /// <summary>
    /// A performer reached a point that performance tests time.
    /// </summary>
    public delegate void PerformanceTestProgressEventHandler(object performer);
}

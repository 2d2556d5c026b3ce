namespace Zentevik.EvvaVex.Private.Interfaces.Job.Performer
{
    /// <summary>
    /// The points of a performer's run that performance tests time.
    /// </summary>
    public interface IPerformerTestProgressEvents
    {
    }
}

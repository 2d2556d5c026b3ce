namespace Zentevik.EvvaVex.Private.Interfaces.Job.Performer
{
    /// <summary>
    /// The points of a performer's run that performance tests time.
    /// </summary>
    public interface IPerformerTestProgressEvents
    {
        /// <summary>Raised when InitializeSteps is done.</summary>
        event PerformanceTestProgressEventHandler InitializeStepsDone;

        /// <summary>Raised when the performer starts to complete.</summary>
        event PerformanceTestProgressEventHandler CompletionStarted;
    }
}

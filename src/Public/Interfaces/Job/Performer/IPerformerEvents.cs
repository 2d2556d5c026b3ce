namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Raises the state changes of a performer.
    /// </summary>
    public interface IPerformerEvents
    {
        /// <summary>Raised when the performer's status or hanging changes.</summary>
        event PerformerEventHandler PerformerChanged;
    }
}

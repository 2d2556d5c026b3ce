namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Raises the progress of a performer.
    /// </summary>
    public interface IPerformerProgressEvents
    {
        /// <summary>Raised when the performer's progress or completion changes.</summary>
        event PerformerProgressEventHandler PerformerProgressChanged;
    }
}

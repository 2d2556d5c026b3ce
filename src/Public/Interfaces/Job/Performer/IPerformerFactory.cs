namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Creates the performer for a job type.
    /// </summary>
    public interface IPerformerFactory
    {
        /// <summary>A new, initialised performer for the job type.</summary>
        IPerformer CreatePerformerOfType(string performerType);
    }
}

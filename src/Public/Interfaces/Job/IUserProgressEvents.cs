namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Raises the progress shown to the user.
    /// </summary>
    public interface IUserProgressEvents
    {
        /// <summary>Raised when the user progress changes.</summary>
        event UserProgressEventHandler UserProgressChanged;
    }
}

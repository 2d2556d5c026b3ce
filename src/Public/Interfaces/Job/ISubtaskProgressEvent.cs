namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Raises the progress of subtasks.
    /// </summary>
    public interface ISubtaskProgressEvent
    {
        /// <summary>Raised when a subtask's progress changes.</summary>
        event SubtaskProgressEventHandler SubtaskProgressChanged;
    }
}

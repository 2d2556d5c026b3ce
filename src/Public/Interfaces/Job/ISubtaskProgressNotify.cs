namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Receives the progress of subtasks (a SubtaskProgressEventHandler target).
    /// </summary>
    public interface ISubtaskProgressNotify
    {
        /// <summary>Called with the progress of one subtask.</summary>
        void SubtaskProgressEventHandler(object source, int subtaskId, string subtaskResourceId, float subtaskProgress);
    }
}

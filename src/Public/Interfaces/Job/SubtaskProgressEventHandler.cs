namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Progress of one subtask: its id, its resource id and its progress from 0 to 1.
    /// </summary>
    public delegate void SubtaskProgressEventHandler(object source, int subtaskId, string subtaskResourceId, float subtaskProgress);
}

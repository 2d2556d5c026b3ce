namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// The progress shown to the user, from 0 to 1.
    /// </summary>
    public delegate void UserProgressEventHandler(object source, float userProgress);
}

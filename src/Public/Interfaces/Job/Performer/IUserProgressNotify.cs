namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Receives a performer's user progress (a UserProgressEventHandler target).
    /// </summary>
    public interface IUserProgressNotify
    {
        /// <summary>Called with the user progress, from 0 to 1.</summary>
        void UserProgressChangedEvent(object source, float userProgress);
    }
}

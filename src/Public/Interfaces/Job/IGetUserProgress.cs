namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// The progress shown to the user.
    /// </summary>
    public interface IGetUserProgress
    {
        /// <summary>The user progress, from 0 to 1.</summary>
        float UserProgress { get; }
    }
}

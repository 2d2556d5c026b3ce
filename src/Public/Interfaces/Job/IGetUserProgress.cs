namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// The progress shown to the user.
    /// </summary>
    public interface IGetUserProgress
    {
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// Starting an interactive job with its performer.
    /// </summary>
    public interface IInteractiveJobUpdate
    {
        /// <summary>Starts the job and hands the stored input to the performer.</summary>
        void StartInteractive(IInteractive theInteractivePerformer);
    }
}

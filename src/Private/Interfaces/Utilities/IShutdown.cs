namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// An object that must be shut down before it is dropped (it runs threads or holds files).
    /// </summary>
    public interface IShutdown
    {
        /// <summary>Stops the object's work and saves its state.</summary>
        void Shutdown();
    }
}

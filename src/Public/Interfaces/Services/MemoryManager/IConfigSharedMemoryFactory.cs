namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// An object whose shared memory factory can be set.
    /// </summary>
    public interface IConfigSharedMemoryFactory
    {
        /// <summary>The shared memory factory used.</summary>
        ISharedMemoryFactory SharedMemoryFactory { get; set; }
    }
}

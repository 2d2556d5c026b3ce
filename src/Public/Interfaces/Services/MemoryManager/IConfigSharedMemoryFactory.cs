namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// An object whose shared memory factory can be set.
    /// </summary>
    public interface IConfigSharedMemoryFactory
    {
    }
}

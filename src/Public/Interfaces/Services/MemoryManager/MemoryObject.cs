namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// Memory status values under the names used for in-memory objects.
    /// </summary>
    public static class MemoryObject
    {
        /// <summary>The block is filled and held in memory.</summary>
        public const MemoryStatus InMemory = MemoryStatus.InMemory;
    }
}

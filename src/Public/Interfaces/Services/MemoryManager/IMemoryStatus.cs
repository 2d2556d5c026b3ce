namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// A memory manager block whose status its owner sets and reads.
    /// </summary>
    public interface IMemoryStatus
    {
        /// <summary>The status of a sealed block released for access (the same value as MemoryStatus.ACCESS_NEW_EXT_USE).</summary>
        const MemoryStatus StatusReleased = MemoryStatus.ACCESS_NEW_EXT_USE;

        /// <summary>The block's status.</summary>
        MemoryStatus MemoryStatus { get; set; }
    }
}

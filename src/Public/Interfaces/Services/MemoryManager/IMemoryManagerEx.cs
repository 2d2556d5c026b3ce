using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// A memory manager with reuse policies for its blocks.
    /// </summary>
    public interface IMemoryManagerEx : IMemoryManager
    {
        /// <summary>Policy value: the block may be thrown away as soon as memory is short (its owner can rebuild it).</summary>
        int ReusePolicyThrowAway { get; }
    }
}

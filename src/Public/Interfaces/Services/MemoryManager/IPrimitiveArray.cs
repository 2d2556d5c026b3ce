using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// A memory manager block holding a managed array of a primitive type; the array is obtained and
    /// released around each use.
    /// </summary>
    public interface IPrimitiveArray : IMemoryStatus
    {
        /// <summary>The array; null when the manager has reclaimed it. Each call must be matched by ReleaseArray.</summary>
        Array ObtainArray();

        /// <summary>Ends one use of the array.</summary>
        void ReleaseArray();

        /// <summary>Gives the block back to the manager.</summary>
        void Destroy();

        /// <summary>Size of the array in bytes.</summary>
        long Size { get; }

        /// <summary>The reuse policy (a value handed out by the manager, e.g. IMemoryManagerEx.ReusePolicyThrowAway).</summary>
        int Policy { get; set; }
    }
}

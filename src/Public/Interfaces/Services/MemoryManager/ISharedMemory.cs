using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// A block of system shared memory; its address is obtained and released around each use.
    /// </summary>
    public interface ISharedMemory : IMemoryStatus
    {
        /// <summary>The block's address. Each call must be matched by ReleaseAddress.</summary>
        IntPtr ObtainAddress();

        /// <summary>Ends one use of the address.</summary>
        void ReleaseAddress();

        /// <summary>Gives the block back to the system.</summary>
        void Destroy();

        /// <summary>The system-wide name of the block.</summary>
        string Label { get; }

        /// <summary>Size of the block in bytes.</summary>
        long Size { get; }
    }
}

using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// A byte source that can read straight into unmanaged memory.
    /// </summary>
    public interface INativeInputStream
    {
        /// <summary>Reads count bytes to buffer plus offset, fewer only at the end; returns the number read.</summary>
        int ReadBytesExact(int count, int offset, IntPtr buffer);
    }
}

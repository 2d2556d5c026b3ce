using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// A forward-only source of bytes.
    /// </summary>
    public interface IByteInputStream
    {
        /// <summary>
        /// Reads count bytes into buffer at offset, fewer only at the end of the stream; returns the number
        /// read (0 at the end).
        /// </summary>
        int ReadBytesExact(int count, int offset, byte[] buffer);
    }
}

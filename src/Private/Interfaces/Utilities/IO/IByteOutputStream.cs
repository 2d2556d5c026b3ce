using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// A sink of bytes.
    /// </summary>
    public interface IByteOutputStream
    {
        /// <summary>Writes count bytes of buffer from offset.</summary>
        void WriteBytes(int count, int offset, byte[] buffer);
    }
}

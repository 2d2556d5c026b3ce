using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// A source of bytes that can be positioned.
    /// </summary>
    public interface IRandomAccessByteInputStream : IByteInputStream
    {
        /// <summary>Total number of bytes.</summary>
        long Length { get; }

        /// <summary>The position of the next read; setting it reopens a closed stream.</summary>
        long Offset { get; set; }
    }
}

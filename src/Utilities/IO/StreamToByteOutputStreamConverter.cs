using System;
using System.IO;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
    /// <summary>
    /// Writes an IByteOutputStream's bytes straight to a System.IO.Stream (no buffering of its own; the
    /// caller flushes or closes the stream).
    /// </summary>
    public class StreamToByteOutputStreamConverter : IByteOutputStream
    {
        private readonly System.IO.Stream stream;

        /// <summary>
        /// Writes to stream, which must be writable.
        /// </summary>
        public StreamToByteOutputStreamConverter(System.IO.Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (!stream.CanWrite)
            {
                throw new ArgumentException("The stream is not writable.", "stream");
            }
            this.stream = stream;
        }

        /// <summary>
        /// Writes count bytes of buffer from offset.
        /// </summary>
        public void WriteBytes(int count, int offset, byte[] buffer)
        {
            if (count <= 0)
            {
                return;
            }
            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Names the converter and the stream.
        /// </summary>
        public override string ToString()
        {
            return "StreamToByteOutputStreamConverter(" + stream.GetType().FullName + ")";
        }
    }
}

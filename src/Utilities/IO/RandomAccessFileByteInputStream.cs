using System;
using System.IO;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
    /// <summary>
    /// A positionable read-only byte stream over a file. The file is opened lazily (shared for reading)
    /// and may be closed between reads: setting Offset or reading again reopens it at the same position.
    /// </summary>
    public class RandomAccessFileByteInputStream : IRandomAccessByteInputStream, INativeInputStream, IIOControl
    {
        private readonly string fileName;
        private FileStream file;
        private long offset;
        private readonly object lockObject = new object();

        /// <summary>
        /// Opens fileName for reading at offset 0; throws FileNotFoundException (an IOException) when
        /// it does not exist.
        /// </summary>
        public RandomAccessFileByteInputStream(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            this.fileName = fileName;
            Open();
        }

        /// <summary>
        /// The file's length in bytes (also while closed).
        /// </summary>
        public long Length
        {
            get
            {
                lock (lockObject)
                {
                    if (file != null)
                    {
                        return file.Length;
                    }
                }
                return new FileInfo(fileName).Length;
            }
        }

        /// <summary>
        /// The position of the next read. Setting it reopens a closed file.
        /// </summary>
        public long Offset
        {
            get
            {
                return offset;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Offset cannot be negative.");
                }
                lock (lockObject)
                {
                    offset = value;
                    Open();
                }
            }
        }

        /// <summary>
        /// Reads count bytes into buffer at bufferOffset, fewer only at the end of the file; returns the
        /// number read.
        /// </summary>
        public int ReadBytesExact(int count, int bufferOffset, byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            lock (lockObject)
            {
                Open();
                file.Position = offset;
                int total = 0;
                while (total < count)
                {
                    int read = file.Read(buffer, bufferOffset + total, count - total);
                    if (read <= 0)
                    {
                        break;
                    }
                    total += read;
                }
                offset += total;
                return total;
            }
        }

        /// <summary>
        /// Reads count bytes to buffer plus bufferOffset, fewer only at the end of the file; returns the
        /// number read.
        /// </summary>
        public unsafe int ReadBytesExact(int count, int bufferOffset, IntPtr buffer)
        {
            if (buffer == IntPtr.Zero && count > 0)
            {
                throw new ArgumentNullException("buffer");
            }
            lock (lockObject)
            {
                Open();
                file.Position = offset;
                Span<byte> target = new Span<byte>((byte*)buffer + bufferOffset, count);
                int total = 0;
                while (total < count)
                {
                    int read = file.Read(target.Slice(total));
                    if (read <= 0)
                    {
                        break;
                    }
                    total += read;
                }
                offset += total;
                return total;
            }
        }

        /// <summary>
        /// Nothing is buffered for writing; kept for IIOControl.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Closes the file; the position is kept, and a later read or Offset set reopens it.
        /// </summary>
        public void Close()
        {
            lock (lockObject)
            {
                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }
            }
        }

        /// <summary>
        /// Names the file and the position.
        /// </summary>
        public override string ToString()
        {
            return "RandomAccessFileByteInputStream(" + fileName + " @" + offset + (file == null ? ", closed)" : ")");
        }

        private void Open()
        {
            if (file == null)
            {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
        }
    }
}

using System;
using System.IO;
using System.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
    /// <summary>
    /// Reads file regions into memory in the background. Each request reads a region aligned to
    /// MemoryAlignment on its own low-priority thread (raised by BoostPriority when a reader has to
    /// wait), fills the given primitive array or a new byte array, calls the completion callback and
    /// then completes the returned IAsyncResult; GetResult gives the array and the byte counts.
    /// </summary>
    public class FastFileLoader : IFastFileLoader
    {
        /// <summary>
        /// Alignment in bytes of the file offsets and lengths read (a disk page).
        /// </summary>
        public const int MemoryAlignment = 4096;

        /// <summary>
        /// Size of one read from the file.
        /// </summary>
        private const int ReadChunkSize = 1024 * 1024;

        /// <summary>
        /// Aligns a region: alignedOffset is offset rounded down, and alignedLength the length from there
        /// to offset + length rounded up, to a multiple of MemoryAlignment. For example offset 5000,
        /// length 100 gives 4096 and 4096.
        /// </summary>
        public static void AlignParameters(int offset, int length, out int alignedOffset, out int alignedLength)
        {
            if (offset < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException(offset < 0 ? "offset" : "length", "Offset and length cannot be negative.");
            }
            alignedOffset = offset - (offset % MemoryAlignment);
            long end = (long)offset + length;
            long alignedEnd = ((end + MemoryAlignment - 1) / MemoryAlignment) * MemoryAlignment;
            alignedLength = checked((int)(alignedEnd - alignedOffset));
        }

        /// <summary>
        /// Starts reading length bytes of fileName from offset into destination (a primitive array with
        /// room for them, or a new byte array when null). callback, when given, runs on the loading
        /// thread when the read has finished (also after a failure), before the result completes.
        /// </summary>
        public virtual IAsyncResult SetupRequest(string fileName, Array destination, int offset, int length, AsyncCallback callback, object state)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if (offset < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException(offset < 0 ? "offset" : "length", "Offset and length cannot be negative.");
            }
            if (destination != null)
            {
                if (!destination.GetType().GetElementType().IsPrimitive)
                {
                    throw new ArgumentException("The destination must be an array of a primitive type.", "destination");
                }
                if (Buffer.ByteLength(destination) < length)
                {
                    throw new ArgumentException("The destination array is smaller than the region to read.", "destination");
                }
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("FastFileLoader: file not found", fileName);
            }
            LoadRequest request = new LoadRequest(fileName, destination, offset, length, callback, state);
            Thread thread = new Thread(request.Run);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Name = "FastFileLoader";
            request.Thread = thread;
            thread.Start();
            return request;
        }

        /// <summary>
        /// Raises the priority of the thread serving request, because a reader is about to wait for it.
        /// </summary>
        public virtual void BoostPriority(IAsyncResult request)
        {
            LoadRequest load = request as LoadRequest;
            if (load == null || load.IsCompleted)
            {
                return;
            }
            try
            {
                load.Thread.Priority = ThreadPriority.AboveNormal;
            }
            catch (ThreadStateException)
            {
                // The thread has just ended.
            }
        }

        /// <summary>
        /// The outcome of a finished request: memoryBulk is the filled array, plainOffset the byte index
        /// in it of the first byte read, and completed the number of bytes read (-1 when the read failed).
        /// Waits for the request when it has not finished.
        /// </summary>
        public static void GetResult(IAsyncResult request, ref Array memoryBulk, ref int plainOffset, ref int completed)
        {
            LoadRequest load = request as LoadRequest;
            if (load == null)
            {
                throw new ArgumentException("Not a FastFileLoader request.", "request");
            }
            if (!load.ReadDone)
            {
                load.AsyncWaitHandle.WaitOne();
            }
            memoryBulk = load.Destination;
            plainOffset = 0;
            completed = load.Error == null ? load.BytesRead : -1;
        }

        /// <summary>
        /// One background read; it is the IAsyncResult handed out.
        /// </summary>
        private sealed class LoadRequest : IAsyncResult
        {
            private readonly string fileName;
            private readonly int offset;
            private readonly int length;
            private readonly AsyncCallback callback;
            private readonly ManualResetEvent done = new ManualResetEvent(false);
            private volatile bool completed;
            private volatile bool readDone;

            internal LoadRequest(string fileName, Array destination, int offset, int length, AsyncCallback callback, object state)
            {
                this.fileName = fileName;
                this.Destination = destination;
                this.offset = offset;
                this.length = length;
                this.callback = callback;
                this.AsyncState = state;
            }

            internal Thread Thread { get; set; }

            internal Array Destination { get; private set; }

            internal int BytesRead { get; private set; }

            internal Exception Error { get; private set; }

            internal bool ReadDone
            {
                get { return readDone; }
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return completed; }
            }

            internal void Run()
            {
                try
                {
                    Read();
                }
                catch (Exception e)
                {
                    Error = e;
                }
                readDone = true;
                try
                {
                    if (callback != null)
                    {
                        // The callback stores the result for its owner, so it runs before waiting
                        // readers are released.
                        callback(this);
                    }
                }
                finally
                {
                    completed = true;
                    done.Set();
                }
            }

            private void Read()
            {
                byte[] target = Destination as byte[];
                if (Destination == null)
                {
                    target = new byte[length];
                    Destination = target;
                }
                byte[] chunk = (target != null) ? null : new byte[Math.Min(ReadChunkSize, Math.Max(length, 1))];
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete,
                    MemoryAlignment, FileOptions.SequentialScan))
                {
                    file.Position = offset;
                    int total = 0;
                    while (total < length)
                    {
                        int toRead = Math.Min(ReadChunkSize, length - total);
                        int read;
                        if (target != null)
                        {
                            read = file.Read(target, total, toRead);
                        }
                        else
                        {
                            read = file.Read(chunk, 0, toRead);
                            if (read > 0)
                            {
                                Buffer.BlockCopy(chunk, 0, Destination, total, read);
                            }
                        }
                        if (read <= 0)
                        {
                            // The aligned region may run past the end of the file.
                            break;
                        }
                        total += read;
                        BytesRead = total;
                    }
                }
            }
        }
    }
}

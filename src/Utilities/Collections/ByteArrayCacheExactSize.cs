using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// A process-wide pool of byte arrays handed out at exactly the requested length (a bulk's size is
    /// its array's length). Reused arrays are cleared, so an allocation always starts zeroed.
    /// </summary>
    public sealed class ByteArrayCacheExactSize
    {
        /// <summary>At most this many bytes are kept in the pool; larger frees are dropped.</summary>
        private const long MaxRetainedBytes = 64L * 1024 * 1024;

        /// <summary>At most this many arrays of one length are kept.</summary>
        private const int MaxArraysPerLength = 8;

        private static readonly ByteArrayCacheExactSize cache = new ByteArrayCacheExactSize();

        private readonly Dictionary<int, Stack<byte[]>> pool = new Dictionary<int, Stack<byte[]>>();
        private readonly object lockObject = new object();
        private long retainedBytes;

        private ByteArrayCacheExactSize()
        {
        }

        /// <summary>
        /// The shared pool.
        /// </summary>
        public static ByteArrayCacheExactSize Cache
        {
            get { return cache; }
        }

        /// <summary>
        /// A zeroed array of exactly size bytes, reused from the pool when one is there.
        /// </summary>
        public byte[] Alloc(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size", "A byte array cannot have a negative size.");
            }
            if (size == 0)
            {
                return new byte[0];
            }
            byte[] result = null;
            lock (lockObject)
            {
                Stack<byte[]> arrays;
                if (pool.TryGetValue(size, out arrays) && arrays.Count > 0)
                {
                    result = arrays.Pop();
                    retainedBytes -= size;
                }
            }
            if (result == null)
            {
                return new byte[size];
            }
            Array.Clear(result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Gives array back to the pool (when there is room) and sets the caller's reference to null.
        /// </summary>
        public void Free(ref byte[] array)
        {
            byte[] toFree = array;
            array = null;
            if (toFree == null || toFree.Length == 0)
            {
                return;
            }
            lock (lockObject)
            {
                if (retainedBytes + toFree.Length > MaxRetainedBytes)
                {
                    return;
                }
                Stack<byte[]> arrays;
                if (!pool.TryGetValue(toFree.Length, out arrays))
                {
                    arrays = new Stack<byte[]>();
                    pool.Add(toFree.Length, arrays);
                }
                if (arrays.Count >= MaxArraysPerLength)
                {
                    return;
                }
                foreach (byte[] kept in arrays)
                {
                    if (ReferenceEquals(kept, toFree))
                    {
                        // Freed twice: keep it once only, or two callers would share it.
                        return;
                    }
                }
                arrays.Push(toFree);
                retainedBytes += toFree.Length;
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// A process-wide pool of scratch byte arrays that are at least as long as asked (often longer):
    /// callers must use their own counts, never the array's length. Arrays are kept in buckets by powers
    /// of two and are not cleared on reuse.
    /// </summary>
    public sealed class ByteArrayCacheLargeEnough
    {
        /// <summary>At most this many bytes are kept in the pool; larger frees are dropped.</summary>
        private const long MaxRetainedBytes = 64L * 1024 * 1024;

        /// <summary>At most this many arrays are kept per bucket.</summary>
        private const int MaxArraysPerBucket = 8;

        /// <summary>Requests are rounded up to at least this many bytes.</summary>
        private const int MinimumSize = 1024;

        /// <summary>Above this size a new array is made at the asked size, not rounded up to a power of two.</summary>
        private const int RoundUpLimit = 1024 * 1024;

        private static readonly ByteArrayCacheLargeEnough cache = new ByteArrayCacheLargeEnough();

        /// <summary>Bucket b holds arrays of at least 2^b bytes.</summary>
        private readonly Stack<byte[]>[] buckets = new Stack<byte[]>[32];
        private readonly object lockObject = new object();
        private long retainedBytes;

        private ByteArrayCacheLargeEnough()
        {
            for (int i = 0; i < buckets.Length; i++)
            {
                buckets[i] = new Stack<byte[]>();
            }
        }

        /// <summary>
        /// The shared pool.
        /// </summary>
        public static ByteArrayCacheLargeEnough Cache
        {
            get { return cache; }
        }

        /// <summary>
        /// An array of at least minimalSize bytes, reused from the pool when one is there; its content is
        /// undefined.
        /// </summary>
        public byte[] Alloc(int minimalSize)
        {
            if (minimalSize < 0)
            {
                throw new ArgumentOutOfRangeException("minimalSize", "A byte array cannot have a negative size.");
            }
            int size = Math.Max(minimalSize, MinimumSize);
            int bucket = CeilingLog2(size);
            lock (lockObject)
            {
                // Any array in this bucket or a higher one is long enough; the nearest fitting one is taken.
                for (int b = bucket; b < buckets.Length && b <= bucket + 1; b++)
                {
                    if (buckets[b].Count > 0)
                    {
                        byte[] found = buckets[b].Pop();
                        retainedBytes -= found.Length;
                        return found;
                    }
                }
            }
            if (size > RoundUpLimit || bucket >= 31)
            {
                return new byte[size];
            }
            return new byte[1 << bucket];
        }

        /// <summary>
        /// Gives array back to the pool (when there is room) and sets the caller's reference to null.
        /// </summary>
        public void Free(ref byte[] array)
        {
            byte[] toFree = array;
            array = null;
            if (toFree == null || toFree.Length < MinimumSize)
            {
                return;
            }
            int bucket = FloorLog2(toFree.Length);
            lock (lockObject)
            {
                if (retainedBytes + toFree.Length > MaxRetainedBytes || buckets[bucket].Count >= MaxArraysPerBucket)
                {
                    return;
                }
                foreach (byte[] kept in buckets[bucket])
                {
                    if (ReferenceEquals(kept, toFree))
                    {
                        // Freed twice: keep it once only, or two callers would share it.
                        return;
                    }
                }
                buckets[bucket].Push(toFree);
                retainedBytes += toFree.Length;
            }
        }

        private static int FloorLog2(int value)
        {
            int result = 0;
            while ((value >>= 1) != 0)
            {
                result++;
            }
            return result;
        }

        private static int CeilingLog2(int value)
        {
            int floor = FloorLog2(value);
            return ((1 << floor) == value) ? floor : floor + 1;
        }
    }
}

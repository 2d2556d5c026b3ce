using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>Asks the runtime for a garbage collection.</summary>
    public static class GarbageCollector
    {
        /// <summary>
        /// Collects now and waits for the finalizers, so memory is free before a large allocation
        /// is retried.
        /// </summary>
        public static void DoGCImmediately()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Asks for a non-blocking collection that the runtime makes only when it judges it
        /// worthwhile (after large objects were dropped).
        /// </summary>
        public static void SuggestGC()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized, false);
        }
    }
}

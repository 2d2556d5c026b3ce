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
    }
}

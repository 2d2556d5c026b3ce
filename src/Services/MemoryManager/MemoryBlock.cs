using System;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Services.MemoryManager
{
    /// <summary>
    /// What the memory manager's blocks (primitive arrays, shared memory) share: the bytes charged to
    /// their budget, given back exactly once (on Destroy, when reclaimed, or when collected).
    /// </summary>
    internal abstract class MemoryBlock
    {
        private readonly MemoryBudget budget;
        private readonly long chargedBytes;
        private int returned;

        /// <summary>A block whose chargedBytes have already been charged to budget.</summary>
        protected MemoryBlock(MemoryBudget budget, long chargedBytes)
        {
            this.budget = budget;
            this.chargedBytes = chargedBytes;
        }

        ~MemoryBlock()
        {
            FreeWhenCollected();
            if (Interlocked.Exchange(ref returned, 1) == 0)
            {
                budget.Release(chargedBytes);
            }
        }

        /// <summary>Frees what the garbage collector does not free by itself, for a block never destroyed.</summary>
        protected virtual void FreeWhenCollected()
        {
        }

        /// <summary>
        /// Drops the block's memory when it may be thrown away now (nobody uses it and its owner can
        /// rebuild it); true when it did. Called by the budget under its lock.
        /// </summary>
        internal virtual bool TryReclaim()
        {
            return false;
        }

        /// <summary>Gives the charged bytes back to the budget (once) and leaves its list of blocks.</summary>
        internal void ReturnToBudget()
        {
            if (ReturnBytes())
            {
                budget.Unregister(this);
            }
        }

        /// <summary>Gives the charged bytes back to the budget (once); false when already given back.</summary>
        internal bool ReturnBytes()
        {
            if (Interlocked.Exchange(ref returned, 1) != 0)
            {
                return false;
            }
            budget.Release(chargedBytes);
            GC.SuppressFinalize(this);
            return true;
        }
    }
}

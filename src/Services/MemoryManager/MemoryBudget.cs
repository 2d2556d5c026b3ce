using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.Services.MemoryManager
{
    /// <summary>
    /// A process-wide memory budget: a limit in bytes, the bytes charged by live blocks, and the
    /// blocks that may be thrown away to make room. The limit comes from the settings, section
    /// "MemoryManager": key "budgetMB.&lt;budget ID&gt;", else "defaultBudgetMB" (default 1024), in
    /// megabytes; 0 means the budget has no room at all.
    /// </summary>
    internal sealed class MemoryBudget
    {
        /// <summary>Default limit in megabytes of a budget that the settings do not name.</summary>
        private const int DefaultBudgetMB = 1024;

        /// <summary>One lock for all budgets and their accounting.</summary>
        private static readonly object sync = new object();

        private static readonly Dictionary<string, MemoryBudget> budgets = new Dictionary<string, MemoryBudget>(StringComparer.Ordinal);

        private static readonly Wall myWall = Wall.RootGetWall("MemoryManager");

        private readonly long limit;
        private long used;

        /// <summary>Blocks charged to this budget, oldest first; dead references are pruned on use.</summary>
        private readonly List<WeakReference<MemoryBlock>> blocks = new List<WeakReference<MemoryBlock>>();

        private MemoryBudget(long limit)
        {
            this.limit = limit;
        }

        /// <summary>The budget with the given ID, created with its configured limit on first use.</summary>
        internal static MemoryBudget Get(string budgetID)
        {
            lock (sync)
            {
                MemoryBudget budget;
                if (!budgets.TryGetValue(budgetID, out budget))
                {
                    int megaBytes = Wall.GetInt(myWall, "budgetMB." + budgetID, Wall.GetInt(myWall, "defaultBudgetMB", DefaultBudgetMB));
                    budget = new MemoryBudget(Math.Max(0, megaBytes) * 1024L * 1024L);
                    budgets[budgetID] = budget;
                }
                return budget;
            }
        }

        /// <summary>Bytes not charged to live blocks.</summary>
        internal long Available
        {
            get
            {
                lock (sync)
                {
                    return Math.Max(0, limit - used);
                }
            }
        }

        /// <summary>
        /// Charges bytes to the budget, first throwing away reclaimable blocks (oldest first) when there
        /// is not enough room; false when the room cannot be made.
        /// </summary>
        internal bool TryCharge(long bytes)
        {
            lock (sync)
            {
                if (bytes > limit)
                {
                    return false;
                }
                for (int i = 0; i < blocks.Count && used + bytes > limit; )
                {
                    MemoryBlock block;
                    if (!blocks[i].TryGetTarget(out block))
                    {
                        // Collected without Destroy: its finalizer gives its bytes back.
                        blocks.RemoveAt(i);
                    }
                    else if (block.TryReclaim())
                    {
                        blocks.RemoveAt(i);
                        block.ReturnBytes();
                    }
                    else
                    {
                        i++;
                    }
                }
                if (used + bytes > limit)
                {
                    return false;
                }
                used += bytes;
                return true;
            }
        }

        /// <summary>Remembers a block charged to this budget, as a candidate for reclaiming.</summary>
        internal void Register(MemoryBlock block)
        {
            lock (sync)
            {
                blocks.Add(new WeakReference<MemoryBlock>(block));
            }
        }

        /// <summary>Gives bytes of a destroyed, reclaimed or collected block back.</summary>
        internal void Release(long bytes)
        {
            lock (sync)
            {
                used = Math.Max(0, used - bytes);
            }
        }

        /// <summary>Forgets a block that has given its bytes back.</summary>
        internal void Unregister(MemoryBlock block)
        {
            lock (sync)
            {
                for (int i = 0; i < blocks.Count; i++)
                {
                    MemoryBlock registered;
                    if (!blocks[i].TryGetTarget(out registered) || ReferenceEquals(registered, block))
                    {
                        blocks.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }
}

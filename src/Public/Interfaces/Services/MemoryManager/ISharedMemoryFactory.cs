using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// Creates blocks of system shared memory under a memory budget.
    /// </summary>
    public interface ISharedMemoryFactory
    {
        /// <summary>
        /// A new block of size bytes named by the manager's label prefix plus shortLabel (a unique name when
        /// null), under budget budgetID (null: the default budget).
        /// </summary>
        ISharedMemory CreateSharedMemoryWithShortLabel(string shortLabel, long size, string budgetID);
    }
}

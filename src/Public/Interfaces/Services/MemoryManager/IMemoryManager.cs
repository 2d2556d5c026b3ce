using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// Budget and naming settings of a memory manager.
    /// </summary>
    public interface IMemoryManager
    {
        /// <summary>Prefix of the labels of the shared memory blocks it creates.</summary>
        string LabelPrefix { get; set; }

        /// <summary>The budget used when a request names none.</summary>
        string DefaultBudgetID { get; set; }

        /// <summary>Bytes still available in the default budget.</summary>
        long AvailableDefaultBudget { get; }
    }
}

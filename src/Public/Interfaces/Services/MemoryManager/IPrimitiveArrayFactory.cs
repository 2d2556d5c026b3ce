using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// Creates primitive arrays under a memory budget.
    /// </summary>
    public interface IPrimitiveArrayFactory
    {
        /// <summary>
        /// A new block of nrOfElements elements of elementType under budget budgetID (null: the default
        /// budget); null when the budget has no room.
        /// </summary>
        IPrimitiveArray CreatePrimitiveArray(string budgetID, Type elementType, int nrOfElements);
    }
}

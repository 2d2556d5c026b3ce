using System;
using System.Threading;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Base.Services.MemoryManager
{
    /// <summary>
    /// The memory manager service (Broker ("MemoryManager", "DEFAULT") and ("ISharedMemoryFactory",
    /// "EVDB")): creates primitive arrays and system shared memory blocks, each charged to a
    /// process-wide budget (see MemoryBudget for the limits); an array whose owner set
    /// ReusePolicyThrowAway is thrown away when its budget needs the room.
    /// </summary>
    public class MemoryManager : IPrimitiveArrayFactory, ISharedMemoryFactory, IMemoryManagerEx
    {
        /// <summary>Policy of a block kept until it is destroyed (the default).</summary>
        internal const int ReusePolicyKeep = 0;

        /// <summary>Policy of a block that may be thrown away when memory is short.</summary>
        internal const int ReusePolicyThrowAwayValue = 1;

        /// <summary>The budget ID used when neither the request nor DefaultBudgetID names one.</summary>
        private const string DefaultBudget = "DEFAULT";

        private static long labelCounter;

        private string labelPrefix = "EvvaVex_";
        private string defaultBudgetID = DefaultBudget;

        /// <summary>A manager with label prefix "EvvaVex_" and the budget "DEFAULT".</summary>
        public MemoryManager()
        {
        }

        /// <summary>
        /// A new array of nrOfElements elements of the primitive elementType, charged to budgetID (null:
        /// DefaultBudgetID); null when the budget has no room.
        /// </summary>
        public IPrimitiveArray CreatePrimitiveArray(string budgetID, Type elementType, int nrOfElements)
        {
            if (elementType == null || !elementType.IsPrimitive)
            {
                throw new FailException("A primitive array needs a primitive element type, not " + elementType);
            }
            if (nrOfElements < 0)
            {
                throw new FailException("Illegal number of elements " + nrOfElements);
            }
            long bytes = (long)nrOfElements * ElementSize(elementType);
            MemoryBudget budget = MemoryBudget.Get(budgetID ?? DefaultBudgetID);
            if (!budget.TryCharge(bytes))
            {
                return null;
            }
            Array array;
            try
            {
                array = Array.CreateInstance(elementType, nrOfElements);
            }
            catch (OutOfMemoryException)
            {
                budget.Release(bytes);
                return null;
            }
            PrimitiveArray result = new PrimitiveArray(budget, array, bytes);
            budget.Register(result);
            return result;
        }

        /// <summary>
        /// A new shared memory block of size bytes labelled LabelPrefix + shortLabel (a label unique in
        /// the system when shortLabel is null), charged to budgetID (null: DefaultBudgetID); null when
        /// the budget has no room.
        /// </summary>
        public ISharedMemory CreateSharedMemoryWithShortLabel(string shortLabel, long size, string budgetID)
        {
            if (size < 0)
            {
                throw new FailException("Illegal shared memory size " + size);
            }
            if (shortLabel == null)
            {
                shortLabel = Environment.ProcessId + "_" + Interlocked.Increment(ref labelCounter);
            }
            MemoryBudget budget = MemoryBudget.Get(budgetID ?? DefaultBudgetID);
            if (!budget.TryCharge(size))
            {
                return null;
            }
            SharedMemory result = new SharedMemory(budget, LabelPrefix + shortLabel, size);
            budget.Register(result);
            return result;
        }

        /// <summary>Prefix of the labels of the shared memory blocks this manager creates.</summary>
        public string LabelPrefix
        {
            get { return labelPrefix; }
            set { labelPrefix = value ?? ""; }
        }

        /// <summary>The budget charged when a request names none.</summary>
        public string DefaultBudgetID
        {
            get { return defaultBudgetID; }
            set { defaultBudgetID = value ?? DefaultBudget; }
        }

        /// <summary>Bytes not yet charged in the default budget (0 when it is configured as 0).</summary>
        public long AvailableDefaultBudget
        {
            get { return MemoryBudget.Get(DefaultBudgetID).Available; }
        }

        /// <summary>The policy value of a block that may be thrown away as soon as memory is short.</summary>
        public int ReusePolicyThrowAway
        {
            get { return ReusePolicyThrowAwayValue; }
        }

        /// <summary>Size in bytes of one element of a primitive type.</summary>
        private static int ElementSize(Type elementType)
        {
            if (elementType == typeof(IntPtr) || elementType == typeof(UIntPtr))
            {
                return IntPtr.Size;
            }
            switch (Type.GetTypeCode(elementType))
            {
                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.SByte:
                    return 1;
                case TypeCode.Char:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Single:
                    return 4;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Double:
                    return 8;
                default:
                    throw new FailException("Unknown primitive element type " + elementType);
            }
        }
    }
}

using System;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Base.Services.MemoryManager
{
    /// <summary>
    /// A memory manager block over a managed array of a primitive type. While nobody holds the array
    /// (every ObtainArray released) and its policy is ReusePolicyThrowAway, the manager may throw it
    /// away when its budget is short; ObtainArray then returns null.
    /// </summary>
    internal sealed class PrimitiveArray : MemoryBlock, IPrimitiveArray
    {
        private readonly object lockObject = new object();
        private readonly long size;
        private Array array;
        private int useCount;
        private MemoryStatus memoryStatus = MemoryStatus.New;
        private int policy = MemoryManager.ReusePolicyKeep;

        /// <summary>A block over array, whose size in bytes is already charged to budget.</summary>
        internal PrimitiveArray(MemoryBudget budget, Array array, long size)
            : base(budget, size)
        {
            this.array = array;
            this.size = size;
        }

        /// <summary>The array, or null when destroyed or thrown away; each non-null result must be released.</summary>
        public Array ObtainArray()
        {
            lock (lockObject)
            {
                if (array != null)
                {
                    useCount++;
                }
                return array;
            }
        }

        /// <summary>Ends one use of the array; extra releases are ignored.</summary>
        public void ReleaseArray()
        {
            lock (lockObject)
            {
                if (useCount > 0)
                {
                    useCount--;
                }
            }
        }

        /// <summary>Drops the array and gives its bytes back to the budget.</summary>
        public void Destroy()
        {
            lock (lockObject)
            {
                array = null;
                useCount = 0;
            }
            ReturnToBudget();
        }

        /// <summary>Size of the array in bytes.</summary>
        public long Size
        {
            get { return size; }
        }

        /// <summary>The reuse policy: MemoryManager.ReusePolicyKeep (the default) or ReusePolicyThrowAway.</summary>
        public int Policy
        {
            get
            {
                lock (lockObject)
                {
                    return policy;
                }
            }
            set
            {
                lock (lockObject)
                {
                    policy = value;
                }
            }
        }

        /// <summary>The block's status, as its owner sets it.</summary>
        public MemoryStatus MemoryStatus
        {
            get
            {
                lock (lockObject)
                {
                    return memoryStatus;
                }
            }
            set
            {
                lock (lockObject)
                {
                    memoryStatus = value;
                }
            }
        }

        /// <summary>Throws the array away when it is filled, unused, and its policy allows it.</summary>
        internal override bool TryReclaim()
        {
            lock (lockObject)
            {
                if (array == null || useCount > 0 || policy != MemoryManager.ReusePolicyThrowAwayValue || memoryStatus == MemoryStatus.New)
                {
                    return false;
                }
                array = null;
                return true;
            }
        }
    }
}

using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>A dictionary keyed by attribute tag, for small per-object caches.</summary>
    public class UIntKeyArrayDictionary<T> : Dictionary<uint, T>
    {
        public UIntKeyArrayDictionary()
        {
        }

        public UIntKeyArrayDictionary(int capacity) : base(capacity)
        {
        }
    }
}

using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>
  /// A dictionary keyed by uint whose indexer returns default(T) (null for reference types) for an
  /// absent key instead of throwing; setting adds or replaces.
  /// </summary>
  public class UIntKeyDictionary<T> : Dictionary<uint, T>
  {
    public UIntKeyDictionary()
    {
    }

    public UIntKeyDictionary(int capacity) : base(capacity)
    {
    }

    /// <summary>The value under the key, or default(T) when the key is absent.</summary>
    public new T this[uint key]
    {
      get
      {
        T value;
        return TryGetValue(key, out value) ? value : default(T);
      }
      set
      {
        base[key] = value;
      }
    }

    /// <summary>Copies the keys into keys, from index 0 (the array must hold Count keys).</summary>
    public void GetKeys(uint[] keys)
    {
      Keys.CopyTo(keys, 0);
    }
  }
}

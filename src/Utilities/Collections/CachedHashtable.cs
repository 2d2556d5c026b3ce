using System.Collections;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>
  /// A Hashtable that remembers the last key looked up and its value, so repeated lookups of the
  /// same key skip hashing. Setting through the indexer (the one way its users change it) drops the
  /// remembered pair. The indexer returns null for an absent key.
  /// </summary>
  public class CachedHashtable : Hashtable
  {
    private readonly object cacheLock = new object();

    private object lastKey;

    private object lastValue;

    public CachedHashtable()
    {
    }

    /// <summary>An empty table with room for capacity entries.</summary>
    public CachedHashtable(int capacity) : base(capacity)
    {
    }

    public override object this[object key]
    {
      get
      {
        lock (cacheLock)
        {
          if (lastKey != null && lastKey.Equals(key))
          {
            return lastValue;
          }
        }
        object value = base[key];
        lock (cacheLock)
        {
          lastKey = key;
          lastValue = value;
        }
        return value;
      }
      set
      {
        DropCache();
        base[key] = value;
      }
    }

    private void DropCache()
    {
      lock (cacheLock)
      {
        lastKey = null;
        lastValue = null;
      }
    }
  }
}

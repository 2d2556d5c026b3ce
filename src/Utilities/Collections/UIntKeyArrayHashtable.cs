using System;
using System.Collections;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>
  /// A table of objects keyed by uint, kept as two parallel arrays sorted by key. Lookups are a
  /// binary search; enumeration, Keys, Values and GetKeys run in ascending key order, so keys and
  /// values copied separately pair up. The indexer returns null for an absent key.
  /// </summary>
  public class UIntKeyArrayHashtable : IEnumerable
  {
    private uint[] keys;

    private object[] values;

    private int count;

    public UIntKeyArrayHashtable(int capacity)
    {
      if (capacity < 0)
      {
        capacity = 0;
      }
      keys = new uint[capacity];
      values = new object[capacity];
    }

    /// <summary>The number of entries.</summary>
    public int Count
    {
      get { return count; }
    }

    /// <summary>The value stored under the key, or null; setting adds or replaces the entry.</summary>
    public object this[uint key]
    {
      get
      {
        int index = IndexOf(key);
        return index >= 0 ? values[index] : null;
      }
      set
      {
        int index = IndexOf(key);
        if (index >= 0)
        {
          values[index] = value;
        }
        else
        {
          Insert(~index, key, value);
        }
      }
    }

    /// <summary>The keys in ascending order (a copy).</summary>
    public ICollection Keys
    {
      get
      {
        object[] result = new object[count];
        for (int i = 0; i < count; i++)
        {
          result[i] = keys[i];
        }
        return result;
      }
    }

    /// <summary>The values in ascending key order (a copy).</summary>
    public ICollection Values
    {
      get
      {
        object[] result = new object[count];
        Array.Copy(values, result, count);
        return result;
      }
    }

    /// <summary>Copies the values, in ascending key order, into array from index on.</summary>
    public void CopyTo(object[] array, int index)
    {
      Array.Copy(values, 0, array, index, count);
    }

    public bool Contains(uint key)
    {
      return IndexOf(key) >= 0;
    }

    public bool ContainsKey(uint key)
    {
      return IndexOf(key) >= 0;
    }

    public bool ContainsValue(object value)
    {
      for (int i = 0; i < count; i++)
      {
        if (object.Equals(values[i], value))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>Removes the entry under the key; an absent key is ignored.</summary>
    public void Remove(uint key)
    {
      int index = IndexOf(key);
      if (index < 0)
      {
        return;
      }
      count--;
      if (index < count)
      {
        Array.Copy(keys, index + 1, keys, index, count - index);
        Array.Copy(values, index + 1, values, index, count - index);
      }
      values[count] = null;
    }

    public void Clear()
    {
      Array.Clear(values, 0, count);
      count = 0;
    }

    /// <summary>Makes room for at least the given number of entries.</summary>
    public void EnsureCapacity(int capacity)
    {
      if (capacity > keys.Length)
      {
        Array.Resize(ref keys, capacity);
        Array.Resize(ref values, capacity);
      }
    }

    /// <summary>Copies the keys, in ascending order, to the start of the given array.</summary>
    public void GetKeys(uint[] target)
    {
      Array.Copy(keys, target, Math.Min(count, target.Length));
    }

    /// <summary>Enumerates the entries in ascending key order; Key is the boxed uint.</summary>
    public IDictionaryEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private int IndexOf(uint key)
    {
      return Array.BinarySearch(keys, 0, count, key);
    }

    private void Insert(int index, uint key, object value)
    {
      if (count == keys.Length)
      {
        EnsureCapacity(keys.Length < 4 ? 8 : keys.Length * 2);
      }
      if (index < count)
      {
        Array.Copy(keys, index, keys, index + 1, count - index);
        Array.Copy(values, index, values, index + 1, count - index);
      }
      keys[index] = key;
      values[index] = value;
      count++;
    }

    /// <summary>Walks a snapshot of the entries, so the table may change during the walk.</summary>
    private sealed class Enumerator : IDictionaryEnumerator
    {
      private readonly uint[] keys;

      private readonly object[] values;

      private int position = -1;

      public Enumerator(UIntKeyArrayHashtable table)
      {
        keys = new uint[table.count];
        values = new object[table.count];
        Array.Copy(table.keys, keys, table.count);
        Array.Copy(table.values, values, table.count);
      }

      public bool MoveNext()
      {
        if (position < keys.Length)
        {
          position++;
        }
        return position < keys.Length;
      }

      public void Reset()
      {
        position = -1;
      }

      public DictionaryEntry Entry
      {
        get
        {
          CheckPosition();
          return new DictionaryEntry(keys[position], values[position]);
        }
      }

      public object Key
      {
        get
        {
          CheckPosition();
          return keys[position];
        }
      }

      public object Value
      {
        get
        {
          CheckPosition();
          return values[position];
        }
      }

      public object Current
      {
        get { return Entry; }
      }

      private void CheckPosition()
      {
        if (position < 0 || position >= keys.Length)
        {
          throw new InvalidOperationException("The enumerator is not on an entry.");
        }
      }
    }
  }
}

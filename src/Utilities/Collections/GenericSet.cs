using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>
  /// A hash set with bulk add and remove, and lookup of the stored element equal to a probe.
  /// </summary>
  public class GenericSet<T> : HashSet<T>
  {
    public GenericSet(int capacity) : base(capacity)
    {
    }

    public GenericSet(int capacity, IEqualityComparer<T> comparer) : base(capacity, comparer)
    {
    }

    /// <summary>Adds the elements to target (a list): target[index], target[index + 1] ... are set or appended.</summary>
    public void CopyTo(IList<T> target, int index)
    {
      foreach (T element in this)
      {
        if (index < target.Count)
        {
          target[index] = element;
        }
        else
        {
          target.Add(element);
        }
        index++;
      }
    }

    /// <summary>Adds every element of the other set.</summary>
    public void AddAll(GenericSet<T> other)
    {
      if (other != null)
      {
        UnionWith(other);
      }
    }

    /// <summary>Removes every element of the other set.</summary>
    public void RemoveAll(GenericSet<T> other)
    {
      if (other != null)
      {
        ExceptWith(other);
      }
    }

    /// <summary>
    /// True when an element equal to the probe is stored; the stored instance is returned, so
    /// callers can share one instance per value.
    /// </summary>
    public bool TryGetContained(T probe, out T contained)
    {
      return TryGetValue(probe, out contained);
    }
  }
}

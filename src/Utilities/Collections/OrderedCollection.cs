using System.Collections;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>
  /// An ArrayList that keeps insertion order, with bulk adds, duplicate-free adds and a stable
  /// sort by an ICompareSort.
  /// </summary>
  public class OrderedCollection : ArrayList, IOrderedCollection
  {
    public OrderedCollection()
    {
    }

    public OrderedCollection(int capacity) : base(capacity < 0 ? 0 : capacity)
    {
    }

    public virtual void AddAll(ICollection collection)
    {
      if (collection != null)
      {
        AddRange(collection);
      }
    }

    /// <summary>Appends every element the enumerator yields, from its current position on.</summary>
    public virtual void AddAll(IEnumerator enumerator)
    {
      if (enumerator == null)
      {
        return;
      }
      while (enumerator.MoveNext())
      {
        Add(enumerator.Current);
      }
    }

    public virtual void AddAllUnique(ICollection collection)
    {
      if (collection == null)
      {
        return;
      }
      foreach (object element in collection)
      {
        AddUnique(element);
      }
    }

    /// <summary>Appends the elements the enumerator yields, from its current position on, that are not yet present.</summary>
    public virtual void AddAllUnique(IEnumerator enumerator)
    {
      if (enumerator == null)
      {
        return;
      }
      while (enumerator.MoveNext())
      {
        AddUnique(enumerator.Current);
      }
    }

    public virtual void AddUnique(object element)
    {
      if (!Contains(element))
      {
        Add(element);
      }
    }

    /// <summary>
    /// Sorts the elements by the comparer: an element the comparer calls smaller comes first.
    /// The sort is stable (a merge sort), so elements that compare equal keep their order.
    /// </summary>
    public virtual void QuickSort(ICompareSort comparer)
    {
      int n = Count;
      if (n < 2)
      {
        return;
      }
      object[] items = ToArray();
      object[] buffer = new object[n];
      MergeSort(items, buffer, 0, n, comparer);
      for (int i = 0; i < n; i++)
      {
        this[i] = items[i];
      }
    }

    private static void MergeSort(object[] items, object[] buffer, int start, int end, ICompareSort comparer)
    {
      if (end - start < 2)
      {
        return;
      }
      int middle = (start + end) / 2;
      MergeSort(items, buffer, start, middle, comparer);
      MergeSort(items, buffer, middle, end, comparer);
      int left = start;
      int right = middle;
      int target = start;
      while (left < middle && right < end)
      {
        // Take from the right half only when it is strictly smaller, which keeps the sort stable.
        if (comparer.Compare(items[right], items[left]) == CompareResult.Less)
        {
          buffer[target++] = items[right++];
        }
        else
        {
          buffer[target++] = items[left++];
        }
      }
      while (left < middle)
      {
        buffer[target++] = items[left++];
      }
      while (right < end)
      {
        buffer[target++] = items[right++];
      }
      System.Array.Copy(buffer, start, items, start, end - start);
    }
  }
}

using System.Collections;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
  /// <summary>
  /// A list that keeps insertion order, with bulk and duplicate-free adds.
  /// </summary>
  public interface IOrderedCollection : IList
  {
    /// <summary>Appends all elements of the collection, in its order.</summary>
    void AddAll(ICollection collection);

    /// <summary>Appends every element the enumerator yields, from its current position on.</summary>
    void AddAll(IEnumerator enumerator);

    /// <summary>Appends the elements of the collection that are not yet present.</summary>
    void AddAllUnique(ICollection collection);

    /// <summary>Appends the elements the enumerator yields that are not yet present.</summary>
    void AddAllUnique(IEnumerator enumerator);

    /// <summary>Appends the element if it is not yet present.</summary>
    void AddUnique(object element);
  }
}

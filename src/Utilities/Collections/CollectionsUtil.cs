using System.Collections;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
  /// <summary>Helpers for the non-generic collections.</summary>
  public static class CollectionsUtil
  {
    /// <summary>Appends the items to the list, in their order.</summary>
    public static void AddAll(ArrayList list, string[] items)
    {
      list.AddRange(items);
    }
  }
}

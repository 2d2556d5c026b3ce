using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Caching
{
  /// <summary>
  /// Shares one instance per distinct string read from streams (tag names, types, VR names), so
  /// many objects holding the same text hold one copy. The cache is emptied when it reaches
  /// MaxEntries, so it cannot grow without bound.
  /// </summary>
  public static class StringCache
  {
    /// <summary>The number of distinct strings kept before the cache starts over.</summary>
    public const int MaxEntries = 100000;

    private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

    /// <summary>The shared instance equal to the string (the string itself when first seen);
    /// null gives null.</summary>
    public static string Cache(string value)
    {
      if (value == null)
      {
        return null;
      }
      lock (cache)
      {
        string shared;
        if (cache.TryGetValue(value, out shared))
        {
          return shared;
        }
        if (cache.Count >= MaxEntries)
        {
          cache.Clear();
        }
        cache[value] = value;
        return value;
      }
    }
  }
}

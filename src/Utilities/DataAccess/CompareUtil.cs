using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Orders values of the types data attributes hold. Arrays compare element by element, then by
  /// length (a proper prefix is Less); null is Less than any non-null value and Equal to null.
  /// Floating point values order as CompareTo does (NaN first); strings compare ordinally.
  /// </summary>
  public static class CompareUtil
  {
    public static CompareResult Compare(short first, short second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(ushort first, ushort second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(int first, int second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(long first, long second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(float first, float second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(double first, double second)
    {
      return FromSign(first.CompareTo(second));
    }

    public static CompareResult Compare(string first, string second)
    {
      return FromSign(string.CompareOrdinal(first, second));
    }

    public static CompareResult Compare(byte[] first, byte[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(short[] first, short[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(ushort[] first, ushort[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(int[] first, int[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(uint[] first, uint[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(long[] first, long[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(float[] first, float[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(double[] first, double[] second)
    {
      return CompareArrays(first, second);
    }

    public static CompareResult Compare(string[] first, string[] second)
    {
      if (first == null || second == null)
      {
        return CompareNulls(first, second);
      }
      int common = Math.Min(first.Length, second.Length);
      for (int i = 0; i < common; i++)
      {
        int sign = string.CompareOrdinal(first[i], second[i]);
        if (sign != 0)
        {
          return FromSign(sign);
        }
      }
      return FromSign(first.Length.CompareTo(second.Length));
    }

    /// <summary>
    /// Orders data objects: by type name, then by their sorted tag lists, then attribute by
    /// attribute in tag order through the values' own Compare (no value is Less than a value).
    /// </summary>
    public static CompareResult Compare(IDataObject first, IDataObject second)
    {
      if (object.ReferenceEquals(first, second))
      {
        return CompareResult.Equal;
      }
      if (first == null || second == null)
      {
        return CompareNulls(first, second);
      }
      CompareResult result = Compare(first.Type, second.Type);
      if (result != CompareResult.Equal)
      {
        return result;
      }
      uint[] firstTags = (uint[])first.AttributeTags.Clone();
      uint[] secondTags = (uint[])second.AttributeTags.Clone();
      Array.Sort(firstTags);
      Array.Sort(secondTags);
      result = CompareArrays(firstTags, secondTags);
      if (result != CompareResult.Equal)
      {
        return result;
      }
      foreach (uint tag in firstTags)
      {
        IDataAttributeValue firstValue = first.GetAttributeValue(tag);
        IDataAttributeValue secondValue = second.GetAttributeValue(tag);
        if (firstValue == null || secondValue == null)
        {
          result = CompareNulls(firstValue, secondValue);
        }
        else
        {
          result = firstValue.Compare(secondValue);
        }
        if (result != CompareResult.Equal)
        {
          return result;
        }
      }
      return CompareResult.Equal;
    }

    private static CompareResult CompareArrays<T>(T[] first, T[] second) where T : IComparable<T>
    {
      if (first == null || second == null)
      {
        return CompareNulls(first, second);
      }
      int common = Math.Min(first.Length, second.Length);
      for (int i = 0; i < common; i++)
      {
        int sign = first[i].CompareTo(second[i]);
        if (sign != 0)
        {
          return FromSign(sign);
        }
      }
      return FromSign(first.Length.CompareTo(second.Length));
    }

    private static CompareResult CompareNulls(object first, object second)
    {
      if (first == null)
      {
        return second == null ? CompareResult.Equal : CompareResult.Less;
      }
      return CompareResult.Greater;
    }

    private static CompareResult FromSign(int sign)
    {
      if (sign < 0)
      {
        return CompareResult.Less;
      }
      return sign > 0 ? CompareResult.Greater : CompareResult.Equal;
    }

    /// <summary>
    /// Orders two string values (IString or IStringArray) ignoring case (invariant culture);
    /// other values compare through first.Compare(second).
    /// </summary>
    public static CompareResult CompareStringsIgnoreCase(IDataAttributeValue first, IDataAttributeValue second)
    {
      string[] firstStrings = StringsOf(first);
      string[] secondStrings = StringsOf(second);
      if (firstStrings == null || secondStrings == null)
      {
        return first.Compare(second);
      }
      return Compare(ToUpper(firstStrings), ToUpper(secondStrings));
    }

    private static string[] StringsOf(IDataAttributeValue value)
    {
      if (value is IString)
      {
        return new string[] { ((IString)value).Value };
      }
      if (value is IStringArray)
      {
        return value.NrOfElements == 0 ? new string[0] : ((IStringArray)value).GetElementsRange(0, value.NrOfElements - 1);
      }
      return null;
    }

    private static string[] ToUpper(string[] values)
    {
      string[] result = new string[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        result[i] = values[i] == null ? null : values[i].ToUpperInvariant();
      }
      return result;
    }
  }
}

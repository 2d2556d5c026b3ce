using System.Globalization;

namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
  /// <summary>
  /// A DICOM-style tag: group in the high 16 bits, element in the low 16 bits. Formats tags for
  /// messages and streams and builds them from group and element.
  /// </summary>
  public class Tag
  {
    private readonly uint tag;

    public Tag(uint tag)
    {
      this.tag = tag;
    }

    /// <summary>The tag from its group and element (each taken modulo 0x10000).</summary>
    public static uint GetTag(uint group, uint element)
    {
      return ((group & 0xFFFF) << 16) | (element & 0xFFFF);
    }

    /// <summary>The tag as "(gggg,eeee)" in upper-case hex, e.g. "(0010,0010)".</summary>
    public static string ToString(uint tag)
    {
      return ToString(tag, false, false, true);
    }

    /// <summary>
    /// The tag in hex, 8 digits or "(gggg,eeee)" when groupAndElement; hexPrefix puts "0x" before
    /// each number; withDecimal appends the decimal value in square brackets. For example
    /// (0x00100010, false, true, false) gives "0x00100010" and (0x00100010, true, true, true)
    /// gives "(0x0010,0x0010) [1048592]".
    /// </summary>
    public static string ToString(uint tag, bool withDecimal, bool hexPrefix, bool groupAndElement)
    {
      string prefix = hexPrefix ? "0x" : string.Empty;
      string text;
      if (groupAndElement)
      {
        text = "(" + prefix + (tag >> 16).ToString("X4", CultureInfo.InvariantCulture) + ","
          + prefix + (tag & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture) + ")";
      }
      else
      {
        text = prefix + tag.ToString("X8", CultureInfo.InvariantCulture);
      }
      if (withDecimal)
      {
        text += " [" + tag.ToString(CultureInfo.InvariantCulture) + "]";
      }
      return text;
    }

    /// <summary>The group: in decimal when asDecimal, else 4 hex digits, with "0x" when
    /// hexPrefix (e.g. "0x0010").</summary>
    public static string GetGroup(uint tag, bool asDecimal, bool hexPrefix)
    {
      return FormatHalf(tag >> 16, asDecimal, hexPrefix);
    }

    /// <summary>The element: in decimal when asDecimal, else 4 hex digits, with "0x" when
    /// hexPrefix.</summary>
    public static string GetElement(uint tag, bool asDecimal, bool hexPrefix)
    {
      return FormatHalf(tag & 0xFFFF, asDecimal, hexPrefix);
    }

    /// <summary>The tag as "(gggg,eeee)".</summary>
    public override string ToString()
    {
      return ToString(tag);
    }

    private static string FormatHalf(uint half, bool asDecimal, bool hexPrefix)
    {
      if (asDecimal)
      {
        return half.ToString(CultureInfo.InvariantCulture);
      }
      return (hexPrefix ? "0x" : string.Empty) + half.ToString("X4", CultureInfo.InvariantCulture);
    }
  }
}

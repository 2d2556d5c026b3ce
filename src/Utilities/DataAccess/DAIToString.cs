/*
 * Turns floats, doubles, typed attribute values, whole attributes and queries into text, with no
 * state of its own. Each typed Compose method hands a reading lambda to Scalar or Array, so the
 * value is only read inside their try block, and a FailException from an unset value becomes the
 * "not initialized" marker instead of escaping. Array reads the element count once, formats at
 * most MaxElements elements through the element lambda and then notes the full count. The query
 * form names its sort tags through DAIDictionaryUtil.GetTagName, so its output depends on the
 * dictionary passed in.
 */
using System;
using System.Globalization;
using System.Text;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Text forms of data attributes and attribute values, for ToString and logging. Scalars give
  /// their value, arrays "[v1, v2, ...]" (at most MaxElements shown), byte arrays hex pairs.
  /// Numbers use the invariant culture; floats and doubles round-trip ("nan", "inf" and "-inf"
  /// for the special values, as the stream parsers read them). A value that is not initialised
  /// gives "<not initialized>".
  /// </summary>
  public static class DAIToString
  {
    /// <summary>The number of array elements written before the rest is summarised.</summary>
    public const int MaxElements = 64;

    /// <summary>
    /// The marker returned by Scalar, Array and ComposeDataAttributeToString when reading a value
    /// throws FailException.
    /// </summary>
    private const string NotInitialized = "<not initialized>";

    /// <summary>
    /// The special values are checked first so they come out as the lowercase tokens the stream
    /// parsers read, not as the invariant culture's "NaN" or "Infinity".
    /// </summary>
    public static string ComposeSingleToString(float value)
    {
      if (float.IsNaN(value))
      {
        return "nan";
      }
      if (float.IsPositiveInfinity(value))
      {
        return "inf";
      }
      if (float.IsNegativeInfinity(value))
      {
        return "-inf";
      }
      // "R" keeps enough digits for the text to parse back to the same float, and the invariant
      // culture always writes '.' as the decimal separator, whatever the thread culture is.
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Same order of checks as the float form, so doubles and floats share one set of tokens for
    /// special values.
    /// </summary>
    public static string ComposeDoubleToString(double value)
    {
      if (double.IsNaN(value))
      {
        return "nan";
      }
      if (double.IsPositiveInfinity(value))
      {
        return "inf";
      }
      if (double.IsNegativeInfinity(value))
      {
        return "-inf";
      }
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    public static string ComposeInt16AttributeValueToString(Int16AttributeValue value)
    {
      // value.Value is read inside the lambda, which Scalar runs within its try block; reading it
      // before the call would let a FailException escape.
      return Scalar(() => value.Value.ToString(CultureInfo.InvariantCulture));
    }

    public static string ComposeUInt16AttributeValueToString(UInt16AttributeValue value)
    {
      return Scalar(() => value.Value.ToString(CultureInfo.InvariantCulture));
    }

    public static string ComposeInt32AttributeValueToString(Int32AttributeValue value)
    {
      return Scalar(() => value.Value.ToString(CultureInfo.InvariantCulture));
    }

    public static string ComposeUInt32AttributeValueToString(UInt32AttributeValue value)
    {
      return Scalar(() => value.Value.ToString(CultureInfo.InvariantCulture));
    }

    public static string ComposeInt64AttributeValueToString(Int64AttributeValue value)
    {
      return Scalar(() => value.Value.ToString(CultureInfo.InvariantCulture));
    }

    public static string ComposeSingleAttributeValueToString(SingleAttributeValue value)
    {
      return Scalar(() => ComposeSingleToString(value.Value));
    }

    public static string ComposeDoubleAttributeValueToString(DoubleAttributeValue value)
    {
      return Scalar(() => ComposeDoubleToString(value.Value));
    }

    public static string ComposeStringAttributeValueToString(StringAttributeValue value)
    {
      // Quote writes a null string as a bare null, so a missing string can be told apart from the
      // text "null", which comes out quoted.
      return Scalar(() => Quote(value.Value));
    }

    public static string ComposeDataROIDAttributeValueToString(DataROIDAttributeValue value)
    {
      return Scalar(() => Quote(value.Value));
    }

    public static string ComposeByteArrayAttributeValueToString(IByteArray value)
    {
      // Byte arrays use a space separator and two hex digits per byte, so bytes 10 and 255 give
      // "[0A FF]".
      return Array(() => value.NrOfElements, i => value[i].ToString("X2", CultureInfo.InvariantCulture), " ");
    }

    public static string ComposeInt16ArrayAttributeValueToString(Int16ArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => value[i].ToString(CultureInfo.InvariantCulture), ", ");
    }

    public static string ComposeUInt16ArrayAttributeValueToString(UInt16ArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => value[i].ToString(CultureInfo.InvariantCulture), ", ");
    }

    public static string ComposeInt32ArrayAttributeValueToString(Int32ArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => value[i].ToString(CultureInfo.InvariantCulture), ", ");
    }

    public static string ComposeUInt32ArrayAttributeValueToString(UInt32ArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => value[i].ToString(CultureInfo.InvariantCulture), ", ");
    }

    public static string ComposeInt64ArrayAttributeValueToString(Int64ArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => value[i].ToString(CultureInfo.InvariantCulture), ", ");
    }

    public static string ComposeSingleArrayAttributeValueToString(SingleArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => ComposeSingleToString(value[i]), ", ");
    }

    public static string ComposeDoubleArrayAttributeValueToString(DoubleArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => ComposeDoubleToString(value[i]), ", ");
    }

    public static string ComposeStringArrayAttributeValueToString(StringArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => Quote(value[i]), ", ");
    }

    public static string ComposeDataROIDArrayAttributeValueToString(DataROIDArrayAttributeValue value)
    {
      return Array(() => value.NrOfElements, i => Quote(value[i]), ", ");
    }

    /// <summary>The element types, e.g. "[Patient, Study]"; nested contents are not
    /// written.</summary>
    public static string ComposeDataObjectArrayAttributeValueToString(DataObjectArray value)
    {
      // Only each element's Type is written. A null element is written as a bare null, so the call
      // does not fail on it.
      return Array(() => value.NrOfElements, i => value[i] == null ? "null" : value[i].Type, ", ");
    }

    /// <summary>"tag DORLELIO-VR DICOM-VR { value }", e.g. "(0010,0010) IString PN { "Doe" }".</summary>
    public static string ComposeDataAttributeToString(DataAttribute attribute)
    {
      StringBuilder text = new StringBuilder();
      // The tag is appended outside the try block, so it is written even when reading the
      // representations or the value fails.
      text.Append(Tag.ToString(attribute.Tag));
      try
      {
        text.Append(' ').Append(VRStringUtil.DorlelioVrString(attribute.DORLELIORepresentation));
        text.Append(' ').Append(VRStringUtil.DicomVrString(attribute.DICOMRepresentation, false, true));
        IDataAttributeValue value = attribute.Value;
        text.Append(" { ").Append(value == null ? "null" : value.ToString()).Append(" }");
      }
      catch (FailException)
      {
        // Parts appended before the failure stay in the text. If only the value read fails, the
        // result is "(0010,0010) IString PN <not initialized>".
        text.Append(' ').Append(NotInitialized);
      }
      return text.ToString();
    }

    private static string Quote(string value)
    {
      return value == null ? "null" : "\"" + value + "\"";
    }

    /// <summary>
    /// Only FailException is turned into the marker; any other exception from the lambda reaches
    /// the caller.
    /// </summary>
    private static string Scalar(Func<string> format)
    {
      try
      {
        return format();
      }
      catch (FailException)
      {
        return NotInitialized;
      }
    }

    private static string Array(Func<int> count, Func<int, string> element, string separator)
    {
      int n;
      try
      {
        // Only the count read is guarded. A FailException thrown by element(i) in the loop below
        // is not caught here.
        n = count();
      }
      catch (FailException)
      {
        return NotInitialized;
      }
      StringBuilder text = new StringBuilder("[");
      // With 100 elements, 64 are written, then ", ... (100 elements)" and "]". With 0 elements,
      // the result is "[]".
      int shown = Math.Min(n, MaxElements);
      for (int i = 0; i < shown; i++)
      {
        if (i > 0)
        {
          text.Append(separator);
        }
        text.Append(element(i));
      }
      // This is true only when the count exceeds MaxElements, so short arrays get no summary.
      if (n > shown)
      {
        text.Append(separator).Append("... (").Append(n).Append(" elements)");
      }
      text.Append(']');
      return text.ToString();
    }

    /// <summary>
    /// "SELECT type WHERE expression ORDER BY sort, ...", tags named from the dictionary when it
    /// has them, e.g. "SELECT Patient WHERE PATIENT_NAME (0010,0010) LIKE "D*" ORDER BY
    /// (0010,0010) ASC".
    /// </summary>
    public static string ComposeDataQueryToString(IDataQuery dataQuery, IDataDictionary dictionary)
    {
      StringBuilder text = new StringBuilder("SELECT ");
      // A null object type is written as null rather than skipped, so the SELECT clause always has
      // a word.
      text.Append(dataQuery.ObjectType ?? "null");
      text.Append(" WHERE ").Append(dataQuery.Expression == null ? "null" : dataQuery.Expression.ToString());
      System.Collections.IList sortAttributes = dataQuery.SortAttributes;
      // A null or empty sort list leaves out the ORDER BY clause entirely.
      if (sortAttributes != null && sortAttributes.Count > 0)
      {
        text.Append(" ORDER BY ");
        for (int i = 0; i < sortAttributes.Count; i++)
        {
          // Each element is cast to IDataSortAttribute; any other element type throws
          // InvalidCastException.
          IDataSortAttribute sortAttribute = (IDataSortAttribute)sortAttributes[i];
          // GetTagName puts the attribute name in front of the tag when the dictionary defines it;
          // with a null dictionary only "(gggg,eeee)" is written.
          text.Append(i == 0 ? "" : ", ").Append(DAIDictionaryUtil.GetTagName(sortAttribute.Tag, dictionary));
          // Only SortOrder 0 means ascending; any other value, such as 1 or -1, is written as
          // DESC.
          text.Append(sortAttribute.SortOrder == 0 ? " ASC" : " DESC");
        }
      }
      return text.ToString();
    }

    /// <summary>"(gggg,eeee) ASC" for sort order 0, "(gggg,eeee) DESC" otherwise.</summary>
    public static string ComposeDataSortAttributeToString(IDataSortAttribute sortAttribute)
    {
      // Unlike ComposeDataQueryToString, no dictionary is used here, so the tag is never named.
      return Tag.ToString(sortAttribute.Tag) + (sortAttribute.SortOrder == 0 ? " ASC" : " DESC");
    }
  }
}

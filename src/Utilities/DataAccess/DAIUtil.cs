using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Reads attribute values of data objects in the plain forms callers want.
  /// </summary>
  public static class DAIUtil
  {
    /// <summary>
    /// The string under the tag: the value of a string or ROID attribute, or the first element
    /// of a string or ROID array; null when the object is null, the tag is absent or has no
    /// value, or the value holds no string.
    /// </summary>
    public static string GetStringValue(IDataObject dataObject, uint tag)
    {
      if (dataObject == null)
      {
        return null;
      }
      return StringOf(dataObject.GetAttributeValue(tag));
    }

    /// <summary>The string a value holds (see GetStringValue), or null.</summary>
    internal static string StringOf(IDataAttributeValue value)
    {
      if (value is IString)
      {
        return ((IString)value).Value;
      }
      if (value is IDataROID)
      {
        return ((IDataROID)value).Value;
      }
      if (value is IStringArray && value.NrOfElements > 0)
      {
        return ((IStringArray)value).GetElementsRange(0, 0)[0];
      }
      if (value is IDataROIDArray && value.NrOfElements > 0)
      {
        return ((IDataROIDArray)value).GetElementsRange(0, 0)[0];
      }
      return null;
    }
  }
}

using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
  /// <summary>
  /// Null-safe reads of attribute values from data objects.
  /// </summary>
  public static class DataObjectToolkit
  {
    /// <summary>The value under the tag, or null when the object is null or the tag has no
    /// value.</summary>
    public static IDataAttributeValue GetAttributeValue(IDataObject dataObject, uint tag)
    {
      return DAIUtil.GetAttributeValue(dataObject, tag);
    }

    /// <summary>The string under the tag (first element of an array), or null.</summary>
    public static string GetStringValue(IDataObject dataObject, uint tag)
    {
      return DAIUtil.GetStringValue(dataObject, tag);
    }
  }
}

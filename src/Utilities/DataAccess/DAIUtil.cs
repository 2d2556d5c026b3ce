using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using System.Collections;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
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
  
    /// <summary>The unsigned 16-bit value under the tag (first element of an array); 0 when absent or of another kind.</summary>
    public static int GetUInt16Value(IDataObject dataObject, uint tag)
    {
      IDataAttributeValue value = dataObject == null ? null : dataObject.GetAttributeValue(tag);
      if (value is IUInt16)
      {
        return ((IUInt16)value).Value;
      }
      if (value is IInt16)
      {
        return (ushort)((IInt16)value).Value;
      }
      return 0;
    }

    /// <summary>
    /// The whole number under the tag, held as a 16-, 32- or 64-bit integer or as a decimal
    /// string (e.g. DICOM IS); 0 when absent or not a number. The dictionary is not needed: the
    /// stored value says its own kind.
    /// </summary>
    public static int GetIntegerValue(IDataObject dataObject, IDataDictionary dictionary, uint tag)
    {
      IDataAttributeValue value = dataObject == null ? null : dataObject.GetAttributeValue(tag);
      if (value is IInt32)
      {
        return ((IInt32)value).Value;
      }
      if (value is IUInt16)
      {
        return ((IUInt16)value).Value;
      }
      if (value is IInt16)
      {
        return ((IInt16)value).Value;
      }
      if (value is IInt64)
      {
        return checked((int)((IInt64)value).Value);
      }
      int result;
      string text = StringOf(value);
      return text != null && int.TryParse(text.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : 0;
    }

    /// <summary>The string under the tag (see GetStringValue), or defaultValue when there is none.</summary>
    public static string GetStringValue(IDataObject dataObject, uint tag, string defaultValue)
    {
      string value = GetStringValue(dataObject, tag);
      return value ?? defaultValue;
    }

    /// <summary>
    /// The first unsigned 16-bit value under the tag, or defaultValue when the object is null or
    /// the tag is absent or holds none.
    /// </summary>
    public static ushort GetUInt16Value(IDataObject dataObject, uint tag, ushort defaultValue)
    {
      ushort[] values = dataObject == null ? null : dataObject.GetUInt16(tag);
      return values != null && values.Length > 0 ? values[0] : defaultValue;
    }

    /// <summary>
    /// Stores the string under the tag, with the DICOM VR the object (or its dictionary) has for
    /// the tag; a null value stores the tag without a value.
    /// </summary>
    public static void SetStringValue(IDataObject dataObject, uint tag, string value)
    {
      IDataObjectDictionaryAccess access = dataObject as IDataObjectDictionaryAccess;
      int dicomVr = access != null ? access.GetDICOMRepresentation(tag) : VR.NoVr;
      if (value == null)
      {
        dataObject.SetAttributeNoValue(tag, (int)DorlelioRepresentation.ISTRING, dicomVr);
      }
      else
      {
        dataObject.SetString(tag, (int)DorlelioRepresentation.ISTRING, dicomVr, new string[] { value });
      }
    }

    /// <summary>
    /// The nested data objects under the tag: the elements of a data object array, or a single
    /// nested data object as a one-element array; null when there is none.
    /// </summary>
    public static IDataObject[] GetDataObjectArrayValue(IDataObject dataObject, uint tag)
    {
      if (dataObject == null)
      {
        return null;
      }
      IDataAttributeValue value = dataObject.GetAttributeValue(tag);
      if (value is IDataObjectArray)
      {
        IDataObjectArray array = (IDataObjectArray)value;
        int n = ((IDataAttributeValue)array).NrOfElements;
        return n > 0 ? array.GetElementsRange(0, n - 1) : new IDataObject[0];
      }
      if (value is IDataObject)
      {
        return new IDataObject[] { (IDataObject)value };
      }
      return null;
    }

    /// <summary>
    /// The integers under the tag (an Int32 array or single value, or any other integer value
    /// converted); found tells whether there were any. Null when not found.
    /// </summary>
    public static int[] GetInt32ArrayValue(IDataObject dataObject, uint tag, ref bool found)
    {
      found = false;
      if (dataObject == null)
      {
        return null;
      }
      IDataAttributeValue value = dataObject.GetAttributeValue(tag);
      int[] result = null;
      if (value is IInt32Array)
      {
        IInt32Array array = (IInt32Array)value;
        result = value.NrOfElements > 0 ? array.GetElementsRange(0, value.NrOfElements - 1) : new int[0];
      }
      else if (value is IInt32)
      {
        result = new int[] { ((IInt32)value).Value };
      }
      else if (value is IUInt32Array)
      {
        IUInt32Array array = (IUInt32Array)value;
        result = value.NrOfElements > 0 ? System.Array.ConvertAll(array.GetElementsRange(0, value.NrOfElements - 1), v => unchecked((int)v)) : new int[0];
      }
      else if (value is IUInt32)
      {
        result = new int[] { unchecked((int)((IUInt32)value).Value) };
      }
      found = result != null;
      return result;
    }

    /// <summary>The value under the tag; null when the object is null or the tag is absent.</summary>
    public static IDataAttributeValue GetAttributeValue(IDataObject dataObject, uint tag)
    {
      if (dataObject == null)
      {
        return null;
      }
      return dataObject.GetAttributeValue(tag);
    }

    /// <summary>
    /// The object holding the tag: the object itself, or, at the lowest level (a query result
    /// candidate, whose ancestors were not filtered on the way down), the nearest ancestor that
    /// holds it; null when none does.
    /// </summary>
    public static IDataObject FindTag(IDataObject dataObject, uint tag, bool lowestLevel)
    {
      if (dataObject == null)
      {
        return null;
      }
      if (lowestLevel)
      {
        return FindTagInHierarchy(dataObject, tag);
      }
      return dataObject.HasAttribute(tag) ? dataObject : null;
    }

    /// <summary>The object itself or its nearest ancestor that holds the tag; null when none does.</summary>
    public static IDataObject FindTagInHierarchy(IDataObject dataObject, uint tag)
    {
      for (IDataObject current = dataObject; current != null; current = ParentOf(current))
      {
        if (current.HasAttribute(tag))
        {
          return current;
        }
      }
      return null;
    }

    /// <summary>The object itself or its nearest ancestor of the type (or a subtype); null when none is.</summary>
    public static IHierarchicalDataObject FindObjectTypeInHierarchy(IHierarchicalDataObject dataObject, string objectType)
    {
      for (IDataObject current = dataObject; current != null; current = ParentOf(current))
      {
        if (current.IsKindOfType(objectType))
        {
          return (IHierarchicalDataObject)current;
        }
      }
      return null;
    }

    /// <summary>
    /// The value of the tag at the object or its nearest ancestor holding it. typeTags (top super
    /// type name to the sorted tags its hierarchy defines) rules out, without a walk, a tag the
    /// object's type hierarchy does not define; null when absent.
    /// </summary>
    public static IDataAttributeValue GetAttributeValueInHierarchy(IDataDictionary dictionary, IDictionary typeTags, IDataObject dataObject, uint tag)
    {
      if (dataObject == null)
      {
        return null;
      }
      if (typeTags != null && dictionary != null)
      {
        IDataObjectTypeDefinition top = DAIDictionaryUtil.GetTopSuperObjectTypeDef(dictionary.GetObjectTypeDefinition(dataObject.Type));
        uint[] tags = top == null ? null : typeTags[top.Name] as uint[];
        if (tags != null && System.Array.BinarySearch(tags, tag) < 0 && !dataObject.HasAttribute(tag))
        {
          return null;
        }
      }
      return GetAttributeValue(FindTagInHierarchy(dataObject, tag), tag);
    }

    /// <summary>The value as text (its ToString form); "" for no value.</summary>
    public static string GetStringRepresentationOfValue(IDataAttributeValue value)
    {
      return value == null ? string.Empty : value.ToString();
    }

    /// <summary>
    /// The value as text for a column of the representation vr: the elements of a string array
    /// joined with '\' (the DICOM value separator), otherwise as GetStringRepresentationOfValue.
    /// </summary>
    public static string GetStringRepresentationOfValue(int vr, IDataAttributeValue value)
    {
      if (vr == Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.VR.StringArray && value is IStringArray && value.NrOfElements > 0)
      {
        return string.Join("\\", ((IStringArray)value).GetElementsRange(0, value.NrOfElements - 1));
      }
      return GetStringRepresentationOfValue(value);
    }

    private static IDataObject ParentOf(IDataObject dataObject)
    {
      IHierarchicalDataObject hierarchical = dataObject as IHierarchicalDataObject;
      return hierarchical == null ? null : hierarchical.Parent;
    }

    /// <summary>
    /// The nested data object under the tag, or the first element of a data object array; null
    /// when there is none.
    /// </summary>
    public static IDataObject GetDataObjectValue(IDataObject dataObject, uint tag)
    {
      IDataObject[] objects = GetDataObjectArrayValue(dataObject, tag);
      return objects != null && objects.Length > 0 ? objects[0] : null;
    }

    /// <summary>The strings under the tag (a string or string array attribute); null when
    /// there are none.</summary>
    public static string[] GetStringArrayValue(IDataObject dataObject, uint tag)
    {
      IDataAttributeValue value = GetAttributeValue(dataObject, tag);
      if (value is IStringArray)
      {
        return value.NrOfElements > 0 ? ((IStringArray)value).GetElementsRange(0, value.NrOfElements - 1) : new string[0];
      }
      if (value is IString)
      {
        return new string[] { ((IString)value).Value };
      }
      return null;
    }

    /// <summary>
    /// The integer under the tag: the value of an integer attribute or the first element of an
    /// integer array; 0 when the tag is absent or holds no integer.
    /// </summary>
    public static int GetInt32Value(IDataObject dataObject, uint tag)
    {
      IDataAttributeValue value = GetAttributeValue(dataObject, tag);
      if (value is IInt32)
      {
        return ((IInt32)value).Value;
      }
      if (value is IInt32Array && value.NrOfElements > 0)
      {
        return ((IInt32Array)value).GetElementsRange(0, 0)[0];
      }
      if (value is IUInt16)
      {
        return ((IUInt16)value).Value;
      }
      if (value is IInt16)
      {
        return ((IInt16)value).Value;
      }
      return 0;
    }

    /// <summary>
    /// The first data object that has the tag: the object itself, else the objects nested in
    /// it (in data object and data object array values, depth first in attribute order); null
    /// when none has it.
    /// </summary>
    public static IDataObject FindFirstTagInNestedDataObjects(IDataObject dataObject, uint tag)
    {
      if (dataObject == null)
      {
        return null;
      }
      if (dataObject.HasAttribute(tag))
      {
        return dataObject;
      }
      foreach (uint nestedTag in dataObject.AttributeTags)
      {
        IDataObject[] nested = GetDataObjectArrayValue(dataObject, nestedTag);
        if (nested == null)
        {
          continue;
        }
        foreach (IDataObject child in nested)
        {
          IDataObject found = FindFirstTagInNestedDataObjects(child, tag);
          if (found != null)
          {
            return found;
          }
        }
      }
      return null;
    }

    /// <summary>The ROIDs under the tag (a ROID or ROID array attribute).</summary>
    /// <exception cref="NotPresentException">the tag is absent or has no value, or the value
    /// holds no ROIDs</exception>
    public static string[] GetDataROIDArrayValue(IDataObject dataObject, uint tag)
    {
      IDataAttributeValue value = GetAttributeValue(dataObject, tag);
      if (value is IDataROIDArray)
      {
        return value.NrOfElements > 0 ? ((IDataROIDArray)value).GetElementsRange(0, value.NrOfElements - 1) : new string[0];
      }
      if (value is IDataROID)
      {
        return new string[] { ((IDataROID)value).Value };
      }
      throw new NotPresentException("No ROID value for " + Tag.ToString(tag));
    }

    /// <summary>
    /// Adds to found the data object and every data object nested in it (in data object and
    /// data object array values, at any depth) that has the tag, parents before their
    /// children.
    /// </summary>
    public static void FindTagInNestedDataObjects(IDataObject dataObject, uint tag, IList found)
    {
      if (dataObject == null)
      {
        return;
      }
      if (dataObject.HasAttribute(tag))
      {
        found.Add(dataObject);
      }
      foreach (uint nestedTag in dataObject.AttributeTags)
      {
        IDataAttributeValue value = dataObject.GetAttributeValue(nestedTag);
        if (value is IDataObject)
        {
          FindTagInNestedDataObjects((IDataObject)value, tag, found);
        }
        else if (value is IDataObjectArray)
        {
          IDataObjectArray array = (IDataObjectArray)value;
          for (int i = 0; i < array.NrOfElements; i++)
          {
            FindTagInNestedDataObjects(array[i], tag, found);
          }
        }
      }
    }
  }
}

using System;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Creates data objects and data object arrays through the Broker, and copies data objects,
  /// attribute values and attributes between objects (deep copies; bulk data is shared).
  /// </summary>
  public static class DataItemsFactoryUtil
  {
    /// <summary>Broker name of the data object class.</summary>
    public const string DataObjectName = "IDataObject";

    /// <summary>Broker name of the data object array class.</summary>
    public const string DataObjectArrayName = "IDataObjectArray";

    /// <summary>
    /// A new, uninitialised instance of the given runtime type, typed as T; used by Copy() so a
    /// subclass copies into its own type.
    /// </summary>
    /// <exception cref="BrokerObjectCreationException">the type has no usable parameterless
    /// constructor or is not a T</exception>
    public static T CopyHelper<T>(Type type) where T : class
    {
      object instance;
      try
      {
        instance = Activator.CreateInstance(type, true);
      }
      catch (Exception e)
      {
        throw new BrokerObjectCreationException("Could not create a copy of type " + type, e);
      }
      T result = instance as T;
      if (result == null)
      {
        throw new BrokerObjectCreationException("Type " + type + " is not a " + typeof(T).Name);
      }
      return result;
    }

    /// <summary>A new, uninitialised data object from the broker ("DEFAULT" for null).</summary>
    public static IDataObject CreateIDataObject(IBroker broker)
    {
      return (IDataObject)(broker ?? Broker.GetBroker(Broker.DefaultContext)).CreateInstance(DataObjectName);
    }

    /// <summary>A new, uninitialised data object array from the broker ("DEFAULT" for
    /// null).</summary>
    public static IDataObjectArray CreateIDataObjectArray(IBroker broker)
    {
      return (IDataObjectArray)(broker ?? Broker.GetBroker(Broker.DefaultContext)).CreateInstance(DataObjectArrayName);
    }

    /// <summary>
    /// A new persistent (so also hierarchical) data object of the given type and dictionary,
    /// created in the broker context ("DEFAULT" for null): the streamers read hierarchical and
    /// persistent objects through it, adding children and setting the ROID.
    /// </summary>
    public static IDataObject CreateDataObject(string type, IDataDictionary dictionary, string context)
    {
      return CreateDataObject(type, dictionary, (IBroker)Broker.GetBroker(context));
    }

    /// <summary>
    /// A new data object of the given type and dictionary, created by the broker ("DEFAULT" for
    /// null). Generic so that a call with a bare null broker argument binds to the string
    /// overload without ambiguity.
    /// </summary>
    public static IDataObject CreateDataObject<TBroker>(string type, IDataDictionary dictionary, TBroker broker)
      where TBroker : class, IBroker
    {
      return CreateDataObject(type, dictionary, (IBroker)broker);
    }

    private static IDataObject CreateDataObject(string type, IDataDictionary dictionary, IBroker broker)
    {
      IDataObject dataObject = (IDataObject)(broker ?? Broker.GetBroker(Broker.DefaultContext)).CreateInstance(DataAccessAliases.IPersistentDataObjectAlias);
      if (dataObject is IPkgDataObject)
      {
        ((IPkgDataObject)dataObject).Init(type, dictionary);
      }
      else
      {
        dataObject.Init(type);
      }
      return dataObject;
    }

    /// <summary>
    /// A deep copy of a data object: same type name and attributes, nested objects copied, bulk
    /// data shared. The copy gets the given dictionary, or the original's when null. A copy of a
    /// package data object has the original's runtime type; any other data object is copied into
    /// a data object from the broker context ("DEFAULT" for null).
    /// </summary>
    public static IDataObject CopyDataObject(IDataObject original, IDataDictionary dictionary, string context)
    {
      if (original == null)
      {
        return null;
      }
      if (dictionary == null && original is IGetDataDictionary)
      {
        dictionary = ((IGetDataDictionary)original).Dictionary;
      }
      IDataObject copy = null;
      if (original is ReadOnlyDataObject)
      {
        try
        {
          copy = CopyHelper<IDataObject>(original.GetType());
        }
        catch (BrokerObjectCreationException)
        {
          copy = null;
        }
      }
      if (copy == null)
      {
        copy = CreateIDataObject(Broker.GetBroker(context));
      }
      ReadOnlyDataObject target = copy as ReadOnlyDataObject;
      if (target != null)
      {
        target.Init(original.Type, dictionary);
        target.CopyFrom(original);
      }
      else
      {
        copy.InitFrom(original);
      }
      return copy;
    }

    /// <summary>
    /// Copies the given attributes of the source into the target without building attribute
    /// objects on the source: each tag's stored representations and value are read, the value is
    /// copied (see CopyAttributeValue) and stored in valueTarget; a tag present without value is
    /// stored without value in noValueTarget. Both targets are normally the same object.
    /// </summary>
    public static void CopyAttributesViaReadAccess(IDataObjectReadAccess source, ReadOnlyDataObject valueTarget,
      ReadOnlyDataObject noValueTarget, uint[] tags, IDataDictionary dictionary, string context)
    {
      // Every data object with typed read access is a data object; the attribute-level reads
      // come from IDataObject.
      IDataObject sourceObject = (IDataObject)source;
      foreach (uint tag in tags)
      {
        int dorlelioVr;
        int dicomVr;
        AttributeInfoUtil.GetStoredVRInformation(sourceObject, tag, out dorlelioVr, out dicomVr);
        IDataAttributeValue value = sourceObject.GetAttributeValue(tag);
        if (value != null)
        {
          valueTarget.SetAttributeValue(tag, dorlelioVr, dicomVr, CopyAttributeValue(value, dictionary, context));
        }
        else if (sourceObject.HasAttribute(tag))
        {
          noValueTarget.SetAttributeNoValue(tag, dorlelioVr, dicomVr);
        }
      }
    }

    /// <summary>
    /// A shallow copy of the original: a new data object (broker context, "DEFAULT" for null) of
    /// the same type holding the same attribute value objects, so the values are shared, not
    /// copied. The copy gets the given dictionary, or the original's when null.
    /// </summary>
    public static IDataObject ShallowCopyDataObject(IDataObject original, IDataDictionary dictionary, string context)
    {
      if (original == null)
      {
        return null;
      }
      if (dictionary == null && original is IGetDataDictionary)
      {
        dictionary = ((IGetDataDictionary)original).Dictionary;
      }
      IDataObject copy = CreateIDataObject(Broker.GetBroker(context));
      ReadOnlyDataObject target = copy as ReadOnlyDataObject;
      if (target == null)
      {
        copy.InitFrom(original);
        return copy;
      }
      target.Init(original.Type, dictionary);
      foreach (uint tag in original.AttributeTags)
      {
        int dorlelioVr;
        int dicomVr;
        AttributeInfoUtil.GetStoredVRInformation(original, tag, out dorlelioVr, out dicomVr);
        IDataAttributeValue value = original.GetAttributeValue(tag);
        if (value != null)
        {
          target.SetAttributeValue(tag, dorlelioVr, dicomVr, value);
        }
        else
        {
          target.SetAttributeNoValue(tag, dorlelioVr, dicomVr);
        }
      }
      return copy;
    }

    /// <summary>
    /// Copies one attribute of the source with the given representations: a copy of its value
    /// (see CopyAttributeValue) goes to valueTarget, a tag present without value is stored
    /// without value in noValueTarget; an absent tag is skipped.
    /// </summary>
    public static void CopyAttribute(IDataObjectReadAccess source, uint tag, int dorlelioVr, int dicomVr,
      ReadOnlyDataObject valueTarget, ReadOnlyDataObject noValueTarget)
    {
      CopyDataObjectAttribute(source, tag, dorlelioVr, dicomVr, valueTarget, noValueTarget, null, null);
    }

    /// <summary>
    /// As CopyAttribute, where a nested data object value is deep-copied with the given
    /// dictionary and broker context.
    /// </summary>
    public static void CopyDataObjectAttribute(IDataObjectReadAccess source, uint tag, int dorlelioVr, int dicomVr,
      ReadOnlyDataObject valueTarget, ReadOnlyDataObject noValueTarget, IDataDictionary dictionary, string context)
    {
      IDataObject sourceObject = (IDataObject)source;
      IDataAttributeValue value = sourceObject.GetAttributeValue(tag);
      if (value != null)
      {
        valueTarget.SetAttributeValue(tag, dorlelioVr, dicomVr, CopyAttributeValue(value, dictionary, context));
      }
      else if (sourceObject.HasAttribute(tag))
      {
        noValueTarget.SetAttributeNoValue(tag, dorlelioVr, dicomVr);
      }
    }

    /// <summary>Stores a copy of the value (see CopyAttributeValue) under the tag of the
    /// target.</summary>
    public static void SetAttribute(ReadOnlyDataObject target, uint tag, int dorlelioVr, int dicomVr,
      IDataAttributeValue value, IDataDictionary dictionary, string context)
    {
      target.SetAttributeValue(tag, dorlelioVr, dicomVr, CopyAttributeValue(value, dictionary, context));
    }

    /// <summary>
    /// A copy of an attribute value: bulk data is shared (it is large and read-only here), a
    /// nested data object is deep-copied with CopyDataObject, a data object array and the other
    /// value classes through their Copy().
    /// </summary>
    private static IDataAttributeValue CopyAttributeValue(IDataAttributeValue value, IDataDictionary dictionary, string context)
    {
      if (value == null || value is IBulkData)
      {
        return value;
      }
      if (value is IDataObject)
      {
        return (IDataAttributeValue)CopyDataObject((IDataObject)value, dictionary, context);
      }
      if (value is DataObjectArray)
      {
        return ((DataObjectArray)value).Copy();
      }
      if (value is IPkgDataAttributeValue)
      {
        return ((IPkgDataAttributeValue)value).Copy();
      }
      return value;
    }

    /// <summary>Stores the string under the tag (IString, DICOM representation unknown).</summary>
    public static void SetIString(IDataObjectWriteAccess target, uint tag, string value)
    {
      target.SetString(tag, (int)DorlelioRepresentation.ISTRING, -1, new string[] { value });
    }

    /// <summary>
    /// A new data attribute (Broker name "IDataAttribute" in the context, "DEFAULT" for null)
    /// with the tag, the representations and the dictionary; the attribute's definition is looked
    /// up by tag, so objectType (the type of the object it is for) does not change it.
    /// </summary>
    public static IDataAttribute CreateDataAttribute(uint tag, int dorlelioRepresentation, int dicomRepresentation,
      string objectType, IDataDictionary dictionary, string context)
    {
      IDataAttribute attribute = (IDataAttribute)Broker.GetBroker(context ?? Broker.DefaultContext).CreateInstance("IDataAttribute");
      IPkgDataAttribute init = (IPkgDataAttribute)attribute;
      init.Init(tag, dictionary);
      init.DORLELIORepresentation = dorlelioRepresentation;
      init.DICOMRepresentation = dicomRepresentation;
      return attribute;
    }

    /// <summary>A new, empty value of the DORLELIO representation for an attribute with the tag
    /// (see CreateDataAttribute).</summary>
    /// <exception cref="BrokerObjectCreationException">no value class for the
    /// representation</exception>
    public static IDataAttributeValue CreateDataAttributeValue(int dorlelioRepresentation, uint tag, string objectType,
      IDataDictionary dictionary, string context)
    {
      DataAttribute attribute = CreateDataAttribute(tag, dorlelioRepresentation, -1, objectType, dictionary, context) as DataAttribute;
      if (attribute == null)
      {
        throw new BrokerObjectCreationException("No value for representation " + dorlelioRepresentation + ": IDataAttribute is no DataAttribute");
      }
      return attribute.CreateIDataAttributeValue(dorlelioRepresentation);
    }

    /// <summary>Stores the int under the tag (IInt32, DICOM representation unknown).</summary>
    public static void SetIInt32(IDataObjectWriteAccess target, uint tag, int value)
    {
      target.SetInt32(tag, (int)DorlelioRepresentation.IINT32, -1, new int[] { value });
    }

    /// <summary>Stores the strings under the tag (IStringArray, DICOM representation
    /// unknown).</summary>
    public static void SetIStringArray(IDataObjectWriteAccess target, uint tag, string[] values)
    {
      target.SetString(tag, (int)DorlelioRepresentation.ISTRINGARRAY, -1, values);
    }

    /// <summary>Stores the data object (not a copy) under the tag (IDataObject).</summary>
    public static void SetIDataObject(IDataObjectWriteAccess target, uint tag, IDataObject value)
    {
      target.SetDataObject(tag, (int)DorlelioRepresentation.IDATAOBJECT, -1, new IDataObject[] { value });
    }

    /// <summary>Stores the data objects (not copies) under the tag (IDataObjectArray).</summary>
    public static void SetIDataObjectArray(IDataObjectWriteAccess target, uint tag, IDataObject[] values)
    {
      target.SetDataObject(tag, (int)DorlelioRepresentation.IDATAOBJECTARRAY, -1, values);
    }
  }
}

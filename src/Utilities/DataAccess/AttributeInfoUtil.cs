using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Reads what a data object stores about an attribute (its representations and definition)
  /// without building attribute objects where the object can answer directly.
  /// </summary>
  public static class AttributeInfoUtil
  {
    /// <summary>No representation: the tag is absent or carries none.</summary>
    private const int NoVr = -1;

    /// <summary>A representation left open, to be resolved from a dictionary that is missing.</summary>
    private const int UndefinedVr = -2;

    /// <summary>
    /// The definition the object holds for the tag: the object's own answer when it has
    /// dictionary access, else the definition carried by the stored attribute; null when there
    /// is none.
    /// </summary>
    public static IDataAttributeDefinition GetStoredAttributeDefinition(IDataObject dataObject, uint tag)
    {
      IDataObjectDictionaryAccess access = dataObject as IDataObjectDictionaryAccess;
      if (access != null)
      {
        return access.GetAttributeDefinition(tag);
      }
      IPkgDataAttribute attribute = dataObject.GetAttribute(tag) as IPkgDataAttribute;
      return attribute != null ? attribute.AttributeDefinition : null;
    }

    /// <summary>
    /// The DORLELIO representation stored for the tag: -1 when the tag is absent, -2 when it was
    /// left open and no definition resolves it.
    /// </summary>
    public static void GetStoredDorlelioVR(IDataObject dataObject, uint tag, out int dorlelioVr)
    {
      IDataObjectDictionaryAccess access = dataObject as IDataObjectDictionaryAccess;
      if (access != null)
      {
        try
        {
          dorlelioVr = access.GetDORLELIORepresentation(tag);
        }
        catch (FailException)
        {
          dorlelioVr = UndefinedVr;
        }
        return;
      }
      IDataAttribute attribute = dataObject.GetAttribute(tag);
      dorlelioVr = attribute != null ? attribute.DORLELIORepresentation : NoVr;
    }

    /// <summary>
    /// The DICOM representation stored for the tag: -1 when the tag is absent, -2 when it was
    /// left open and no definition resolves it.
    /// </summary>
    public static void GetStoredDicomVR(IDataObject dataObject, uint tag, out int dicomVr)
    {
      IDataObjectDictionaryAccess access = dataObject as IDataObjectDictionaryAccess;
      if (access != null)
      {
        try
        {
          dicomVr = access.GetDICOMRepresentation(tag);
        }
        catch (FailException)
        {
          dicomVr = UndefinedVr;
        }
        return;
      }
      IDataAttribute attribute = dataObject.GetAttribute(tag);
      dicomVr = attribute != null ? attribute.DICOMRepresentation : NoVr;
    }

    /// <summary>Both stored representations of the tag (see GetStoredDorlelioVR and
    /// GetStoredDicomVR).</summary>
    public static void GetStoredVRInformation(IDataObject dataObject, uint tag, out int dorlelioVr, out int dicomVr)
    {
      GetStoredDorlelioVR(dataObject, tag, out dorlelioVr);
      GetStoredDicomVR(dataObject, tag, out dicomVr);
    }
  }
}

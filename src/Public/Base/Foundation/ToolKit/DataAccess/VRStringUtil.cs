using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
  /// <summary>
  /// Names, validity and compatibility of DORLELIO and DICOM value representation codes. A code is
  /// a plain VR (an index into the name tables), a choice ("list", 1000 and up, allowed only in
  /// definitions), -1 for no VR, or -2 for a VR left open (resolved from the dictionary).
  /// </summary>
  public static class VRStringUtil
  {
    private const int NoVr = -1;

    private const int UndefinedVr = -2;

    private const int FirstList = 1000;

    private static readonly BaseLogEvent vrLogEvent = new BaseLogEvent().Init(71309, 0, "vrCheck");

    // ---- DORLELIO ----

    /// <summary>The name of a DORLELIO VR as written in streams: the plain name, a choice name,
    /// "NONE" for -1, "UNDEFINED" for -2, otherwise "INVALID(code)".</summary>
    public static string DorlelioVrString(int vr)
    {
      return VrString(vr, DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings,
        DORLELIOValueRepresentationStrings.dorlelioVRListStrings, true, true);
    }

    /// <summary>The name of a VR taken from a definition (choices allowed).</summary>
    public static string DorlelioVrDefinitionString(int vr)
    {
      return DorlelioVrString(vr);
    }

    /// <summary>True for a plain DORLELIO VR or -1; choices only when allowList.</summary>
    public static bool IsValidPmsvR(int vr, bool allowList)
    {
      return IsValid(vr, DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings.Length,
        DORLELIOValueRepresentationStrings.dorlelioVRListStrings.Length, allowList, true);
    }

    public static bool IsDorlelioVrList(int vr)
    {
      return vr >= FirstList && vr < FirstList + DORLELIOValueRepresentationStrings.dorlelioVRListStrings.Length;
    }

    /// <summary>The VR a value gets when its definition offers a choice: 1000 int16 array, 1001
    /// uint16, 1002 uint16 array; 1003 (any) and non-choices give -1.</summary>
    public static int GetDefaultDorlelioVrFromVrList(int vrList)
    {
      switch (vrList)
      {
        case 1000:
          return 2;
        case 1001:
          return 3;
        case 1002:
          return 4;
        default:
          return NoVr;
      }
    }

    /// <summary>
    /// True when an actual DORLELIO VR does not fit the one a definition gives. A definition of -1
    /// or choice 1003, and an actual VR that is not set (negative), never conflict.
    /// </summary>
    public static bool ConflictingDorlelioVR(int actualVr, int definitionVr)
    {
      if (actualVr < 0 || definitionVr == NoVr || actualVr == definitionVr)
      {
        return false;
      }
      switch (definitionVr)
      {
        case 1000:
          return actualVr != 2 && actualVr != 0;
        case 1001:
          return actualVr != 3 && actualVr != 1;
        case 1002:
          return actualVr != 4 && actualVr != 2;
        case 1003:
          return false;
        default:
          return true;
      }
    }

    // ---- DICOM ----

    /// <summary>The name of a DICOM VR of an attribute (no choices).</summary>
    public static string DicomVrString(int vr)
    {
      return DicomVrString(vr, false, true);
    }

    /// <summary>The name of a DICOM VR: choices only when allowList, "NONE" for -1 only when
    /// allowNone; anything else gives "INVALID(code)".</summary>
    public static string DicomVrString(int vr, bool allowList, bool allowNone)
    {
      return VrString(vr, DicomValueRepresentationStrings.dicomVRStrings,
        DicomValueRepresentationStrings.dicomVRListStrings, allowList, allowNone);
    }

    /// <summary>The name of a DICOM VR taken from a definition (choices allowed).</summary>
    public static string DicomVrDefinitionString(int vr)
    {
      return DicomVrString(vr, true, true);
    }

    /// <summary>True for a plain DICOM VR or -1; choices only when allowList.</summary>
    public static bool IsValidDicomVr(int vr, bool allowList)
    {
      return IsValidDicomVr(vr, allowList, true);
    }

    /// <summary>True for a plain DICOM VR; -1 only when allowNone, choices only when
    /// allowList.</summary>
    public static bool IsValidDicomVr(int vr, bool allowList, bool allowNone)
    {
      return IsValid(vr, DicomValueRepresentationStrings.dicomVRStrings.Length,
        DicomValueRepresentationStrings.dicomVRListStrings.Length, allowList, allowNone);
    }

    public static bool IsDicomVrList(int vr)
    {
      return vr >= FirstList && vr < FirstList + DicomValueRepresentationStrings.dicomVRListStrings.Length;
    }

    /// <summary>The VR a value gets when its definition offers a choice: 1000 OW, 1001 US,
    /// 1002 US, 1003 UN; non-choices give -1.</summary>
    public static int GetDefaultDicomVrFromVrList(int vrList)
    {
      switch (vrList)
      {
        case 1000:
          return 13;
        case 1001:
          return 24;
        case 1002:
          return 24;
        case 1003:
          return 23;
        default:
          return NoVr;
      }
    }

    /// <summary>
    /// True when an actual DICOM VR does not fit the one a definition gives. A definition of -1
    /// or choice 1003, and an actual VR of -1, never conflict.
    /// </summary>
    /// <exception cref="FailException">either code is not a DICOM VR code at all</exception>
    public static bool ConflictingDicomVR(int actualVr, int definitionVr)
    {
      if (!IsValidDicomVr(actualVr, false, true) && actualVr != UndefinedVr)
      {
        throw new FailException("Invalid DICOM representation " + actualVr);
      }
      if (!IsValidDicomVr(definitionVr, true, true))
      {
        throw new FailException("Invalid DICOM representation " + definitionVr + " in definition");
      }
      if (actualVr < 0 || definitionVr == NoVr || actualVr == definitionVr)
      {
        return false;
      }
      switch (definitionVr)
      {
        case 1000:
          return actualVr != 13 && actualVr != 12;
        case 1001:
          return actualVr != 24 && actualVr != 18;
        case 1002:
          return actualVr != 24 && actualVr != 18 && actualVr != 13;
        case 1003:
          return false;
        default:
          return true;
      }
    }

    // ---- both ----

    /// <summary>
    /// Checks the representations given for an attribute: each must be a valid attribute VR (or
    /// left open), and with a dictionary they must fit the tag's definition. Every problem is
    /// logged as a warning; nothing is thrown.
    /// </summary>
    public static void CheckVR(uint tag, int dorlelioVr, int dicomVr, IDataDictionary dictionary)
    {
      if (dorlelioVr != UndefinedVr && !IsValidPmsvR(dorlelioVr, false))
      {
        Log.LogWarning(vrLogEvent, "Tag " + Tag.ToString(tag) + ": invalid DORLELIO representation " + DorlelioVrString(dorlelioVr));
      }
      if (dicomVr != UndefinedVr && !IsValidDicomVr(dicomVr, false))
      {
        Log.LogWarning(vrLogEvent, "Tag " + Tag.ToString(tag) + ": invalid DICOM representation " + DicomVrString(dicomVr));
      }
      if (dictionary == null)
      {
        return;
      }
      IDataAttributeDefinition definition = dictionary[tag];
      if (definition == null)
      {
        return;
      }
      if (ConflictingDorlelioVR(dorlelioVr, definition.Representation))
      {
        Log.LogWarning(vrLogEvent, "Tag " + Tag.ToString(tag) + ": DORLELIO representation " + DorlelioVrString(dorlelioVr)
          + " does not fit the definition " + DorlelioVrDefinitionString(definition.Representation));
      }
      try
      {
        if (ConflictingDicomVR(dicomVr, definition.DICOMRepresentation))
        {
          Log.LogWarning(vrLogEvent, "Tag " + Tag.ToString(tag) + ": DICOM representation " + DicomVrString(dicomVr)
            + " does not fit the definition " + DicomVrDefinitionString(definition.DICOMRepresentation));
        }
      }
      catch (FailException e)
      {
        Log.LogWarning(vrLogEvent, "Tag " + Tag.ToString(tag) + ": " + e.Message);
      }
    }

    private static bool IsValid(int vr, int plainCount, int listCount, bool allowList, bool allowNone)
    {
      if (vr >= 0 && vr < plainCount)
      {
        return true;
      }
      if (vr == NoVr)
      {
        return allowNone;
      }
      return allowList && vr >= FirstList && vr < FirstList + listCount;
    }

    private static string VrString(int vr, string[] plain, string[] lists, bool allowList, bool allowNone)
    {
      if (vr >= 0 && vr < plain.Length)
      {
        return plain[vr];
      }
      if (allowList && vr >= FirstList && vr < FirstList + lists.Length)
      {
        return lists[vr - FirstList];
      }
      if (allowNone && vr == NoVr)
      {
        return "NONE";
      }
      if (vr == UndefinedVr)
      {
        return "UNDEFINED";
      }
      return "INVALID(" + vr + ")";
    }
  }
}

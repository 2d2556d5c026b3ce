using System.Globalization;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Keeps patient information (names, ids, ROIDs built from them) out of logs and messages
  /// unless the setting "PatientAnonymization" / "logPatientInfo" is on (default off).
  /// </summary>
  public static class PatientAnonymization
  {
    private static readonly bool logPatientInfo = Wall.RootGetBoolean("PatientAnonymization", "logPatientInfo", false);

    /// <summary>True when patient information may be logged as it is.</summary>
    public static bool LogPatientInfo
    {
      get { return logPatientInfo; }
    }

    /// <summary>The ROIDs of the list, each anonymized as a text (see the string form), joined by ", ".</summary>
    public static string AnonymizePatientInfoForDeployment(System.Collections.IList roids)
    {
      if (roids == null)
      {
        return "null";
      }
      System.Text.StringBuilder result = new System.Text.StringBuilder();
      foreach (object roid in roids)
      {
        if (result.Length > 0)
        {
          result.Append(", ");
        }
        result.Append(AnonymizePatientInfoForDeployment(roid == null ? null : roid.ToString()));
      }
      return result.ToString();
    }

    /// <summary>
    /// The text itself when patient information may be logged; otherwise a stand-in
    /// "anonymized-XXXXXXXX" (a fixed FNV-1a hash of the text, so equal texts stay recognisable
    /// across messages). Null gives "null".
    /// </summary>
    public static string AnonymizePatientInfoForDeployment(this string text)
    {
      if (text == null)
      {
        return "null";
      }
      if (logPatientInfo)
      {
        return text;
      }
      uint hash = 2166136261;
      foreach (char c in text)
      {
        hash = (hash ^ c) * 16777619;
      }
      return "anonymized-" + hash.ToString("X8", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The texts joined as "[a, b, ...]", each one passed through the single-text form. Null
    /// gives "null".
    /// </summary>
    public static string AnonymizePatientInfoForDeployment(string[] texts)
    {
      if (texts == null)
      {
        return "null";
      }
      string[] parts = new string[texts.Length];
      for (int i = 0; i < texts.Length; i++)
      {
        parts[i] = AnonymizePatientInfoForDeployment(texts[i]);
      }
      return "[" + string.Join(", ", parts) + "]";
    }
  }
}

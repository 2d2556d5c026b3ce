namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
  /// <summary>
  /// The names of the DICOM value representations. Index = VR code: AE0 AS1 AT2 CS3 DA4 DS5 DT6
  /// FL7 FD8 IS9 LO10 LT11 OB12 OW13 PN14 SH15 SL16 SQ17 SS18 ST19 TM20 UI21 UL22 UN23 US24 UT25
  /// OF26. The choice ("list") codes start at 1000: 1000 OB or OW, 1001 US or SS, 1002 US, SS or
  /// OW, 1003 any VR (implicit default UN).
  /// </summary>
  public static class DicomValueRepresentationStrings
  {
    public static readonly string[] dicomVRStrings =
    {
      "AE", "AS", "AT", "CS", "DA", "DS", "DT", "FL", "FD", "IS",
      "LO", "LT", "OB", "OW", "PN", "SH", "SL", "SQ", "SS", "ST",
      "TM", "UI", "UL", "UN", "US", "UT", "OF",
    };

    public static readonly string[] dicomVRListStrings =
    {
      "OB;OW",      // 1000
      "US;SS",      // 1001
      "US;SS;OW",   // 1002
      "ANY",        // 1003
    };
  }
}

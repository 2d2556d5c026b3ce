namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
  /// <summary>
  /// The names of the DORLELIO value representations. Index = VR code: 0 byte array, 1/2 int16
  /// and array, 3/4 uint16, 5/6 int32, 7/8 uint32, 9/10 int64, 11/12 float32, 13/14 float64,
  /// 15/16 string, 17/18 ROID, 19 data object, 20 data object array, 21 bulk data, 22 code. Each
  /// name is the interface of the value class, and also the Broker name of that class
  /// (dorlelioVRInterfaceStrings[19] is "IDataObject"). The choice ("list") codes start at 1000:
  /// list index i has code 1000 + i.
  /// </summary>
  public static class DORLELIOValueRepresentationStrings
  {
    public static readonly string[] dorlelioVRInterfaceStrings =
    {
      "IByteArray",       // 0
      "IInt16",           // 1
      "IInt16Array",      // 2
      "IUInt16",          // 3
      "IUInt16Array",     // 4
      "IInt32",           // 5
      "IInt32Array",      // 6
      "IUInt32",          // 7
      "IUInt32Array",     // 8
      "IInt64",           // 9
      "IInt64Array",      // 10
      "ISingle",          // 11
      "ISingleArray",     // 12
      "IDouble",          // 13
      "IDoubleArray",     // 14
      "IString",          // 15
      "IStringArray",     // 16
      "IDataROID",        // 17
      "IDataROIDArray",   // 18
      "IDataObject",      // 19
      "IDataObjectArray", // 20
      "IBulkData",        // 21
      "ICode",            // 22
    };

    /// <summary>
    /// The choice codes, matching the DICOM choices in DicomValueRepresentationStrings: 1000 byte
    /// array or int16 array (OB/OW), 1001 uint16 or int16 (US/SS), 1002 uint16 array or int16
    /// array (US/SS/OW), 1003 any representation.
    /// </summary>
    public static readonly string[] dorlelioVRListStrings =
    {
      "IByteArray;IInt16Array",     // 1000
      "IUInt16;IInt16",             // 1001
      "IUInt16Array;IInt16Array",   // 1002
      "ANY",                        // 1003
    };
  }
}

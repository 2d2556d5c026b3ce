namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
    /// <summary>
    /// Value representation codes as int constants. DORLELIO codes (0 byte ... 22 code) appear under
    /// three namings (type names, PMSVR_*, and the configuration names such as int16/int16s);
    /// DICOM codes follow the dictionary numbering (AE 0 ... OF 26). -1 means no representation;
    /// 1000-1003 are the choice ("wildcard") codes.
    /// </summary>
    public static class VR
    {
        /// <summary>No representation set.</summary>
        public const int NONE = -1;
        /// <summary>Same as NONE.</summary>
        public const int NoVr = NONE;

        // DORLELIO codes, named after the value type.
        /// <summary>Byte values (0).</summary>
        public const int Byte = 0;
        /// <summary>One 16-bit integer (1).</summary>
        public const int Int16 = 1;
        /// <summary>16-bit integers (2).</summary>
        public const int Int16Array = 2;
        /// <summary>One unsigned 16-bit integer (3).</summary>
        public const int UInt16 = 3;
        /// <summary>Unsigned 16-bit integers (4).</summary>
        public const int UInt16Array = 4;
        /// <summary>One 32-bit integer (5).</summary>
        public const int Int32 = 5;
        /// <summary>32-bit integers (6).</summary>
        public const int Int32Array = 6;
        /// <summary>One unsigned 32-bit integer (7).</summary>
        public const int UInt32 = 7;
        /// <summary>Unsigned 32-bit integers (8).</summary>
        public const int UInt32Array = 8;
        /// <summary>One 64-bit integer (9).</summary>
        public const int Int64 = 9;
        /// <summary>64-bit integers (10).</summary>
        public const int Int64Array = 10;
        /// <summary>One 32-bit float (11).</summary>
        public const int Single = 11;
        /// <summary>32-bit floats (12).</summary>
        public const int SingleArray = 12;
        /// <summary>One 64-bit float (13).</summary>
        public const int Double = 13;
        /// <summary>64-bit floats (14).</summary>
        public const int DoubleArray = 14;
        /// <summary>One string (15).</summary>
        public const int String = 15;
        /// <summary>Strings (16).</summary>
        public const int StringArray = 16;
        /// <summary>One object reference (17).</summary>
        public const int DataROID = 17;
        /// <summary>Object references (18).</summary>
        public const int DataROIDArray = 18;
        /// <summary>One nested data object (19).</summary>
        public const int DataObject = 19;
        /// <summary>Nested data objects (20).</summary>
        public const int DataObjectArray = 20;
        /// <summary>Bulk data (21).</summary>
        public const int BulkData = 21;
        /// <summary>Code, held like bytes (22).</summary>
        public const int LazyBulk = 22;

        // The same DORLELIO codes under their PMSVR names.
        /// <summary>Same as Byte.</summary>
        public const int PMSVR_BYTE = Byte;
        /// <summary>Same as Int16.</summary>
        public const int PMSVR_INT16 = Int16;
        /// <summary>Same as Int16Array.</summary>
        public const int PMSVR_INT16A = Int16Array;
        /// <summary>Same as UInt16.</summary>
        public const int PMSVR_UINT16 = UInt16;
        /// <summary>Same as UInt16Array.</summary>
        public const int PMSVR_UINT16A = UInt16Array;
        /// <summary>Same as Int32.</summary>
        public const int PMSVR_INT32 = Int32;
        /// <summary>Same as Int32Array.</summary>
        public const int PMSVR_INT32A = Int32Array;
        /// <summary>Same as UInt32.</summary>
        public const int PMSVR_UINT32 = UInt32;
        /// <summary>Same as UInt32Array.</summary>
        public const int PMSVR_UINT32A = UInt32Array;
        /// <summary>Same as Int64.</summary>
        public const int PMSVR_INT64 = Int64;
        /// <summary>Same as Int64Array.</summary>
        public const int PMSVR_INT64A = Int64Array;
        /// <summary>Same as Single.</summary>
        public const int PMSVR_SINGLE = Single;
        /// <summary>Same as SingleArray.</summary>
        public const int PMSVR_SINGLEA = SingleArray;
        /// <summary>Same as Double.</summary>
        public const int PMSVR_DOUBLE = Double;
        /// <summary>Same as DoubleArray.</summary>
        public const int PMSVR_DOUBLEA = DoubleArray;
        /// <summary>Same as String.</summary>
        public const int PMSVR_STRING = String;
        /// <summary>Same as StringArray.</summary>
        public const int PMSVR_STRINGA = StringArray;
        /// <summary>Same as DataROID.</summary>
        public const int PMSVR_DATAROID = DataROID;
        /// <summary>Same as DataROIDArray.</summary>
        public const int PMSVR_DATAROIDA = DataROIDArray;
        /// <summary>Same as DataObject.</summary>
        public const int PMSVR_DATAOBJECT = DataObject;
        /// <summary>Same as DataObjectArray.</summary>
        public const int PMSVR_DATAOBJECTA = DataObjectArray;
        /// <summary>Same as BulkData.</summary>
        public const int PMSVR_BULKDATA = BulkData;
        /// <summary>Code (22), held in the byte container.</summary>
        public const int PMSVR_CODE = LazyBulk;

        // Choice codes of a dictionary definition (list codes start at 1000).
        /// <summary>Int16 array (OW) or bytes (OB).</summary>
        public const int PMSVR_WILDCARD = 1000;
        /// <summary>One UInt16 (US) or Int16 (SS).</summary>
        public const int PMSVR_SWILDCARD = 1001;
        /// <summary>UInt16 or Int16 array (US, SS or OW).</summary>
        public const int PMSVR_AWILDCARD = 1002;
        /// <summary>Not determined.</summary>
        public const int PMSVR_NWILDCARD = 1003;

        // The same DORLELIO codes under the configuration names (single and plural).
        /// <summary>Same as Byte.</summary>
        public const int null_VR = Byte;
        /// <summary>Same as Int16.</summary>
        public const int int16 = Int16;
        /// <summary>Same as Int16Array.</summary>
        public const int int16s = Int16Array;
        /// <summary>Same as UInt16.</summary>
        public const int unsignedInt16 = UInt16;
        /// <summary>Same as UInt16Array.</summary>
        public const int unsignedInt16s = UInt16Array;
        /// <summary>Same as Int32.</summary>
        public const int signedInt32 = Int32;
        /// <summary>Same as Int32Array.</summary>
        public const int signedInt32s = Int32Array;
        /// <summary>Same as UInt32.</summary>
        public const int unsignedInt32 = UInt32;
        /// <summary>Same as UInt32Array.</summary>
        public const int unsignedInt32s = UInt32Array;
        /// <summary>Same as Int64.</summary>
        public const int signedInt64 = Int64;
        /// <summary>Same as Int64Array.</summary>
        public const int signedInt64s = Int64Array;
        /// <summary>Same as Single.</summary>
        public const int singleFlt32 = Single;
        /// <summary>Same as SingleArray.</summary>
        public const int singleFlts32 = SingleArray;
        /// <summary>Same as Double.</summary>
        public const int dblFlt64 = Double;
        /// <summary>Same as DoubleArray.</summary>
        public const int dblFlts64 = DoubleArray;
        /// <summary>Same as String.</summary>
        public const int asciiChar = String;
        /// <summary>Same as StringArray.</summary>
        public const int asciiChars = StringArray;
        /// <summary>Same as DataROID.</summary>
        public const int objectRef = DataROID;
        /// <summary>Same as DataROIDArray.</summary>
        public const int objectRefs = DataROIDArray;
        /// <summary>Same as DataObject.</summary>
        public const int dataObj = DataObject;
        /// <summary>Same as DataObjectArray.</summary>
        public const int dataObjs = DataObjectArray;
        /// <summary>Same as BulkData.</summary>
        public const int nativeBulkData = BulkData;

        // DICOM codes (dictionary numbering).
        /// <summary>DICOM DT, date time (6).</summary>
        public const int DT = 6;
        /// <summary>DICOM OB, other byte (12).</summary>
        public const int OB = 12;
        /// <summary>DICOM OW, other word (13).</summary>
        public const int OW = 13;
        /// <summary>DICOM SQ, sequence (17).</summary>
        public const int SQ = 17;
        /// <summary>DICOM SS, signed short (18).</summary>
        public const int SS = 18;
        /// <summary>DICOM US, unsigned short (24).</summary>
        public const int US = 24;
    }
}

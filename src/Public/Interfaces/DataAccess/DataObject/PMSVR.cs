namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// DORLELIO value representation codes under the names the binary streamer uses: each pair is
    /// the single-value code ("Filler...") and the array code; the byte pair is 0 (byte) and 22 (code),
    /// which share the byte container.
    /// </summary>
    public enum PMSVR
    {
        /// <summary>Byte values (0).</summary>
        ByteArray = 0,
        /// <summary>One 16-bit integer (1).</summary>
        FillerInt16Array = 1,
        /// <summary>16-bit integers (2).</summary>
        Int16Array = 2,
        /// <summary>One unsigned 16-bit integer (3).</summary>
        FillerUInt16Array = 3,
        /// <summary>Unsigned 16-bit integers (4).</summary>
        UInt16Array = 4,
        /// <summary>One 32-bit integer (5).</summary>
        FillerInt32Array = 5,
        /// <summary>32-bit integers (6).</summary>
        Int32Array = 6,
        /// <summary>One unsigned 32-bit integer (7).</summary>
        FillerUInt32Array = 7,
        /// <summary>Unsigned 32-bit integers (8).</summary>
        UInt32Array = 8,
        /// <summary>One 64-bit integer (9).</summary>
        FillerInt64Array = 9,
        /// <summary>64-bit integers (10).</summary>
        Int64Array = 10,
        /// <summary>One 32-bit float (11).</summary>
        FillerSingleArray = 11,
        /// <summary>32-bit floats (12).</summary>
        SingleArray = 12,
        /// <summary>One 64-bit float (13).</summary>
        FillerDoubleArray = 13,
        /// <summary>64-bit floats (14).</summary>
        DoubleArray = 14,
        /// <summary>One string (15).</summary>
        FillerStringArray = 15,
        /// <summary>Strings (16).</summary>
        StringArray = 16,
        /// <summary>One object reference (17).</summary>
        FillerDataROIDArray = 17,
        /// <summary>Object references (18).</summary>
        DataROIDArray = 18,
        /// <summary>One nested data object (19).</summary>
        FillerIDataObjectArray = 19,
        /// <summary>Nested data objects (20).</summary>
        IDataObjectArray = 20,
        /// <summary>Bulk data (21).</summary>
        IBulkDataArray = 21,
        /// <summary>Code, held in the byte container (22).</summary>
        FillerByteArray = 22,
    }
}

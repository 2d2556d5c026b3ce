namespace Zentevik.EvvaVex.Private.Base.DataAccess.Query.OnMemory
{
    /// <summary>
    /// DORLELIO value representation codes under short DICOM-like names (the same codes as VR:
    /// 0 byte ... 22 code).
    /// </summary>
    public enum DorlelioVr
    {
        /// <summary>Bytes (0).</summary>
        UN = 0,
        /// <summary>One 16-bit integer (1).</summary>
        SS = 1,
        /// <summary>16-bit integers (2).</summary>
        SSA = 2,
        /// <summary>One unsigned 16-bit integer (3).</summary>
        US = 3,
        /// <summary>Unsigned 16-bit integers (4).</summary>
        USA = 4,
        /// <summary>One 32-bit integer (5).</summary>
        SL = 5,
        /// <summary>32-bit integers (6).</summary>
        SLA = 6,
        /// <summary>One unsigned 32-bit integer (7).</summary>
        UL = 7,
        /// <summary>Unsigned 32-bit integers (8).</summary>
        ULA = 8,
        /// <summary>One 64-bit integer (9).</summary>
        SLL = 9,
        /// <summary>64-bit integers (10).</summary>
        SLLA = 10,
        /// <summary>One 32-bit float (11).</summary>
        FL = 11,
        /// <summary>32-bit floats (12).</summary>
        FLA = 12,
        /// <summary>One 64-bit float (13).</summary>
        FD = 13,
        /// <summary>64-bit floats (14).</summary>
        FDA = 14,
        /// <summary>One string (15).</summary>
        ST = 15,
        /// <summary>Strings (16).</summary>
        STR = 16,
        /// <summary>One object reference (17).</summary>
        DRO = 17,
        /// <summary>Object references (18).</summary>
        DROA = 18,
        /// <summary>One nested data object (19).</summary>
        DSQ = 19,
        /// <summary>Nested data objects (20).</summary>
        DSA = 20,
        /// <summary>Bulk data (21).</summary>
        BQ = 21,
        /// <summary>Code, held like bytes (22).</summary>
        CS = 22,
    }
}

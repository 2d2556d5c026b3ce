namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// DORLELIO value representation codes named after the value interface that holds them.
    /// </summary>
    public enum DorlelioRepresentation
    {
        /// <summary>IByteArray (0).</summary>
        IBYTEARRAY = 0,
        /// <summary>IInt16 (1).</summary>
        IINT16 = 1,
        /// <summary>IInt16Array (2).</summary>
        IINT16ARRAY = 2,
        /// <summary>IUInt16 (3).</summary>
        IUINT16 = 3,
        /// <summary>IUInt16Array (4).</summary>
        IUINT16ARRAY = 4,
        /// <summary>IInt32 (5).</summary>
        IINT32 = 5,
        /// <summary>IInt32Array (6).</summary>
        IINT32ARRAY = 6,
        /// <summary>IUInt32 (7).</summary>
        IUINT32 = 7,
        /// <summary>IUInt32Array (8).</summary>
        IUINT32ARRAY = 8,
        /// <summary>IInt64 (9).</summary>
        IINT64 = 9,
        /// <summary>IInt64Array (10).</summary>
        IINT64ARRAY = 10,
        /// <summary>ISingle (11).</summary>
        ISINGLE = 11,
        /// <summary>ISingleArray (12).</summary>
        ISINGLEARRAY = 12,
        /// <summary>IDouble (13).</summary>
        IDOUBLE = 13,
        /// <summary>IDoubleArray (14).</summary>
        IDOUBLEARRAY = 14,
        /// <summary>IString (15).</summary>
        ISTRING = 15,
        /// <summary>IStringArray (16).</summary>
        ISTRINGARRAY = 16,
        /// <summary>IDataROID (17).</summary>
        IDATAROID = 17,
        /// <summary>IDataROIDArray (18).</summary>
        IDATAROIDARRAY = 18,
        /// <summary>IDataObject (19).</summary>
        IDATAOBJECT = 19,
        /// <summary>IDataObjectArray (20).</summary>
        IDATAOBJECTARRAY = 20,
        /// <summary>IBulkData (21).</summary>
        IBULK = 21,
        /// <summary>Code, an other-byte string in the byte container (22).</summary>
        IOTHERBYTESTRING = 22,
    }
}

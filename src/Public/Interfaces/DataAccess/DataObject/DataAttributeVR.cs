using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// DORLELIO representation codes by value kind: X is the single value, B_X the array form of
    /// the same kind (B_BYTE: the byte-coded form, 22).
    /// </summary>
    public enum DataAttributeVR
    {
        BYTE = VR.Byte,
        B_BYTE = VR.LazyBulk,
        INT16 = VR.Int16,
        B_INT16 = VR.Int16Array,
        UINT16 = VR.UInt16,
        B_UINT16 = VR.UInt16Array,
        INT32 = VR.Int32,
        B_INT32 = VR.Int32Array,
        UINT32 = VR.UInt32,
        B_UINT32 = VR.UInt32Array,
        INT64 = VR.Int64,
        B_INT64 = VR.Int64Array,
        SINGLE = VR.Single,
        B_SINGLE = VR.SingleArray,
        DOUBLE = VR.Double,
        B_DOUBLE = VR.DoubleArray,
        STRING = VR.String,
        B_STRING = VR.StringArray,
        DATA_ROID = VR.DataROID,
        B_DATA_ROID = VR.DataROIDArray,
        DATA_OBJECT = VR.DataObject,
        B_DATA_OBJECT = VR.DataObjectArray,
        BULK_DATA = VR.BulkData
    }
}

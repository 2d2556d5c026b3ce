/*
 * Gives each database value category the same numeric value as its VR representation code, so a
 * category and its VR code convert to each other by a plain cast.
 */
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess
{
    /// <summary>DORLELIO constants.</summary>
    public static class DORLELIOConstant
    {
        /// <summary>The DORLELIO representation codes as database value categories (A: array).</summary>
        public enum DBValueCategory
        {
            /// <summary>
            /// Each name ending in A is the array form of the kind just before it; SQA_S and
            /// SQA_SA, for example, map to VR.Int16 and VR.Int16Array.
            /// </summary>
            SQA_BYTE = VR.Byte,
            SQA_S = VR.Int16,
            SQA_SA = VR.Int16Array,
            SQA_US = VR.UInt16,
            SQA_USA = VR.UInt16Array,
            SQA_L = VR.Int32,
            SQA_LA = VR.Int32Array,
            SQA_UL = VR.UInt32,
            SQA_ULA = VR.UInt32Array,
            SQA_LL = VR.Int64,
            SQA_LLA = VR.Int64Array,
            SQA_F = VR.Single,
            SQA_FA = VR.SingleArray,
            SQA_FD = VR.Double,
            SQA_FDA = VR.DoubleArray,
            SQA_STR = VR.String,
            SQA_STRA = VR.StringArray,
            SQA_ROID = VR.DataROID,
            SQA_ROIDA = VR.DataROIDArray,
            SQA_SO = VR.DataObject,
            SQA_SOA = VR.DataObjectArray,
            /// <summary>
            /// SQA_BULK maps to VR.BulkData, while SQA_C below maps to VR.LazyBulk instead.
            /// </summary>
            SQA_BULK = VR.BulkData,
            /// <summary>Coded characters, held as bytes (22).</summary>
            SQA_C = VR.LazyBulk
        }
    }
}

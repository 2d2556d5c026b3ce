using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Typed write access to the attributes of a data object: each setter stores the values under
    /// the tag with the given DORLELIO and DICOM representations (-1: none).
    /// </summary>
    public interface IDataObjectWriteAccess
    {
        /// <summary>Sets byte values.</summary>
        void SetByte(uint tag, int dorlelioRepresentation, int dicomRepresentation, byte[] values);

        /// <summary>Sets 16-bit integer values.</summary>
        void SetInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, short[] values);

        /// <summary>Sets unsigned 16-bit integer values.</summary>
        void SetUInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, ushort[] values);

        /// <summary>Sets 32-bit integer values.</summary>
        void SetInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, int[] values);

        /// <summary>Sets unsigned 32-bit integer values.</summary>
        void SetUInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, uint[] values);

        /// <summary>Sets 64-bit integer values.</summary>
        void SetInt64(uint tag, int dorlelioRepresentation, int dicomRepresentation, long[] values);

        /// <summary>Sets 32-bit float values.</summary>
        void SetSingle(uint tag, int dorlelioRepresentation, int dicomRepresentation, float[] values);

        /// <summary>Sets 64-bit float values.</summary>
        void SetDouble(uint tag, int dorlelioRepresentation, int dicomRepresentation, double[] values);

        /// <summary>Sets string values.</summary>
        void SetString(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values);

        /// <summary>Sets object references (ROIDs).</summary>
        void SetDataROID(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values);

        /// <summary>Sets nested data objects.</summary>
        void SetDataObject(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataObject[] values);

        /// <summary>Sets bulk data.</summary>
        void SetBulkData(uint tag, int dorlelioRepresentation, int dicomRepresentation, IBulkData[] values);

        /// <summary>Removes the attribute with the tag.</summary>
        void RemoveTag(uint tag);
    }
}

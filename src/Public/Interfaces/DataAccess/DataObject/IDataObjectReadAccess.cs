using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Read access to the attributes of a data object: presence, attribute and value by tag, and
    /// typed getters that return the values of the tag, or null when the tag is absent or has no
    /// value.
    /// </summary>
    public interface IDataObjectReadAccess
    {
        /// <summary>True when the object has an attribute with the tag.</summary>
        bool HasAttribute(uint tag);

        /// <summary>The attribute with the tag, or null.</summary>
        IDataAttribute GetAttribute(uint tag);

        /// <summary>The value of the attribute with the tag, or null.</summary>
        IDataAttributeValue GetAttributeValue(uint tag);

        /// <summary>The byte values of the tag.</summary>
        byte[] GetByte(uint tag);

        /// <summary>The 16-bit integer values of the tag.</summary>
        short[] GetInt16(uint tag);

        /// <summary>The unsigned 16-bit integer values of the tag.</summary>
        ushort[] GetUInt16(uint tag);

        /// <summary>The 32-bit integer values of the tag.</summary>
        int[] GetInt32(uint tag);

        /// <summary>The unsigned 32-bit integer values of the tag.</summary>
        uint[] GetUInt32(uint tag);

        /// <summary>The 64-bit integer values of the tag.</summary>
        long[] GetInt64(uint tag);

        /// <summary>The 32-bit float values of the tag.</summary>
        float[] GetSingle(uint tag);

        /// <summary>The 64-bit float values of the tag.</summary>
        double[] GetDouble(uint tag);

        /// <summary>The string values of the tag.</summary>
        string[] GetString(uint tag);

        /// <summary>The object references (ROIDs) of the tag.</summary>
        string[] GetDataROID(uint tag);

        /// <summary>The nested data objects of the tag.</summary>
        IDataObject[] GetDataObject(uint tag);

        /// <summary>The bulk data of the tag.</summary>
        IBulkData[] GetBulkData(uint tag);
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates empty attribute values of each kind.
    /// </summary>
    public interface IDataAttributeCreate
    {
        /// <summary>Creates a byte array value.</summary>
        IByteArray CreateIByteArray();

        /// <summary>Creates a 16-bit integer array value.</summary>
        IInt16Array CreateIInt16Array();

        /// <summary>Creates a 16-bit integer value.</summary>
        IInt16 CreateIInt16();

        /// <summary>Creates an unsigned 16-bit integer array value.</summary>
        IUInt16Array CreateIUInt16Array();

        /// <summary>Creates an unsigned 16-bit integer value.</summary>
        IUInt16 CreateIUInt16();

        /// <summary>Creates a 32-bit integer array value.</summary>
        IInt32Array CreateIInt32Array();

        /// <summary>Creates a 32-bit integer value.</summary>
        IInt32 CreateIInt32();

        /// <summary>Creates an unsigned 32-bit integer array value.</summary>
        IUInt32Array CreateIUInt32Array();

        /// <summary>Creates an unsigned 32-bit integer value.</summary>
        IUInt32 CreateIUInt32();

        /// <summary>Creates a 64-bit integer array value.</summary>
        IInt64Array CreateIInt64Array();

        /// <summary>Creates a 64-bit integer value.</summary>
        IInt64 CreateIInt64();

        /// <summary>Creates a 32-bit float array value.</summary>
        ISingleArray CreateISingleArray();

        /// <summary>Creates a 32-bit float value.</summary>
        ISingle CreateISingle();

        /// <summary>Creates a 64-bit float array value.</summary>
        IDoubleArray CreateIDoubleArray();

        /// <summary>Creates a 64-bit float value.</summary>
        IDouble CreateIDouble();

        /// <summary>Creates a string array value.</summary>
        IStringArray CreateIStringArray();

        /// <summary>Creates a string value.</summary>
        IString CreateIString();

        /// <summary>Creates an object reference array value.</summary>
        IDataROIDArray CreateIDataROIDArray();

        /// <summary>Creates an object reference value.</summary>
        IDataROID CreateIDataROID();

        /// <summary>Creates a data object array value.</summary>
        IDataObjectArray CreateIDataObjectArray();

        /// <summary>Creates a bulk data value.</summary>
        IBulkData CreateIBulkData();
    }
}

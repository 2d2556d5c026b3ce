using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Typed read access to the value of a data attribute.
    /// </summary>
    public interface IDataAttributeReadAccess
    {
        /// <summary>The byte values.</summary>
        byte[] Byte { get; }

        /// <summary>The 16-bit integer values.</summary>
        short[] Int16 { get; }

        /// <summary>The unsigned 16-bit integer values.</summary>
        ushort[] UInt16 { get; }

        /// <summary>The 32-bit integer values.</summary>
        int[] Int32 { get; }

        /// <summary>The unsigned 32-bit integer values.</summary>
        uint[] UInt32 { get; }

        /// <summary>The 64-bit integer values.</summary>
        long[] Int64 { get; }

        /// <summary>The 32-bit float values.</summary>
        float[] Single { get; }

        /// <summary>The 64-bit float values.</summary>
        double[] Double { get; }

        /// <summary>The string values.</summary>
        string[] String { get; }

        /// <summary>The object references (ROIDs).</summary>
        string[] DataROID { get; }

        /// <summary>The nested data objects.</summary>
        IDataObject[] DataObject { get; }

        /// <summary>The bulk data.</summary>
        IBulkData[] BulkData { get; }
    }
}

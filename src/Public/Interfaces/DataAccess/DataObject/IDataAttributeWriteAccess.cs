using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Typed write access to the value of a data attribute.
    /// </summary>
    public interface IDataAttributeWriteAccess
    {
        /// <summary>Sets byte values.</summary>
        byte[] Byte { set; }

        /// <summary>Sets 16-bit integer values.</summary>
        short[] Int16 { set; }

        /// <summary>Sets unsigned 16-bit integer values.</summary>
        ushort[] UInt16 { set; }

        /// <summary>Sets 32-bit integer values.</summary>
        int[] Int32 { set; }

        /// <summary>Sets unsigned 32-bit integer values.</summary>
        uint[] UInt32 { set; }

        /// <summary>Sets 64-bit integer values.</summary>
        long[] Int64 { set; }

        /// <summary>Sets 32-bit float values.</summary>
        float[] Single { set; }

        /// <summary>Sets 64-bit float values.</summary>
        double[] Double { set; }

        /// <summary>Sets string values.</summary>
        string[] String { set; }

        /// <summary>Sets object references (ROIDs).</summary>
        string[] DataROID { set; }

        /// <summary>Sets nested data objects.</summary>
        IDataObject[] DataObject { set; }

        /// <summary>Sets bulk data.</summary>
        IBulkData[] BulkData { set; }
    }
}

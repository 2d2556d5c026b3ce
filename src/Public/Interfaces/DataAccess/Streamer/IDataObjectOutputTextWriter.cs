using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes plain, hierarchical and persistent data objects to a text writer.
    /// </summary>
    public interface IDataObjectOutputTextWriter
    {
        /// <summary>Writes a plain data object.</summary>
        void WriteDataObject(TextWriter writer, IDataObject dataObject);

        /// <summary>Writes a hierarchical data object with its children.</summary>
        void WriteHierarchicalDataObject(TextWriter writer, IHierarchicalDataObject dataObject);

        /// <summary>Writes a persistent data object with its ROID and children.</summary>
        void WritePersistentDataObject(TextWriter writer, IPersistentDataObject dataObject);
    }
}

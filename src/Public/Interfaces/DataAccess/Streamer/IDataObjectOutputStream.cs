using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes plain, hierarchical and persistent data objects to a stream.
    /// </summary>
    public interface IDataObjectOutputStream
    {
        /// <summary>Writes a plain data object.</summary>
        void WriteDataObject(Stream stream, IDataObject dataObject);

        /// <summary>Writes a hierarchical data object with its children.</summary>
        void WriteHierarchicalDataObject(Stream stream, IHierarchicalDataObject dataObject);

        /// <summary>Writes a persistent data object with its ROID and children.</summary>
        void WritePersistentDataObject(Stream stream, IPersistentDataObject dataObject);
    }
}

using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Reads plain, hierarchical and persistent data objects from a text reader.
    /// </summary>
    public interface IDataObjectInputTextReader
    {
        /// <summary>Reads a plain data object.</summary>
        IDataObject ReadDataObject(TextReader reader);

        /// <summary>Reads a hierarchical data object with its children.</summary>
        IHierarchicalDataObject ReadHierarchicalDataObject(TextReader reader);

        /// <summary>Reads a persistent data object with its ROID and children.</summary>
        IPersistentDataObject ReadPersistentDataObject(TextReader reader);
    }
}

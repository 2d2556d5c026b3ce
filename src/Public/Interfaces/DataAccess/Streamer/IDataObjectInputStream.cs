using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Reads plain, hierarchical and persistent data objects from a stream.
    /// </summary>
    public interface IDataObjectInputStream
    {
        /// <summary>Reads a persistent data object with its ROID and children.</summary>
        IPersistentDataObject ReadPersistentDataObject(Stream stream);
    }
}

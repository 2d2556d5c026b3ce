using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes plain, hierarchical and persistent data objects to a stream.
    /// </summary>
    public interface IDataObjectOutputStream
    {
        /// <summary>Writes a persistent data object with its ROID and children.</summary>
        void WritePersistentDataObject(Stream stream, IPersistentDataObject dataObject);
    }
}

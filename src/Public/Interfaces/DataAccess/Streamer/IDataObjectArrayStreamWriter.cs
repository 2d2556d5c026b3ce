using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes an array of data objects to a stream or text writer.
    /// </summary>
    public interface IDataObjectArrayStreamWriter
    {
        /// <summary>Writes a data object array to a stream.</summary>
        void WriteDataObjectArray(Stream stream, IDataObjectArray dataObjects);

        /// <summary>Writes a data object array to a text writer.</summary>
        void WriteDataObjectArray(TextWriter textWriter, IDataObjectArray dataObjects);
    }
}

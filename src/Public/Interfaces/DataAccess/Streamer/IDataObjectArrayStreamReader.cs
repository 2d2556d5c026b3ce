using System.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Reads an array of data objects from a stream or text reader.
    /// </summary>
    public interface IDataObjectArrayStreamReader
    {
        /// <summary>Reads a data object array from a stream.</summary>
        IDataObjectArray ReadDataObjectArray(Stream input);

        /// <summary>Reads a data object array from a text reader.</summary>
        IDataObjectArray ReadDataObjectArray(TextReader reader);
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Reads an array of data objects from a stream or text reader.
    /// </summary>
    public interface IDataObjectArrayStreamReader
    {
    }
}

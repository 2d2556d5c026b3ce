namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes an array of data objects to a stream or text writer.
    /// </summary>
    public interface IDataObjectArrayStreamWriter
    {
    }
}

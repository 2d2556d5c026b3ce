namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Reads plain, hierarchical and persistent data objects from a text reader.
    /// </summary>
    public interface IDataObjectInputTextReader
    {
    }
}

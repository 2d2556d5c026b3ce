namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Writes plain, hierarchical and persistent data objects to a text writer.
    /// </summary>
    public interface IDataObjectOutputTextWriter
    {
    }
}

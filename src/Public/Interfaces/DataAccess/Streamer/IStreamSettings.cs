namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Settings shared by the data-object writers.
    /// </summary>
    public interface IStreamSettings
    {
    }
}

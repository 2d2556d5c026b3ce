namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Settings shared by the data-object writers.
    /// </summary>
    public interface IStreamSettings
    {
        /// <summary>Whether bulk values are streamed from their IBulkData instead of being copied first.</summary>
        bool IsStreamingIBulkData { get; set; }

        /// <summary>The object type below which children are not written, or null for all.</summary>
        string LowestObjectType { get; set; }
    }
}

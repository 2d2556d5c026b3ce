namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// An object that can write itself in the compact binary data-object format.
    /// </summary>
    public interface IBinaryStreamable
    {
        /// <summary>Writes the object to the stream in the binary format.</summary>
        void ToBinaryStream(System.IO.Stream stream);
    }
}

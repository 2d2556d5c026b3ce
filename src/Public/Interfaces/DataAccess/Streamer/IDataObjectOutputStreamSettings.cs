namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Settings of a readable data-object writer for the tag and the DORLELIO representation.
    /// </summary>
    public interface IDataObjectOutputStreamSettings
    {
        /// <summary>Whether tag numbers are written.</summary>
        bool IsWritingTagNumber { get; set; }

        /// <summary>Whether the DORLELIO value representation is written.</summary>
        bool IsWritingRepresentation { get; set; }
    }
}

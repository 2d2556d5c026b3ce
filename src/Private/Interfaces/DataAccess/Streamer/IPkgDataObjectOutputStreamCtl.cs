namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Package-level control of a readable data-object writer: whether bulk values are shown.
    /// </summary>
    public interface IPkgDataObjectOutputStreamCtl
    {
        /// <summary>Switches writing of bulk data values on or off.</summary>
        void WriteBulkValues(bool doShowBulkValues);
    }
}

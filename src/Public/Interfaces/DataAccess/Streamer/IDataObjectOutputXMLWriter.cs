namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Settings only the XML data-object writer has.
    /// </summary>
    public interface IDataObjectOutputXMLWriter
    {
    }
}

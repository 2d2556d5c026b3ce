namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Settings only the XML data-object writer has.
    /// </summary>
    public interface IDataObjectOutputXMLWriter
    {
        /// <summary>Whether a document type declaration is written.</summary>
        bool IsWritingDTD { get; set; }

        /// <summary>Whether children are written in sorted order.</summary>
        bool SortChildren { get; set; }

        /// <summary>The style sheet referred to from the written document.</summary>
        string StyleSheet { set; }
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Controls of a readable data-object writer: the dictionary used for names and what each
    /// attribute line shows.
    /// </summary>
    public interface IDataObjectOutputStreamCtl
    {
        /// <summary>The dictionary used to look up attribute names.</summary>
        IDataDictionary Dictionary { get; set; }

        /// <summary>Whether attribute names are written.</summary>
        bool IsWritingAttributeNames { get; set; }

        /// <summary>Whether bulk values are written as hex.</summary>
        bool IsUsingHexForBulk { get; set; }

        /// <summary>Whether the DICOM value representation is written.</summary>
        bool IsWritingDICOMRepresentation { get; set; }
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>
    /// A data attribute received in DICOM encoding, whose value may still be undecoded.
    /// </summary>
    public interface IDICOMDataAttribute : IDataAttribute
    {
        /// <summary>True when the value has been decoded.</summary>
        bool HasDecodedValue();
    }
}

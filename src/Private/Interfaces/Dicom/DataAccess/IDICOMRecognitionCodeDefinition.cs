namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>
    /// A private recognition code: the odd group it belongs to, the element block reserved for
    /// it in the dictionary, and its recognition (private creator) string.
    /// </summary>
    public interface IDICOMRecognitionCodeDefinition
    {
        uint Group { get; set; }

        uint Reservation { get; set; }

        string RecognitionCode { get; set; }
    }
}

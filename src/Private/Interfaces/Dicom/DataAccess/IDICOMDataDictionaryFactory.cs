namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>Builds the DICOM dictionary for network or for media use.</summary>
    public interface IDICOMDataDictionaryFactory
    {
    }
}

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.NativeModel.Network
{
    /// <summary>A DICOM dictionary factory for network use.</summary>
    public interface IDICOMNetworkDataDictionaryFactory
    {
    }
}

using System.Collections;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.NativeModel.Network
{
    /// <summary>A DICOM dictionary factory for network use.</summary>
    public interface IDICOMNetworkDataDictionaryFactory
    {
        /// <summary>The SOP Class UIDs served; setting them builds the dictionary of their object types.</summary>
        IList SupportedSOPs { get; set; }
    }
}

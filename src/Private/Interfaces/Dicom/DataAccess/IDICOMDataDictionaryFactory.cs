using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>Builds the DICOM dictionary for network or for media use.</summary>
    public interface IDICOMDataDictionaryFactory
    {
        /// <summary>For media: the supported media configuration and extra recognition codes (both may be null).</summary>
        void InitMedia(IDataObject[] supportedMedia, IDataObject[] recognitionCodesFromConfig);

        /// <summary>For network: the queryable attribute definitions and extra recognition codes (both may be null).</summary>
        void InitNetwork(IDataObject[] queryableDefinition, IDataObject[] recognitionCodesFromConfig);
    }
}

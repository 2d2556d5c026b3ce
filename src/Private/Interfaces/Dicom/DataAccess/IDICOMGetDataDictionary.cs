using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>The dictionaries of a DICOM dictionary factory.</summary>
    public interface IDICOMGetDataDictionary : IGetDataDictionary
    {
        /// <summary>The full DICOM dictionary.</summary>
        IDataDictionary DICOMDictionary { get; }

        /// <summary>The dictionary of the configured (root model) object types.</summary>
        IDataDictionary RootModelDictionary { get; }
    }
}

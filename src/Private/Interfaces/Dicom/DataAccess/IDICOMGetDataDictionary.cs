using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>The dictionaries of a DICOM dictionary factory.</summary>
    public interface IDICOMGetDataDictionary : IGetDataDictionary
    {
    }
}

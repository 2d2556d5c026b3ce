using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>Loading a DICOM dictionary: its definitions and its private recognition codes.</summary>
    public interface IDICOMDataDictionaryModify
    {
        /// <summary>Not allowed for a DICOM dictionary (it needs its recognition codes): use InitDICOM.</summary>
        void Init(string searchDir, string indexFileName, bool fixateAfterInit);

        /// <summary>
        /// Reads the dictionary from the index file, then the recognition code definitions from
        /// the files and from the configuration objects; the reservations map odd groups to
        /// recognition codes and may be null.
        /// </summary>
        void InitDICOM(string searchDir, string indexFileName, string[] recognitionCodeDefinitionFiles,
            IDictionary<int, string> recognitionCodeReservations, IDataObject[] recognitionCodeDefinitionsFromConfig);
    }
}

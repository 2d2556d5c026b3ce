using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>
    /// A DICOM dictionary's private recognition codes: which private group blocks are reserved
    /// for which recognition code string.
    /// </summary>
    public interface IDICOMDataDictionary
    {
        /// <summary>The reserved private blocks of a data set and their recognition code strings, or null.</summary>
        IDictionary<int, string> RecognitionCodeReservations { get; set; }

        /// <summary>The element a private attribute moves to under the recognition code, or -1.</summary>
        int GetReallocationElement(int group, int element, string recognitionCodeName);

        /// <summary>The recognition code of the block holding the tag, or null.</summary>
        string GetRecognitionCodeString(uint tag);
    }
}

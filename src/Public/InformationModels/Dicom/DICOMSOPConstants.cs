using System.Collections;

namespace Zentevik.EvvaVex.Public.InformationModels.Dicom
{
    /// <summary>
    /// Predefined DICOM SOP Class UID to object type mappings, used when the configuration maps
    /// a SOP class to no type (MultiDataDictionary.PrimaryPredefinedMappings).
    /// </summary>
    public static class DICOMSOPConstants
    {
        /// <summary>Storage SOP Class UID -> PIIM object type (InformationModels/Piim/PIIM.dotd).</summary>
        public static readonly Hashtable sopToPIIMObjectHash = CreateSopToPIIMObjectHash();

        private static Hashtable CreateSopToPIIMObjectHash()
        {
            Hashtable map = new Hashtable();
            map["1.2.840.10008.5.1.4.1.1.4"] = "MRImage";                  // MR Image Storage
            map["1.2.840.10008.5.1.4.1.1.4.1"] = "EnhancedMRImage";        // Enhanced MR Image Storage
            map["1.2.840.10008.5.1.4.1.1.4.2"] = "EnhancedSpectroscopy";   // MR Spectroscopy Storage
            map["1.2.840.10008.5.1.4.1.1.12.1"] = "XRayImage";             // X-Ray Angiographic Image Storage
            map["1.2.840.10008.5.1.4.1.1.12.2"] = "XRayImage";             // X-Ray Radiofluoroscopic Image Storage
            return map;
        }
    }
}

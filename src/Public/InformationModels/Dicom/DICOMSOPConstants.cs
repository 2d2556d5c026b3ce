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

        /// <summary>Storage SOP Class UID -> DICOM object type (InformationModels/Dicom/DICOM.dotd).</summary>
        public static readonly Hashtable sopToDICOMObjectHash = CreateSopToDICOMObjectHash();

        private static Hashtable CreateSopToDICOMObjectHash()
        {
            Hashtable map = new Hashtable();
            map["1.2.840.10008.5.1.4.1.1.2"] = "Image";             // CT Image Storage
            map["1.2.840.10008.5.1.4.1.1.4"] = "Image";             // MR Image Storage
            map["1.2.840.10008.5.1.4.1.1.4.1"] = "Image";           // Enhanced MR Image Storage
            map["1.2.840.10008.5.1.4.1.1.7"] = "Image";             // Secondary Capture Image Storage
            map["1.2.840.10008.5.1.4.1.1.12.1"] = "Image";          // X-Ray Angiographic Image Storage
            map["1.2.840.10008.5.1.4.1.1.12.2"] = "Image";          // X-Ray Radiofluoroscopic Image Storage
            map["1.2.840.10008.5.1.4.1.1.11.1"] = "Presentation";   // Grayscale Softcopy Presentation State Storage
            map["1.2.840.10008.5.1.4.1.1.4.2"] = "Spectroscopy";    // MR Spectroscopy Storage
            map["1.2.840.10008.5.1.4.1.1.66.1"] = "Registration";   // Spatial Registration Storage
            map["1.2.840.10008.5.1.4.1.1.9.1.1"] = "Waveform";      // 12-lead ECG Waveform Storage
            return map;
        }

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

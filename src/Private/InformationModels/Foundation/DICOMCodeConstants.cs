namespace Zentevik.EvvaVex.Private.InformationModels.Foundation
{
    /// <summary>The DICOM code sequence item (PS3.3 Table 8.8-1).</summary>
    public static class DICOMCodeConstants
    {
        /// <summary>The tags of a code item.</summary>
        public enum Attributes : uint
        {
            codeValue = 0x00080100,
            codingSchemeDesignator = 0x00080102,
            codingSchemeVersion = 0x00080103,
            codeMeaning = 0x00080104
        }
    }
}

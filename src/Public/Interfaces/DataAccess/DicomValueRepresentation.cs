namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess
{
    /// <summary>
    /// DICOM value representation codes of the dictionary numbering
    /// (DicomValueRepresentationStrings.dicomVRStrings): the string VRs a query may compare
    /// without case.
    /// </summary>
    public enum DicomValueRepresentation
    {
        /// <summary>Application Entity (0).</summary>
        AE = 0,
        /// <summary>Code String (3).</summary>
        CS = 3,
        /// <summary>Long String (10).</summary>
        LO = 10,
        /// <summary>Long Text (11).</summary>
        LT = 11,
        /// <summary>Person Name (14).</summary>
        PN = 14,
        /// <summary>Short String (15).</summary>
        SH = 15,
        /// <summary>Short Text (19).</summary>
        ST = 19,
        /// <summary>Unlimited Text (25).</summary>
        UT = 25,
    }
}

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
    /// <summary>Offers a list of short references to the well known DICOM codes (mainly defined in
    /// document "Code and Terminology Values - Standard" and "DICOM Supplement 23, Structured Reporting Templates").
    /// The list is far from complete, we add as we go.</summary>
    /// <remarks>Hard-coded values are not preferred, but a convenient facility.</remarks>
    public static class DICOMConcepts
    {
        #region private static variables

        /// <summary>
        /// Shared by every property below; it is filled once by the static constructor and each
        /// getter indexes it by code value on every access.
        /// </summary>
        private static DICOMCodeDictionary dictionary;

        #endregion

        #region constructors

        /// <summary>
        /// If the lookup of the "DCM" dictionary throws here, the type initializer fails and every
        /// later use of DICOMConcepts throws a TypeInitializationException.
        /// </summary>
        static DICOMConcepts()
        {
            dictionary = DICOMCodeDictionaries.GetDictionary("DCM", "01"); // not nice, but the only way to do it
        }

        #endregion
        #region public static readonly variables

        /// <summary>
        /// Each property looks its concept up again on every call, so what it returns is whatever
        /// the dictionary holds under that code value at that moment.
        /// </summary>
        public static DICOMCodedConcept KeyObjectDescription { get => dictionary["113012"]; }
        /// <summary>Used to rename standardized TID 2010 titles.</summary>
        public static DICOMCodedConcept DocumentTitleModifier { get => dictionary["113011"]; }
        #region Observer Context

        public static DICOMCodedConcept CountryOfLanguage { get => dictionary["121046"]; }
        public static DICOMCodedConcept LanguageOfContentItem { get => dictionary["121049"]; }

        #region ObserverType enum

        /// <summary>
        /// The observer type concept; Person and Device below are its two values.
        /// </summary>
        public static DICOMCodedConcept ObserverType { get => dictionary["121005"]; }
        public static DICOMCodedConcept Person { get => dictionary["121006"]; }
        public static DICOMCodedConcept Device { get => dictionary["121007"]; }

        #endregion

        /// <summary>Not sure how identical this is with person's observer name as in Observer Context, but the value refers
        /// to TID 1002 or 1427: the person.</summary>
        public static DICOMCodedConcept PersonObserverName { get => dictionary["121008"]; }
        /// <summary>
        /// Codes 121008 to 121017 run in order, the person observer items first and then the device
        /// observer items.
        /// </summary>
        public static DICOMCodedConcept PersonObserverOrganizationName { get => dictionary["121009"]; }
        public static DICOMCodedConcept PersonObserverOrganizationRole { get => dictionary["121010"]; }
        public static DICOMCodedConcept PersonObserverProcedureRole { get => dictionary["121011"]; }
        public static DICOMCodedConcept DeviceObserverUid { get => dictionary["121012"]; }
        public static DICOMCodedConcept DeviceObserverName { get => dictionary["121013"]; }
        public static DICOMCodedConcept DeviceObserverManufacturer { get => dictionary["121014"]; }
        public static DICOMCodedConcept DeviceObserverModelName { get => dictionary["121015"]; }
        public static DICOMCodedConcept DeviceObserverSerialNumber { get => dictionary["121016"]; }
        public static DICOMCodedConcept DeviceObserverPhysicalLocation { get => dictionary["121017"]; }
        #endregion

        #region Equivalent Meaning of Concept Names

        /// <summary>Methods related to DICOM CID Concept Modifier, CID 7021.</summary>
        public static class ContributingEquipment
        {
            /// <summary>DICOM CID Concept Modifier, CID 7021 || DCM 109101.</summary>
            /// <remarks>some other round trip acquisition device uses this code to synthesize a 
            /// new object, if no synthesis date/time is supplied, the acquisition date/time is
            /// to be assumed to be the same as the synthesis date and time.</remarks>
            public static DICOMCodedConcept AcquisitionEquipment { get => dictionary["109101"]; }
            /// <summary>DICOM CID Concept Modifier, CID 7021 |DCM 109102.</summary>
            /// <remarks>adjunct transformation device applied an algorithm to transform the image,
            /// but did not change its overall meaning.</remarks>
            public static DICOMCodedConcept ProcessingEquipment { get => dictionary["109102"]; }
            /// <summary>DICOM CID Concept Modifier, CID 7021|| DCM 109103.</summary>
            /// <remarks>device modified the composite device to add or rectify some information or data.</remarks>
            public static DICOMCodedConcept ModifyingEquipment { get => dictionary["109103"]; }
        }

        #endregion

        #region Enhanced Reporting Content Item Modifiers

        /// <summary>Enhanced Reporting Key Images Representation, Table i, PS3.16 [2004].</summary>
        public static class KeyObjectSelectionDocumentTitle
        {
            /// <summary>
            /// The document titles run from 113000 to 113035 with gaps; 113011 and 113012 are kept
            /// at the class level above, not here.
            /// </summary>
            public static DICOMCodedConcept OfInterest { get => dictionary["113000"]; }
            public static DICOMCodedConcept RejectedForQualityReasons { get => dictionary["113001"]; }
            public static DICOMCodedConcept ForReferringProvider { get => dictionary["113002"]; }
            public static DICOMCodedConcept ForSurgery { get => dictionary["113003"]; }
            public static DICOMCodedConcept ForTeaching { get => dictionary["113004"]; }
            public static DICOMCodedConcept ForConference { get => dictionary["113005"]; }
            public static DICOMCodedConcept ForTherapy { get => dictionary["113006"]; }
            public static DICOMCodedConcept ForPatient { get => dictionary["113007"]; }
            public static DICOMCodedConcept ForPeerReview { get => dictionary["113008"]; }
            public static DICOMCodedConcept ForResearch { get => dictionary["113009"]; }
            public static DICOMCodedConcept QualityIssue { get => dictionary["113010"]; }
            public static DICOMCodedConcept BestInSet { get => dictionary["113013"]; }
            public static DICOMCodedConcept ForPrinting { get => dictionary["113018"]; }
            public static DICOMCodedConcept ForReportAttachment { get => dictionary["113020"]; }
            public static DICOMCodedConcept Manifest { get => dictionary["113030"]; }
            public static DICOMCodedConcept SignedManifest { get => dictionary["113031"]; }
            public static DICOMCodedConcept CompleteStudyContent { get => dictionary["113032"]; }
            public static DICOMCodedConcept SignedCompleteStudyContent { get => dictionary["113033"]; }
            public static DICOMCodedConcept CompleteAcquisitionContent { get => dictionary["113034"]; }
            public static DICOMCodedConcept SignedCompleteAcquisitionContent { get => dictionary["113035"]; }
        }

        #endregion


        #endregion

    }
}

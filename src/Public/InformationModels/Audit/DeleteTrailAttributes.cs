namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the patient and study lists of an IHE object (deleted, sent, stored or accessed
    /// instances), of each patient object and of each SOP class information object.
    /// </summary>
    public static class DeleteTrailAttributes
    {
        /// <summary>Nested object array: the patients.</summary>
        public const uint DeletedPatients = 0x30016018;

        /// <summary>String: patient name.</summary>
        public const uint DeletedPatientName = 0x30016019;

        /// <summary>String: patient ID.</summary>
        public const uint DeletedPatientUID = 0x30016020;

        /// <summary>String array: study instance UIDs.</summary>
        public const uint DeletedStudyUIDs = 0x30016015;

        /// <summary>String array: MPPS UIDs.</summary>
        public const uint MPPSUIDList = 0x30016017;

        /// <summary>String array: accession numbers.</summary>
        public const uint AccessionNumberList = 0x30016064;

        /// <summary>String array: number of instances per SOP class.</summary>
        public const uint SopClassCount = 0x30016065;

        /// <summary>String array: number of instances per SOP class, per study.</summary>
        public const uint PerSOPclassInstancesCount = 0x30016066;

        /// <summary>String array: accession numbers per study.</summary>
        public const uint PerStudyDeletedAccessionUID = 0x30016067;

        /// <summary>Nested object array: SOP class information, one object per study.</summary>
        public const uint SOPClassUIDsInfo = 0x30016068;

        /// <summary>Nested object array: SOP class information per study.</summary>
        public const uint PerStudySOPClassUIDsInfo = 0x30016069;
    }
}

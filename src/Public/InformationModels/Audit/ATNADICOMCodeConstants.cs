using System.Collections.Generic;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// DICOM codes of the ATNA audit message: ATNAConstIDMap maps a message type, event type,
    /// role or ID type name to its code (code system DCM, PS3.16), and the enums hold the
    /// coded attribute values of PS3.15.
    /// </summary>
    public static class ATNADICOMCodeConstants
    {
        public static readonly IReadOnlyDictionary<string, string> ATNAConstIDMap = new Dictionary<string, string>
        {
            // Audit event IDs
            { "Application Activity", "110100" },
            { "Begin Transferring DICOM Instances", "110102" },
            { "DICOM Instances Accessed", "110103" },
            { "DICOM Instances Transferred", "110104" },
            { "DICOM Study Deleted", "110105" },
            { "Export", "110106" },
            { "Import", "110107" },
            { "Query", "110112" },
            { "Security Alert", "110113" },
            { "User Authentication", "110114" },
            // Audit event type codes
            { "Application Start", "110120" },
            { "Application Stop", "110121" },
            // Active participant role IDs
            { "Application", "110150" },
            { "Application Launcher", "110151" },
            { "Destination", "110152" },
            { "Source", "110153" },
            { "Destination Media", "110154" },
            { "Source Media", "110155" },
            // Participant object ID types
            { "Study Instance UID", "110180" },
            { "SOP Class UID", "110181" },
        };

        /// <summary>ParticipantObjectTypeCode values.</summary>
        public enum ParticipantType : byte
        {
            PatientOrLegalParticipant = 1,
            System = 2,
        }

        /// <summary>ParticipantObjectTypeCodeRole values.</summary>
        public enum ParticipantTypeCodeRole : byte
        {
            Patient = 1,
            Report = 3,
            SecurityResource = 13,
        }

        /// <summary>ParticipantObjectIDTypeCode values.</summary>
        public enum ParticipantObjectIDTypeCode
        {
            PatientNumber = 2,
        }

        /// <summary>AuditSourceTypeCode values.</summary>
        public enum AuditSourceTypeCode
        {
            SystemApplicationHost = 4,
        }
    }
}

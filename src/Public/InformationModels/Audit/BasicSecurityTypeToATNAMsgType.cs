/*
 * Maps the type name of an IHE Year-4 object to the name of the ATNA message built for it. Several
 * object types share one message type, so the map cannot be turned back into a one-to-one lookup.
 */
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ATNA message type of each IHE Year-4 (Basic Security) object type.
    /// </summary>
    public static class BasicSecurityTypeToATNAMsgType
    {
        /// <summary>
        /// Most values are also keys of ATNAConstIDMap, so a type name can be carried on to its
        /// code. For example, InstancesStoredObject gives "DICOM Instances Transferred", which
        /// ATNAConstIDMap turns into "110104" and ATNAMsgToEventActionCodeMap into action "R".
        /// Lookups are case-sensitive, because the Dictionary uses the default string comparer.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> IheYr4ToATNAMsgMap = new Dictionary<string, string>
        {
            { "ActorConfigObject", "Security Alert" },
            { "ActorStartStopObject", "Application Activity" },
            { "AuditLogUsedObject", "Audit Log Used" },
            { "BeginStoringInstancesObject", "Begin Transferring DICOM Instances" },
            { "DicomInstancesDeletedObject", "DICOM Study Deleted" },
            { "DicomInstancesUsedObject", "DICOM Instances Accessed" },
            { "DicomQueryObject", "Query" },
            { "ExportObject", "Export" },
            { "ImportObject", "Import" },
            { "InstancesSentObject", "DICOM Instances Transferred" },
            { "InstancesStoredObject", "DICOM Instances Transferred" },
            { "NetworkEntryObject", "Network Entry" },
            { "OrderRecordObject", "Order Record" },
            { "PatientRecordObject", "Patient Record" },
            { "ProcedureRecordObject", "Procedure Record" },
            { "SecurityAlertObject", "Security Alert" },
            { "StudyDeletedObject", "DICOM Study Deleted" },
            { "UserAuthenticatedObject", "User Authentication" },
        };
    }
}

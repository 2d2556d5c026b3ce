using System.Collections.Generic;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// EventActionCode of each ATNA message type that ATNAMessageFactory builds and whose action
    /// is fixed (PS3.15 A.5.3). Types whose action varies (e.g. DICOM Instances Accessed) are absent; the message then takes the
    /// action from the IHE object's EventType.
    /// </summary>
    public static class ATNAEventActionCodeMap
    {
        public static readonly IReadOnlyDictionary<string, string> ATNAMsgToEventActionCodeMap = new Dictionary<string, string>
        {
            { "Application Activity", "E" },
            { "Begin Transferring DICOM Instances", "E" },
            { "DICOM Instances Transferred", "R" },
            { "DICOM Study Deleted", "D" },
            { "Export", "R" },
            { "Import", "C" },
            { "Query", "E" },
            { "Security Alert", "E" },
            { "User Authentication", "E" },
        };
    }
}

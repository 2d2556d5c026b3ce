/*
 * Declares the log-event categories used by the audit code as static instances. Each is
 * initialized with the shared OID, a distinct index and a label, and the private constructor keeps
 * the set fixed.
 */
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    sealed public class LogEvent : BaseLogEvent
    {
        /// <summary>
        /// The first Init argument for every event here. Only the second number differs, running
        /// from 0 to 6.
        /// </summary>
        private const int OID = 10710;
        private LogEvent() { } // to prevent instantiation by users.
        //Standard log events
        internal new static readonly BaseLogEvent unknown = new LogEvent().Init(OID, 0, "UNKNOWN");

        //AuditTrail
        internal static readonly BaseLogEvent auditTrail = new LogEvent().Init(OID, 1, "AUDITTRAIL");

        //Local Buffer log event
        internal static readonly BaseLogEvent localBuffer = new LogEvent().Init(OID, 2, "LOCAL_BUFFER");

        //Read Thread Log event
        internal static readonly BaseLogEvent readThread = new LogEvent().Init(OID, 3, "READ_THREAD");

        //Audit trail XML converter
        internal static readonly BaseLogEvent auditTrailXMLConverter = new LogEvent().Init(OID, 4, "AUDITTRAIL_XMLCONVERTER");

        //AuditDictionary
        internal static readonly BaseLogEvent auditDictionary = new LogEvent().Init(OID, 5, "AUDIT_DICTIONARY");
        internal static readonly BaseLogEvent auditRecordforATNA = new LogEvent().Init(OID, 6, "AUDITTRAIL_ATNA");
    }
}

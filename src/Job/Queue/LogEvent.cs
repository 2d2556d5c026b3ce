/*
 * Declares the job-queue logging event categories as shared static instances, all initialized with
 * the same OID group number plus a distinct index and name, for other code to check and log under.
 */
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{
    public sealed class LogEvent : BaseLogEvent
    {
        /// <summary>
        /// Shared group number; only the index and name tell the events apart.
        /// </summary>
        private const int OID = 71306;

        internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");
        internal static BaseLogEvent job = new LogEvent().Init(OID, 1, "job");
        internal static BaseLogEvent jobQueue = new LogEvent().Init(OID, 2, "jobQueue");
        internal static BaseLogEvent jobBulk = new LogEvent().Init(OID, 3, "jobBulk");
        internal static BaseLogEvent streamerUtil = new LogEvent().Init(OID, 4, "streamerUtil");
        internal static BaseLogEvent useXML = new LogEvent().Init(OID, 5, "useXML");


    }

}

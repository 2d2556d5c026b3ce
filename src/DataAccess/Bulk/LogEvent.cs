/*
 * Defines the fixed set of log events for bulk data handling as static instances of this class.
 * Each one is built in the static constructor by passing the shared OID, its own numeric code and
 * a name to the base Init method.
 */
#region Using Directives

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

#endregion

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary>
    /// LogEvent class.
    /// </summary>
    public sealed class LogEvent : BaseLogEvent
    {
        /// <summary>
        /// Shared by every event in this class, so only the second Init argument tells the events
        /// apart.
        /// </summary>
        private const int OID = 71313;

        internal static BaseLogEvent unknown;
        internal static BaseLogEvent bulkDataCluster;
        internal static BaseLogEvent bulkDataCopy;
        internal static BaseLogEvent bulkDataSharedMem;
        internal static BaseLogEvent bulkDataRandomDetails;
        internal static BaseLogEvent bulkDataRandomProblem;
        internal static BaseLogEvent bulkDataManagedMem;
        internal static BaseLogEvent bulkDataRandomOnStream;

        /// <summary>
        /// Runs once before any static member is first used, so every field is filled before a
        /// caller can read it.
        /// </summary>
        static LogEvent()
        {
            unknown = new LogEvent().Init(OID, 0x0, "unknown");
            bulkDataCluster = new LogEvent().Init(OID, 0x1, "bulkDataCluster");
            bulkDataCopy = new LogEvent().Init(OID, 0x2, "bulkDataCopy");
            bulkDataSharedMem = new LogEvent().Init(OID, 0x3, "bulkDataSharedMem");
            bulkDataRandomDetails = new LogEvent().Init(OID, 0x5, "bulkDataRandomDetails");
            bulkDataRandomProblem = new LogEvent().Init(OID, 0x6, "bulkDataRandomProblem");
            bulkDataManagedMem = new LogEvent().Init(OID, 0x7, "bulkDataManagedMem");
            bulkDataRandomOnStream = new LogEvent().Init(OID, 0x8, "bulkDataRandomOnStream");
        }
    }
}

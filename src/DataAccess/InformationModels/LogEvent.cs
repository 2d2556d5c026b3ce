/*
 * Defines the fixed set of log event identifiers for the data dictionary code. Each one pairs a
 * shared OID with its own ordinal and name. DictionaryUtil uses dataDictionaryFiles when a file is
 * missing and dataDictionary when a text stream fails to start.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

    public sealed class LogEvent : BaseLogEvent
    {
        private const int OID = 71302;		// Data dictionary log event OID

        // Data dictionary log events
        internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");
        /// <summary>
        /// Ordinals run from 0 to 11 with no repeats under the one OID. A new event therefore needs
        /// an ordinal that is not yet used to stay distinguishable.
        /// </summary>
        internal static BaseLogEvent dataDictionary = new LogEvent().Init(OID, 1, "dataDictionary");
        internal static BaseLogEvent dataDictionaryConsistency = new LogEvent().Init(OID, 2, "dataDictionaryConsistency");
        internal static BaseLogEvent dataDictionaryDebug = new LogEvent().Init(OID, 3, "dataDictionaryDebug");
        internal static BaseLogEvent dataDictionaryFiles = new LogEvent().Init(OID, 4, "dataDictionaryFiles");
        internal static BaseLogEvent dataDictionaryProperties = new LogEvent().Init(OID, 5, "dataDictionaryProperties");
        internal static BaseLogEvent sopTypeMapping = new LogEvent().Init(OID, 6, "sopTypeMapping");
        internal static BaseLogEvent sopTypeMappingDetails = new LogEvent().Init(OID, 7, "sopTypeMappingDetails");
        internal static BaseLogEvent dataDictionaryTiming = new LogEvent().Init(OID, 8, "dataDictionaryTiming");
        internal static BaseLogEvent dataDictionaryXmlReader = new LogEvent().Init(OID, 9, "dataDictionaryXmlReader");
        internal static BaseLogEvent dataDictionaryXmlReaderDetails = new LogEvent().Init(OID, 10, "dataDictionaryXmlReaderDetails");
        internal static BaseLogEvent dataDictionaryTimingDetails = new LogEvent().Init(OID, 11, "dataDictionaryTimingDetails");
        
    }
}

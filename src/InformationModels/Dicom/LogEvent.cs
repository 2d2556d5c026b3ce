/*
 * Defines the log events for this namespace. All seven share the identifier 10820 and differ by
 * index, from 0 to 6, and by name. The private constructor means these static fields are the only
 * instances. Callers check each event's isOn before building messages and pass the event to Log to
 * select the channel.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
    /// <summary>
    /// Log events.
    /// Last occupied: 6
    /// </summary>
    public sealed class LogEvent : BaseLogEvent
    {
        #region constants

        /// <summary>
        /// The identifier shared by every event here. Each event differs only by the index passed
        /// to Init.
        /// </summary>
        private const int oid = 10820;

        #endregion

        #region log events

        internal static readonly BaseLogEvent unknown = new LogEvent().Init(oid, 0, "unknown");

		internal static readonly BaseLogEvent dataDictionaryFiles = new LogEvent().Init(oid, 1, "dataDictionaryFiles");
        internal static readonly BaseLogEvent dicomDatadictionary = new LogEvent().Init(oid, 2, "dicomDataDictionary");

        internal static readonly BaseLogEvent dicomDataDictionaryConsistency = new LogEvent().Init(oid, 3, "dicomDataDictionaryConsistency");
        /// <summary>
        /// Covers the recognition code dump and messages for failed lookups.
        /// </summary>
        internal static readonly BaseLogEvent dicomDataDictionaryDetails = new LogEvent().Init(oid, 4, "dicomDataDictionaryDetails");
		internal static readonly BaseLogEvent dicomDataDictionaryProperties = new LogEvent().Init(oid, 5, "dicomDataDictionaryProperties");
        internal static readonly BaseLogEvent dicomDictionaryFactory = new LogEvent().Init(oid, 6, "dicomDictionaryFactory");
        #endregion

        #region constructors
        /// <summary>
        /// Private, so no events beyond the static fields above can be created.
        /// </summary>
        private LogEvent() { }
        #endregion
    }
}

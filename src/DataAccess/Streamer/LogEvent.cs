/*
 * Defines the streamer's log events, each a BaseLogEvent built through Init from the shared OID,
 * its own sequence number and a name. The parser logs through the parser event and reads its isOn
 * flag.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;


namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    public sealed class LogEvent : BaseLogEvent
    {
        ///<summary>
        ///OID for Zentevik.EvvaVex.Private.Base.DataAccess.Streamer.
        ///
        ///Short Description:
        ///	OID namespace for EvvaVex.Private.Base.DataAccess.Streamer
        ///</summary>
        private const int OID = 71304;

        /// <summary>
        /// Sequence numbers run 0 to 7 under one OID, so a new event would take the next unused
        /// number.
        /// </summary>
        internal static BaseLogEvent unknown= new LogEvent().Init(OID, 0, "unknown");

        internal static BaseLogEvent dataAttribute = new LogEvent().Init(OID, 1, "dataAttribute");

        internal static BaseLogEvent dataObject = new LogEvent().Init(OID, 2, "dataObject");

        internal static BaseLogEvent parser = new LogEvent().Init(OID, 3, "parser");

        internal static BaseLogEvent stream = new LogEvent().Init(OID, 4, "stream");

        internal static BaseLogEvent expandEnvVar = new LogEvent().Init(OID, 5, "expandEnvVar");

        internal static BaseLogEvent forceEPHITagsFilteringXOR1 = new LogEvent().Init(OID, 6, "forceEPHITagsFilteringXOR1");

        internal static BaseLogEvent forceEPHITagsFilteringXOR2 = new LogEvent().Init(OID, 7, "forceEPHITagsFilteringXOR2");
    }
}

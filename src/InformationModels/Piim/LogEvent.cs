/*
 * Declares the log event categories for PIIM code; each shares the object id 10810 and differs
 * only by sub-id and name.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Piim
{
	// PiimDictionary = 108.10
	public sealed class LogEvent : BaseLogEvent
	{
        const int OID = 10810;

        /// <summary>
        /// Private, so instances come only from inside this class, as in the fields below.
        /// </summary>
        LogEvent() { }
        
		internal static readonly BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");

        internal static readonly BaseLogEvent dorlelioDictionaryFactory = new LogEvent().Init(OID, 11, "dorlelioDictionaryFactory");

        internal static readonly BaseLogEvent repository = new LogEvent().Init(OID, 15, "repository");

	}
}

using Zentevik.EvvaVex.Public.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Job.Service
{
	/// <summary>
	/// Defines locally used LogEvents under main category Base
	/// </summary>
	public sealed class LogEvent : BaseLogEvent
	{
        /// <summary>
        /// Category id for job-service log events. Numbers 0 and 1 are used by the events below.
        /// </summary>
        private const int OID = 71308;

		/// <summary>
		/// LogEvent - unknown.
		/// </summary>
		internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");

		/// <summary>
		/// LogEvent - service.
		/// </summary>
		internal static BaseLogEvent service = new LogEvent().Init(OID, 1, "service");
	}
}

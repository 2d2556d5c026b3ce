using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Job.Scheduler
{
	/// <summary>
	/// Defines locally used LogEvents under main category Base
	/// </summary>
	public sealed class LogEvent : BaseLogEvent
	{
        /// <summary>
        /// Category id for scheduler log events. The second Init argument numbers events within it.
        /// </summary>
        private const int OID = 71307;

		/// <summary>
		/// LogEvent - unknown.
		/// </summary>
		internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");

		/// <summary>
		/// LogEvent - JobScheduler.
		/// </summary>
		internal static BaseLogEvent jobScheduler = new LogEvent().Init(OID, 1, "jobScheduler");
	}
}

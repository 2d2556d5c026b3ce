using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
	/// <summary>
    /// Logging event object designated for the messages issued by the
	/// InMemory service.
	/// </summary>
	public sealed class LogEvent : BaseLogEvent
	{
		/// <summary>
		/// Both events share one oid and differ only by their index, 0 or 1.
		/// </summary>
		private LogEvent() {}
        const int oid = 10270;
		internal static readonly BaseLogEvent Unknown    = new LogEvent().Init(oid, 0, "Unknown");
		internal static readonly BaseLogEvent Repository = new LogEvent().Init(oid, 1, "Repository");
	}
}

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.Performer
{
    /// <summary>    
    /// Logging event object designated for the messages issued by the
    /// Performer service.
    /// </summary>
    public sealed class LogEvent : BaseLogEvent
    {
        private LogEvent() { }
        /// <summary>
        /// Both events share this oid and differ only by their index.
        /// </summary>
        const int oid = 10260;
        internal static readonly BaseLogEvent unknown = new LogEvent().Init(oid, 0, "UNKNOWN");
        internal static readonly BaseLogEvent performer = new LogEvent().Init(oid, 1, "PERFORMER");
       
    }
}

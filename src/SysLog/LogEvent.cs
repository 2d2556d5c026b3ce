using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.SysLog
{
  ///
  /// LogEvent Class defines the LogEvents that are raised from the System Log repository and its child objects.
  /// 
  public sealed class LogEvent : BaseLogEvent
  {
    /// <summary>
    /// Shared by every syslog event in this module; the second Init argument tells the events
    /// apart.
    /// </summary>
    private const int OID = 0x29e0;

    private LogEvent()
    {
    }

    internal static readonly BaseLogEvent unknown = new LogEvent().Init(OID, 0, "UNKNOWN");

    internal static readonly BaseLogEvent syslogClient = new LogEvent().Init(OID, 1, "SYSLOG_CLIENT");
  }
}

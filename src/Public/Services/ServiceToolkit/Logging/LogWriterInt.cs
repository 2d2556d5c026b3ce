using System;
using Zentevik.EvvaVex.Public.Interfaces.Log;

namespace Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging
{
  /// <summary>
  /// The service log: events identified by originator and event id, written to standard error
  /// like the other warnings and errors.
  /// </summary>
  public class LogWriterInt
  {
    private static readonly LogWriterInt service = new LogWriterInt();

    private static readonly object writeLock = new object();

    private LogWriterInt()
    {
    }

    /// <summary>The log writer of this process (the service).</summary>
    public static LogWriterInt Service
    {
      get { return service; }
    }

    /// <summary>
    /// Writes a warning line: time, type, "originatorId.eventId", the message and, when given,
    /// the details.
    /// </summary>
    public void Warning(int originatorId, int eventId, EventType type, string message, string details)
    {
      string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + type.ToString().ToUpperInvariant()
        + " [" + originatorId + "." + eventId + "] " + message;
      if (!string.IsNullOrEmpty(details))
      {
        line += " " + details;
      }
      lock (writeLock)
      {
        Console.Error.WriteLine(line);
      }
    }
  }
}

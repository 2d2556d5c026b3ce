/*
 * Each public method picks a level label and sends the message either straight to Write or through
 * WriteIfOn, which drops it unless the event is on. Write formats one line with a local timestamp,
 * the level, the event and the message, then adds the exception's type and message on a second
 * line. All output goes through one shared lock.
 */
using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
  /// <summary>
  /// Writes log lines to standard error. Debug, info and statistics lines are written only when
  /// their event is on; "always" lines, warnings and errors are always written.
  /// </summary>
  public static class Log
  {
    /// <summary>The data-object verifier's log levels: nothing, per object, per attribute.</summary>
    public const int NONE = 0;
    public const int OBJECT = 2;
    public const int ATTRIBUTE = 3;

    /// <summary>
    /// Held around each write so that lines from concurrent threads come out whole, not
    /// interleaved.
    /// </summary>
    private static readonly object writeLock = new object();

    private static void Write(string level, BaseLogEvent logEvent, string message, Exception e)
    {
      // A null event concatenates as empty, giving "[]"; for example "2024-… INFO [3.7 Load]
      // started".
      string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " [" + logEvent + "] " + message;
      if (e != null)
      {
        // Only the type and message are added; LogStackTrace writes the full trace.
        line += Environment.NewLine + "  " + e.GetType().FullName + ": " + e.Message;
      }
      lock (writeLock)
      {
        Console.Error.WriteLine(line);
      }
    }

    private static void WriteIfOn(string level, BaseLogEvent logEvent, string message, Exception e)
    {
      // A null event counts as off, so nothing is written.
      if (logEvent != null && logEvent.isOn)
      {
        Write(level, logEvent, message, e);
      }
    }

    public static void LogDebug(BaseLogEvent logEvent, string message, Exception e = null)
    {
      WriteIfOn("DEBUG", logEvent, message, e);
    }

    public static void LogInfo(BaseLogEvent logEvent, string message, Exception e = null)
    {
      WriteIfOn("INFO", logEvent, message, e);
    }

    public static void LogStatistics(BaseLogEvent logEvent, string message)
    {
      WriteIfOn("STATISTICS", logEvent, message, null);
    }

    public static void LogInfoAlways(BaseLogEvent logEvent, string message, Exception e = null)
    {
      Write("INFO", logEvent, message, e);
    }

    public static void LogWarning(BaseLogEvent logEvent, string message, Exception e = null)
    {
      Write("WARNING", logEvent, message, e);
    }

    public static void LogFailed(BaseLogEvent logEvent, string message, Exception e = null)
    {
      Write("FAILED", logEvent, message, e);
    }

    public static void LogUserRecoverableError(BaseLogEvent logEvent, string message, Exception e = null)
    {
      Write("USER RECOVERABLE ERROR", logEvent, message, e);
    }

    public static void LogNonRecoverableError(BaseLogEvent logEvent, string message, Exception e = null)
    {
      Write("NON RECOVERABLE ERROR", logEvent, message, e);
    }

    public static void LogFatalError(BaseLogEvent logEvent, string message)
    {
      Write("FATAL ERROR", logEvent, message, null);
    }

    /// <summary>The exception's stack trace, written when the event is on.</summary>
    public static void LogStackTrace(BaseLogEvent logEvent, Exception e)
    {
      // The exception's ToString includes its stack trace and inner exceptions. It is called
      // before the on-check, so a null exception throws even when the event is off.
      WriteIfOn("STACKTRACE", logEvent, e.ToString(), null);
    }
  }
}

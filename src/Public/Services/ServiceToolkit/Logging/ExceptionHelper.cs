using System;
using System.Diagnostics;
using System.Text;

namespace Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging
{
  /// <summary>
  /// Stack traces as text for log messages, and a per-thread switch that code raises around a log
  /// call to ask for exception details to be logged in full.
  /// </summary>
  public static class ExceptionHelper
  {
    [ThreadStatic]
    private static bool forceExceptionLogging;

    /// <summary>True while the current thread asks for full exception logging.</summary>
    public static bool ForceExceptionLogging
    {
      get { return forceExceptionLogging; }
      set { forceExceptionLogging = value; }
    }

    /// <summary>The current thread's stack, without this method's own frame.</summary>
    public static string GetStackTraceFromCurrentThread()
    {
      return new StackTrace(1, true).ToString();
    }

    /// <summary>The message, a line break and the current thread's stack (without this method's frame).</summary>
    public static string GetStackTraceFromCurrentThread(string message)
    {
      return message + Environment.NewLine + new StackTrace(1, true).ToString();
    }

    /// <summary>
    /// Appends the exception's type, message and stack trace, then those of each inner
    /// exception, one line each, every line starting with prefix (null for none). A null
    /// exception appends nothing.
    /// </summary>
    public static void GetStackTraceFromException(ref StringBuilder builder, string prefix, Exception exception)
    {
      if (builder == null)
      {
        builder = new StringBuilder();
      }
      prefix = prefix ?? string.Empty;
      bool inner = false;
      for (Exception current = exception; current != null; current = current.InnerException)
      {
        builder.Append(prefix).Append(inner ? "Caused by: " : string.Empty)
          .Append(current.GetType().FullName).Append(": ").Append(current.Message).Append(Environment.NewLine);
        if (current.StackTrace != null)
        {
          foreach (string line in current.StackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
          {
            builder.Append(prefix).Append(line).Append(Environment.NewLine);
          }
        }
        inner = true;
      }
    }
  }
}

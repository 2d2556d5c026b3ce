using System;
using System.Text;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
  /// <summary>
  /// Short text forms of objects and exceptions for log messages.
  /// </summary>
  public static class LogFormat
  {
    /// <summary>The class name of the object (without namespace); "null" for null.</summary>
    public static string ClassName(object obj)
    {
      return obj == null ? "null" : obj.GetType().Name;
    }

    /// <summary>"Type: message", followed by " <- Type: message" for each inner exception.</summary>
    public static string Exception(Exception exception)
    {
      if (exception == null)
      {
        return "null";
      }
      StringBuilder text = new StringBuilder();
      for (Exception current = exception; current != null; current = current.InnerException)
      {
        if (current != exception)
        {
          text.Append(" <- ");
        }
        text.Append(current.GetType().Name).Append(": ").Append(current.Message);
      }
      return text.ToString();
    }
  }
}

using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities
{
  /// <summary>
  /// The process environment: reading, setting and expanding environment variables.
  /// </summary>
  public static class PlatformUtil
  {
    /// <summary>The variable's value, or null when it is not set.</summary>
    public static string GetEnvironmentString(string name)
    {
      return Environment.GetEnvironmentVariable(name);
    }

    /// <summary>Sets the variable for this process; a null or empty value removes it.</summary>
    public static void SetEnvironmentString(string name, string value)
    {
      Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>The text with each %NAME% of a set variable replaced by its value; names that
    /// are not set stay as they are.</summary>
    public static string ExpandEnvironmentString(string text)
    {
      return text == null ? null : Environment.ExpandEnvironmentVariables(text);
    }
  }
}

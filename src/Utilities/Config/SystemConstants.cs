using System;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// Process-wide constants and modes. The modes come from the settings section "SystemConstants"
  /// (keys "BackDoors", "TestMode", "VigilantMode", all off by default) and are read once.
  /// </summary>
  public static class SystemConstants
  {
    /// <summary>The platform's end-of-line string.</summary>
    public static readonly string eol = Environment.NewLine;

    /// <summary>The separator of directory names in a path ("/" on Linux).</summary>
    public static readonly string fileSeparator = System.IO.Path.DirectorySeparatorChar.ToString();

    /// <summary>Developer back doors (e.g. ignoring requests to filter patient data) are
    /// allowed.</summary>
    public static readonly bool BackDoors = Wall.RootGetBoolean("SystemConstants", "BackDoors", false);

    /// <summary>The process runs under test: extra checks and diagnostics.</summary>
    public static readonly bool TestMode = Wall.RootGetBoolean("SystemConstants", "TestMode", false);

    /// <summary>Extra consistency checks and their warnings are on.</summary>
    public static readonly bool VigilantMode = Wall.RootGetBoolean("SystemConstants", "VigilantMode", false);
  }
}

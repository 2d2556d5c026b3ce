using System;
using System.Diagnostics;
using System.Globalization;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Metrics
{
  /// <summary>
  /// The process's use of memory, threads and handles, for statistics log lines.
  /// </summary>
  public static class ResourceUsage
  {
    /// <summary>"working set N KB, managed heap M KB, T threads, H handles".</summary>
    public static string GetResourceUsage()
    {
      using (Process process = Process.GetCurrentProcess())
      {
        return string.Format(CultureInfo.InvariantCulture, "working set {0} KB, managed heap {1} KB, {2} threads, {3} handles",
          process.WorkingSet64 / 1024, GC.GetTotalMemory(false) / 1024, process.Threads.Count, process.HandleCount);
      }
    }
  }
}

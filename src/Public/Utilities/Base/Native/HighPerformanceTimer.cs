using System.Diagnostics;
using System.Globalization;

namespace Zentevik.EvvaVex.Public.Utilities.Base.Native
{
  /// <summary>
  /// Measures elapsed time with the high-resolution performance counter, for timing logs.
  /// </summary>
  public class HighPerformanceTimer
  {
    private readonly Stopwatch stopwatch = new Stopwatch();

    /// <summary>Starts timing from zero.</summary>
    public void Start()
    {
      stopwatch.Restart();
    }

    /// <summary>Stops timing; the elapsed time stays readable.</summary>
    public void Stop()
    {
      stopwatch.Stop();
    }

    /// <summary>The time between Start and Stop (or now, while running) in milliseconds, e.g.
    /// "12.345 ms".</summary>
    public string ElapsedMilliStr
    {
      get
      {
        double milliseconds = stopwatch.ElapsedTicks * 1000.0 / Stopwatch.Frequency;
        return milliseconds.ToString("0.000", CultureInfo.InvariantCulture) + " ms";
      }
    }
  }
}

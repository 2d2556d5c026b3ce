using System.Diagnostics;
using System.Globalization;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Metrics
{
  /// <summary>
  /// Times a run made of intervals (e.g. a performer's steps): the total time and the number
  /// and longest of the intervals.
  /// </summary>
  public class Timing
  {
    private readonly Stopwatch total = new Stopwatch();
    private readonly Stopwatch interval = new Stopwatch();
    private int intervals;
    private long longestInterval;

    /// <summary>Starts the timing afresh.</summary>
    public void Start()
    {
      intervals = 0;
      longestInterval = 0;
      total.Restart();
      interval.Restart();
    }

    /// <summary>Ends the current interval and starts the next.</summary>
    public void StopStart()
    {
      EndInterval();
      interval.Restart();
    }

    /// <summary>Ends the current interval and the timing.</summary>
    public void Stop()
    {
      EndInterval();
      total.Stop();
    }

    private void EndInterval()
    {
      if (interval.IsRunning)
      {
        interval.Stop();
        intervals++;
        if (interval.ElapsedMilliseconds > longestInterval)
        {
          longestInterval = interval.ElapsedMilliseconds;
        }
      }
    }

    /// <summary>"total N ms, I intervals, longest L ms".</summary>
    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "total {0} ms, {1} intervals, longest {2} ms",
        total.ElapsedMilliseconds, intervals, longestInterval);
    }
  }
}

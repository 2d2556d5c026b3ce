using System;
using System.Globalization;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
  /// <summary>
  /// A point in time with millisecond precision, or "unset". Its text form is the DICOM DT form
  /// in local time, "yyyyMMddHHmmss.fff"; an unset time has a null text form and the value -1.
  /// </summary>
  public class DateTimeUtil
  {
    private const string Format = "yyyyMMddHHmmss.fff";

    private static readonly string[] ParseFormats =
    {
      "yyyyMMddHHmmss.FFFFFF", "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd"
    };

    // Milliseconds since 1970-01-01 UTC; -1 when unset.
    private long time;

    /// <summary>The time that many milliseconds after 1970-01-01 UTC (-1: unset).</summary>
    public DateTimeUtil(long milliSeconds)
    {
      time = milliSeconds;
    }

    /// <summary>
    /// The time a DICOM DT string gives (local time; fractions of a second, minutes and seconds
    /// may be left out); null or an empty string gives an unset time.
    /// </summary>
    /// <exception cref="FailException">the string is no DT value</exception>
    public DateTimeUtil(string dateTime)
    {
      if (string.IsNullOrEmpty(dateTime))
      {
        time = -1;
        return;
      }
      DateTime parsed;
      if (!DateTime.TryParseExact(dateTime.Trim(), ParseFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed))
      {
        throw new FailException("Not a date and time (yyyyMMddHHmmss.fff): " + dateTime);
      }
      time = new DateTimeOffset(parsed).ToUnixTimeMilliseconds();
    }

    /// <summary>The current time in milliseconds since 1970-01-01 UTC.</summary>
    public static long NowInMilliSeconds()
    {
      return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>The milliseconds from the second time to the first.</summary>
    public static long GetTimeDiff(long time1, long time2)
    {
      return time1 - time2;
    }

    /// <summary>Milliseconds since 1970-01-01 UTC, or -1 when unset.</summary>
    public long LongValue()
    {
      return time;
    }

    /// <summary>Milliseconds since 1970-01-01 UTC, or -1 when unset.</summary>
    public long Time
    {
      get { return time; }
    }

    /// <summary>Moves this time on by the seconds (an unset time stays unset) and returns it.</summary>
    public DateTimeUtil AddSeconds(int seconds)
    {
      if (time >= 0)
      {
        time += seconds * 1000L;
      }
      return this;
    }

    /// <summary>"yyyyMMddHHmmss.fff" in local time, or null when unset.</summary>
    public override string ToString()
    {
      if (time < 0)
      {
        return null;
      }
      return DateTimeOffset.FromUnixTimeMilliseconds(time).LocalDateTime.ToString(Format, CultureInfo.InvariantCulture);
    }
  }
}

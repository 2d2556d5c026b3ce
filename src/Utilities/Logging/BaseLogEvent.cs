using System;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
  /// <summary>
  /// A log event: an originator id (one per module), an event id within it and a name. An event is
  /// off unless the settings switch it on, in section "Logging" under "originatorId.name" or "All".
  /// </summary>
  public class BaseLogEvent
  {
    /// <summary>True when the event is switched on in the settings.</summary>
    public bool isOn;

    public bool IsOn
    {
      get { return isOn; }
    }

    public int OriginatorId { get; private set; }

    public int EventId { get; private set; }

    public string Name { get; private set; }

    public BaseLogEvent Init(int originatorId, int eventId, string name)
    {
      OriginatorId = originatorId;
      EventId = eventId;
      Name = name;
      isOn = Wall.RootGetBoolean("Logging", originatorId + "." + name, Wall.RootGetBoolean("Logging", "All", false));
      return this;
    }

    public void LogDebug(string message)
    {
      Log.LogDebug(this, message);
    }

    public void LogInfo(string message)
    {
      Log.LogInfo(this, message);
    }

    public void LogInfoAlways(string message)
    {
      Log.LogInfoAlways(this, message);
    }

    public void LogWarning(string message, Exception e = null)
    {
      Log.LogWarning(this, message, e);
    }

    public void LogFailed(string message, Exception e = null)
    {
      Log.LogFailed(this, message, e);
    }

    public void LogNonRecoverableError(string message, Exception e)
    {
      Log.LogNonRecoverableError(this, message, e);
    }

    public override string ToString()
    {
      return OriginatorId + "." + EventId + " " + Name;
    }
  }
}

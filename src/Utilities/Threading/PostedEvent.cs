using System;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
  /// <summary>
  /// One event waiting in the PostedEventQueue: the handler list as it was when the event was
  /// posted, the arguments, and how to drop a target from the source.
  /// </summary>
  public class PostedEvent
  {
    private readonly Delegate handler;
    private readonly object[] args;
    private readonly RemoveTargetDelegate removeTarget;

    /// <summary>An event for the handler (a multicast delegate) with these arguments.</summary>
    public PostedEvent(Delegate handler, object[] args, RemoveTargetDelegate removeTarget)
    {
      this.handler = handler;
      this.args = args;
      this.removeTarget = removeTarget;
    }

    /// <summary>
    /// Calls each target in turn. A target that throws is logged and dropped from the source
    /// through the remove delegate, so it fails no further events; the other targets still get
    /// the event.
    /// </summary>
    internal void Deliver(object queue)
    {
      if (handler == null)
      {
        return;
      }
      foreach (Delegate target in handler.GetInvocationList())
      {
        try
        {
          target.DynamicInvoke(args);
        }
        catch (Exception e)
        {
          Exception cause = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
          Log.LogWarning(null, "Event target " + target.Method.DeclaringType + "." + target.Method.Name
            + " failed and is removed", cause);
          if (removeTarget != null)
          {
            removeTarget(queue, target);
          }
        }
      }
    }
  }
}

using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
  /// <summary>
  /// Drops one target from the event source's handler list; the posted event queue calls it for
  /// a target that could not be delivered to.
  /// </summary>
  public delegate void RemoveTargetDelegate(object sender, Delegate target);
}

using System.Collections.Generic;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
  /// <summary>
  /// Delivers posted events on one dispatcher thread, in the order they were posted, so event
  /// sources never call their listeners while holding their own locks.
  /// </summary>
  public class PostedEventQueue
  {
    private static readonly PostedEventQueue eventQueue = new PostedEventQueue();

    private readonly Queue<PostedEvent> events = new Queue<PostedEvent>();

    private PostedEventQueue()
    {
      Thread thread = ThreadUtil.CreateThread(Run);
      thread.Name = "PostedEventQueue";
      ThreadUtil.StartThread(thread);
    }

    /// <summary>The process's one event queue.</summary>
    public static PostedEventQueue EventQueue
    {
      get { return eventQueue; }
    }

    /// <summary>Queues the event for delivery and returns at once.</summary>
    public void PostEvent(PostedEvent postedEvent)
    {
      lock (events)
      {
        events.Enqueue(postedEvent);
        Monitor.Pulse(events);
      }
    }

    private void Run()
    {
      while (true)
      {
        PostedEvent next;
        lock (events)
        {
          while (events.Count == 0)
          {
            Monitor.Wait(events);
          }
          next = events.Dequeue();
        }
        next.Deliver(this);
      }
    }
  }
}

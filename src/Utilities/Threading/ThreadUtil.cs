using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
  /// <summary>
  /// Creates and starts the library's threads: background threads, so they do not keep a
  /// process alive.
  /// </summary>
  public static class ThreadUtil
  {
    public static Thread CreateThread(ThreadStart start)
    {
      return new Thread(start) { IsBackground = true };
    }

    public static void StartThread(Thread thread)
    {
      thread.Start();
    }

    public static void StartInThreadPool(WaitCallback callback, object state)
    {
      ThreadPool.QueueUserWorkItem(callback, state);
    }
  }
}

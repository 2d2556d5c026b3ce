using System;
using System.Collections.Generic;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
    /// <summary>
    /// A dedicated background thread that runs queued delegate calls one after another, in the
    /// order they were queued, so callers are not held up by slow handlers.
    /// </summary>
    public class InvokeOnThread
    {
        private readonly Queue<KeyValuePair<Delegate, object[]>> queue = new Queue<KeyValuePair<Delegate, object[]>>();
        private readonly string name;
        private Thread thread;

        public InvokeOnThread(string name)
        {
            this.name = name;
        }

        /// <summary>Queues a call of handler with the arguments; a null handler is ignored.</summary>
        public void BeginInvoke(Delegate handler, params object[] arguments)
        {
            if (handler == null)
            {
                return;
            }
            lock (queue)
            {
                queue.Enqueue(new KeyValuePair<Delegate, object[]>(handler, arguments));
                if (thread == null)
                {
                    thread = new Thread(Run);
                    thread.Name = name;
                    thread.IsBackground = true;
                    thread.Start();
                }
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<Delegate, object[]> call;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }
                    call = queue.Dequeue();
                }
                // Each handler of a multicast delegate runs on its own, so one failing handler
                // does not keep the others from being called.
                foreach (Delegate single in call.Key.GetInvocationList())
                {
                    try
                    {
                        single.DynamicInvoke(call.Value);
                    }
                    catch (Exception e)
                    {
                        Log.LogUserRecoverableError(null, "Handler on thread '" + name + "' failed", e.InnerException ?? e);
                    }
                }
            }
        }
    }
}

/*
 * Runs a performer's abort on its own background thread, so the code that constructs it does not
 * wait for ExecuteAbort to finish.
 */
using System;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;

namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
	/// <summary>
	/// Summary description for AbortThread.
	/// </summary>
	public class AbortThread
	{
		private Performer performer;

		/// <summary>
		/// The thread starts at once; IsBackground lets the process end even while the abort is
		/// still running.
		/// </summary>
		public AbortThread(Performer thePerformer)
		{
			performer = thePerformer;
			Thread thread = ThreadUtil.CreateThread(new ThreadStart(Run));
			thread.Name = "AbortThread" + performer.ID;
			thread.IsBackground = true;
			ThreadUtil.StartThread(thread);
		}

		public void Run()
		{
			if (LogEvent.performer.isOn)
				Log.LogDebug(LogEvent.performer, "before executeAbort(" + performer + ")");
			// Status is checked once, when the thread runs; a performer that is not RUNNING by
			// then is left alone.
			if (performer.Status == PerformerStatus.RUNNING)
			{
				try
				{
					performer.ExecuteAbort();
				}
				catch (Exception ex)
				{
					if (LogEvent.performer.isOn)
						Log.LogDebug(LogEvent.performer, "exception in executeAbort(" + performer + ")", ex);
				}
			}
			if (LogEvent.performer.isOn)
				Log.LogDebug(LogEvent.performer, "after executeAbort(" + performer + ")");
		}
	}
}

/*
 * Builds short text forms of jobs and job queues.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Zentevik.EvvaVex.Private.Base.Job
{
	/// <summary>
	/// Summary description for JHSToString.
	/// </summary>
	public class JHSToString
	{
    /// <summary>
    /// For queue q, type T and id 7, the result is q-&gt;T :: 7.
    /// </summary>
    public static string ComposeJobToString(IJob theJob)
    {
      System.Text.StringBuilder output = new System.Text.StringBuilder();
      output.Append(theJob.Queue);
      output.Append("->");
      output.Append(theJob.Type + " :: ");
      output.Append(theJob.ID);
      return output.ToString();
    }

    public static string ComposeJobQueueToString(IJobQueue theJobQueue)
    {
        return theJobQueue.ID;
    }
	}
}

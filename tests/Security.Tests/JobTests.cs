/*
 * Exercises the job subsystem end to end: a JobQueue holds submitted jobs by status, saves them to
 * a directory and reloads them, and a JobScheduler attached to it picks the eligible job and runs
 * the matching performer until the job ends as Completed, Failed or Cancelled. The three
 * performers are picked by the job type string given to SubmitJob, and each test reads its mode
 * from the one string that Params stores. Gate and ProcedureType are static, so every job in the
 * process shares them. Most tests submit jobs and then poll with WaitFor, because the scheduler
 * changes job status on its own threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Job.Scheduler;
using Zentevik.EvvaVex.Private.Base.Job.Service;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Zentevik.EvvaVex.Tests
{
  // The caller's performers, found by PerformerFactory as "<job type>Performer".
  // The in parameter string 0x00091001 says how many steps to run, "fail" or "block".
  public class JobStepsPerformer : Performer
  {
    /// <summary>
    /// Starts unset, so a "block" step waits until a test calls Set or 20 seconds pass. Nothing
    /// here resets it, so once it is set, every later "block" job passes straight through.
    /// </summary>
    public static readonly ManualResetEventSlim Gate = new ManualResetEventSlim(false);
    /// <summary>
    /// Written by each InitializeSteps, so it holds the value seen by the last performer that was
    /// initialized, and a test can check the configuration it received.
    /// </summary>
    public static string ProcedureType;

    protected override void InitializeSteps()
    {
      ProcedureType = DAIUtil.GetStringValue(configData, DictionaryLookup.ProcedureType);
      string mode = InParameters == null ? null : InParameters.GetString(JobTests.ModeTag)[0];
      // "fail" and "block" each run one step; any other mode must be a number, so "3" gives a
      // completion of 3 and "200" gives 200 steps of at least 20 ms each, about four seconds,
      // which leaves time to stop the job midway.
      SetCompletion(mode == "fail" || mode == "block" ? 1 : int.Parse(mode));
    }

    protected override void ExecuteStep()
    {
      // Each call is one step; the completion test expects Progress to equal the number given in
      // the mode.
      string mode = InParameters.GetString(JobTests.ModeTag)[0];
      if (mode == "fail")
      {
        // The exception leaves the performer, and the tests expect the job to end as Failed.
        throw new InvalidOperationException("step failed");
      }
      if (mode == "block")
      {
        // Holds the job in Running so the recovery test can reload the queue while the job still
        // runs; the timeout lets the step finish even if Gate is never set.
        Gate.Wait(TimeSpan.FromSeconds(20));
      }
      // Makes each step take time, so tests can see Progress above 0 while the job is still
      // running and can cancel or preempt it.
      Thread.Sleep(20);
    }
  }

  /// <summary>
  /// Fails in Init, before any step runs; the test expects the scheduler to mark the job Failed and
  /// not Completed.
  /// </summary>
  public class JobBadInitPerformer : Performer
  {
    public override void Init(IDataObject configurationData)
    {
      throw new InvalidOperationException("bad configuration");
    }

    protected override void ExecuteStep()
    {
    }
  }

  public class JobAskPerformer : InteractivePerformer
  {
    /// <summary>
    /// Holds interactive input keyed by the first string at ModeTag of the control object. It is
    /// locked because the test thread writes it while the scheduler may be running the performer.
    /// </summary>
    private readonly Dictionary<string, IDataObject> data = new Dictionary<string, IDataObject>();

    public override void SetData(IDataObject controlData, IDataObject val)
    {
      lock (data)
      {
        data[controlData.GetString(JobTests.ModeTag)[0]] = val;
      }
    }

    public override IDataObject GetData(IDataObject controlData)
    {
      lock (data)
      {
        // A key that was never set makes the indexer throw KeyNotFoundException.
        return data[controlData.GetString(JobTests.ModeTag)[0]];
      }
    }

    protected override void ExecuteStep()
    {
    }
  }

  public class JobTests
  {
    /// <summary>
    /// The tag under which Params stores its single mode string and the performers read it back.
    /// </summary>
    public const uint ModeTag = 0x00091001;
    /// <summary>
    /// Job type for JobStepsPerformer; Ask is the type for JobAskPerformer.
    /// </summary>
    private const string Steps = "Zentevik.EvvaVex.Tests.JobSteps";
    private const string Ask = "Zentevik.EvvaVex.Tests.JobAsk";

    internal static IDataObject Params(string mode)
    {
      // Each call makes a new data object from the "DEFAULT" broker, so jobs never share parameter
      // objects.
      IDataObject p = (IDataObject)Broker.GetBroker("DEFAULT").CreateInstance("IDataObject");
      p.Init("JobParams");
      p.SetString(ModeTag, 15, -1, new[] { mode });
      return p;
    }

    private static string TempDir()
    {
      // The "N" format gives 32 hex digits with no hyphens. A new directory for each test keeps
      // one queue from reloading jobs that another test saved.
      string dir = Path.Combine(Path.GetTempPath(), "jobtests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    private static void WaitFor(Func<bool> condition, string what)
    {
      // Polls every 20 ms for up to 15 seconds; when time runs out, Assert.True fails with the
      // given text and ends the test.
      DateTime end = DateTime.Now.AddSeconds(15);
      while (!condition())
      {
        Assert.True(DateTime.Now < end, "timed out waiting for " + what);
        Thread.Sleep(20);
      }
    }

    /// <summary>
    /// The scheduler is initialized with its concurrency and retry limits before the queue is
    /// attached. After this call it starts taking the queue's jobs by itself; the tests only wait.
    /// </summary>
    private static JobScheduler Scheduler(JobQueue queue, int maxConcurrency, int maxRetry)
    {
      JobScheduler scheduler = new JobScheduler();
      scheduler.Init(maxConcurrency, maxRetry);
      scheduler.AddQueue(queue);
      return scheduler;
    }

    [Fact]
    public void QueueKeepsJobsByStatusAndRestoresThem()
    {
      string dir = TempDir();
      JobQueue queue = new JobQueue();
      queue.Init("Print jobs", 5, 5, 5, dir, true);
      // One hour ahead, so the "timed" job is not eligible yet despite its priority of 90;
      // EligibleJob is then "now" at priority 10 rather than "low" at 5.
      string later = DateTime.Now.AddHours(1).ToString("yyyyMMddHHmmss");
      IJob now = queue.SubmitJob("now", Steps, Params("1"), 10, "me", null, null, 60);
      IJob low = queue.SubmitJob("low", Steps, Params("1"), 5, "me", null, null, 60);
      IJob timed = queue.SubmitJob("timed", Steps, Params("1"), 90, "me", later, null, 60);

      Assert.Equal(3, queue.GetJobs(null, new[] { JobStatus.Submitted }).Count);
      Assert.Same(now, queue.EligibleJob);
      Assert.Equal("1", now.InParameters.GetString(ModeTag)[0]);
      // The stored start time only has to begin with the given digits.
      Assert.StartsWith(later, timed.EarliestStartTime);
      // A job that is still Submitted cannot be deleted. Stop moves it to Cancelled, and once
      // reloaded it can be deleted.
      Assert.Throws<JobException>(() => queue.DeleteJob(low));
      ((IJobUpdate)low).Stop();
      Assert.Single(queue.GetJobs(new[] { Steps }, new[] { JobStatus.Cancelled }));

      JobQueue restored = new JobQueue();
      // Same name and directory, so Init reloads all three saved jobs, the cancelled one included,
      // with their IDs, priorities and in parameters.
      restored.Init("Print jobs", 5, 5, 5, dir, true);
      Assert.Equal(3, restored.AllJobs.Count);
      IJob again = (IJob)restored.GetJobs(null, new[] { JobStatus.Cancelled })[0];
      Assert.Equal(low.ID, again.ID);
      Assert.Equal(5, again.Priority);
      Assert.Equal(now.ID, restored.EligibleJob.ID);
      Assert.Equal("1", restored.EligibleJob.InParameters.GetString(ModeTag)[0]);

      restored.DeleteJob(again);
      Assert.Equal(2, restored.AllJobs.Count);
      // Deleting a job also removes every file in the directory whose name contains its ID.
      Assert.Empty(Directory.GetFiles(dir, "*" + low.ID + "*"));
      Assert.Throws<FailException>(() => new JobQueue().Init("bad", -1, 5, 5, null, true));
    }

    [Fact]
    public void ZeroRetentionDropsFinishedJobAtOnce()
    {
      string dir = TempDir();
      JobQueue queue = new JobQueue();
      // With 0 as the second number, stopping a job removes it from AllJobs and removes its files
      // at once.
      queue.Init("zero", 5, 0, 5, dir, true);
      IJob job = queue.SubmitJob("z", Steps, Params("1"), 50, "me", null, null, 60);
      ((IJobUpdate)job).Stop();
      Assert.Empty(queue.AllJobs);
      Assert.Empty(Directory.GetFiles(dir, "*" + job.ID + "*"));
    }

    [Fact]
    public void SchedulerRunsJobToCompletedWithEvents()
    {
      JobQueue queue = new JobQueue();
      queue.Init("run", 5, 5, 5, null, true);
      List<int> progress = new List<int>();
      List<JobStatus> states = new List<JobStatus>();
      JobScheduler scheduler = Scheduler(queue, 2, 1);
      // Disabled before submitting, so both handlers are attached before the scheduler can start
      // the job and no early event is missed; EnabledMode releases it.
      queue.DisabledMode();
      IJob job = queue.SubmitJob("three", Steps, Params("3"), 50, "me", null, null, 60);
      ((IJobEvents)job).JobChanged += (j, s, p, c) => { lock (progress) progress.Add(p); };
      ((IJobStateEvents)job).JobStateChanged += (j, s, h) => { lock (states) states.Add(s); };
      queue.EnabledMode();

      WaitFor(() => job.Status == JobStatus.Completed, "completion");
      // Waited for on its own, because the status can change before the state event reaches the
      // handler.
      WaitFor(() => states.Contains(JobStatus.Completed), "state event");
      Assert.Equal(3, job.Progress);
      Assert.Equal(3, job.Completion);
      Assert.Equal(Steps, JobStepsPerformer.ProcedureType);
      Assert.Contains(JobStatus.Running, states);
      // The handler adds on the scheduler's thread, so the list is read under the same lock.
      lock (progress) Assert.Contains(3, progress);
      // A performer is removed from the scheduler once its job is done.
      Assert.Equal(0, scheduler.Performers.Count);
      scheduler.Shutdown();
      // A negative concurrency is rejected.
      Assert.Throws<FailException>(() => new JobScheduler().Init(-5, 1));
    }

    [Fact]
    public void FailedPerformerFailsJobAndRecoveredJobIsRetried()
    {
      JobQueue queue = new JobQueue();
      queue.Init("fail", 5, 5, 5, null, true);
      Scheduler(queue, 1, 1);
      IJob failing = queue.SubmitJob("f", Steps, Params("fail"), 50, "me", null, null, 60);
      WaitFor(() => failing.Status == JobStatus.Failed, "failure");
      // The failed job's out parameters hold 1 under this tag.
      Assert.Equal(1, DAIUtil.GetInt32Value(failing.OutParameters, 0x30012015));
      IJob badInit = queue.SubmitJob("i", "Zentevik.EvvaVex.Tests.JobBadInit", Params("1"), 50, "me", null, null, 60);
      // Waits for either end state, so a wrong Completed fails at the assertion rather than as a
      // timeout.
      WaitFor(() => badInit.Status == JobStatus.Failed || badInit.Status == JobStatus.Completed, "bad init");
      Assert.Equal(JobStatus.Failed, badInit.Status);

      // A job saved while Running comes back without a performer: retried while RetryCount is
      // below the scheduler's retry count, failed after.
      string dir = TempDir();
      JobQueue first = new JobQueue();
      first.Init("recover", 5, 5, 5, dir, true);
      JobScheduler firstScheduler = Scheduler(first, 1, 1);
      // The "block" job stays Running on Gate, and its Running status is saved in the directory.
      IJob blocked = first.SubmitJob("b", Steps, Params("block"), 50, "me", null, null, 60);
      WaitFor(() => blocked.Status == JobStatus.Running, "running");

      JobQueue second = new JobQueue();
      // Reloading from the same directory gives a job that is Running but has no performer in this
      // queue.
      second.Init("recover", 5, 5, 5, dir, true);
      // Releases both the original blocked step and the step the retried job will run.
      JobStepsPerformer.Gate.Set();
      IJob retried = (IJob)second.AllJobs[0];
      Assert.Equal(JobStatus.Running, retried.Status);
      // With a retry count of 1, the recovered job is run again: RetryCount goes from 0 to 1 and
      // the job completes.
      Scheduler(second, 1, 1);
      WaitFor(() => retried.Status == JobStatus.Completed, "retried job");
      Assert.Equal(1, retried.RetryCount);

      JobQueue third = new JobQueue();
      third.Init("recover2", 5, 5, 5, null, true);
      IJob stale = third.SubmitJob("s", Steps, Params("1"), 50, "me", null, null, 60);
      ((IJobUpdate)stale).Start();
      Scheduler(third, 1, 0);
      WaitFor(() => stale.Status == JobStatus.Failed, "failed recovered job");
      // The first queue's blocked run also finishes now that Gate is set, and only then is its
      // scheduler shut down.
      WaitFor(() => blocked.Status == JobStatus.Completed, "first run");
      firstScheduler.Shutdown();
    }

    [Fact]
    public void CancelAndAbortStopRunningJobs()
    {
      JobQueue queue = new JobQueue();
      queue.Init("cancel", 5, 5, 5, null, true);
      JobScheduler scheduler = Scheduler(queue, 2, 1);
      IJob cancelled = queue.SubmitJob("c", Steps, Params("200"), 50, "me", null, null, 60);
      IJob aborted = queue.SubmitJob("a", Steps, Params("200"), 50, "me", null, null, 60);
      // A concurrency of 2 lets both 200-step jobs run at once.
      WaitFor(() => cancelled.Progress > 0 && aborted.Progress > 0, "running");
      cancelled.CancelRequest();
      aborted.AbortRequest();
      // Both a cancel request and an abort request end as Cancelled.
      WaitFor(() => cancelled.Status == JobStatus.Cancelled && aborted.Status == JobStatus.Cancelled, "stop");
      // Stopped before all 200 steps ran.
      Assert.True(cancelled.Progress < 200);
      Assert.Equal(0, scheduler.Performers.Count);
    }

    [Fact]
    public void HigherPriorityJobPreemptsRunningJob()
    {
      JobQueue queue = new JobQueue();
      queue.Init("preempt", 5, 5, 5, null, true);
      // One slot only, so the high job can run only by suspending the low one.
      Scheduler(queue, 1, 1);
      List<string> order = new List<string>();
      List<JobStatus> lowStates = new List<JobStatus>();
      IJob low = queue.SubmitJob("low", Steps, Params("30"), 10, "me", null, null, 60);
      ((IJobStateEvents)low).JobStateChanged += (j, s, h) => { lock (lowStates) lowStates.Add(s); if (s == JobStatus.Completed) lock (order) order.Add("low"); };
      WaitFor(() => low.Progress > 0, "low running");
      // Submitted while low runs its 30 steps. At priority 90 against 10, it makes low go Hanging,
      // finishes first, and then low resumes and completes.
      IJob high = queue.SubmitJob("high", Steps, Params("2"), 90, "me", null, null, 60);
      ((IJobStateEvents)high).JobStateChanged += (j, s, h) => { if (s == JobStatus.Completed) lock (order) order.Add("high"); };

      WaitFor(() => low.Status == JobStatus.Completed && high.Status == JobStatus.Completed, "both");
      WaitFor(() => order.Count == 2, "events");
      Assert.Equal(new[] { "high", "low" }, order);
      lock (lowStates) Assert.Contains(JobStatus.Hanging, lowStates);
    }

    [Fact]
    public void InteractiveJobContinuesAfterInput()
    {
      JobQueue queue = new JobQueue();
      queue.Init("ask", 5, 5, 5, null, true);
      Scheduler(queue, 1, 1);
      InteractiveJob job = (InteractiveJob)queue.SubmitJob("ask", Ask, Params("1"), 50, "me", null, null, 60);
      // Set by the scheduler while the interactive performer waits; the job stays Running during
      // this time.
      WaitFor(() => job.IsWaitingForInput, "waiting for input");

      // Goes through the job to JobAskPerformer, keyed by "name", so GetData returns the same
      // object.
      job.SetData(Params("name"), Params("Smith"));
      Assert.Equal("Smith", job.GetData(Params("name")).GetString(ModeTag)[0]);
      Assert.Equal(JobStatus.Running, job.Status);
      // Lets the job go on and complete; after that, SetData throws FailException.
      job.SetInteractiveDone();
      WaitFor(() => job.Status == JobStatus.Completed, "completion");
      Assert.Throws<FailException>(() => job.SetData(Params("x"), Params("y")));
    }

    [Fact]
    public void ServiceStatusFiresChangedEvent()
    {
      Service service = new Service();
      List<int> seen = new List<int>();
      // The handler runs for every assignment, even one that repeats the current value, so setting
      // 7 twice gives two events.
      service.ServiceStatusChanged += (s, status) => seen.Add(status);
      service.Status = 7;
      service.Status = 7;
      Assert.Equal(new[] { 7, 7 }, seen);
      Assert.Equal(7, service.Status);
    }
  }
}

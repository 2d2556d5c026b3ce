/*
 * Keeps a named queue of jobs, sorting each job by its status into separate lists (submitted but
 * not yet due, eligible, running, disabled-submitted, completed, failed, cancelled) plus a delete
 * schedule ordered by delete time. Init starts a background thread that runs Run, which calls
 * NextActiveBehaviour to purge finished jobs whose delete time has passed and to promote submitted
 * jobs whose earliest start has arrived, then waits on the queue's monitor until the next due
 * time; WakeThread pulses that monitor when an earlier entry appears. AddJob and RemoveJob move
 * jobs between the lists by status, and listeners hear of additions, removals, status changes and
 * a new head eligible job through events posted to PostedEventQueue. When a persistency directory
 * is set, a numbered queue file lists the job IDs and each job has its own numbered file; the
 * previous queue file is kept as a fallback for Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.DataAccess;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Metrics;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

// Namespace declaration =============================================

namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{
  public class JobQueue : MarshalByRefObject, IJobQueue, IJobQueueAutoDisable, IJobQueueSchedule, IDataObjectFactory, IDataAttributeFactory, IDataAttributeValueFactory, IGetDataDictionary, IJobQueueEvents, IJobQueueEligibleJobEvents, IGetJobQueueExtendedProperties, IShutdown
  {
    #region Private fields
    /// <summary>
    /// Set by the constructor to "JobQueue@" plus the hex hash code, then replaced in Init by the
    /// filtered name plus "@" and the same hash.
    /// </summary>
    private string id;
    private string name = "Unknown";
    /// <summary>
    /// Name after Filter has replaced unsafe characters; it is the prefix of every persistency file
    /// name.
    /// </summary>
    private string filteredName = "Unknown";
    private bool disabled;
    /// <summary>
    /// Persisted by WriteJobQueue and restored by ReadJobQueue; its setter also posts status and
    /// eligible-job events.
    /// </summary>
    private DisablingMode disablingMode = DisablingMode.DisableSubmittedJobs;
    /// <summary>
    /// Retention caps for finished jobs; when a list already holds this many, its oldest job is
    /// removed permanently before a new one is added, and zero removes each new job at once.
    /// </summary>
    private int maxNrCompletedJobs = 5;
    private int maxNrFailedJobs = 5;
    private int maxNrCancelledJobs = 5;
    /// <summary>
    /// When true, AddFailedJob switches the whole queue to disabled mode each time a job fails;
    /// Init reads it from the AutoDisableFailedJobs setting.
    /// </summary>
    private bool autoDisableFailedJobs = false;
    /// <summary>
    /// Created only in Init when persistence is on; it stays null otherwise, so every use of it is
    /// guarded by a persistencyDir check.
    /// </summary>
    private ArrayList allJobIDs;
    /// <summary>
    /// Index-aligned with allJobs and allJobIDs while persisting: entry i holds the sequence number
    /// of the newest file for job i, used to name the next job file and to delete the old one.
    /// </summary>
    private ArrayList allJobSeqnos = new ArrayList();
    /// <summary>
    /// Every job the queue owns, whatever its status; the per-status lists below each hold a subset
    /// of it.
    /// </summary>
    private ArrayList allJobs = new ArrayList();
    /// <summary>
    /// Submitted jobs whose earliest start is still in the future, ordered by AddSubmittedJob so
    /// NextActiveBehaviour can stop at the first one not yet due.
    /// </summary>
    private ArrayList submittedJobs = new ArrayList();
    /// <summary>
    /// Jobs ready to run; the entry at index 0 is what EligibleJob returns.
    /// </summary>
    private ArrayList eligibleJobs = new ArrayList();
    private ArrayList runningJobs = new ArrayList();
    /// <summary>
    /// Submitted jobs that were cancelled, aborted or disabled when added; they never enter the
    /// eligible list from here.
    /// </summary>
    private ArrayList disabledSubmittedJobs = new ArrayList();
    private ArrayList completedJobs = new ArrayList();
    private ArrayList cancelledJobs = new ArrayList();
    private ArrayList failedJobs = new ArrayList();
    /// <summary>
    /// Finished jobs ordered by ascending delete time; NextActiveBehaviour removes those whose time
    /// has passed from the front.
    /// </summary>
    private ArrayList jobsToDelete = new ArrayList();
#pragma warning disable 0420
    /// <summary>
    /// Run keeps looping only while its own thread is the one stored here, so clearing this field
    /// is how Shutdown stops the loop.
    /// </summary>
    private volatile System.Threading.Thread jobQueueThread;
#pragma warning restore 0420
    /// <summary>
    /// Absolute time of the next scheduled wake-up, or -1 when nothing is scheduled;
    /// NextActiveBehaviour sets it and WakeThread compares new entries against it.
    /// </summary>
    private long wakeUpTime = -1;
    /// <summary>
    /// Null means no persistence; Init clears it when the path is not an existing directory, and
    /// clears it for a while during loading so no writes occur.
    /// </summary>
    protected internal string persistencyDir;
    protected internal bool redoCompletedJobs = true;
    /// <summary>
    /// Sequence number of the newest queue file; each SaveJobQueue writes the next number and
    /// deletes the one two below it, so the last two files stay on disk.
    /// </summary>
    private int jobQueueSeqno = 0;
    /// <summary>
    /// Context string passed to every DataItemsFactoryUtil call in this class.
    /// </summary>
    private static string CONTEXT = "DEFAULT";

    #endregion
    #region Private constants
    /// <summary>
    /// Reasons passed to SaveJobQueue; only DELETE changes what it does, by removing the job's
    /// entries and its job file.
    /// </summary>
    private const int ADD = 0;
    private const int UPDATE = 1;
    private const int DELETE = 2;
    private const string ALL_JOBS = "allJobs";
    private const string ELIGIBLE_JOBS = "eligibleJobs";
    private const string SUBMITTED_JOBS = "submittedJobs";
    private const string DISABLED_SUBMITTED_JOBS = "disabledSubmittedJobs";
    private const string COMPLETED_JOBS = "completedJobs";
    private const string JOBS_TO_DELETE = "jobsToDelete";
    private const string FAILED_JOBS = "failedJobs";
    private const string CANCELLED_JOBS = "cancelledJobs";
    private const string RUNNING_JOBS = "runningJobs";
    private const string NO_ELIGIBLE_JOBS = "# JOBQUEUE ### No eligible jobs in jobQueue ";
    private const string DISABLED_JOBQUEUE = "# JOBQUEUE ### Disabled JobQueue ";
    private const string JOB_NOT_IN_QUEUE = "Job not in queue ";
    private const string JOB_NOT_FINISHED = "Job not finished in queue ";
    private const string JOBQUEUE_TYPE = "Queue";
    /// <summary>
    /// Tags for the three items stored in the persisted queue data object: the disabled flag, the
    /// disabling mode and the array of job IDs.
    /// </summary>
    private const uint JOBQUEUE_DISABLED_TAG = 0x30074031;
    private const uint JOBQUEUE_DISABLING_MODE_TAG = 0x30074032;
    private const uint JOBQUEUE_ALL_JOB_IDS_TAG = 0x30074033;
    #endregion

    #region private trash fields
#pragma warning disable 169
#pragma warning disable 414
    private int[] inListenerUpdate = new int[1];
    private int[] inListenerUpdateEligible = new int[1];
#pragma warning restore 169
#pragma warning restore 414
    #endregion

    #region Constructors
    public JobQueue()
    {
      id = "JobQueue@" + Zentevik.EvvaVex.Private.Base.Utilities.Convert.ToHexString(GetHashCode(), 0, false);
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Shuts down every job, stops the background thread, writes the queue file a final time and
    /// suggests a collection, all under the queue's lock.
    /// </summary>
    public void Shutdown()
    {
      lock (this)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("Shutdown()");
        }
        lock (allJobs)
        {
          for (int i = 0; i < allJobs.Count; i++)
          {
            Job job = (Job)allJobs[i];
            if (LogEvent.jobQueue.isOn)
            {
              this.Log("Shutdown of Job: " + job);
            }
            job.Shutdown();
          }
        }
        // The field is cleared before the interrupt so that, when Run wakes from Monitor.Wait with
        // ThreadInterruptedException, its loop test fails and the thread ends.
        if (jobQueueThread != null)
        {
          System.Threading.Thread tmpThread = jobQueueThread;
          jobQueueThread = null;
          tmpThread.Interrupt();
        }
        // SaveJobQueue returns at once when persistence is off, so this call costs nothing then.
        SaveJobQueue(null, UPDATE);
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("Shutdown() ready...");
        }
        GarbageCollector.SuggestGC();
      }
    }
    /// <summary>
    /// Body of the background thread; each pass does the due work through NextActiveBehaviour and
    /// then sleeps until the time it returns or until WakeThread pulses.
    /// </summary>
    public void Run()
    {
      // This is a threadrunner, so don't synchronize the whole method
      // Synchronize locally if necessary
      System.Threading.Thread thread = Thread.CurrentThread;
      while (thread == jobQueueThread)
      {
        lock (this)
        {
          try
          {
            long wakeUpTime = NextActiveBehaviour();
            if (LogEvent.jobQueue.isOn)
            {
              this.Log("Run() wait " + wakeUpTime);
            }
            // Monitor.Wait releases the queue lock while waiting, so submits and other locked
            // calls can go on; a PulseAll or the timeout reacquires the lock and starts the next
            // pass.
            System.Threading.Monitor.Wait(this, TimeSpan.FromMilliseconds(wakeUpTime));
          }
          catch (ThreadInterruptedException)
          {
          }
        }
      }
    }
    #endregion

    #region Private (maintenance) methods
    // Make sure the thread is executing NextActiveBehaviour
    private void WakeThread()
    {
      // Pulses the background thread only when new work is due earlier than its planned wake-up,
      // so an unchanged schedule does not cause a needless pass.
      lock (this)
      {
        // check for obvious pulsing
        DateTimeUtil now = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
        long nowLong = now.LongValue();
        // If the planned wake-up time has already passed, the thread should run now.
        if (nowLong > wakeUpTime)
        {
          System.Threading.Monitor.PulseAll(this);
          return;
        }
        lock (jobsToDelete)
        {
          if (jobsToDelete.Count > 0)
          {
            // jobsToDelete is sorted by delete time, so only its head can be earlier than the
            // planned wake-up; -1 means nothing is planned and any entry is reason to wake.
            if (wakeUpTime < 0 || ((Job)jobsToDelete[0]).GetDeleteTimeLong() < wakeUpTime)
            {
              System.Threading.Monitor.PulseAll(this);
              return;
            }
          }
        }
        lock (submittedJobs)
        {
          // While the queue is disabled NextActiveBehaviour ignores submitted jobs, so they are no
          // reason to wake it.
          if (!disabled)
          {
            if (submittedJobs.Count > 0)
            {
              if (wakeUpTime < 0 || ((Job)submittedJobs[0]).GetEarliestStartTimeLong() < wakeUpTime)
              {
                System.Threading.Monitor.PulseAll(this);
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Called with the queue lock held by Run; it purges due deletions, promotes due submissions
    /// and returns how long to sleep until the earlier of the two next due times.
    /// </summary>
    private long NextActiveBehaviour() // return value -> in milliseconds
    {
      // remove jobs in jobsToDelete
      // add jobs in submittedJobs to eligibleJobs
      // set wakeUpTime indicating in how many milliSeconds the thread will have to wakeup
      lock (this)
      {
        DateTimeUtil now = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
        long nowLong = now.LongValue();
        long wakeupTime1 = -1;
        lock (jobsToDelete)
        {
          int max1 = jobsToDelete.Count;
          int remove1 = 0;
          // The list is sorted by delete time, so the scan stops at the first job not yet due,
          // whose time becomes the deletion candidate for the next wake-up.
          for (int i = 0; i < max1; i++)
          {
            Job job = (Job)jobsToDelete[i];
            if (job.GetDeleteTimeLong() <= nowLong)
            {
              remove1++;
            }
            else
            {
              wakeupTime1 = job.GetDeleteTimeLong();
              break;
            }
          }
          // Jobs whose delete time has passed are removed now
          for (int i = 0; i < remove1; i++)
          {
            // Index 0 is read each time because RemoveJobPermanently, through RemoveJob, removes
            // the head job from jobsToDelete, moving the next due job to the front.
            Job job = (Job)jobsToDelete[0];
            RemoveJobPermanently(job);
            FireJobQueueJobRemovedEvent(job);
          }
        }

        long wakeupTime2 = -1;
        // While disabled, submitted jobs stay where they are and give no wake-up time;
        // SetDisabled(false) wakes the thread so they are promoted afterwards.
        if (!disabled)
        {
          lock (submittedJobs)
          {
            int max2 = submittedJobs.Count;
            int remove2 = 0;
            for (int i = 0; i < max2; i++)
            {
              Job job = (Job)submittedJobs[i];
              if (job.GetEarliestStartTimeLong() <= nowLong)
              {
                // AddEligibleJob does not touch submittedJobs, so the promoted jobs are removed
                // from the front separately once the scan is done.
                AddEligibleJob(job);
                remove2++;
              }
              else
              {
                wakeupTime2 = job.GetEarliestStartTimeLong();
                break;
              }
            }
            for (int i = 0; i < remove2; i++)
            {
              submittedJobs.RemoveAt(0);
            }
          }
        }

        // Picks the earlier of the two candidate times, treating -1 as none; for example deletion
        // at 5000 and start at 3000 gives 3000, and -1 with 3000 gives 3000.
        if (wakeupTime2 == -1)
        {
          // alleen jobsToDelete? gebruik deze tijd
          this.wakeUpTime = wakeupTime1;
        }
        else
        {
          if (wakeupTime1 == -1)
          {
            // alleen submittedJobs? gebruik deze tijd
            this.wakeUpTime = wakeupTime2;
          }
          else
          {
            // Er is een deleteTime en een time in de submittedJobs, neem de vroegste van deze twee
            this.wakeUpTime = (wakeupTime1 <= wakeupTime2) ? wakeupTime1 : wakeupTime2;
          }
        }

        long wakeUpIn;
        if (this.wakeUpTime < 0)
        {
          // With nothing scheduled the thread sleeps 24 hours unless WakeThread pulses it sooner.
          wakeUpIn = 1000 * 3600 * 24; // 24 hours
        }
        else
        {
          // Otherwise the sleep is the gap between the chosen time and now as computed by
          // DateTimeUtil.GetTimeDiff.
          wakeUpIn = DateTimeUtil.GetTimeDiff(this.wakeUpTime, nowLong);
        }

        return wakeUpIn;
      }
    }
    #endregion
    #region redefinable behaviour

    /// <summary>
    /// Persists the new flag, wakes the thread when enabling so submitted jobs that came due
    /// meanwhile are promoted, then posts a status event and an eligible-job event with a null job.
    /// </summary>
    private void SetDisabled(bool value)
    {
      disabled = value;
      SaveJobQueue(null, UPDATE);
      if (!value)
      {
        WakeThread();
      }
      FireJobQueueStatusChangedEvent();
      FireJobQueueEligibleJobEvent(null);
    }

    /// <summary>
    /// Filtered queue name used as the prefix of the queue and job file names; virtual so a
    /// subclass can supply another prefix.
    /// </summary>
    protected internal virtual string GetFilteredJobQueueName()
    {
      return filteredName;
    }

    /// <summary>
    /// Shared body of SubmitJob and SubmitContextJob, which differ only in the Copy flag passed on
    /// to Job.Init.
    /// </summary>
    private IJob SubmitJob(string jobName,
                             string jobType,
                             IDataObject inParameters,
                             int priority,
                             string submitterName,
                             string earliestTime,
                             string latestTime,
                             int retainTime,
                             bool Copy)
    {
      Job job = null;
      // Jobs whose type PerformerFactory reports as interactive are created as InteractiveJob; all
      // others as plain Job.
      if (PerformerFactory.IsInteractive(jobType))
      {
        job = new InteractiveJob();
      }
      else
      {
        job = new Job();
      }
      job.Init(jobName, jobType, inParameters,
               priority, submitterName, earliestTime,
               latestTime, retainTime, this, Copy);
      // Adding and announcing happen under the queue lock, so the added event is posted before any
      // other locked change.
      lock (this)
      {
        AddNewJob(job);
        FireJobQueueJobAddedEvent(job);
      }
      return (IJob)job;
    }
    #endregion
    #region eventhandler members
    /// <summary>
    /// Events are posted to PostedEventQueue and not called here; the Remove method passed along
    /// unsubscribes a given delegate target from the matching handler.
    /// </summary>
    private void FireJobQueueJobAddedEvent(Job job)
    {
      if (jobAddedEventHandler != null)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("fireJobQueueJobAddedEvent()");
        }
        PostedEvent evt = new PostedEvent(jobAddedEventHandler, new object[] { this, job }, RemoveJobQueueJobAddedTarget);
        PostedEventQueue.EventQueue.PostEvent(evt);
      }
    }
    private void FireJobQueueJobRemovedEvent(Job job)
    {
      if (jobRemovedEventHandler != null)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("FireJobQueueJobRemovedEvent()");
        }
        PostedEvent evt = new PostedEvent(jobRemovedEventHandler, new object[] { this, job }, RemoveJobQueueJobRemovedTarget);
        PostedEventQueue.EventQueue.PostEvent(evt);
      }
    }

    private void FireJobQueueStatusChangedEvent()
    {
      if (statusEventHandler != null)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("fireJobQueueStatusChangedEvent(" + disabled + ")");
        }
        // Sends the queue and its current disabled flag as the event arguments.
        PostedEvent evt = new PostedEvent(statusEventHandler, new object[] { this, disabled }, RemoveJobQueueStatusChangedTarget);
        PostedEventQueue.EventQueue.PostEvent(evt);
      }
    }

    /// <summary>
    /// Posts unless the queue is disabled and the job is still Submitted with no cancel or abort
    /// flag; a null job, meaning a general change, is always posted when anyone listens.
    /// </summary>
    protected internal void FireJobQueueEligibleJobEvent(IJob job)
    {
      if (eligibleJobEventHandler != null)
      {
        if (job == null || ((ICancel)job).CancelFlag || ((ICancel)job).AbortFlag ||
          !IsDisabled || job.Status != JobStatus.Submitted)
        {
          if (LogEvent.jobQueue.isOn)
          {
            this.Log("FireJobQueueEligibleJobEvent(" + (job == null ? "null" : job.ID) + ")");
          }
          PostedEvent evt = new PostedEvent(eligibleJobEventHandler, new object[] { this, job }, RemoveJobQueueEligibleTarget);
          PostedEventQueue.EventQueue.PostEvent(evt);
        }
      }
    }

    /// <summary>
    /// These four callbacks each subtract one delegate from its handler and are handed to
    /// PostedEvent by the matching Fire method.
    /// </summary>
    private void RemoveJobQueueEligibleTarget(object sender, Delegate target)
    {
      eligibleJobEventHandler -= (JobQueueEligibleJobEventHandler)target;
    }

    private void RemoveJobQueueJobAddedTarget(object sender, Delegate target)
    {
      jobAddedEventHandler -= (JobQueueEventHandler)target;
    }
    private void RemoveJobQueueJobRemovedTarget(object sender, Delegate target)
    {
      jobRemovedEventHandler -= (JobQueueEventHandler)target;
    }
    private void RemoveJobQueueStatusChangedTarget(object sender, Delegate target)
    {
      statusEventHandler -= (JobQueueStatusEventHandler)target;
    }

    /// <summary>
    /// Backing fields for the custom event accessors at the end of the class, which change them
    /// under the queue lock.
    /// </summary>
    private JobQueueEventHandler jobAddedEventHandler, jobRemovedEventHandler;
    private JobQueueStatusEventHandler statusEventHandler;
    private JobQueueEligibleJobEventHandler eligibleJobEventHandler;

    #endregion
    #region manipulation utilities
    // return true if job removed, else return false
    private bool RemoveJob(ArrayList collection, Job job, string name)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("RemoveJob(" + job.ID + ", " + name + ")");
      }
      // Removes the first occurrence under the list's own lock and reports whether one was found;
      // an absent job is not an error here, so callers decide whether to log.
      int index = -1;
      lock (collection)
      {
        index = collection.IndexOf(job);
        if (index != -1)
        {
          collection.RemoveAt(index);
        }
      }
      // no exception error if the job doesn't exist
      // let callee do that
      return index != -1;
    }
    /// <summary>
    /// Takes a job out of the queue for good: out of allJobs, and with persistence on also out of
    /// allJobIDs and allJobSeqnos with its job file deleted, then out of its status list, after
    /// which the job is unlocked and its in-parameters file removed.
    /// </summary>
    private void RemoveJobPermanently(Job job)
    {
      // With persistence on, SaveJobQueue with DELETE also removes the job from allJobs, so the
      // direct removal is only needed without persistence.
      if (persistencyDir != null)
      {
        SaveJobQueue(job, DELETE);
      }
      else
      {
        RemoveJob(allJobs, job, ALL_JOBS);
      }
      RemoveJob(job);
      job.Unlock();
      job.RemoveInParametersFile();
      GarbageCollector.SuggestGC();
    }
    /// <summary>
    /// Finds the job's status list from its current status, so it must be called before the status
    /// changes; finished jobs are also taken out of jobsToDelete.
    /// </summary>
    protected internal void RemoveJob(Job job)
    {
      lock (this)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("RemoveJob(" + job.ID + ")");
        }
        JobStatus status = job.Status;
        if (status == JobStatus.Submitted)
        {
          // A Submitted job may be in any of three lists, so each is tried in turn and an
          // inconsistency is logged only when none held it.
          if (!RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS))
          {
            if (!RemoveJob(submittedJobs, job, SUBMITTED_JOBS))
            {
              if (!RemoveJob(disabledSubmittedJobs, job, DISABLED_SUBMITTED_JOBS))
              {
                this.LogError("RemoveJob(" + job.ID + ") inconsistent", null);
              }
            }
          }
        }
        else if (status == JobStatus.Completed)
        {
          if (!RemoveJob(completedJobs, job, COMPLETED_JOBS))
          {
            this.LogError("RemoveJob(" + job.ID + ") completedJobs inconsistent", null);
          }
          if (!RemoveJob(jobsToDelete, job, JOBS_TO_DELETE))
          {
            this.LogError("RemoveJob(" + job.ID + ") jobsToDelete inconsistent", null);
          }
        }
        else if (status == JobStatus.Failed)
        {
          if (!RemoveJob(failedJobs, job, FAILED_JOBS))
          {
            this.LogError("RemoveJob(" + job.ID + ") failedJobs inconsistent", null);
          }
          if (!RemoveJob(jobsToDelete, job, JOBS_TO_DELETE))
          {
            this.LogError("RemoveJob(" + job.ID + ") jobsToDelete inconsistent", null);
          }
        }
        else if (status == JobStatus.Cancelled)
        {
          if (!RemoveJob(cancelledJobs, job, CANCELLED_JOBS))
          {
            this.LogError("RemoveJob(" + job.ID + ") cancelledJobs inconsistent", null);
          }
          if (!RemoveJob(jobsToDelete, job, JOBS_TO_DELETE))
          {
            this.LogError("RemoveJob(" + job.ID + ") jobsToDelete inconsistent", null);
          }
        }
        else if (status == JobStatus.Running || status == JobStatus.Hanging)
        {
          // Running and Hanging jobs share one list.
          if (!RemoveJob(runningJobs, job, RUNNING_JOBS))
          {
            this.LogError("RemoveJob(" + job.ID + ") runningJobs inconsistent", null);
          }
        }
        else
        {
          this.LogError("Invalid JobStatus: " + status, null);
        }
      }
    }

    /// <summary>
    /// Called for newly submitted jobs and for jobs read back in Init; allJobs must hold the job
    /// before AddJob so AddJob's final SaveJob writes its file.
    /// </summary>
    private void AddNewJob(Job job)
    {
      AddAllJob(job);
      AddJob(job);
      if (persistencyDir != null)
      {
        // Rewrites the queue file so its ID list includes the new job.
        SaveJobQueue(job, UPDATE);
      }
    }
    /// <summary>
    /// Puts a job into the list matching its current status and, when the job belongs to the queue,
    /// saves its file if its data changed.
    /// </summary>
    protected internal void AddJob(Job job)
    {
      lock (this)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("AddJob(" + job.ID + ")");
        }
        JobStatus status = job.Status;
        if (status == JobStatus.Submitted)
        {
          // Cancelled, aborted or disabled submissions are parked and never become eligible from
          // here.
          if (((ICancel)job).CancelFlag || ((ICancel)job).AbortFlag || job.IsDisabled)
          {
            AddDisabledSubmittedJob(job);
          }
          else
          {
            DateTimeUtil now = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
            long esLong = new DateTimeUtil(job.EarliestStartTime).LongValue();
            long nowLong = now.LongValue();
            // A job whose earliest start has already come is eligible at once; otherwise it waits
            // in submittedJobs and the thread is woken if this start is earlier than its planned
            // wake-up.
            if (esLong <= nowLong)
            {
              AddEligibleJob(job);
            }
            else
            {
              AddSubmittedJob(job);
              WakeThread();
            }
          }
        }
        else if (status == JobStatus.Completed)
        {
          AddCompletedJob(job);
        }
        else if (status == JobStatus.Failed)
        {
          AddFailedJob(job);
        }
        else if (status == JobStatus.Cancelled)
        {
          AddCancelledJob(job);
        }
        else if (status == JobStatus.Running || status == JobStatus.Hanging)
        {
          // Each add-then-remove pair leaves eligibleJobs as it was, but when the job lands at
          // index 0, as cancelled or aborted jobs always do, AddEligibleJob posts an eligible-job
          // event for it before it is removed.
          if (((ICancel)job).CancelFlag || ((ICancel)job).AbortFlag)
          {
            AddEligibleJob(job);
            RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS);
          }
          else if (status == JobStatus.Running && job.IsDisabled)
          {
            AddEligibleJob(job);
            RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS);
          }
          else if (status == JobStatus.Hanging && !job.IsDisabled)
          {
            AddEligibleJob(job);
            RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS);
          }
          else if (status == JobStatus.Running && job.IsHanging)
          {
            AddEligibleJob(job);
            RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS);
          }
          else if (status == JobStatus.Running && job.Performer != null && job.Performer.IsDisabled)
          {
            AddEligibleJob(job);
            RemoveJob(eligibleJobs, job, ELIGIBLE_JOBS);
          }
          // Whatever branch applied above, the job ends up in runningJobs.
          AddRunningJob(job);
        }
        else
        {
          this.LogError("Invalid JobStatus: " + status, null);
        }
        // False for a job added by AddJob alone that is not in the queue, so no file is written
        // for it.
        if (allJobs.Contains(job))
        {
          SaveJob(job);
        }
      }
    }
    /// <summary>
    /// Appends the job to allJobs and, while persisting, its ID and a sequence number 0 at the same
    /// index so the three lists stay aligned.
    /// </summary>
    private void AddAllJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addAllJob(" + job.ID + ")");
      }
      lock (allJobs)
      {
        allJobs.Add(job);
        if (persistencyDir != null)
        {
          allJobIDs.Add(job.ID);
          allJobSeqnos.Add(0);
        }
      }
    }
    /// <summary>
    /// Inserts in order of earliest start ascending, then higher Priority value first, then latest
    /// start ascending, then submit time ascending; an exact tie goes after the existing job.
    /// </summary>
    private void AddSubmittedJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addSubmittedJob(" + job.ID + ")");
      }
      long es = job.GetEarliestStartTimeLong();
      int p = job.Priority;
      long ls = job.GetLatestStartTimeLong();
      long st = job.GetSubmitTimeLong();
      lock (submittedJobs)
      {
        // First determine the first point to insert it on,
        // then insert it on this point
        int nrJobs = submittedJobs.Count;
        int insertionIndex = 0;
        // Scans from the end for the last job that must come before the new one; insertion goes
        // just after it, or at index 0 when none is found.
        for (int i = nrJobs - 1; i >= 0; i--)
        {
          Job queueJob = (Job)submittedJobs[i];
          if (queueJob.GetEarliestStartTimeLong() < es)
          {
            insertionIndex = i + 1;
            break;
          }
          // Reached only when the earliest starts are equal, since the earlier test already caught
          // the smaller ones.
          if (queueJob.GetEarliestStartTimeLong() <= es)
          {
            // Example: list [A(start 100, priority 5), B(start 200, priority 3)] and new C(start
            // 200, priority 4); B does not precede C, A has an earlier start, so C goes at index
            // 1, giving [A, C, B].
            if (p < queueJob.Priority)
            {
              insertionIndex = i + 1;
              break;
            }
            if (p <= queueJob.Priority)
            {
              if (ls > queueJob.GetLatestStartTimeLong())
              {
                insertionIndex = i + 1;
                break;
              }
              // Equal latest start falls back to submit time, so of two otherwise equal jobs the
              // earlier submitted stays ahead.
              if (ls >= queueJob.GetLatestStartTimeLong() && st >= queueJob.GetSubmitTimeLong())
              {
                insertionIndex = i + 1;
                break;
              }
            }
          }
        }
        // Now insert the job itself
        submittedJobs.Insert(insertionIndex, job);
      }
    }
    /// <summary>
    /// Inserts by higher Priority value first, then latest start ascending, then submit time
    /// ascending; a cancelled or aborted job skips the scan and goes straight to index 0.
    /// </summary>
    private void AddEligibleJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addEligibleJob(" + job.ID + ")");
      }
      int p = job.Priority;
      long ls1 = job.GetLatestStartTimeLong();
      long st = job.GetSubmitTimeLong();
      Job firstElem = null;
      lock (eligibleJobs)
      {
        // First determine the first point to insert it on,
        // then insert it on this point
        int nrJobs = eligibleJobs.Count;
        int insertionIndex = 0;
        if (!((ICancel)job).CancelFlag && !((ICancel)job).AbortFlag)
        {
          for (int i = nrJobs - 1; i >= 0; i--)
          {
            Job queueJob = (Job)eligibleJobs[i];
            if (p < queueJob.Priority)
            {
              insertionIndex = i + 1;
              break;
            }
            if (p <= queueJob.Priority)
            {
              if (ls1 > queueJob.GetLatestStartTimeLong())
              {
                insertionIndex = i + 1;
                break;
              }
              if (ls1 >= queueJob.GetLatestStartTimeLong() && st >= queueJob.GetSubmitTimeLong())
              {
                insertionIndex = i + 1;
                break;
              }
            }
          }
        }
        // Now insert the job itself
        eligibleJobs.Insert(insertionIndex, job);
        // Only a new head changes what EligibleJob returns, so the event is posted only then, and
        // after the list lock is released.
        if (insertionIndex == 0)
        {
          firstElem = (Job)eligibleJobs[0];
        }
      }
      if (firstElem != null)
      {
        FireJobQueueEligibleJobEvent(firstElem);
      }
    }
    /// <summary>
    /// Running jobs are kept in arrival order with no sorting.
    /// </summary>
    private void AddRunningJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addRunningJob(" + job.ID + ")");
      }
      runningJobs.Add(job);
    }
    /// <summary>
    /// Kept in arrival order; RemoveJob takes them out when their status changes.
    /// </summary>
    private void AddDisabledSubmittedJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addDisabledSubmittedJob(" + job.ID + ")");
      }
      disabledSubmittedJobs.Add(job);
    }
    /// <summary>
    /// Keeps at most maxNrCompletedJobs completed jobs, dropping the oldest first; for example with
    /// a cap of 2 and [A, B], adding C removes A permanently and leaves [B, C].
    /// </summary>
    private void AddCompletedJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addCompletedJob(" + job.ID + ")");
      }
      lock (completedJobs)
      {
        int nrJobs = completedJobs.Count;
        // The nonzero check keeps an empty list from indexing element 0 when the cap is zero.
        if (nrJobs >= maxNrCompletedJobs && nrJobs != 0)
        {
          Job firstJob = (Job)completedJobs[0];

          RemoveJobPermanently(firstJob);
          FireJobQueueJobRemovedEvent(firstJob);
        }
        completedJobs.Add(job);
        job.FireJobChangedEvent();
        // Schedules the job for removal at its own delete time by the background thread.
        AddJobsToDelete(job);
        // With a cap of zero the job is added, announced and scheduled, then removed straight
        // away.
        if (maxNrCompletedJobs == 0)
        {
          // Max is zero, delete immediately
          RemoveJobPermanently(job);
          FireJobQueueJobRemovedEvent(job);
        }
      }
    }
    /// <summary>
    /// Same retention rule as AddCompletedJob, applied to cancelled jobs with maxNrCancelledJobs.
    /// </summary>
    private void AddCancelledJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addCancelledJob(" + job.ID + ")");
      }
      lock (cancelledJobs)
      {
        int nrJobs = cancelledJobs.Count;
        if (nrJobs >= maxNrCancelledJobs && nrJobs != 0)
        {
          Job firstJob = (Job)cancelledJobs[0];
          RemoveJobPermanently(firstJob);
          FireJobQueueJobRemovedEvent(firstJob);
        }
        cancelledJobs.Add(job);
        job.FireJobChangedEvent();
        AddJobsToDelete(job);
        if (maxNrCancelledJobs == 0)
        {
          // Max is zero, delete immediately
          RemoveJobPermanently(job);
          FireJobQueueJobRemovedEvent(job);
        }
      }
    }

    /// <summary>
    /// Same retention rule as AddCompletedJob, applied to failed jobs with maxNrFailedJobs, after
    /// the optional automatic disabling.
    /// </summary>
    private void AddFailedJob(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("addFailedJob(" + job.ID + ")");
      }
      // Disabling happens before the job is stored, so the status and eligible-job events for it
      // are posted first.
      if (autoDisableFailedJobs)
      {
        DisabledMode();
      }
      lock (failedJobs)
      {
        int nrJobs = failedJobs.Count;
        if (nrJobs >= maxNrFailedJobs && nrJobs != 0)
        {
          Job firstJob = (Job)failedJobs[0];
          RemoveJobPermanently(firstJob);
          FireJobQueueJobRemovedEvent(firstJob);
        }
        failedJobs.Add(job);
        job.FireJobChangedEvent();
        AddJobsToDelete(job);
        if (maxNrFailedJobs == 0)
        {
          // Max is zero, delete immediately
          RemoveJobPermanently(job);
          FireJobQueueJobRemovedEvent(job);
        }
      }
    }
    /// <summary>
    /// Inserts by ascending delete time, after any job with the same time, then lets WakeThread
    /// decide whether the new head needs an earlier wake-up.
    /// </summary>
    private void AddJobsToDelete(Job job)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("AddJobsToDelete(" + job.ID + ")");
      }
      long deletionTime = job.GetDeleteTimeLong();
      lock (jobsToDelete)
      {
        int nrJobs = jobsToDelete.Count;
        int insertionIndex = 0;
        for (int i = nrJobs - 1; i >= 0; i--)
        {
          Job queueJob = (Job)jobsToDelete[i];
          if (queueJob.GetDeleteTimeLong() <= deletionTime)
          {
            insertionIndex = i + 1;
            break;
          }
        }
        jobsToDelete.Insert(insertionIndex, job);
        WakeThread();
      }
    }
    #endregion

    #region Persistency utilities
    /// <summary>
    /// Writes a fresh queue file with the next sequence number and deletes the one two below it;
    /// with DELETE it first drops the job from the three aligned lists and afterwards deletes that
    /// job's newest file.
    /// </summary>
    private void SaveJobQueue(IJob job, int reason)
    { // This method should be called for: add and update and delete jobs
      lock (this)
      {
        if (persistencyDir == null)
        {
          return;
        }
        int jobSeqno = 0;
        if (reason == DELETE)
        {
          // The job's index is taken from allJobs and used for allJobIDs and allJobSeqnos, which
          // relies on the three lists staying aligned.
          int index = allJobs.IndexOf(job);
          allJobs.RemoveAt(index);
          allJobIDs.RemoveAt(index);
          jobSeqno = (int)allJobSeqnos[index];
          allJobSeqnos.RemoveAt(index);
        }
        // make filename for new jobqueuefile
        string prefix = GetFilteredJobQueueName() + ".ser.";
        // Example: with jobQueueSeqno 4, the new file ends ".ser.5", ".ser.3" is deleted and
        // ".ser.4" remains as the fallback read by LoadPrevious.
        string previousJobQueueFilename = Path.Combine(persistencyDir, prefix + (jobQueueSeqno - 1));
        jobQueueSeqno++;
        string jobQueueFilename = Path.Combine(persistencyDir, prefix + jobQueueSeqno);
        try
        {
          // write
          WriteJobQueue(jobQueueFilename);
          if (LogEvent.jobQueue.isOn)
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "saveJobQueue(): saved queue " + name + " to " + jobQueueFilename);
          // delete old queue file
          if (File.Exists(previousJobQueueFilename))
          {
            if (LogEvent.jobQueue.isOn)
              Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "saveJobQueue(): deleting obsolete persistency file " + previousJobQueueFilename);
            File.Delete(previousJobQueueFilename);
          }
          // The job file name is built from the sequence number read before the entry was removed
          // from allJobSeqnos.
          if (reason == DELETE)
          {
            // delete job itself
            string fileInError = Path.Combine(persistencyDir, GetFilteredJobQueueName() + "." + job.ID + ".ser." + jobSeqno);
            File.Delete(fileInError);

          }
        }
        catch (Exception e)
        {
          // Write and delete failures are only logged; the in-memory queue keeps working, and the
          // counter has already moved on.
          this.LogError("Error in saving JobQueue", e);
          // Do nothing. The file is not there or contains garbage, we will notice this the next time we boot
          // We use the exception to trace the error in the log file without it going to error state 
        }
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("saveJobQueue() " + jobQueueSeqno + " " + ResourceUsage.GetResourceUsage());
        }
        GarbageCollector.SuggestGC();
      }
    }
    /// <summary>
    /// Writes the job to a new numbered file only when its current data object differs from the
    /// serialized one, then deletes the previous file; does nothing without persistence.
    /// </summary>
    protected internal void SaveJob(Job job)
    {
      // This should be called for every change
      if (persistencyDir == null)
      {
        return;
      }
      // Is the in-memory job different from the disk-version?
      if (CompareUtil.Compare(job.SerializedJobDataObject, job.MakeJobDataObject()) != CompareResult.Equal)
      {
        lock (this)
        {
          // The job must be in allJobs, since its index picks the ID and sequence number from the
          // aligned lists.
          int index = allJobs.IndexOf(job);
          string jobId = (string)allJobIDs[index];
          int jobSeqno = (int)allJobSeqnos[index];
          string prefix = GetFilteredJobQueueName() + "." + jobId + ".ser.";
          string previousJobFilename = Path.Combine(persistencyDir, prefix + jobSeqno);
          // Example: job "7" of queue "Q" at sequence 2 writes "Q.7.ser.3", then deletes
          // "Q.7.ser.2".
          jobSeqno++;
          string jobFilename = Path.Combine(persistencyDir, prefix + jobSeqno);

          try
          { // write
            job.WriteJob(jobFilename);
            // The stored number advances only after a successful write, so a failed write leaves
            // the old file as the recorded one.
            allJobSeqnos[index] = jobSeqno;
            File.Delete(previousJobFilename);
          }
          catch (Exception e)
          {
            LogError("Error in saving JobQueue.job " + job.ID, e);
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogStackTrace(LogEvent.jobQueue, e);
            // Do nothing. The file is not there or contains garbage, we will notice this the next time we boot
          }
          if (LogEvent.jobQueue.isOn)
          {
            this.Log("saveJob(" + job.ID + ") " + jobSeqno + " inParameters: " + job.InParameters + " " + ResourceUsage.GetResourceUsage());
          }
        }
      }
    }
    /// <summary>
    /// Reads the newest queue file; returns false both when none exists (filename null) and when
    /// reading fails (filename set), which Load uses to decide whether to try the previous file.
    /// </summary>
    private bool LoadLatest(out string filename, out int seqno)
    {   // determine most recent file
      // Besides choosing the newest file, this call deletes queue files more than one number older
      // than it.
      filename = DetermineCorrectPersistencyFile(persistencyDir, GetFilteredJobQueueName() + ".ser.");
      if (filename == null)
      {
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.jobQueue, "No persistency file in " + persistencyDir + " for JobQueue " + name);
        seqno = -1;
        return false;
      }
      // Filename ends with seqno, Try to read this file
      seqno = int.Parse(filename.Substring(filename.LastIndexOf('.') + 1), CultureInfo.InvariantCulture);
      // Example: "Q.ser.7" gives seqno 7; after a good read "Q.ser.6" is deleted as no longer
      // needed.
      string path = Path.Combine(persistencyDir, filename);
      try
      {
        ReadJobQueue(path);
      }
      catch (Exception e)
      {
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.jobQueue, "Error in loading JobQueue " + name + ": " + filename + ", will try to load previous JobQueue", e);
        return false;
      }
      if (LogEvent.jobQueue.isOn)
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "JobQueue " + name + " loaded from file " + filename);
      // Loading was ok, remove any potential obsolete files
      string previous = Path.Combine(persistencyDir, GetPreviousFilename(filename, seqno));
      if (File.Exists(previous))
      {
        try
        {
          Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "Attempting to delete previous persistency file " + previous);
          File.Delete(previous);
        }
        catch (Exception e)
        {
          if (LogEvent.jobQueue.isOn)
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "Unable to delete previous persistency file: " + previous, e);
        }
      }
      return true;
    }

    /// <summary>
    /// Replaces the number after the last dot with one less, for example "Q.ser.7" with 7 gives
    /// "Q.ser.6".
    /// </summary>
    private string GetPreviousFilename(string filename, int seqno)
    {
      return filename.Substring(0, filename.LastIndexOf('.') + 1) + (seqno - 1);
    }

    /// <summary>
    /// Fallback when the newest queue file cannot be read: reads the file one number lower and, if
    /// that works, deletes the newest so it is not picked again.
    /// </summary>
    private bool LoadPrevious(string latestFilename, int latestSeqno)
    {
      string previousFilename = GetPreviousFilename(latestFilename, latestSeqno);

      string path = Path.Combine(persistencyDir, previousFilename);
      try
      {
        ReadJobQueue(path);
      }
      catch (Exception e)
      {
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.jobQueue, "Error in loading backup JobQueue " + name + " from " + previousFilename + ", all jobs are lost!", e);
        return false;
      }
      Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.jobQueue, "Backup queue for JobQueue " + name + " is used, latest jobs may be lost");

      // Whatever happens clean up all mess
      string tooNew = Path.Combine(persistencyDir, latestFilename);
      try
      {
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "Attempting to delete invalid persistency file " + latestFilename);
        File.Delete(tooNew);
      }
      catch (Exception e)
      {
        if (LogEvent.jobQueue.isOn)
          Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "Unable to delete persistency file: " + latestFilename, e);
      }
      return true;
    }

    /// <summary>
    /// Deletes every file in the directory whose name starts with the filtered prefix, ignoring
    /// each failure.
    /// </summary>
    private static void DeleteAllPersistencyFiles(string thePersistencyDir, string prefix)
    {
      prefix = Filter(prefix);
      DirectoryInfo di = new DirectoryInfo(thePersistencyDir);
      FileInfo[] fileInfos = di.GetFiles();
      foreach (FileInfo fileInfo in fileInfos)
      {
        string name = fileInfo.Name;
        if (name.StartsWith(prefix))
        {
          string path = Path.Combine(thePersistencyDir, name);
          try
          {
            File.Delete(path);
          }
          catch (Exception)
          {
            // We don't care if we don't succeed
          }
        }
      }
    }

    /// <summary>
    /// Restores the queue's flags and job IDs from disk and sets jobQueueSeqno to the number of the
    /// file used; if neither the newest nor the previous file can be read, all queue files are
    /// deleted.
    /// </summary>
    private void Load()
    {
      if (LogEvent.jobQueue.isOn)
      {
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "load(" + name + ", " + persistencyDir + ")");
      }
      if (persistencyDir == null)
        return;

      // Determine the name of the latest file
      string latestFilename;
      int latestSeqno;
      bool loadLatestSucceeded = LoadLatest(out latestFilename, out latestSeqno);
      if (loadLatestSucceeded)
      {
        // The next save then writes latestSeqno + 1 and deletes latestSeqno - 1, which LoadLatest
        // has already removed.
        jobQueueSeqno = latestSeqno;
      }
      else
      {
        // Loading the newest file failed
        // Attempt to load previous queue, as the new one might not have been saved yet
        // We are missing some jobs, which is unavoidable....
        // This brings us back to before the change, so potential new but unpersisted jobs are lost
        if (latestFilename != null)
        {
          // Only tried when a newest file was found; with no file at all there is nothing older to
          // fall back to.
          loadLatestSucceeded = LoadPrevious(latestFilename, latestSeqno);
          if (loadLatestSucceeded)
            jobQueueSeqno = latestSeqno - 1;
        }
      }
      if (!loadLatestSucceeded)
      {
        // We give up - clear out all persistency files
        DeleteAllPersistencyFiles(persistencyDir, GetFilteredJobQueueName() + ".ser.");
      }
    }
    /// <summary>
    /// Returns the matching file name with the highest trailing number, or null if none matches,
    /// and deletes matching files numbered two or more below that highest number.
    /// </summary>
    private static string DetermineCorrectPersistencyFile(string thePersistencyDir, string prefix)
    {
      prefix = Filter(prefix);
      DirectoryInfo di = new DirectoryInfo(thePersistencyDir);
      FileInfo[] fileInfos = di.GetFiles();
      // Deletion has to wait until the highest number is known, so every match is recorded here
      // during the scan.
      Dictionary<string, int> allFiles = new Dictionary<string, int>(fileInfos.Length);
      string correctFile = null;
      int biggestCounterSeen = -1;
      foreach (FileInfo fileInfo in fileInfos)
      {
        string name = fileInfo.Name;
        if (name.StartsWith(prefix))
        {
          if (LogEvent.jobQueue.isOn)
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "determineCorrectPersistencyFile(" + thePersistencyDir + "," + prefix + ") found: " + name);
          // The part after the last dot must be an integer, or int.Parse throws FormatException.
          int counter = int.Parse(name.Substring(name.LastIndexOf('.') + 1), CultureInfo.InvariantCulture);
          if (counter > biggestCounterSeen)
          {
            biggestCounterSeen = counter;
            correctFile = name;
          }
          allFiles[name] = counter;
        }
      }
      // cleanup of directory - must be done after loop
      foreach (KeyValuePair<string, int> filenameToCounter in allFiles)
      {
        // Example: matches numbered 3, 4 and 5 leave 4 and 5 and delete 3.
        if (filenameToCounter.Value <= biggestCounterSeen - 2)
        {
          // remove all files except perhaps one extra
          // the extra file is used when loading is somehow crashed, such that saving is not completed.
          // when loading is being completed correctly these files are removed in load()
          string path = Path.Combine(thePersistencyDir, filenameToCounter.Key);
          if (LogEvent.jobQueue.isOn)
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "determineCorrectPersistencyFile(" + thePersistencyDir + "," + prefix + ") removing " + path);
          File.Delete(path);
        }
      }
      if (LogEvent.jobQueue.isOn)
        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.jobQueue, "determineCorrectPersistencyFile(" + thePersistencyDir + "," + prefix + ") = " + correctFile);
      return correctFile;
    }

    /// <summary>
    /// Replaces every character that is not a letter, digit, '_', '.' or '@' with '_', so "My
    /// Queue-1" becomes "My_Queue_1"; null is returned as is.
    /// </summary>
    protected internal static string Filter(string str)
    {
      if (str == null)
      {
        return str;
      }
      char[] s = str.ToCharArray();
      for (int i = str.Length, j = 0; j < i; j++)
      {
        char c = s[j];
        if ((!char.IsLetterOrDigit(c)) && (c != '_') && (c != '.') && (c != '@'))
        {
          s[j] = '_';
        }
      }

      return new String(s);
    }

    /// <summary>
    /// Logs the message when queue logging is on, then throws JobException with it.
    /// </summary>
    private void ThrowJobException(string str)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("JobException: " + str);
      }
      throw new JobException(str);
    }
    #endregion
    #region Serialization utilities
#pragma warning disable 612
    /// <summary>
    /// Stores the disabled flag as 1 or 0, the disabling mode as an int and the job IDs as a string
    /// array in one data object and writes it to the file.
    /// </summary>
    private void WriteJobQueue(string fileName)
    {
      lock (this)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("Serializing " + this);
        }
        DataObject jobQueueDO = new DataObject();
        jobQueueDO.Init(JOBQUEUE_TYPE);
        DataItemsFactoryUtil.SetIInt32(jobQueueDO, JOBQUEUE_DISABLED_TAG,
                                       disabled ? 1 : 0);
        DataItemsFactoryUtil.SetIInt32(jobQueueDO, JOBQUEUE_DISABLING_MODE_TAG,
                                      (int)disablingMode);
        lock (allJobIDs)
        {
          int nrJobs = allJobIDs.Count;
          string[] jobIDs = new string[nrJobs];
          for (int i = 0; i < nrJobs; i++)
          {
            jobIDs[i] = (string)allJobIDs[i];
          }
          DataItemsFactoryUtil.SetIStringArray(jobQueueDO, JOBQUEUE_ALL_JOB_IDS_TAG,
                                     jobIDs);
          StreamerUtil.WriteToFile(jobQueueDO, fileName);
        }
      }
    }
#pragma warning restore 612


#pragma warning disable 612
    /// <summary>
    /// Reverse of WriteJobQueue; IDs are appended to allJobIDs, so Init creates that list fresh
    /// before calling Load.
    /// </summary>
    private void ReadJobQueue(string fileName)
    {
      IDataObject jobQueueDO = StreamerUtil.ReadFromFile(fileName);
      // Any stored value other than 1 reads as enabled.
      disabled = (DAIUtil.GetInt32Value(jobQueueDO, JOBQUEUE_DISABLED_TAG) == 1);
      disablingMode = (DisablingMode)DAIUtil.GetInt32Value(jobQueueDO, JOBQUEUE_DISABLING_MODE_TAG);
      string[] jobIDs = DAIUtil.GetStringArrayValue(jobQueueDO, JOBQUEUE_ALL_JOB_IDS_TAG);
      if (jobIDs != null)
      {
        lock (allJobIDs)
        {
          foreach (string jobId in jobIDs)
          {
            allJobIDs.Add(jobId);
          }
        }
      }
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("DeSerialized " + this);
      }
    }
#pragma warning restore 612

    #endregion
    #region Logging utilities
    /// <summary>
    /// Log messages are prefixed with ToString() and a colon.
    /// </summary>
    private void Log(string str)
    {
      if (LogEvent.jobQueue.isOn)
      {
        LogInfo(str);
      }
    }
    private void LogInfo(string str)
    {
      StringBuilder logString = new StringBuilder();
      logString.Append(this.ToString());
      logString.Append(":");
      logString.Append(str);
      Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.jobQueue, logString.ToString());
    }
    /// <summary>
    /// Errors are written at warning level, with the exception if one is given.
    /// </summary>
    private void LogError(string str, Exception e)
    {
      StringBuilder logString = new StringBuilder();
      logString.Append(this.ToString());
      logString.Append(":");
      logString.Append(str);
      Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.jobQueue, logString.ToString(), e);
    }

    public override string ToString()
    {
      return JHSToString.ComposeJobQueueToString(this);
    }
    #endregion

    #region IJobQueue Members
    /// <summary>
    /// Configures the queue, reloads persisted jobs when the directory exists, rewrites the queue
    /// file and starts the background thread; negative retention caps throw FailException.
    /// </summary>
    public virtual void Init(string jobQueueName,
                        int theMaxNrCompletedJobs,
                        int theMaxNrCancelledJobs,
                        int theMaxNrFailedJobs,
                        string thePersistencyDir,
                        bool theRedoCompletedJobs)
    {
      name = jobQueueName;
      // The filtered name is used both in the ID and as the prefix of every persistency file.
      filteredName = Filter(name);
      autoDisableFailedJobs = Wall.RootGetBoolean("AutoDisableFailedJobs", false);
      id = filteredName + "@" + Zentevik.EvvaVex.Private.Base.Utilities.Convert.ToHexString(GetHashCode(), 0, false);
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("init(" + jobQueueName
                 + ", " + theMaxNrCompletedJobs
                 + ", " + theMaxNrCancelledJobs
                 + ", " + theMaxNrFailedJobs
                 + ", " + thePersistencyDir
                 + ", " + theRedoCompletedJobs
                 + ")");
      }
      if (theMaxNrCompletedJobs < 0
        || theMaxNrCancelledJobs < 0
        || theMaxNrFailedJobs < 0)
      {
        string s = "Number of Completed \\ Cancelled \\ Failed jobs can't be less than zero";

        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogNonRecoverableError(LogEvent.jobQueue, s);
        throw new FailException(s);
      }
      maxNrCompletedJobs = theMaxNrCompletedJobs;
      maxNrCancelledJobs = theMaxNrCancelledJobs;
      maxNrFailedJobs = theMaxNrFailedJobs;

      persistencyDir = thePersistencyDir;
      redoCompletedJobs = theRedoCompletedJobs;

      // Check correctness of arguments
      IDataDictionary dictionary = Dictionary;
      // A missing path or a path that names a file is logged and persistence is switched off for
      // this queue.
      if (persistencyDir != null && !Directory.Exists(persistencyDir))
      {
        if (File.Exists(persistencyDir))
          LogError("persistencyDir " + persistencyDir + " not a directory", null);
        else
          LogError("persistencyDir " + persistencyDir + " does not exist", null);
        persistencyDir = null;
      }

      // "init fields & Load jobs"
      if (persistencyDir != null)
      {
        allJobIDs = new ArrayList();
        allJobSeqnos = new ArrayList();
        // Fills allJobIDs from the queue file and sets jobQueueSeqno before the jobs themselves
        // are read.
        Load();
        // save persistencyDir but don't use it while loading the jobs
        string theSavedPersistencyDir = persistencyDir;
        // While persistencyDir is null, AddNewJob does not append IDs again through AddAllJob, and
        // SaveJob and SaveJobQueue write nothing during the load.
        persistencyDir = null;
        lock (allJobIDs)
        {
          lock (allJobs)
          {
            int numOfJobIds = allJobIDs.Count;
            for (int i = 0; i < numOfJobIds; i++)
            {
              string jobId = (string)allJobIDs[i];
              // Selects the newest file for this job ID and deletes its older ones beyond one.
              string jobFilename = DetermineCorrectPersistencyFile(theSavedPersistencyDir, GetFilteredJobQueueName()
                                                                                    + "."
                                                                                    + jobId
                                                                                    + ".ser.");
              // If no file exists for a job ID, jobFilename is null and reading the job fails; the
              // catch below then drops the ID.
              string jobPath = Path.Combine(theSavedPersistencyDir, jobFilename ?? "");
              Job job = null;
              try
              {
                job = Job.ReadJob(jobPath);
                job.SetJobQueue(this, theSavedPersistencyDir);
                IDataObject inParameters = job.InParameters;
                if (inParameters == null)
                {
                  LogInfo("JobQueue.job loaded: " + job.ID);
                }
                else
                {
                  if (LogEvent.jobQueue.isOn)
                  {
                    StringBuilder sb = new StringBuilder(500);
                    sb.Append(this.ToString());
                    sb.Append(":");
                    sb.Append("JobQueue.job loaded: " + job.ID + " inParameters: ");
                    sb.Append(inParameters);
                    Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.jobQueue, sb.ToString());
                  }
                }
                // The sequence number is added before AddNewJob, so allJobSeqnos stays aligned
                // with allJobIDs; AddAllJob skips it because persistence is off here.
                int jobSeqno = int.Parse(jobFilename.Substring(jobFilename.LastIndexOf('.') + 1), CultureInfo.InvariantCulture);
                allJobSeqnos.Add(jobSeqno);
                AddNewJob(job);
              }
              catch (Exception e)
              {
                LogError("Error in loading JobQueue.job", e);
                // The failed ID is dropped and the index stepped back so the next ID, now at
                // position i, is not skipped.
                allJobIDs.RemoveAt(i);
                numOfJobIds--;
                i--;
              }
            }
          }
        }
        persistencyDir = theSavedPersistencyDir;
        // Rewriting the queue file removes any IDs dropped above from what is stored.
        SaveJobQueue(null, UPDATE);
      }
      // The thread runs Run, which loops only while it remains the thread stored in
      // jobQueueThread.
      jobQueueThread = ThreadUtil.CreateThread(Run);
      jobQueueThread.Name = jobQueueName + "Thread";
      jobQueueThread.IsBackground = true;
      ThreadUtil.StartThread(jobQueueThread);
    }
    #endregion

    #region IGetJobQueueExtendedProperties
    public virtual string ID
    {
      get
      {
        return id;
      }
    }
    #endregion
    #region IJobQueue Members
    string IJobQueue.JobQueueName
    {
      get
      {
        return name;
      }
    }
    #endregion
    #region IJobQueueEnable Members
    public virtual bool IsDisabled
    {
      get
      {
        return disabled;
      }
    }
    #endregion

    #region IJobQueueDisable Members
    /// <summary>
    /// Setting the mode persists it and posts a status event, plus an eligible-job event when the
    /// queue is disabled.
    /// </summary>
    public virtual DisablingMode DisablingMode
    {
      set
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("setDisablingMode(" + disablingMode + ")");
        }
        disablingMode = value;
        SaveJobQueue(null, UPDATE);
        FireJobQueueStatusChangedEvent();
        if (disabled)
        {
          FireJobQueueEligibleJobEvent(null);
        }
      }
      get
      {
        return disablingMode;
      }
    }
    #endregion

    #region IJobQueueInspect Members
    /// <summary>
    /// Returns a new list holding the jobs as they were when copied; later queue changes do not
    /// affect it.
    /// </summary>
    public virtual IList AllJobs
    {
      get
      {
        IList theJobs = new ArrayList();
        lock (allJobs)
        {
          int nrJobs = allJobs.Count;
          for (int i = 0; i < nrJobs; i++)
          {
            theJobs.Add(allJobs[i]);
          }
        }
        return theJobs;
      }
    }

    /// <summary>
    /// Returns jobs whose type is in jobType and whose status is in jobStatus; a null or empty
    /// array matches every value, so two nulls return every job.
    /// </summary>
    public virtual IList GetJobs(string[] jobType, JobStatus[] jobStatus)
    {
      IList theJobs = null;
      theJobs = new ArrayList();
      lock (allJobs)
      {
        IEnumerator jobsEnumerator = allJobs.GetEnumerator();
        while (jobsEnumerator.MoveNext())
        {
          Job job = (Job)jobsEnumerator.Current;
          bool typeMatch = true;
          if (jobType != null && jobType.Length != 0)
          {
            typeMatch = false;
            for (int i = 0; !typeMatch && i < jobType.Length; i++)
            {
              if (jobType[i].Equals(job.Type))
              {
                typeMatch = true;
              }
            }
          }
          bool jobStatusMatch = false;
          if (typeMatch)
          {
            jobStatusMatch = true;
            if (jobStatus != null && jobStatus.Length != 0)
            {
              jobStatusMatch = false;
              for (int i = 0; !jobStatusMatch && i < jobStatus.Length; i++)
              {
                if (jobStatus[i] == job.Status)
                {
                  jobStatusMatch = true;
                }
              }
            }
          }
          if (typeMatch)
          {
            if (jobStatusMatch)
            {
              theJobs.Add(job);
            }
          }
        }
      }
      return theJobs;
    }
    #endregion

    #region IJobQueueInspectMaxNr Members
    public virtual int MaxNrCompletedJobs
    {
      get
      {
        return maxNrCompletedJobs;
      }
    }
    #endregion
    #region IJobQueueInspectFailed Members
    public virtual int MaxNrFailedJobs
    {
      get
      {
        return maxNrFailedJobs;
      }
    }
    #endregion
    #region IJobQueueInspectCancelled Members
    public virtual int MaxNrCancelledJobs
    {
      get
      {
        return maxNrCancelledJobs;
      }
    }
    #endregion
    #region IJobQueueInspectEnableDisable Members
    /// <summary>
    /// Disabling keeps all lists as they are; it stops promotion of submitted jobs and makes
    /// EligibleJob return null.
    /// </summary>
    public virtual void DisabledMode()
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("DisabledMode()");
      }
      SetDisabled(true);
    }

    public virtual void EnabledMode()
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("enabledMode()");
      }
      SetDisabled(false);
    }
    #endregion

    #region IJobQueueInspectModify\jobs actions Members
    /// <summary>
    /// Public submit that passes Copy true to Job.Init.
    /// </summary>
    public virtual IJob SubmitJob(string jobName,
                            string jobType,
                            IDataObject inParameters,
                            int priority,
                            string submitterName,
                            string earliestTime,
                            string latestTime,
                            int retainTime)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("submitJob(" + jobName
                        + ", " + jobType
                        + ", " + inParameters
                        + ", " + priority
                        + ", " + submitterName
                        + ", " + earliestTime
                        + ", " + latestTime
                        + ", " + retainTime
                        + ")");
      }
      return SubmitJob(jobName, jobType, inParameters, priority, submitterName,
                        earliestTime, latestTime, retainTime, true);

    }
    /// <summary>
    /// Same as SubmitJob but passes Copy false to Job.Init.
    /// </summary>
    public virtual IJob SubmitContextJob(string jobName,
                            string jobType,
                            IDataObject inParameters,
                            int priority,
                            string submitterName,
                            string earliestTime,
                            string latestTime,
                            int retainTime)
    {
      if (LogEvent.jobQueue.isOn)
      {
        this.Log("submitContextJob(" + jobName
                        + ", " + jobType
                        + ", " + inParameters
                        + ", " + priority
                        + ", " + submitterName
                        + ", " + earliestTime
                        + ", " + latestTime
                        + ", " + retainTime
                        + ")");
      }
      return SubmitJob(jobName, jobType, inParameters, priority, submitterName,
                        earliestTime, latestTime, retainTime, false);

    }

    /// <summary>
    /// Only finished jobs (Completed, Failed or Cancelled) can be deleted; a job not in the queue
    /// or not finished throws JobException.
    /// </summary>
    public virtual void DeleteJob(IJob job)
    {
      lock (this)
      {
        if (LogEvent.jobQueue.isOn)
        {
          this.Log("deleteJob(" + job.ID + ")");
        }
        if (!allJobs.Contains(job))
        {
          ThrowJobException(JOB_NOT_IN_QUEUE + this);
        }
        else
        {
          JobStatus status = job.Status;
          if (status != JobStatus.Completed && status != JobStatus.Failed && status != JobStatus.Cancelled)
          {
            ThrowJobException(JOB_NOT_FINISHED + this);
          }
          else
          {
            RemoveJobPermanently((Job)job);
            FireJobQueueJobRemovedEvent((Job)job);
          }
        }
      }
    }
    #endregion

    #region IJobQueueAutoDisable
    /// <summary>
    /// Setting it posts a status event but is not written to the queue file.
    /// </summary>
    public virtual bool AutoDisabled
    {
      get
      {
        return autoDisableFailedJobs;
      }
      set
      {
        autoDisableFailedJobs = value;
        FireJobQueueStatusChangedEvent();
      }
    }
    #endregion

    #region IJobQueueSchedule
    /// <summary>
    /// Returns the head of eligibleJobs without removing it, or null when the list is empty or the
    /// queue is disabled.
    /// </summary>
    public virtual IJob EligibleJob
    {
      get
      {
        IJob job = null;
        lock (eligibleJobs)
        {
          if (eligibleJobs.Count > 0
            && !IsDisabled)
          {
            job = (IJob)eligibleJobs[0];
          }
        }
        return job;
      }
    }
    #endregion

    #region IDataObjectFactory Members
    /// <summary>
    /// Delegates to DataItemsFactoryUtil with the shared CONTEXT.
    /// </summary>
    public virtual IDataAttribute CreateDataAttribute(uint tag,
                          int dorlelioRepresentation,
                          int dicomRepresentation,
                          string objectType)
    {
      return DataItemsFactoryUtil.CreateDataAttribute(tag,
                 dorlelioRepresentation,
                 dicomRepresentation,
                 objectType,
                 null,
                 CONTEXT);
    }
    #endregion

    #region IDataAttributeFactory Members
    /// <summary>
    /// Creates the data object against the dictionary returned by the Dictionary property.
    /// </summary>
    public virtual IDataObject CreateDataObject(string type)
    {
      return DataItemsFactoryUtil.CreateDataObject(type, Dictionary, CONTEXT);
    }
    #endregion

    #region IDataAttributeValueFactory Members
    public virtual IDataAttributeValue CreateDataAttributeValue(int Representation,
                                    uint tag,
                                    string objectType)
    {
      return DataItemsFactoryUtil.CreateDataAttributeValue(Representation,
                       tag,
                       objectType,
                       null,
                       CONTEXT);
    }
    #endregion
    #region Implement IGetDictionaryIdentifiers: Members of dorlelioAPI and its realisation
    public virtual string DataDictionaryIdVersion
    {
      get
      {
        return Dictionary.DataDictionaryIdVersion;
      }
    }
    public virtual string DataDictionaryIdIssuer
    {
      get
      {
        return Dictionary.DataDictionaryIdIssuer;
      }
    }
    public virtual string DataDictionaryIdModality
    {
      get
      {
        return Dictionary.DataDictionaryIdModality;
      }
    }
    /// <summary>
    /// Every dictionary property of this class reads from DAIDictionaryUtil.PIMDictionary.
    /// </summary>
    public virtual IDataDictionary Dictionary
    {
      get
      {
        return DAIDictionaryUtil.PIMDictionary;
      }
    }
    #endregion
    #region IJobQueueEventEmitter Members
    /// <summary>
    /// Custom accessors change the handler under the queue lock, the same lock held while most
    /// events are fired.
    /// </summary>
    public event JobQueueEventHandler JobQueueJobAdded
    {
      add
      {
        lock (this)
        {
          jobAddedEventHandler += value;
        }
      }
      remove
      {
        lock (this)
        {
          jobAddedEventHandler -= value;
        }
      }
    }
    public event JobQueueEventHandler JobQueueJobRemoved
    {
      add
      {
        lock (this)
        {
          jobRemovedEventHandler += value;
        }
      }
      remove
      {
        lock (this)
        {
          jobRemovedEventHandler -= value;
        }
      }
    }

    public event JobQueueStatusEventHandler JobQueueStatusChanged
    {
      add
      {
        lock (this)
        {
          statusEventHandler += value;
        }
      }
      remove
      {
        lock (this)
        {
          statusEventHandler -= value;
        }
      }
    }

    public event JobQueueEligibleJobEventHandler JobQueueEligibleJob
    {
      add
      {
        lock (this)
        {
          eligibleJobEventHandler += value;
        }
      }
      remove
      {
        lock (this)
        {
          eligibleJobEventHandler -= value;
        }
      }
    }

    #endregion
    #region IJobQueue Members
    /// <summary>
    /// Returns the redo flag given to Init; the queue itself does not read it.
    /// </summary>
    public bool CanRedoCompletedJobs
    {
      get
      {
        return redoCompletedJobs;
      }
    }
    #endregion
  }
}

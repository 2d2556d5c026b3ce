/*
 * Runs jobs taken from registered job queues by pairing each started job with a performer created
 * by type from a factory, and drives both through their life cycle. The lists jobs and performers
 * hold a job and its performer at the same index, waitingJobs holds suspended jobs in descending
 * priority order, and all three are guarded by locking on the scheduler itself. Queue
 * notifications (OnEligibleJobEvent), performer notifications (PerformerChangedEvent) and most
 * public calls go to StateTransitions. It applies the first matching rule method, or, with no job
 * or performer given, runs CheckEligibleJobs to resume waiting jobs and start new ones up to the
 * concurrency limit. Disabling either holds back only new jobs (singleStepMode) or also disables
 * the performers of started ones (waitMode), and changes are announced through a posted event
 * queue. Shutdown disables the scheduler, waits until the performers list is empty, then shuts
 * down the queues and releases its lists.
 */
using System;
using System.Text;
using System.Collections;
using System.Threading;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;

using Zentevik.EvvaVex.Private.Interfaces.Job;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

using Convert = Zentevik.EvvaVex.Private.Base.Utilities.Convert;
using Factory = Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Factory;
using JobException = Zentevik.EvvaVex.Public.Exceptions.JobException;
using DORLELIOPerformerConstants = Zentevik.EvvaVex.Private.InformationModels.Performer.DORLELIOPerformerConstants;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;

namespace Zentevik.EvvaVex.Private.Base.Job.Scheduler
{
    /// <summary> JobScheduler implementation </summary>
    public class JobScheduler : MarshalByRefObject, IJobQueueEligibleJobEvents, IJobScheduler, IJobSchedulerEvents, IShutdown
    {
        /// <summary>
        /// Text returned by ToString and put in front of every log line; built once in the
        /// constructor from the hash code.
        /// </summary>
        private string id;
        /// <summary>
        /// How disabling acts: in singleStepMode EnabledJob still lets already started jobs run and
        /// holds back only SUBMITTED ones; in waitMode it holds back every job.
        /// </summary>
        private DisablingMode disablingMode = DisablingMode.singleStepMode;
        /// <summary>
        /// Upper bound on jobs that own a performer and are not parked in waitingJobs; compared in
        /// MaxConcurrencyReached and replaced by Init.
        /// </summary>
        private int maxConcurrency = 3;
        /// <summary>
        /// Cursor of the round-robin pass in CheckEligibleJobs, advanced and wrapped once per queue
        /// visited; starting at -1 makes the very first visit land on queue 0.
        /// </summary>
        private int lastQueueIndex = -1;
        /// <summary>
        /// A job found ACTIVE or WAITING with no performer is retried while its RetryCount is below
        /// this value and failed once it reaches it; with the default 1, RetryCount 0 means retry
        /// and RetryCount 1 means fail.
        /// </summary>
        private int maxRetryCount = 1;
        private bool disabled;
        // Performer factory.
        private Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformerFactory performerFactory;
        /// <summary>
        /// Registered queues; their order sets the order of the round-robin pass, and a queue's
        /// position is its index into the eligibleQues cache in CheckEligibleJobs.
        /// </summary>
        private ArrayList queues = new ArrayList();
        /// <summary>
        /// performers[i] runs jobs[i]; both lists are appended together in ExecutePerformer and
        /// shrunk together in Destroy, and GetPerformer and GetJob depend on that shared index.
        /// </summary>
        private ArrayList performers = new ArrayList();
        /// <summary>
        /// Jobs that currently own a performer, index-aligned with performers; SUBMITTED jobs still
        /// on a queue are not here, so the status indexer does not count them.
        /// </summary>
        private ArrayList jobs = new ArrayList();
        /// <summary>
        /// Suspended jobs, kept in descending priority order by AddWaitingJob; they keep their
        /// performer but are subtracted when MaxConcurrencyReached counts running work.
        /// </summary>
        private ArrayList waitingJobs = new ArrayList();

        #region events
        /// <summary>
        /// Backing delegate for the JobQueueEligibleJob event, combined and split only under the
        /// scheduler lock.
        /// </summary>
        private JobQueueEligibleJobEventHandler jobQueueEligibleJobHandler;
        /// <summary>
        /// Explicit accessors so subscription changes are serialized with the rest of the scheduler
        /// state through lock(this) and logged when scheduler logging is on.
        /// </summary>
        public event Zentevik.EvvaVex.Public.Interfaces.Job.Queue.JobQueueEligibleJobEventHandler JobQueueEligibleJob
        {
            add
            {
                lock (this)
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("JobQueueEligibleJob Event subscribed : " + value.ToString());
                    }

                    this.jobQueueEligibleJobHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("JobQueueEligibleJob Event un subscribed : " + value.ToString());
                    }

                    this.jobQueueEligibleJobHandler -= value;
                }
            }
        }
        /// <summary>
        /// Subscribers to JobSchedulerChanged; FireJobSchedulerChangedEvent posts this delegate to
        /// an event queue rather than invoking it directly.
        /// </summary>
        private JobSchedulerEventHandler eventHandler;
        /// <summary>
        /// Removal callback handed to each PostedEvent so the event queue can detach a single
        /// target from eventHandler; the cast throws if the target is not a
        /// JobSchedulerEventHandler.
        /// </summary>
        private void RemoveJobSchedulerTarget(object sender, Delegate target)
        {
            this.eventHandler -= (JobSchedulerEventHandler)target;
        }
        /// <summary>
        /// Announces changes to the disabled flag and the disabling mode; handlers receive the
        /// scheduler and the disabled value at the time of posting.
        /// </summary>
        public event JobSchedulerEventHandler JobSchedulerChanged
        {
            add
            {
                lock (this)
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("JobSchedulerChanged Event subscribed : " + value.ToString());
                    }

                    this.eventHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("JobSchedulerChanged Event un subscribed : " + value.ToString());
                    }

                    this.eventHandler -= value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the id from the hash code in hex and obtains the performer factory by name from
        /// the broker; ExecutePerformer needs this factory, and Shutdown clears it.
        /// </summary>
        public JobScheduler()
        {
            id = "JobScheduler@" + Convert.ToHexString(GetHashCode(), 0, false);
            performerFactory = (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformerFactory)Factory.CreateInstance("PerformerFactory");
        }

        #region interface methods
        /// <summary>
        /// Finds a job's performer through the index shared by jobs and performers. Throws
        /// JobException when the job is not in jobs, when that index has no counterpart in
        /// performers, or when the slot holds null; StateTransitions and CheckEligibleJobs catch it
        /// to learn that a job has no performer here.
        /// </summary>
        public IPerformer GetPerformer(IJob job)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("GetPerformer(" + job + ")");
            }

            lock (this)
            {
                IPerformer performer = null;
                int index = jobs.IndexOf(job);

                // The upper bound check keeps a length mismatch between the two lists from turning
                // into an ArgumentOutOfRangeException.
                if (index >= 0 && index < performers.Count)
                {
                    performer = (IPerformer)performers[index];

                    if (performer == null)
                    {
                        ThrowJobException("null Performer for Job " + job);
                    }

                    return performer;
                }

                if (index < 0)
                {
                    ThrowJobException("Job not under control of JobScheduler: " + job);
                }
                else
                {
                    ThrowJobException("No corresponding Performer found for: " + job);
                }

                // ThrowJobException always throws, so this line is never reached; it only
                // satisfies the compiler's rule that every path returns a value.
                return null;
            }
        }
        /// <summary>
        /// Mirror of GetPerformer: locates the performer in performers and returns the job at the
        /// same index, throwing JobException for an unknown performer, a missing partner or a null
        /// slot. Destroy starts its lookup here, and StateTransitions uses it to turn a performer
        /// notification into a job.
        /// </summary>
        public IJob GetJob(IPerformer performer)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("GetJob(" + performer + ")");
            }

            lock (this)
            {
                int index = performers.IndexOf(performer);

                if (index >= 0 && index < jobs.Count)
                {
                    IJob job = (IJob)jobs[index];

                    if (job == null)
                    {
                        ThrowJobException("null job for Performer" + performer);
                    }

                    return job;
                }

                if (index < 0)
                {
                    ThrowJobException("Performer not under control of JobScheduler: " + performer);
                }
                else
                {
                    ThrowJobException("No corresponding Job found: " + performer);
                }

                return null;
            }
        }
        /// <summary>
        /// Callers hold the scheduler lock. Enabling reruns general scheduling so held-back jobs
        /// can start or resume. Disabling in waitMode sends each queue a job-less eligible event,
        /// so OnEligibleJobEvent rechecks every job of that queue and DisablePerformer can act.
        /// Disabling in singleStepMode needs no more, since EnabledJob keeps started jobs running
        /// and new ones simply are not started.
        /// </summary>
        private void SetDisabled(bool disableFlag)
        {
            disabled = disableFlag;
            FireJobSchedulerChangedEvent();
            if (disableFlag == false)
            {
                StateTransitions(null, -1, null, -1);
            }
            else if (disablingMode == DisablingMode.waitMode)
            {
                for (int i = 0; i < queues.Count; i++)
                {
                    OnEligibleJobEvent((IJobQueue)queues[i], null);
                }
            }
        }

        #endregion

        #region IShutdown Members
        /// <summary>
        /// Disables the scheduler in singleStepMode so no new job starts while started ones run on.
        /// It then waits for the performers list to empty before detaching from and shutting down
        /// each queue and dropping the job lists. Blocks the calling thread for as long as any
        /// performer remains.
        /// </summary>
        public void Shutdown()
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("Shutdown()");
            }
            // disable running jobs...
            DisablingMode = DisablingMode.singleStepMode;
            // Disabling after the mode change means SetDisabled sees singleStepMode and skips the
            // per-queue waitMode pass.
            DisabledMode();
            int count = performers.Count;

            // Each round rereads performers.Count, which falls only when Destroy removes a
            // performer after its job completes, fails, or is cancelled or aborted.
            while (count > 0)
            {
                // Monitor.Wait requires the caller to own the lock of the object waited on;
                // locking the current thread object meets that, and the wait then pauses up to
                // 5000 ms (500 * 10) between checks unless that object is pulsed.
                lock (Thread.CurrentThread)
                {
                    try
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Waiting till " + count + " performers are finished....");
                        }
                        Monitor.Wait(Thread.CurrentThread, TimeSpan.FromMilliseconds((500 * 10)));
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    count = performers.Count;
                }
            }

            // remove eventhandler for JobQueue & shutdown queue if needed
            lock (this)
            {
                count = queues.Count;
                for (int i = 0; i < count; i++)
                {
                    IJobQueue queue = (IJobQueue)queues[i];

                    // Unsubscribing with a new delegate works because delegate removal matches on
                    // target and method, the same pair AddQueue attached.
                    if (queue is IJobQueueEligibleJobEvents)
                    {
                        ((IJobQueueEligibleJobEvents)queue).JobQueueEligibleJob -= new JobQueueEligibleJobEventHandler(OnEligibleJobEvent);
                    }

                    // Only queues that implement IShutdown are shut down; any other queue is just
                    // dropped with the list.
                    if (queue is IShutdown)
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Shutting down: " + queue);
                        }

                        ((IShutdown)queue).Shutdown();
                    }
                }
                // A new empty list, so Queues and the round-robin pass see no queues afterwards.
                queues = new ArrayList();
            }

            // Force garbage collector clean work
            if (LogEvent.jobScheduler.isOn)
            {
                Log("getting rid of all instance variables....");
            }

            // performers is already empty once the wait loop ends; with performerFactory null, a
            // later ExecutePerformer call fails when creating a performer and takes its error
            // path.
            lock (this)
            {
                //... derefence member to enable GC to destruct object
                performerFactory = null;
                performers = new ArrayList();
                jobs = new ArrayList();
                waitingJobs = new ArrayList();
            }

            GarbageCollector.SuggestGC();

            if (LogEvent.jobScheduler.isOn)
            {
                Log("Shutdown() ready...");
            }
        }
        #endregion
        /// <summary>
        /// Counts running work as performers minus parked waiting jobs. Example: 4 performers with
        /// 2 of their jobs in waitingJobs and MaxConcurrency 3 gives 2 &gt;= 3, false, so one more
        /// job may start or resume. Reads the MaxConcurrency property, which also logs.
        /// </summary>
        private bool MaxConcurrencyReached
        {
            get
            {
                return ((performers.Count - waitingJobs.Count) >= MaxConcurrency);
            }
        }
        /// <summary>
        /// Inserts a suspended job so waitingJobs stays in descending priority order, ahead of
        /// existing jobs of equal priority. It scans from the tail for the last entry of strictly
        /// higher priority and inserts right after it, or at the front if none. Example: into
        /// [9,5,5,2] a priority 5 job stops at index 0 and lands at index 1, giving [9,5new,5,5,2];
        /// a priority 1 job stops at index 3 and is appended.
        /// </summary>
        private void AddWaitingJob(IJob waitingJob)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                // These assertions run only when scheduler logging is on; they check that only
                // WAITING jobs enter and none enters twice.
                Assertion.Assert((waitingJob.Status == JobStatus.WAITING), "adding none WAITING job");
                Assertion.Assert((waitingJobs.IndexOf(waitingJob) == -1), "adding already existing WAITING job");
            }

            int priority = waitingJob.Priority;
            int count = waitingJobs.Count;
            int insertIndex = 0;
            for (int i = count - 1; i >= 0; --i)
            {
                if (priority < ((IJob)waitingJobs[i]).Priority)
                {
                    insertIndex = i + 1;
                    break;
                }
            }
            waitingJobs.Insert(insertIndex, waitingJob);
        }
        /// <summary>
        /// ContinueJob calls this before resuming, and CheckEligibleJobs relies on that removal
        /// when it steps its loop index back.
        /// </summary>
        private void RemoveWaitingJob(IJob waitingJob)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Assertion.Assert((waitingJobs.IndexOf(waitingJob) != -1), "waitingJob does not exist");
            }

            waitingJobs.Remove(waitingJob);
        }
        /// <summary> Creates performer, set startValues, adds jobs and creates performer and starts processing </summary>
        private void ExecutePerformer(IJob eligibleJob)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("executePerformer(" + eligibleJob.ID + ")");
            }

            // complete is set once the job and performer are registered, just before the job is
            // started; the error path calls StartJob itself only if that point was never reached,
            // so the job goes through a start before it is failed.
            bool complete = false;
            IPerformer p = null;

            string jobType = eligibleJob.Type;

            try
            {
                // The job type selects the performer class; the performer receives the job's input
                // parameters and current progress and begins in Auto run mode.
                p = performerFactory.CreatePerformerOfType(jobType);
                p.SetStartValues(eligibleJob.InParameters, eligibleJob.Progress, PerformerRunMode.Auto);

                ((IPerformerProgressEvents)p).PerformerProgressChanged += new PerformerProgressEventHandler(((IPerformerProgressNotify)eligibleJob).PerformerProgressChangedEvent);
                ((IUserProgressEvents)p).UserProgressChanged += new UserProgressEventHandler(((IUserProgressNotify)eligibleJob).UserProgressChangedEvent);
                ((IPerformerEvents)p).PerformerChanged += new PerformerEventHandler(PerformerChangedEvent);

                // Subtask progress is wired only when both the performer and the job support it;
                // Destroy applies the same test when unwiring.
                ISubtaskProgressEvent subtaskProgressEvent = p as ISubtaskProgressEvent;
                ISubtaskProgressNotify subtaskProgressNotify = eligibleJob as ISubtaskProgressNotify;

                if (subtaskProgressEvent != null && subtaskProgressNotify != null)
                {
                    subtaskProgressEvent.SubtaskProgressChanged += new SubtaskProgressEventHandler(subtaskProgressNotify.SubtaskProgressEventHandler);
                }

                // Appending both in one step keeps jobs[i] and performers[i] paired; from here on
                // GetPerformer and GetJob find them and MaxConcurrencyReached counts them.
                jobs.Add(eligibleJob);
                performers.Add(p);

                complete = true;
                // The job is started before the performer, so any PerformerChanged notification
                // raised during p.Start already finds the job registered and started.
                StartJob(eligibleJob, p);

                p.Start();
            }
            catch (Exception t)
            {
                // A null p means the factory call failed, so no events were wired and nothing was
                // added to the lists.
                if (p == null)
                {
                    LogError("Unable to create performer for JobType " + jobType + ": ", t);
                }
                else
                {
                    LogError("executePerformer(" + eligibleJob.ID + ") error in starting job or performer", t);
                }

                try
                {
                    if (!complete)
                    {
                        StartJob(eligibleJob, p);
                    }

                    ((IJobUpdate)eligibleJob).Fail();
                }
                catch (Exception t2)
                {
                    LogError("executePerformer(" + eligibleJob.ID + ") error in job.Fail()", t2);
                }
                finally
                {
                    if (p != null)
                    {
                        // Destroy unwires the events and removes the pair; if the failure came
                        // before registration, its lookup throws and is only logged.
                        Destroy(p);
                    }

                    // Rescheduling in the finally block offers the slot freed by the failure to
                    // the next eligible job even when Fail itself threw.
                    StateTransitions(null, -1, null, -1);
                }
            }
        }
        /// <summary>
        /// An interactive job with an interactive performer gets it through StartInteractive; any
        /// other job receives the performer through IJobPerformer when supported and is then
        /// started through IJobUpdate.
        /// </summary>
        private void StartJob(IJob j, IPerformer p)
        {
            if (j is IInteractiveJobUpdate && p is IInteractive)
            {
                ((IInteractiveJobUpdate)j).StartInteractive(p as IInteractive);
            }
            else
            {
                if (j is IJobPerformer)
                {
                    ((IJobPerformer)j).Performer = p;
                }

                ((IJobUpdate)j).Start();
            }
        }
        /// <summary>
        /// Fills free concurrency slots in two passes. eligibleQues caches, per queue index, -1 for
        /// not yet asked, -2 for no usable job (none, not enabled, or JobException), or that job's
        /// priority. Pass one walks waitingJobs in priority order and either resumes each enabled
        /// one or first starts its queue's higher-priority job. Pass two serves queues round-robin,
        /// starting jobs while slots remain and trying single-stepping at the limit, until a round
        /// starts nothing.
        /// </summary>
        private void CheckEligibleJobs()
        {
            int index;
            int count = queues.Count;
            int[] eligibleQues = new int[count];

            for (index = 0; index < count; index++)
            {
                eligibleQues[index] = -1;
            }

            // first try the waiting jobs, in order of jobList
            count = waitingJobs.Count;
            // The limit is rechecked every iteration because each resume or start takes a slot.
            for (index = 0; index < count && !MaxConcurrencyReached; index++)
            {
                IJob waitingJob = (IJob)waitingJobs[index];

                if (waitingJob != null && EnabledJob(waitingJob))
                {
                    // The queue's position in queues is its index into the cache.
                    int queueIndex = queues.IndexOf(waitingJob.Queue);
                    IJob eligibleJob = null;

                    if (eligibleQues[queueIndex] == -1)
                    {
                        IJobQueue queue = (IJobQueue)queues[queueIndex];

                        try
                        {
                            eligibleJob = queue.EligibleJob;

                            if (eligibleJob == null || !EnabledJob(eligibleJob))
                            {
                                eligibleQues[queueIndex] = -2;
                            }
                            else
                            {
                                eligibleQues[queueIndex] = eligibleJob.Priority;
                            }
                        }
                        catch (JobException)
                        {
                            eligibleQues[queueIndex] = -2;
                        }
                    }

                    // Example: a waiting job of priority 5 is resumed when its queue offers
                    // nothing (-2) or a job of priority 5 or less, and yields when the queue
                    // offers priority 7.
                    if (eligibleQues[queueIndex] < 0 || (eligibleQues[queueIndex] <= waitingJob.Priority))
                    {
                        IPerformer performer = null;
                        try
                        {
                            performer = GetPerformer(waitingJob);
                        }
                        catch (JobException jobException)
                        {
                            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogStackTrace(LogEvent.jobScheduler, jobException);
                        }

                        // continueJob removes waitingJob from waitingJobs if the changes goes well
                        if (ContinueJob(waitingJob, waitingJob.Status, performer, (int)performer.Status))
                        {
                            // ContinueJob removed the job from waitingJobs, so the next entry
                            // moved into this index; stepping index and count back revisits that
                            // slot.
                            index--;
                            count--;
                        }
                    }
                    else
                    {
                        // When the cache was filled earlier in this pass, eligibleJob was not
                        // fetched in this iteration, so the queue is asked again.
                        if (eligibleJob == null)
                        {
                            eligibleJob = ((IJobQueue)queues[queueIndex]).EligibleJob;
                        }
                        // Resetting to -1 makes the next check query the queue again instead of
                        // reusing the priority of the job being started.
                        eligibleQues[queueIndex] = -1;
                        ExecutePerformer(eligibleJob);
                        // Only index steps back: waitingJobs is unchanged, and the same waiting
                        // job is weighed again against its queue's next candidate.
                        index--;
                    }
                }
            }
            // secondly try the jobs on the queues in order of queues
            // loop as long as jobs are started

            bool loopAgain = true;
            // Repeats whole rounds as long as the previous round started at least one job.
            while (loopAgain)
            {
                loopAgain = false;

                for (int i = 0; i < queues.Count; i++)
                {
                    // Advance and wrap the cursor; example with 3 queues and lastQueueIndex 1: the
                    // round visits 2, 0, 1.
                    lastQueueIndex++;
                    if (lastQueueIndex >= queues.Count)
                        lastQueueIndex = 0;

                    // Queues marked -2 in pass one or earlier in this call are skipped for the
                    // rest of the call.
                    if (eligibleQues[lastQueueIndex] != -2)
                    {
                        IJobQueue queue = (IJobQueue)queues[lastQueueIndex];
                        IJob eligibleJob = null;

                        try
                        {
                            eligibleJob = queue.EligibleJob;
                            if (eligibleJob == null || !EnabledJob(eligibleJob))
                            {
                                eligibleQues[lastQueueIndex] = -2;
                                continue;
                            }
                        }
                        catch (JobException)
                        {
                            eligibleQues[lastQueueIndex] = -2;
                            continue;
                        }

                        // Below the limit the job is started and another round is scheduled; at
                        // the limit SingleStepPerformer may switch a lower-priority running job of
                        // the same queue to single step, without scheduling another round.
                        if (!MaxConcurrencyReached)
                        {
                            loopAgain = true;
                            ExecutePerformer(eligibleJob);
                            continue;
                        }
                        else
                        {
                            SingleStepPerformer(eligibleJob, (int)eligibleJob.Status);
                            continue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A job may run only if it is SUBMITTED, WAITING or ACTIVE with no cancel, abort or
        /// disable flag, and neither its queue nor this scheduler is disabled, except that a
        /// disabled queue or scheduler in singleStepMode still passes non-SUBMITTED jobs. Example:
        /// with the scheduler disabled in singleStepMode an ACTIVE job passes and a SUBMITTED one
        /// does not; in waitMode both are held.
        /// </summary>
        private bool EnabledJob(IJob job)
        {
            JobStatus status = job.Status;

            if (status == JobStatus.SUBMITTED ||
                status == JobStatus.WAITING ||
                status == JobStatus.ACTIVE)
            {
                if ((job.CancelFlag == false) &&
                    (job.AbortFlag == false) &&
                    (job.IsDisabled == false))
                {
                    if ((job.Queue.IsDisabled == false) ||
                        (job.Queue.DisablingMode == DisablingMode.singleStepMode && status != JobStatus.SUBMITTED))
                    {
                        return (IsDisabled == false) ||
                        (DisablingMode == DisablingMode.singleStepMode && (status != JobStatus.SUBMITTED));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For an enabled SUBMITTED job below the limit, leaves the actual start to
        /// CheckEligibleJobs so queue order and priorities pick the job; it returns true even if
        /// another job is chosen.
        /// </summary>
        private bool ExecuteJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if (jobStatus == JobStatus.SUBMITTED && EnabledJob(job) && !MaxConcurrencyReached)
            {
                StateTransitions(null, -1, null, -1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides for an ACTIVE job without cancel or abort whose performer reports IDLE. If the
        /// job is no longer enabled, or its queue offers a SUBMITTED job of higher priority, the
        /// job is suspended and parked, the queue's eligible job is started when the scheduler is
        /// enabled, and scheduling reruns. Otherwise the performer is set back to Auto, enabled and
        /// resumed.
        /// </summary>
        private bool WaitJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.IDLE) &&
                    (jobStatus == JobStatus.ACTIVE) &&
                    (job.CancelFlag == false) &&
                    (job.AbortFlag == false))
            {
                IJob nextEligibleJob = null;

                try
                {
                    // A JobException from the queue leaves nextEligibleJob null, which removes
                    // only the priority trigger.
                    nextEligibleJob = job.Queue.EligibleJob;
                }
                catch (JobException)
                { }

                if (EnabledJob(job) == false ||
                        (nextEligibleJob != null &&
                            nextEligibleJob.Status == JobStatus.SUBMITTED &&
                            nextEligibleJob.Priority > job.Priority))
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Wait Job " + job.ID);
                    }

                    try
                    {
                        ((IJobUpdate)job).Suspend();
                        // If Suspend throws, AddWaitingJob is skipped and the job is not parked.
                        AddWaitingJob(job);
                    }
                    catch (Exception t)
                    {
                        LogError("waitJob(" + job.ID + ") error in job.Suspend()", t);
                    }

                    if (nextEligibleJob != null && !disabled)
                    {
                        ExecutePerformer(nextEligibleJob);
                    }

                    StateTransitions(null, -1, null, -1);
                }
                else
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Continue Performer " + job.ID);
                    }

                    AutoContinuePerformer(performer);
                    performer.EnabledMode();

                    try
                    {
                        performer.Resume();
                    }
                    catch (Exception t)
                    {
                        LogError("waitJob(" + job.ID + ") error in performer.Resume()", t);
                    }
                }

                // true in both branches, because the rule has consumed the transition whether it
                // parked or resumed the job.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resumes a WAITING job whose performer is IDLE, if the job is enabled and a slot is free;
        /// waiting jobs are left out of MaxConcurrencyReached, so resuming one takes a slot. The
        /// job leaves waitingJobs before the resumes, so a failure in either is logged but the job
        /// stays out of the list.
        /// </summary>
        private bool ContinueJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.IDLE) &&
                    (jobStatus == JobStatus.WAITING) &&
                    EnabledJob(job) &&
                    !MaxConcurrencyReached)
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Continue Job " + job.ID);
                }

                AutoContinuePerformer(performer);
                performer.EnabledMode();

                try
                {
                    RemoveWaitingJob(job);
                    performer.Resume();
                    ((IJobUpdate)job).Resume();
                }
                catch (Exception t)
                {
                    LogError("continueJob(" + job.ID + ") error in job.Resume()", t);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops a SUBMITTED job that carries a cancel or abort flag; no performer exists for it,
        /// so only the job is updated and no rescheduling follows.
        /// </summary>
        private bool CancelOrAbortSubmittedJob(IJob job, JobStatus jobStatus, IPerformer performer)
        {
            if ((jobStatus == JobStatus.SUBMITTED) &&
                    ((job.CancelFlag == true) ||
                        (job.AbortFlag == true)))
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Cancel/Abort submitted Job " + job.ID);
                }

                try
                {
                    ((IJobUpdate)job).Stop();
                }
                catch (Exception t)
                {
                    LogError("CancelOrAbortSubmittedJob(" + job.ID + ") error in job.Stop()", t);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Completes a cancel or abort once the performer reports IDLE or REJECTED: the job takes
        /// the performer's output parameters and loses its performer reference, the pair is
        /// destroyed, the job is stopped, and scheduling reruns to reuse the slot.
        /// </summary>
        private bool CancelOrAbortActiveJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.IDLE) ||
                    (performerStatus == (int)PerformerStatus.REJECTED))
            {
                if ((jobStatus == JobStatus.ACTIVE) ||
                        (jobStatus == JobStatus.WAITING))
                {
                    if ((job.CancelFlag == true) ||
                            (job.AbortFlag == true))
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Cancel Active Job " + job.ID);
                        }

                        ((IJobUpdate)job).OutParameters = performer.OutParameters;
                        if (job is IJobPerformer)
                        {
                            ((IJobPerformer)job).Performer = null;
                        }

                        this.Destroy(performer);

                        try
                        {
                            ((IJobUpdate)job).Stop();
                        }
                        catch (Exception t)
                        {
                            LogError("cancelActiveJob(" + job.ID + ") error in job.Stop()", t);
                        }

                        StateTransitions(null, -1, null, -1);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A job that is ACTIVE or WAITING but has no performer here, such as one already in that
        /// state when AddQueue passes it through StateTransitions, is retried while its RetryCount
        /// is below maxRetryCount.
        /// </summary>
        private bool RetryRecoveredJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((jobStatus == JobStatus.ACTIVE) || (jobStatus == JobStatus.WAITING))
            {
                if ((performer == null) && (job.RetryCount < maxRetryCount))
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Retry Recovered Job " + job.ID);
                    }

                    try
                    {
                        ((IJobUpdate)job).Retry();
                    }
                    catch (Exception t)
                    {
                        LogError("retryRecoveredJob(" + job.ID + ") error in job.retry()", t);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counterpart of RetryRecoveredJob: such a job is failed once RetryCount has reached
        /// maxRetryCount; the two RetryCount tests are complementary.
        /// </summary>
        private bool FailRecoveredJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((jobStatus == JobStatus.ACTIVE) || (jobStatus == JobStatus.WAITING))
            {
                if ((performer == null) && (job.RetryCount >= maxRetryCount))
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Fail Recovered Job " + job.ID);
                    }

                    try
                    {
                        ((IJobUpdate)job).Fail();
                    }
                    catch (Exception t)
                    {
                        LogError("failRecoveredJob(" + job.ID + ") error in job.Fail()", t);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fails an ACTIVE or WAITING job whose performer reports a status other than IDLE or
        /// RUNNING that no earlier rule took, for example REJECTED while the job is WAITING; the
        /// performer is destroyed first and scheduling reruns.
        /// </summary>
        private bool FailCrashedJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((jobStatus == JobStatus.ACTIVE) || (jobStatus == JobStatus.WAITING))
            {
                if ((performer != null) &&
                        (performerStatus != (int)PerformerStatus.IDLE) &&
                        (performerStatus != (int)PerformerStatus.RUNNING))
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Fail Crashed Job " + job.ID);
                    }

                    Destroy(performer);

                    try
                    {
                        ((IJobUpdate)job).Fail();
                    }
                    catch (Exception t)
                    {
                        LogError("failCrashedJob(" + job.ID + ") error in job.fail()", t);
                    }

                    StateTransitions(null, -1, null, -1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fails an ACTIVE job whose performer reports REJECTED, keeping the performer's output
        /// parameters on the job before the performer is destroyed.
        /// </summary>
        private bool FailRejectedJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.REJECTED) &&
                    (jobStatus == JobStatus.ACTIVE))
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Fail Rejected Job " + job.ID);
                }

                ((IJobUpdate)job).OutParameters = performer.OutParameters;
                Destroy(performer);

                try
                {
                    ((IJobUpdate)job).Fail();
                }
                catch (Exception t)
                {
                    LogError("failRejectedJob(" + job.ID + ") error in job.fail()", t);
                }

                StateTransitions(null, -1, null, -1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Completes an ACTIVE job whose performer reports FINISHED; output parameters are copied
        /// before Destroy discards the performer, and scheduling reruns to fill the freed slot.
        /// </summary>
        private bool CompleteJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.FINISHED) && (jobStatus == JobStatus.ACTIVE))
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Complete Job " + job.ID);
                }

                ((IJobUpdate)job).OutParameters = performer.OutParameters;
                Destroy(performer);

                try
                {
                    ((IJobUpdate)job).Complete();
                }
                catch (Exception t)
                {
                    LogError("completeJob(" + job.ID + ") error in job.complete()", t);
                }

                StateTransitions(null, -1, null, -1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the performer's hanging flag onto a RUNNING, ACTIVE job when it turns on;
        /// comparing with job.IsHanging keeps the update from repeating on every notification.
        /// </summary>
        private bool HangJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if (performerStatus == (int)PerformerStatus.RUNNING &&
                    jobStatus == JobStatus.ACTIVE &&
                    performer.IsHanging &&
                    !job.IsHanging)
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Hang Job " + job.ID);
                }

                ((IJobUpdate)job).IsHanging = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the job's hanging flag once its running performer is no longer hanging.
        /// </summary>
        private bool UnhangJob(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if (performerStatus == (int)PerformerStatus.RUNNING &&
                    jobStatus == JobStatus.ACTIVE &&
                    !performer.IsHanging &&
                    job.IsHanging)
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("Unhang Job " + job.ID);
                }

                ((IJobUpdate)job).IsHanging = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes a job's abort flag to a RUNNING or IDLE performer once; the performer.AbortFlag
        /// test stops repeats on later notifications. The job itself is stopped later by
        /// CancelOrAbortActiveJob, once the performer reports IDLE or REJECTED.
        /// </summary>
        private bool AbortPerformerRequest(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.RUNNING) ||
                    (performerStatus == (int)PerformerStatus.IDLE))
            {
                if ((jobStatus == JobStatus.ACTIVE) ||
                        (jobStatus == JobStatus.WAITING))
                {
                    if ((job.AbortFlag == true) &&
                            (performer.AbortFlag == false))
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Abort Performer " + job.ID);
                        }

                        performer.AbortRequest();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same as AbortPerformerRequest, for the cancel flag through CancelRequest.
        /// </summary>
        private bool CancelPerformerRequest(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.RUNNING) ||
                    (performerStatus == (int)PerformerStatus.IDLE))
            {
                if ((jobStatus == JobStatus.ACTIVE) ||
                        (jobStatus == JobStatus.WAITING))
                {
                    if ((job.CancelFlag == true) &&
                            (performer.CancelFlag == false))
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Cancel Performer " + job.ID);
                        }

                        performer.CancelRequest();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Disables a RUNNING or IDLE performer whose job EnabledJob now rejects, unless the
        /// performer is already disabled or already has a cancel or abort request, which the
        /// request rules handle.
        /// </summary>
        private bool DisablePerformer(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.RUNNING) ||
                    (performerStatus == (int)PerformerStatus.IDLE))
            {
                if ((jobStatus == JobStatus.ACTIVE) ||
                        (jobStatus == JobStatus.WAITING))
                {
                    if ((performer.IsDisabled == false) &&
                            (performer.CancelFlag == false) &&
                            (performer.AbortFlag == false) &&
                            (EnabledJob(job) == false))
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Disable Performer " + job.ID);
                        }

                        performer.DisabledMode();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-enables a disabled performer when EnabledJob accepts its job again, then tries
        /// ContinueJob, which acts only on a WAITING job with an IDLE performer and a free slot.
        /// </summary>
        private bool EnablePerformer(IJob job, JobStatus jobStatus, IPerformer performer, int performerStatus)
        {
            if ((performerStatus == (int)PerformerStatus.RUNNING) ||
                    (performerStatus == (int)PerformerStatus.IDLE))
            {
                if ((jobStatus == JobStatus.ACTIVE) ||
                        (jobStatus == JobStatus.WAITING))
                {
                    if ((performer.IsDisabled == true) && EnabledJob(job))
                    {
                        if (LogEvent.jobScheduler.isOn)
                        {
                            Log("Enable Performer " + job.ID);
                        }

                        performer.EnabledMode();
                        this.ContinueJob(job, jobStatus, performer, performerStatus);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For an enabled SUBMITTED job that cannot start, looks among running jobs of the same
        /// queue with lower priority, in Auto mode and still enabled, and switches the
        /// lowest-priority one's performer to SingleStep. Example: a SUBMITTED job of priority 5
        /// with running jobs of priority 2 and 4 picks 2; on a tie the earlier entry in jobs stays.
        /// Returns true for any enabled SUBMITTED job, even with no candidate.
        /// </summary>
        private bool SingleStepPerformer(IJob job, int jobStatus)
        {
            if ((jobStatus == (int)JobStatus.SUBMITTED) && EnabledJob(job))
            {
                IPerformer singleStepCandidate = null;
                IJob singleStepCandidateJob = null;
                // -1 is only a starting value; the first match is taken through the null test on
                // singleStepCandidate.
                int candidatePriority = -1;
                IJobQueue queue = job.Queue;
                int count = jobs.Count;

                for (int i = 0; i < count; i++)
                {
                    IPerformer p = (IPerformer)performers[i];
                    IJob j = (IJob)jobs[i];

                    // Comparing the queue objects limits candidates to the submitted job's own
                    // queue.
                    if ((j.Priority < job.Priority) &&
                            p.RunMode == PerformerRunMode.Auto &&
                            ((object)j.Queue).Equals(queue) &&
                            EnabledJob(j))
                    {
                        if ((singleStepCandidate == null) || (candidatePriority > j.Priority))
                        {
                            singleStepCandidate = p;
                            singleStepCandidateJob = j;
                            candidatePriority = j.Priority;
                        }
                    }
                }

                if (singleStepCandidate != null)
                {
                    if (LogEvent.jobScheduler.isOn)
                    {
                        Log("Single Step Performer " + singleStepCandidateJob.ID);
                    }

                    singleStepCandidate.RunMode = PerformerRunMode.SingleStep;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a performer to Auto run mode, undoing SingleStepPerformer; WaitJob and
        /// ContinueJob call it before resuming.
        /// </summary>
        private void AutoContinuePerformer(IPerformer performer)
        {
            performer.RunMode = PerformerRunMode.Auto;
        }

        /// <summary>
        /// Central dispatcher. Given only a performer it looks up the job, treating a failed lookup
        /// as SUBMITTED with no job; given only a job it looks up the performer, using null with
        /// UNKNOWN status on failure; given neither it runs CheckEligibleJobs and returns. A status
        /// of -1 means read the current one. Rule methods are then tried in order and the first
        /// returning true ends the call.
        /// </summary>
        private void StateTransitions(IPerformer aPerformer, int performerStatus, IJob aJob, int jobStatus)
        {
            IPerformer performer = aPerformer;
            IJob job = aJob;

            if (performer != null && job == null)
            {
                if (performerStatus == -1)
                {
                    performerStatus = (int)performer.Status;
                }

                try
                {
                    job = GetJob(performer);
                    jobStatus = (int)job.Status;
                }
                catch (JobException)
                {
                    job = null;
                    jobStatus = (int)JobStatus.SUBMITTED;
                }
            }
            else if (performer == null && job != null)
            {
                if (jobStatus == -1)
                {
                    jobStatus = (int)job.Status;
                }

                try
                {
                    performer = GetPerformer(job);
                    performerStatus = (int)performer.Status;
                }
                catch (JobException)
                {
                    performer = null;
                    performerStatus = (int)PerformerStatus.UNKNOWN;
                }
            }
            else if (performer == null && job == null)
            {
                CheckEligibleJobs();
                return;
            }
            else
            {
                if (jobStatus == -1)
                {
                    jobStatus = (int)job.Status;
                }

                if (performerStatus == -1)
                {
                    performerStatus = (int)performer.Status;
                }
            }

            // Order matters: the request rules precede CancelOrAbortActiveJob, so an IDLE
            // performer of a flagged job is first asked to stop, and on a later notification with
            // its own flag set the job is stopped and the pair destroyed.
            if (AbortPerformerRequest(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (CancelPerformerRequest(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (CancelOrAbortActiveJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (CancelOrAbortSubmittedJob(job, (JobStatus)jobStatus, performer))
            {
                return;
            }

            // Disable and enable come before the completion rules but require RUNNING or IDLE, so
            // a FINISHED or REJECTED performer passes them by.
            if (DisablePerformer(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (EnablePerformer(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (HangJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }
            if (UnhangJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (FailRejectedJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (CompleteJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            // ExecuteJob precedes SingleStepPerformer: an enabled SUBMITTED job below the limit
            // triggers general scheduling, and single-stepping is tried only at the limit.
            if (ExecuteJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (ContinueJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            // Retry is tried before fail; their RetryCount tests split performer-less jobs between
            // them.
            if (RetryRecoveredJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (FailRecoveredJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            if (SingleStepPerformer(job, jobStatus))
            {
                return;
            }

            if (WaitJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            // As the last rule, FailCrashedJob sees an unusual performer status only after every
            // specific rule has declined.
            if (FailCrashedJob(job, (JobStatus)jobStatus, performer, performerStatus))
            {
                return;
            }

            // Accepted intermediate states
            if ((performerStatus == (int)PerformerStatus.RUNNING) && (jobStatus == (int)JobStatus.ACTIVE))
            {
                return;
            }

            if ((performerStatus == (int)PerformerStatus.IDLE) && (jobStatus == (int)JobStatus.WAITING))
            {
                return;
            }

            if ((performerStatus == (int)PerformerStatus.UNKNOWN) && (jobStatus == (int)JobStatus.SUBMITTED))
            {
                return;
            }

            // Accepted terminate states
            if ((performer == null) &&
                    ((jobStatus == (int)JobStatus.COMPLETED) || (jobStatus == (int)JobStatus.FAILED)))
            {
                return;
            }

            if ((performer == null) && (jobStatus == (int)JobStatus.DESTROYED))
            {
                return;
            }

            // An unmatched combination is only logged; no job or performer state is changed.
            LogError("Invalid status: " + DORLELIOPerformerConstants.performerStatusStrings[performerStatus] +
                     "[" + performer + "] " + jobStatus + "[" + job + "]", null);
        }
        /// <summary> Destroys performer and its series - make sure suppoted interface
        /// is in unsubscribed</summary>
        private void Destroy(IPerformer performerToDestroy)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("Destory : " + performerToDestroy.ToString());
            }

            // Looks up the performer's job and then that job's performer again; only if the round
            // trip yields the same performer are events unwired and the pair removed, so a
            // mismatch between jobs and performers is logged instead of removing the wrong
            // entries.
            IJob job = null;
            IPerformer performerInJob = null;

            try
            {
                job = GetJob(performerToDestroy);
                performerInJob = GetPerformer(job);

                if (performerInJob.Equals(performerToDestroy))
                {
                    ((IPerformerProgressEvents)performerInJob).PerformerProgressChanged -= new PerformerProgressEventHandler(((IPerformerProgressNotify)job).PerformerProgressChangedEvent);
                    ((IPerformerEvents)performerInJob).PerformerChanged -= new PerformerEventHandler(PerformerChangedEvent);
                    ((IUserProgressEvents)performerInJob).UserProgressChanged -= new UserProgressEventHandler(((IUserProgressNotify)job).UserProgressChangedEvent);
                    ISubtaskProgressEvent subtaskProgressEvent = performerInJob as ISubtaskProgressEvent;
                    ISubtaskProgressNotify subtaskProgressNotify = job as ISubtaskProgressNotify;

                    if (subtaskProgressEvent != null && subtaskProgressNotify != null)
                    {
                        subtaskProgressEvent.SubtaskProgressChanged -= new SubtaskProgressEventHandler(subtaskProgressNotify.SubtaskProgressEventHandler);
                    }

                    // A failure inside the performer's own Destroy is logged and does not stop
                    // removal from the lists, so the slot is freed either way.
                    try
                    {
                        performerInJob.Destroy();
                    }
                    catch (Exception e)
                    {
                        LogError("Destroy of performer failed: " + performerInJob, e);
                    }

                    this.jobs.Remove(job);
                    this.performers.Remove(performerInJob);
                    // The job also leaves waitingJobs, so CheckEligibleJobs cannot try to resume a
                    // destroyed job.
                    this.waitingJobs.Remove(job);
                }
                else
                {
                    LogError("Job " + job + " <-> Performer " + performerInJob + " inconsistent", null);
                }
            }
            catch (Exception t)
            {
                // Lookup failures from GetJob or GetPerformer end here and are logged without
                // rethrowing, so callers carry on with their own cleanup.
                LogError("inconsistent Job " + job + " <-> Performer " + performerInJob, t);
            }
        }
        /// <summary>
        /// Posts the change to the shared PostedEventQueue for delivery; the current handler list
        /// and the disabled flag are captured when posting.
        /// </summary>
        private void FireJobSchedulerChangedEvent()
        {
            if ((eventHandler != null) && (eventHandler != null))
            {
                if (LogEvent.jobScheduler.isOn)
                {
                    Log("fireJobSchedulerChangedEvent(" + disabled + ")");
                }

                JobSchedulerEventHandler jobSchedulerEventHandler = eventHandler;
                PostedEvent postEvent = new PostedEvent(jobSchedulerEventHandler, new object[] { this, disabled }, new RemoveTargetDelegate(RemoveJobSchedulerTarget));
                PostedEventQueue.EventQueue.PostEvent(postEvent);
            }
        }
        /// <summary>
        /// Entry point for performer notifications wired in ExecutePerformer. The status and
        /// hanging arguments are used only for logging; under the scheduler lock, StateTransitions
        /// reads the performer's current status itself (-1) and finds its job.
        /// </summary>
        public void PerformerChangedEvent(IPerformer performer, PerformerStatus status, bool hanging)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("PerformerChangedEvent : " + performer.GetType().Name + ", Status : " + status + ", IsHanging :" + hanging);
            }

            lock (this)
            {
                StateTransitions(performer, -1, null, -1);
            }
        }
        /// <summary>
        /// Logs when enabled and always throws JobException, which is why GetPerformer and GetJob
        /// keep a dead return after calling it.
        /// </summary>
        private void ThrowJobException(string str)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("JobException: " + str);
            }

            throw new JobException(str);
        }
        /// <summary>
        /// Puts the scheduler id in front of the message; does nothing when scheduler logging is
        /// off, so calls without their own LogEvent check stay quiet then.
        /// </summary>
        private void Log(string str)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                StringBuilder sb = new StringBuilder(ToString());
                sb.Append(":");
                sb.Append(str);

                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.jobScheduler, sb.ToString());
            }
        }
        /// <summary>
        /// Unlike Log, always writes, at warning level; the exception may be null.
        /// </summary>
        private void LogError(string str, Exception t)
        {
            StringBuilder sb = new StringBuilder(ToString());
            sb.Append(":");
            sb.Append(str);

            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.jobScheduler, sb.ToString(), t);
        }

        public override string ToString()
        {
            return id;
        }

        #region IJobScheduler methods

        /// <summary>
        /// Sets the concurrency limit and retry bound under the lock; the assertion accepts -1 and
        /// above. No scheduling is triggered here; the new limit applies from the next
        /// StateTransitions call.
        /// </summary>
        public virtual void Init(int maxConcurrencyIn, int maxRetryCountIn)
        {
            lock (this)
            {
                Assertion.Assert((maxConcurrencyIn >= -1), "Invalid maxConcurrency");
                maxConcurrency = maxConcurrencyIn;
                maxRetryCount = maxRetryCountIn;
            }

            if (LogEvent.jobScheduler.isOn)
            {
                Log("Init(" + maxConcurrency + "," + maxRetryCount + ")");
            }
        }

        /// <summary> Called when an eligible job is fired from a job queue </summary>
        private void OnEligibleJobEvent(IJobQueue jobQueue, IJob job)
        {
            // A non-null job is evaluated at once if it carries a cancel or abort flag or is a
            // disabled ACTIVE or WAITING job, so these are handled even while the scheduler is
            // disabled; any other job is evaluated only when the scheduler is enabled.
            if (LogEvent.jobScheduler.isOn)
            {
                Log("OnEligibleJobEvent(" + jobQueue.ID + ", " + (job == null ? "null" : job.ID) + ")");
            }

            JobStatus jobStatus;
            int i;
            lock (this)
            {
                if (job != null)
                {
                    jobStatus = job.Status;
                    if ((job.CancelFlag == true) || (job.AbortFlag == true))
                    {
                        StateTransitions(null, -1, job, (int)jobStatus);
                    }
                    else if (jobStatus == JobStatus.ACTIVE && job.IsDisabled == true)
                    {
                        StateTransitions(null, -1, job, (int)jobStatus);
                    }
                    else if (jobStatus == JobStatus.WAITING && job.IsDisabled == true)
                    {
                        StateTransitions(null, -1, job, (int)jobStatus);
                    }
                    else if (disabled == false)
                    {
                        StateTransitions(null, -1, job, (int)jobStatus);
                    }
                }
                else if ((jobQueue.IsDisabled == true &&
                            jobQueue.DisablingMode == DisablingMode.waitMode) ||
                            (IsDisabled == true &&
                                disablingMode == DisablingMode.waitMode))
                {
                    // A job-less event while the queue or the scheduler is in waitMode rechecks
                    // each owned job of that queue so its performer can be disabled or re-enabled;
                    // the two waitMode branches do the same work. When no job owns a performer,
                    // general scheduling runs instead.
                    if (jobs.Count > 0)
                    {
                        for (i = 0; i < jobs.Count; i++)
                        {
                            job = (IJob)jobs[i];

                            if ((job != null) && ((object)job.Queue).Equals(jobQueue))
                            {
                                StateTransitions(null, -1, job, -1);
                            }
                        }
                    }
                    else
                    {
                        StateTransitions(null, -1, null, -1);
                    }
                }
                else if ((jobQueue.IsDisabled == false &&
                            jobQueue.DisablingMode == DisablingMode.waitMode) ||
                            (IsDisabled == false &&
                                disablingMode == DisablingMode.waitMode))
                {
                    if (jobs.Count > 0)
                    {
                        for (i = 0; i < jobs.Count; i++)
                        {
                            job = (IJob)jobs[i];

                            if ((job != null) && ((object)job.Queue).Equals(jobQueue))
                            {
                                StateTransitions(null, -1, job, -1);
                            }
                        }
                    }
                    else
                    {
                        StateTransitions(null, -1, null, -1);
                    }
                }
                else
                {
                    // Outside waitMode a job-less event only triggers general scheduling.
                    StateTransitions(null, -1, null, -1);
                }
            }
        }
        /// <summary>
        /// Before the queue is registered, each job already in it goes through StateTransitions, so
        /// cancelled SUBMITTED jobs are stopped and ACTIVE or WAITING jobs without a performer here
        /// are retried or failed. The queue is then added and subscribed, and general scheduling
        /// runs. Scheduling reached during the first loop does not yet see this queue.
        /// </summary>
        public virtual void AddQueue(IJobQueue jobQueue)
        {
            if (LogEvent.jobScheduler.isOn)
            {
                Log("AddQueue(" + jobQueue + ")");
            }

            lock (this)
            {
                IList jobsInQue = jobQueue.AllJobs;
                int numberOfJobsInQue = jobsInQue.Count;

                for (int j = 0; j < numberOfJobsInQue; j++)
                {
                    IJob jobInQue = (IJob)jobsInQue[j];

                    // Log checks the logging switch itself, so this unguarded call stays quiet
                    // when logging is off.
                    Log("StateTransitions: " + jobInQue.ID + ", " + jobInQue.Status);
                    StateTransitions(null, -1, jobInQue, -1);
                }

                queues.Add(jobQueue);
                ((IJobQueueEligibleJobEvents)jobQueue).JobQueueEligibleJob += new JobQueueEligibleJobEventHandler(OnEligibleJobEvent);
                StateTransitions(null, -1, null, -1);
            }
        }
        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while the scheduler changes
        /// its own list.
        /// </summary>
        public virtual IList Queues
        {
            get
            {
                Log("[Get]Queus :");

                lock (this)
                {
                    ArrayList tempJobQueues = new ArrayList();
                    if (queues != null)
                    {
                        foreach (var item in queues)
                        {
                            tempJobQueues.Add(item);
                        }
                    }
                    return tempJobQueues;
                }
            }
        }
        /// <summary>
        /// Same snapshot approach as Queues, for the performers list.
        /// </summary>
        public virtual IList Performers
        {
            get
            {
                Log("[Get]Performers :");

                lock (this)
                {
                    ArrayList tempPerformers = new ArrayList();
                    if (performers != null)
                    {
                        foreach (var item in performers)
                        {
                            tempPerformers.Add(item);
                        }
                    }
                    return tempPerformers;
                }
            }
        }
        public virtual bool IsDisabled { get { Log("[Get]IsDisabled : " + disabled); return disabled; } }
        /// <summary>
        /// Setting the mode announces it and, when the new mode is singleStepMode, reruns
        /// scheduling, because EnabledJob then lets started jobs continue while the scheduler or a
        /// queue is disabled.
        /// </summary>
        public virtual DisablingMode DisablingMode
        {
            get
            {
                Log("[Get]DisablingMode : " + disablingMode);
                return disablingMode;
            }
            set
            {
                Log("[Set]DisablingMode : " + disablingMode);
                lock (this)
                {
                    disablingMode = value;
                    FireJobSchedulerChangedEvent();
                    if (disablingMode == DisablingMode.singleStepMode)
                    {
                        StateTransitions(null, -1, null, -1);
                    }
                }
            }
        }
        public virtual int MaxConcurrency { get { Log("[Get]MaxConcurrency : " + maxConcurrency); return maxConcurrency; } }
        /// <summary>
        /// Counts entries in jobs whose status equals the given JobStatus value; only jobs that own
        /// a performer are counted, so SUBMITTED jobs still on a queue are not.
        /// </summary>
        public virtual int this[int jobStatus]
        {
            get
            {
                Log("[Get][Indexer] Jobs of type : " + jobStatus);

                int numberOfJobs = 0;

                lock (this)
                {
                    for (int i = 0, n = jobs.Count; i < n; i++)
                    {
                        IJob job = (IJob)jobs[i];
                        if ((int)job.Status == jobStatus)
                        {
                            numberOfJobs++;
                        }
                    }
                }

                return numberOfJobs;
            }
        }
        /// <summary>
        /// Public entry for disabling; takes the lock and lets SetDisabled announce the change and,
        /// in waitMode, recheck started jobs.
        /// </summary>
        public virtual void DisabledMode()
        {
            Log("DisabledMode()");

            lock (this)
            {
                SetDisabled(true);
            }
        }
        /// <summary>
        /// Public entry for enabling; SetDisabled reruns scheduling so held-back jobs can start or
        /// resume.
        /// </summary>
        public virtual void EnabledMode()
        {
            Log("EnabledMode()");

            lock (this)
            {
                SetDisabled(false);
            }
        }

        #endregion

        /// <summary>
        /// Explicit IJobScheduler indexer forwarding to the public one above.
        /// </summary>
        int IJobScheduler.this[int b]
        {
            get
            {
                return this[b];
            }
        }
    }
}

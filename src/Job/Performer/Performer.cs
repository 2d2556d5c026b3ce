/*
 * Runs a job as a sequence of steps on its own worker thread and reports status, step progress and
 * a 0..1 user progress through events. Callers call Init once, then SetStartValues to copy the
 * in-parameters, then Start; Start blocks until the worker thread has switched the status to
 * running. The worker's StateLoop reads the shared flags and counters under lock(this) and picks
 * one action per pass: complete, fail on cancel or abort, pause in a wait step, wait for
 * interactive input, or run the subclass's ExecuteStep and count it. Other threads steer it
 * through Resume, CancelRequest, AbortRequest and the disabled flag, and Monitor.Wait/PulseAll on
 * this wakes the worker. Failures write error codes into the out-parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Metrics;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.InformationModels.Performer;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using MUPerformer = Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using System.Runtime.CompilerServices;

namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
	/// <summary>
	/// Abstract base for step-driven performers. Subclasses supply ExecuteStep and may override the
	/// hooks InitializeSteps, AcquireResources, ReleaseResources, AdjustOutParameters and
	/// PerformerIsFinished. A subclass is treated as interactive only if it also implements
	/// IInteractive.
	/// </summary>
	public abstract class Performer : MarshalByRefObject, IDisposable, IPkgPerformer,
	                                  MUPerformer.IPerformer, ICancel, IGetDataDictionary,
	                                  IDataObjectFactory, IDataAttributeFactory,
	                                  MUPerformer.IPerformerEvents, MUPerformer.IPerformerProgressEvents,
	                                  IUserProgressEvents, IGetUserProgress,
	                                  IDataAttributeValueFactory, IPerformerTestProgressEvents
	{
		private const string INVALID_STATE = "Invalid state: ";
		/// <summary>
		/// Used by the OutParameters setter, which turns an in-parameter type such as
		/// "ScanInParams" into the out-parameter type "ScanOutParams".
		/// </summary>
		private const string IN_PARAMS_SUFFIX = "InParams";
		private const string OUT_PARAMS_SUFFIX = "OutParams";

		/// <summary>
		/// Attribute tag in the in-parameters whose data object becomes the audit trail context in
		/// SetStartValues.
		/// </summary>
		private const uint AUDIT_TRAIL_CONTEXT_TAG = 0x300110B7;
		/// <summary>
		/// Attribute tag in the out-parameters that holds the technical error code.
		/// CompleteExecution sets it to 0 on success, and the FailExecution overloads set the
		/// failure code.
		/// </summary>
		private const uint TECH_ERROR_TAG = 0x30012015;
		/// <summary>
		/// Attribute tag for the sub error code, written only when a nonzero sub code is passed to
		/// FailExecution.
		/// </summary>
		private const uint SUB_ERROR_CODE_TAG = 0x3001144D;

		// attributes --------------------------------------------------------

		private PerformanceTestProgressEventHandler initializeStepsDoneHandler;
		/// <summary>
		/// Test hooks raised on the worker thread, one after InitializeSteps and one just before
		/// CompleteExecution.
		/// </summary>
		private PerformanceTestProgressEventHandler completionStartedHandler;

		/// <summary>
		/// Recomputed in Init and SetStartValues, so a subclass that changes name before those
		/// calls shows the new name in logs.
		/// </summary>
		protected internal String id;

		private IDataObject inParameters = null;
		private IDataObject outParameters = null;

		private static string EOL = SystemConstants.eol;

		/// <summary>
		/// Numeric PerformerStatus shared by the caller thread and the worker thread; lock(this)
		/// plus Monitor.Wait/PulseAll on this coordinate the changes. Start requires 0. The code
		/// treats 1 as running and 2 as the wait step.
		/// </summary>
		private int status;
		private PerformerRunMode runMode = PerformerRunMode.NORMAL;
		private bool disabled = false;
		/// <summary>
		/// Set from other threads by CancelRequest and AbortRequest and never cleared here.
		/// StateLoop reads them on each pass and then fails the run with code 0.
		/// </summary>
		private bool cancelFlag = false;
		private bool abortFlag = false;
		/// <summary>
		/// While true, StateLoop runs no step; StartHanging and StopHanging toggle it, but only
		/// while running.
		/// </summary>
		private bool hanging = false;
		/// <summary>
		/// True only while the worker thread is blocked inside WaitingForInput. CancelRequest and
		/// AbortRequest use it to decide whether to wake that wait.
		/// </summary>
		private bool waitingForInputField = false;
		/// <summary>
		/// Number of steps done. Together with completion, the total step count, it drives the
		/// finish test and the default user progress fraction.
		/// </summary>
		private int progress;
		private float userProgress;
		/// <summary>
		/// Time in milliseconds of the last user progress event that was actually raised, used for
		/// throttling.
		/// </summary>
		private long userProgressEventTime = 0;
		/// <summary>
		/// Minimum gap in milliseconds between throttled user progress events; read from
		/// configuration, 300 if not set.
		/// </summary>
		private int userProgressFeedbackTime;
		private int completion = 0;
		private int[] inListenerUpdate = new int[] { 0 };
		private int[] inListenerUpdateProgress = new int[] { 0 };
		private int[] inListenerUpdateUserProgress = new int[] { 0 };
		/// <summary>
		/// Non-null from Start until the worker's Run returns; while set, SetStartValues only logs
		/// and returns.
		/// </summary>
		private System.Threading.Thread performerThread = null;

		/// <summary>
		/// Static, so one dictionary is loaded lazily and shared by every performer instance.
		/// </summary>
		private static IDataDictionary pimDictionary = null;

		/// <summary>
		/// Created only if timing logging was on when the object was built. Every later use checks
		/// for null.
		/// </summary>
		private Timing timing = null;

		private bool auditEnabled;

		/// <summary>
		/// Technical status from the last two-argument FailExecution call, kept for subclasses.
		/// </summary>
		protected int errorCodeOnFailure;
		protected internal bool interactive;
		/// <summary>
		/// Set by the interactive subclass to signal it is done. Both PerformerIsFinished and the
		/// input wait in WaitingForInput look at it.
		/// </summary>
		protected internal bool interactiveDone;
		private IAuditTrail auditTrailComponent;
		/// <summary>
		/// Non-null means Init has run. Destroy clears it, which lets Init be called again.
		/// </summary>
		protected internal IDataObject configData;
		private PerformerEventHandler eventHandler;
		private PerformerProgressEventHandler progressEventHandler;
		private UserProgressEventHandler userProgressEventHandler;

		protected internal string name = "Performer";

		// operations --------------------------------------------------------

		public Performer()
		{
			interactive = (this is IInteractive);
			// Reads the user progress throttle interval; 300 is the fallback when the
			// configuration has no value.
			userProgressFeedbackTime = Wall.RootGetInt("Performer", "userProgressFeedbackTime", 300);
			id = name + "@" + Utilities.Convert.ToHexString(GetHashCode(), 0, false);
			// Audit enablement is read once here; AuditTrailComponent and SetStartValues use this
			// snapshot.
			auditEnabled = AuditTrailUtil.IsAuditEnabled;
			if (LogEvent.timing.isOn)
			{
				if (timing == null)
				{
					timing = new Timing();
				}
			}
		}


		// Init has to be implemented such that subsequent calls are not possible (see setStartValue)
		public virtual void Init(IDataObject configurationData)
		{
			// Rebuilds the id from name and hash code before any logging, because a subclass may
			// have set name after construction.
			id = name + "@" + Utilities.Convert.ToHexString(GetHashCode(), 0, false);
			LogSet("Init(" + configurationData + ")");
			// A second Init without an intervening Destroy throws a JobException, so configuration
			// cannot be swapped silently.
			if (configData != null)
				ThrowJobException(name + " has already been initialized");
			configData = configurationData;
		}

		public virtual void SetStartValues(IDataObject theInParameters, int theProgress,
		                                    PerformerRunMode theRunMode)
		{
			id = name + "@" + Utilities.Convert.ToHexString(GetHashCode(), 0, false);
			LogSet("setStartValues(" + theInParameters + ", " + theProgress +
			       ", " + DORLELIOPerformerConstants.performerRunModeStrings[(int)theRunMode] +
			       ")");


			// Once Start has created the worker thread, new start values are ignored with only an
			// info log.
			if (performerThread != null)
			{
				Log.LogInfoAlways(LogEvent.performer,
				                  name + " has already been started");
				return;
			}
			else if (theProgress > 0)
			{
				// Resuming from a later step is not supported, so any positive start progress is
				// reset to 0 and the run begins at step 0.
				LogError("Not yet able to Start with progress > 0, starting from step 0",
				         null);
				theProgress = 0;
			}
			// Copy builds a new data object initialised from the argument. The result is null when
			// the argument is null or the broker cannot create one, and VerifyInParametersOk then
			// fails the run.
			inParameters = Copy(theInParameters);
			progress = theProgress;
			runMode = theRunMode;

			// With auditing on, the audit context comes from the in-parameters' audit tag. Reading
			// AuditTrailComponent creates the component lazily.
			if (auditEnabled)
			{
			    if (inParameters != null)
			    {
			        IDataObject audDataObject =
			            (IDataObject) inParameters.GetAttributeValue(AUDIT_TRAIL_CONTEXT_TAG);
			        if (audDataObject != null)
			        {
			            AuditTrailComponent.Context = audDataObject;
			        }
			        else if (LogEvent.performer.isOn)
			        {
			            Log.LogInfo(LogEvent.performer, "Audit Trail InParams are not initialised");
			        }
			    }
			}
		}

		public virtual IDataObject OutParameters
		{
			get { return outParameters; }
			set
			{
				// Retyping applies only to a "FOREIGN" value that also implements IPkgDataObject
				// while in-parameters exist. The suffix must appear after position 0, so a type of
				// exactly "InParams" is left unchanged.
				if (value != null && value.Type == "FOREIGN" && inParameters != null && value is IPkgDataObject)
				{
					string inParamType = inParameters.Type;
					if (inParamType != null)
					{
						int posLastInParams = inParamType.LastIndexOf(IN_PARAMS_SUFFIX);
						if (posLastInParams > 0)
						{
							StringBuilder type = new StringBuilder();
							type.Append(inParamType.Substring(0, posLastInParams));
							type.Append(OUT_PARAMS_SUFFIX);
							((IPkgDataObject) value).Type = type.ToString();
						}
					}
				}
				// Gives the value the shared dictionary if it supports get/set dictionary and has
				// none, before it is stored.
				SetDictionary(value);
				LogSet("setOutParameters(" + value + ")");
				outParameters = value;
			}
		}

		public virtual void DisabledMode()
		{
			LogSet("DisabledMode()");
			// StateLoop picks up the flag at the end of its current action. A disabled performer
			// then enters a wait step before its next step, and it ends a pending input wait once
			// that wait is woken.
			SetDisabled(true);
		}

		public virtual void EnabledMode()
		{
			LogSet("EnabledMode()");
			SetDisabled(false);
		}

		/// <summary>
		/// Sets the flag first, then wakes whichever wait the worker is in so the loop can see the
		/// flag and fail the run. If the worker is busy in a step, the flag is only noticed at the
		/// next pass.
		/// </summary>
		public virtual void CancelRequest()
		{
			LogSet("CancelRequest()");
			cancelFlag = true;
			lock (this)
			{
				// Status 2 is the wait step. Resume moves it to running and pulses, and the next
				// pass then sees the cancel flag.
				if (status == 2)
				{
					// waitStep
					try
					{
						Resume();
					}
					catch (System.Exception t)
					{
						LogError("CancelRequest(): failed to Resume()", t);
					}
				}
				else if (IsWaitingForInput)
				{
					try
					{
						ResumeFromWaitingForInput();
					}
					catch (System.Exception t)
					{
						LogError("CancelRequest(): failed to resumeWaitingForInput()",
						         t);
					}
				}
			}
		}


		/// <summary>
		/// Like CancelRequest, but it returns once a blocked worker has been woken. If the worker
		/// was in neither wait, or waking it threw, the performer is handed to a new AbortThread.
		/// </summary>
		public virtual void AbortRequest()
		{
			LogSet("AbortRequest()");
			abortFlag = true;
			lock (this)
			{
				if (status == 2)
				{
					// waitStep
					try
					{
						Resume();
						return;
					}
					catch (System.Exception t)
					{
						LogError("AbortRequest(): failed to Resume()", t);
					}
				}
				else if (IsWaitingForInput)
				{
					try
					{
						ResumeFromWaitingForInput();
						return;
					}
					catch (System.Exception t)
					{
						LogError("AbortRequest(): failed to ResumeFromWaitingForInput()",
						         t);
					}
				}
			}
			new AbortThread(this);
		}

		/// <summary>
		/// Hook for subclasses; the base only traces.
		/// </summary>
		protected internal virtual void ExecuteAbort()
		{
			LogSet("executeAbort()");
		}

		public virtual bool IsWaitingForInput
		{
			get { return waitingForInputField; }
		}


		/// <summary>
		/// Changes progress without raising any event, unlike MakeProgress.
		/// </summary>
		protected internal virtual void SetProgress(int theProgress)
		{
			LogSet("SetProgress(" + theProgress + ")");
			progress = theProgress;
		}

		// userProgress getter/setter methodes
		public virtual float UserProgress
		{
			get { return userProgress; }
			set { SetUserProgress(value, true); }
		}

		/// <summary>
		/// Rules: a negative value is ignored; a non-interactive performer never moves backwards
		/// (0.6 then 0.4 keeps 0.6); values above 1 are clamped (1.3 becomes 1.0). With fire false,
		/// the caller raises the event itself.
		/// </summary>
		private void SetUserProgress(float theUserProgress, bool fire)
		{
			LogSet("setUserProgress(" + theUserProgress + ")");
			if (theUserProgress < 0.0f)
				return;
			if (!interactive && theUserProgress < userProgress)
				return;
			if (theUserProgress > 1.0f)
			{
				userProgress = 1.0f;
			}
			else
			{
				userProgress = theUserProgress;
			}
			if (fire)
				FireUserProgressEvent(false);
		}

		// default performer userProgress calculation
		protected internal virtual void DefaultUserProgressCalculation()
		{
			LogSet("defaultUserProgressDetermination()");
			if (completion > 0)
			{
				SetUserProgress((float) (progress) / (float) completion, false);
			}
		}

		/// <summary>
		/// Raises the progress event only when the total actually changes; setting the same value
		/// twice fires once.
		/// </summary>
		protected internal virtual void SetCompletion(int value)
		{
			LogSet("SetCompletion(" + value + ")");
			bool changed = (completion != value);
			completion = value;
			if (changed)
				FirePerformerProgressChangedEvent();
		}

		// implemented using a template method
		public virtual void Start()
		{
			LogSet("Start()");
			StartLog();
			lock (this)
			{
				if (status != 0)
				{
					ThrowJobException(INVALID_STATE +
					                  DORLELIOPerformerConstants.performerStatusStrings[
						                  status]);
				}
				performerThread =
					ThreadUtil.CreateThread(new System.Threading.ThreadStart(Run));
				performerThread.Name = name;
				ThreadUtil.StartThread(performerThread);
				// block until the thread is running
				while (status == 0)
				{
					try
					{
						System.Threading.Monitor.Wait(this);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
			}
		}

		public virtual void Resume()
		{
			LogSet("Resume()");
			lock (this)
			{
				// Only a performer parked in the wait step can be resumed. Any other status is
				// logged and throws a JobException.
				if (status == 2)
				{
					// wait step
					status = 1;
					System.Threading.Monitor.PulseAll(this);
				}
				else
				{
					LogError(INVALID_STATE +
					         DORLELIOPerformerConstants.performerStatusStrings[status],
					         null);
					ThrowJobException(INVALID_STATE +
					                  DORLELIOPerformerConstants.performerStatusStrings[
						                  status]);
				}
			}
		}

		/// <summary>
		/// Tears the performer down. It refuses while running (status 1). A performer parked in a
		/// wait step is marked failed and pulsed, so WaitStep's loop exits without reacquiring
		/// resources. It then drops parameters, disposes the audit component and clears configData.
		/// </summary>
		public virtual void Destroy()
		{
			LogSet("Destroy()");

			int st;
			lock (this)
			{
				st = status;
				if (st == 1)
				{
					ThrowJobException(INVALID_STATE +
					                  DORLELIOPerformerConstants.
						                  performerStatusStrings[status]);
				}
				else if (st == 2)
				{
					// wait step or abnormal termination
					ReleaseResources(DORLELIOPerformerConstants.PERFORMER_FAILED);
					status = DORLELIOPerformerConstants.PERFORMER_FAILED;
					System.Threading.Monitor.PulseAll(this);
				}
			}
			inParameters = null;
			outParameters = null;
			IDisposable audDispose = auditTrailComponent as IDisposable;
			if (audDispose != null)
			{
				audDispose.Dispose();
			}
			auditTrailComponent = null;
			if (LogEvent.statistics.isOn)
				LogStatistics();
			configData = null;
			Utilities.GarbageCollector.SuggestGC();
		}


		// operations --------------------------------------------------------

		private void FirePerformerChangedEvent()
		{
			//first calculate usersprogress
			DefaultUserProgressCalculation();
			if (eventHandler != null)
			{
				LogSet("firePerformerChangedEvent(" +
				       DORLELIOPerformerConstants.
					       performerStatusStrings[status] +
				       ", " + hanging + ")");
				eventHandler(this, (PerformerStatus)status,
				             hanging);
			}
			FireUserProgressEvent(true);
		}

		/// <summary>
		/// Public so subclasses or owners can push progress. The user progress event that follows
		/// is throttled.
		/// </summary>
		public virtual void FirePerformerProgressChangedEvent()
		{
			//first calculate userProgress
			DefaultUserProgressCalculation();
			if (progressEventHandler != null)
			{
				LogSet("FirePerformerProgressChangedEvent(" + progress + ", " +
				       completion + ", " + outParameters + ")");
				progressEventHandler(this, progress, completion,
				                     outParameters);
			}
			FireUserProgressEvent(false);
		}

		/// <summary>
		/// Unless forced, an event is skipped when progress is below 1, the status is running and
		/// fewer than userProgressFeedbackTime ms have passed. With a 300 ms gap and the last event
		/// at 1000 ms, a call at 1200 is skipped and one at 1300 fires.
		/// </summary>
		private void FireUserProgressEvent(bool alwaysFire)
		{
			if (userProgressEventHandler != null)
			{
				// Converts local DateTime ticks to milliseconds since 1970; only differences
				// between readings are used.
				long timeNow = (DateTime.Now.Ticks - 621355968000000000L) / 10000;
				if (!alwaysFire)
				{
					if ((userProgress != 1f) && (status == 1) &&
					    ((timeNow - userProgressEventTime) <
					     userProgressFeedbackTime))
					{
						LogSet("ignore fireUserProgressEvent(" +
						       userProgress + ")");
						return;
					}
				}
				userProgressEventTime = timeNow;
				LogSet("fireUserProgressEvent(" + userProgress + ")");
				userProgressEventHandler(this, userProgress);
			}
		}

		/// <summary>
		/// Hook called with the status being entered (wait step, running, finished or failed); the
		/// base only traces.
		/// </summary>
		protected internal virtual void ReleaseResources(int newStatus)
		{
			LogSet("ReleaseResources(" +
			       DORLELIOPerformerConstants.performerStatusStrings[newStatus] +
			       ")");
		}

		/// <summary>
		/// Runs once on the worker thread before the first step. A NoConnectionException here fails
		/// the run; other exceptions reach StateLoop's outer catch.
		/// </summary>
		protected internal virtual void InitializeSteps()
		{
			LogSet("initializeSteps()");
		}

		/// <summary>
		/// Performs one step per call. Afterwards StateLoop calls AdjustOutParameters and
		/// MakeProgress unless the step failed the performer or started hanging.
		/// </summary>
		protected internal abstract void ExecuteStep();

		/// <summary>
		/// Returns false and fails the run with code 2 when in-parameters are missing, the verifier
		/// cannot be created or verification fails. Without a dictionary it returns true without
		/// checking.
		/// </summary>
		protected internal bool VerifyInParametersOk()
		{
			if (inParameters == null)
			{
				LogSet("inParameters empty");
				FailExecution(2);
				return false;
			}

			IDataObjectVerifier verifier = null;
			IDataDictionary dictProxy = Dictionary;

			try
			{
				LogSet("Verifying inParameters");
				verifier = (IDataObjectVerifier) Broker.GetBroker("DEFAULT").CreateInstance("IDataObjectVerifier");
			}
			catch (BrokerObjectCreationException e)
			{
				LogError("Could not Verify inParameters", e);
				FailExecution(2);
				return false;
			}

			if (dictProxy == null)
				return true;

			verifier.LogLevel = 2;
			verifier.DataObjectCheckLevel = 1;
			// Tolerates unknown ids, names, unsupported tags and unknown values, but not accession
			// number, patient id or encoding problems.
			verifier.SetAcceptanceTolerance(false, // accessionNumber
				false, // patientId
				true, // unknownId
				true, // unknownName
				true, // unsupportedTag
				true, // unknownValue
				false // unknownEncoding
				);
			verifier.InformationModelVerifyMode = 0;
			verifier.DataDictionary = dictProxy;

			bool result = verifier.VerifyDataObject(inParameters);

			if (!result)
			{
				LogSet("Verification of inParameters failed");
				FailExecution(2);
			}

			return result;
		}

		public virtual IAuditTrail AuditTrailComponent
		{
			get
			{
			    // Null is returned whenever auditing was off at construction.
			    if ((auditTrailComponent == null) && auditEnabled)
			    {
			        auditTrailComponent =
			            AuditTrailUtil.CreateAuditTrailComponent();
			    }
			    return auditTrailComponent;
			}
		}

		/// <summary>
		/// Counts one finished step and raises the progress event, which also updates user
		/// progress.
		/// </summary>
		protected internal virtual void MakeProgress()
		{
			progress++;
			LogSet("MakeProgress()");
			FirePerformerProgressChangedEvent();
		}

		protected internal virtual void AdjustOutParameters()
		{
			LogSet("adjustOutParameters()");
		}

		/// <summary>
		/// Only a running performer that is not already hanging can start; otherwise the call is
		/// just traced. A subclass may call it inside ExecuteStep, and that step is then not
		/// counted.
		/// </summary>
		protected internal void StartHanging()
		{
			if ((status == 1) && (!hanging))
			{
				LogSet("StartHanging()");
				hanging = true;
				FirePerformerProgressChangedEvent();
				FirePerformerChangedEvent();
			}
			else
			{
				LogSet("Performer status is " + status + " :: Hanging mode = " +
				       hanging);
			}
		}

		protected internal void StopHanging()
		{
			// Mirror of StartHanging, but it raises the status event before the progress event.
			if ((status == 1) && (hanging))
			{
				LogSet("StopHanging()");
				hanging = false;
				FirePerformerChangedEvent();
				FirePerformerProgressChangedEvent();
			}
			else
			{
				LogSet("Performer status is " + status + " :: Hanging mode = " +
				       hanging);
			}
		}

		/// <summary>
		/// Blocks the worker until there is a reason to go on: cancel, abort, disabled, new work
		/// (progress &lt; completion), interactiveDone or a status change. The conditions are
		/// rechecked only after a PulseAll on this, e.g. from ResumeFromWaitingForInput. Resources
		/// are released first and reacquired only if new work remains.
		/// </summary>
		private void WaitingForInput()
		{
			LogSet("WaitingForInput()");
			lock (this)
			{
				waitingForInputField = true;
				ReleaseResources(DORLELIOPerformerConstants.PERFORMER_RUNNING);
				while (!cancelFlag && !abortFlag && !disabled &&
				       (progress >= completion) && !interactiveDone &&
				       status == 1)
				{
					try
					{
						System.Threading.Monitor.Wait(this);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
				waitingForInputField = false;

				if (!cancelFlag && !abortFlag && !disabled &&
				    (progress < completion) && status == 1)
				{
					AcquireResources();
				}
			}
		}

		/// <summary>
		/// Wakes the input wait so it rechecks its conditions. Call it after changing completion,
		/// interactiveDone or the flags.
		/// </summary>
		protected internal virtual void ResumeFromWaitingForInput()
		{
			LogSet("ResumeFromWaitingForInput()");
			lock (this)
			{
				System.Threading.Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Releases resources, publishes the wait-step status and blocks until Resume sets running
		/// or Destroy sets failed. Resources are reacquired only when it resumes to running.
		/// </summary>
		private void WaitStep()
		{
			LogSet("WaitStep()");
			ReleaseResources(DORLELIOPerformerConstants.PERFORMER_WAIT_STEP);
			status = DORLELIOPerformerConstants.PERFORMER_WAIT_STEP;
			if (LogEvent.statistics.isOn)
				LogStatistics();
			FirePerformerChangedEvent();
			Utilities.GarbageCollector.SuggestGC();

			lock (this)
			{
				while (status == DORLELIOPerformerConstants.PERFORMER_WAIT_STEP)
				{
					try
					{
						System.Threading.Monitor.Wait(this);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
			}
			if (status == DORLELIOPerformerConstants.PERFORMER_RUNNING)
			{
				AcquireResources();
			}
		}

		protected internal virtual void AcquireResources()
		{
			LogSet("acquireResources()");
		}

		/// <summary>
		/// Finishes a run whose steps are done. An exception from ReleaseResources turns it into a
		/// failure. On success the error tag is set to 0 before the event fires, and the
		/// non-running status ends StateLoop.
		/// </summary>
		private void CompleteExecution()
		{
			LogSet("completeExecution()");
			try
			{
				ReleaseResources(DORLELIOPerformerConstants.PERFORMER_FINISHED);
			}
			catch (System.Exception e)
			{
				status = DORLELIOPerformerConstants.PERFORMER_FAILED;
				FailExecution(e);
				return;
			}
			if (LogEvent.statistics.isOn)
				LogStatistics();

			if (status == DORLELIOPerformerConstants.PERFORMER_FAILED)
			{
				FinishedLog("Failed");
			}
			else
			{
				status = DORLELIOPerformerConstants.PERFORMER_FINISHED;
				SetStatus(0, TECH_ERROR_TAG);
				FinishedLog("Completed");
			}
			FirePerformerChangedEvent();
		}

		/// <summary>
		/// Maps an exception to error codes: technical error by default, or the codes an
		/// IErrorReport carries, where an undefined code becomes technical error. A null exception
		/// still fails the run.
		/// </summary>
		public void FailExecution(System.Exception ex)
		{
			if (abortFlag)
				Log.LogNonRecoverableError(LogEvent.performer, "Abnormal Termination. Abort requested.");
			int errorCode = DORLELIOPerformerConstants.PERFORMER_TECHNICAL_ERROR;
			int subErrorCode = 0;
			if (ex != null)
			{
				LogError("FailExecution(): " + ex.Message, ex);
				Log.LogStackTrace(LogEvent.performer, ex);
				if (ex is IErrorReport)
				{
					errorCode = ((IErrorReport) ex).ErrorCode;
					subErrorCode = ((IErrorReport) ex).SubErrorCode;
					if (errorCode == DORLELIOPerformerConstants.PERFORMER_UNDEFINED)
					{
						errorCode = DORLELIOPerformerConstants.PERFORMER_TECHNICAL_ERROR;
					}
				}
			}

			FailExecution(errorCode, subErrorCode);
		}

		/// <summary>
		/// The first failure sets the status and releases resources; later calls only log the extra
		/// code. The finally block always leaves the status failed, logs and raises the event, even
		/// if releasing throws.
		/// </summary>
		public void FailExecution(int technicalStatus)
		{
			LogSet(("FailExecution(" + technicalStatus + ")"));


			try
			{
				SetStatus(technicalStatus, TECH_ERROR_TAG);
				if (status == DORLELIOPerformerConstants.PERFORMER_FAILED)
				{
					Log.LogInfoAlways(LogEvent.performer,
					                  name + " additional error code " +
					                  technicalStatus);
				}
				else
				{
					status = DORLELIOPerformerConstants.PERFORMER_FAILED;
					ReleaseResources(DORLELIOPerformerConstants.PERFORMER_FAILED);
					if (LogEvent.statistics.isOn)
						LogStatistics();
				}
			}
			finally
			{
				status = DORLELIOPerformerConstants.PERFORMER_FAILED;
				FinishedLog("Failed");
				FirePerformerChangedEvent();
			}
		}
		
		/// <summary>
		/// Same as the single-code overload, but it records errorCodeOnFailure and writes the sub
		/// error code only when nonzero.
		/// </summary>
		public void FailExecution(int technicalStatus, int subErrorCode)
		{

			errorCodeOnFailure = technicalStatus;
			LogSet(("FailExecution(" + technicalStatus + subErrorCode + ")"));

		    try
		    {
		        SetStatus(technicalStatus, TECH_ERROR_TAG);
		        if (subErrorCode != 0)
		        {
		            SetStatus(subErrorCode, SUB_ERROR_CODE_TAG);
		        }

		        if (status == DORLELIOPerformerConstants.PERFORMER_FAILED)
		        {
		            Log.LogInfoAlways(LogEvent.performer,
		                              name + " additional error code " +
		                              technicalStatus + " Sub Error Code " + subErrorCode);
		        }
		        else
		        {
		            status = DORLELIOPerformerConstants.PERFORMER_FAILED;
		            ReleaseResources(DORLELIOPerformerConstants.PERFORMER_FAILED);
		            if (LogEvent.statistics.isOn)
		                LogStatistics();
		        }
		    }
		    finally
		    {
		        status = DORLELIOPerformerConstants.PERFORMER_FAILED;
		        FinishedLog("Failed");
		        FirePerformerChangedEvent();
		    }
		}


		/// <summary>
		/// Writes an int attribute into the out-parameters, creating an empty data object if there
		/// are none. An existing value is overwritten only when it is 0 or 1 (a missing value
		/// counts as 1), so an earlier code such as 5 survives a later 2. Errors are only logged.
		/// </summary>
		private void SetStatus(int value, uint tag)
		{
			try
			{
				LogSet("SetStatus(" + value + " , " + tag + ")");
				IDataObject outps = OutParameters;
				if (outps == null)
				{
					outps =
						(IDataObject) Broker.GetBroker(null).CreateInstance("IDataObject");
					outps.Init(null);
				}
				if (outps.HasAttribute(tag))
				{
					int exValue = 0;
					try
					{
						exValue = DAIUtil.GetInt32Value(outps, tag);
					}
					catch (NotPresentException)
					{
						exValue = 1;
					}
					if ((exValue == 0) || (exValue == 1))
					{
						DataItemsFactoryUtil.SetIInt32((IDataObjectWriteAccess) outps, tag, value);
					}
				}
				else
				{
					DataItemsFactoryUtil.SetIInt32((IDataObjectWriteAccess) outps, tag, value);
				}

				// Goes through the OutParameters setter so the type fix-up and the dictionary
				// apply to the possibly new object.
				OutParameters = outps;
			}
			catch (System.Exception e)
			{
				Log.LogWarning(LogEvent.performer, "Error in setting " + tag + "to " + value, e);
			}
		}


		/// <summary>
		/// Worker thread entry. Clearing performerThread does not allow a restart, because Start
		/// requires status 0.
		/// </summary>
		private void Run()
		{
			StateLoop();
			LogSet("Run(): thread exiting...." + performerThread.Name);
			performerThread = null;
		}

		/// <summary>
		/// Example: progress 4, completion 4 is finished for a plain performer; an interactive one
		/// also needs interactiveDone.
		/// </summary>
		protected internal virtual bool PerformerIsFinished(int currentProgress, int currentCompletion)
		{
			return ((currentProgress >= currentCompletion) && (!interactive || interactiveDone));
		}

		private void StateLoop()
		{
			try
			{
				// Disabled is sampled once per action. A performer disabled before the first pass
				// starts with a wait step.
				bool wasDisabled = disabled;
				bool executed = false;
				lock (this)
				{
					// Switching to running and pulsing releases the caller blocked in Start.
					status = DORLELIOPerformerConstants.PERFORMER_RUNNING;
					LogSet("Run(): thread started...." + performerThread.Name);
					System.Threading.Monitor.PulseAll(this);
				}

				LogSet("initializeSteps()");
				try
				{
					InitializeSteps();
				}
				catch (NoConnectionException e)
				{
					Log.LogNonRecoverableError(LogEvent.performer,
					                           "No Connection Exception thrown in initializeSteps", e);
					FailExecution(e);
					return;
				}

				OnInitializeStepsDone();

				while (status == DORLELIOPerformerConstants.PERFORMER_RUNNING)
				{
					// performer monitor
					bool theHanging;
					bool theCancelFlag;
					bool theAbortFlag;
					int theRunMode;
					int theStatus;
					int theCompletion;
					int theProgress;
					bool theInteractiveDone;
					// Takes one consistent snapshot under the lock. The branches below then run in
					// priority order: complete, cancel/abort, wait step, input wait, execute step,
					// and otherwise log.
					lock (this)
					{
						theHanging = hanging;
						theCancelFlag = cancelFlag;
						theAbortFlag = abortFlag;
						theRunMode = (int) runMode;
						theStatus = status;
						theCompletion = completion;
						theProgress = progress;
						theInteractiveDone = interactiveDone;
					}

					if (theStatus == DORLELIOPerformerConstants.PERFORMER_RUNNING)
					{
						// A non-interactive performer whose completion is still 0 is never
						// completed here; it keeps running steps.
						if ((theCompletion > 0 || interactive) && PerformerIsFinished(theProgress, theCompletion))
						{
							OnCompletionStarted();
							CompleteExecution();
							wasDisabled = disabled;
							continue;
						}
					}
					if ((theStatus == DORLELIOPerformerConstants.PERFORMER_RUNNING) ||
					    (theStatus == DORLELIOPerformerConstants.PERFORMER_WAIT_STEP))
					{
						// Cancel or abort always ends the run as a failure with code 0, which
						// leaves the loop.
						if (theCancelFlag || theAbortFlag)
						{
							FailExecution(0);
							executed = false;
							wasDisabled = disabled;
							continue;
						}
					}
					if (theStatus == DORLELIOPerformerConstants.PERFORMER_RUNNING &&
					    !theHanging && !theCancelFlag && !theAbortFlag)
					{
						// In WAIT_AFTER_STEP mode each executed step is followed by a wait step.
						// After Resume, executed is false, so exactly one more step runs: step 1,
						// wait, Resume, step 2, wait.
						if (wasDisabled || (executed &&
						                    theRunMode ==
						                    (int)
						                    PerformerRunMode.WAIT_AFTER_STEP))
						{
							WaitStep();
							executed = false;
							wasDisabled = disabled;
							continue;
						}
					}


					// interactive
					if (interactive && !theHanging && !theCancelFlag &&
					    !theAbortFlag &&
					    theStatus == DORLELIOPerformerConstants.PERFORMER_RUNNING &&
					    theProgress >= theCompletion && !theInteractiveDone &&
					    (theRunMode == (int) PerformerRunMode.NORMAL ||
					     (!executed && theRunMode == (int) PerformerRunMode.WAIT_AFTER_STEP)))
					{
						WaitingForInput();
						executed = true;
						wasDisabled = disabled;
						continue;
					}

					if ((theStatus == DORLELIOPerformerConstants.PERFORMER_RUNNING) &&
					    !theHanging && !theCancelFlag && !theAbortFlag &&
					    !wasDisabled && (theRunMode ==
					                     (int) PerformerRunMode.NORMAL ||
					                     (!executed &&
					                      theRunMode ==
					                      (int) PerformerRunMode.WAIT_AFTER_STEP)))
					{
						LogSet("executeStep()");
						// Marks a timing lap per step when timing is on.
						if (LogEvent.timing.isOn)
						{
							if (timing != null)
							{
								timing.StopStart();
							}
						}
						ExecuteStep();
						executed = true;

						// A step that failed, finished or started hanging the performer skips
						// out-parameter adjustment and the progress count.
						if (status != DORLELIOPerformerConstants.PERFORMER_RUNNING ||
						    hanging)
						{
							wasDisabled = disabled;
							continue;
						}
						AdjustOutParameters();
						MakeProgress();
						wasDisabled = disabled;
						continue;
					}

					// Reached only when no branch applies; it logs the state and loops again.
					LogError(
						"invalid state = " +
						DORLELIOPerformerConstants.performerStatusStrings[
							theStatus] +
						", hanging = " + theHanging +
						", disabled = " + wasDisabled + ", runMode = " +
						DORLELIOPerformerConstants.performerRunModeStrings[
							theRunMode], null);
					wasDisabled = disabled;
				}
			}
			catch (System.Exception t)
			{
				try
				{
					FailExecution(t);
				}
				catch (System.Exception ignored)
				{
					try
					{
						Log.LogNonRecoverableError(LogEvent.performer,
						                           "Exception during FailExecution()", ignored);
					}
					catch (System.Exception)
					{
						// ignore logging failure
					}
				}
			}
		}

		/// <summary>
		/// Only objects that can both report and accept a dictionary, and currently have none, get
		/// the shared multi-dictionary.
		/// </summary>
		private void SetDictionary(IDataObject value)
		{
			if (value != null)
			{
				if (value is ISetDictionary)
				{
					if (value is IGetDataDictionary)
					{
						IDataDictionary newDict =
							((IGetDataDictionary) value).Dictionary;
						if (newDict == null)
						{
							((ISetDictionary) value).Dictionary =
								DAIDictionaryUtil.PIMMultiDictionary;
						}
					}
				}
			}
		}

		/// <summary>
		/// Factory methods delegate to DataItemsFactoryUtil on the "DEFAULT" broker; only data
		/// objects get the performer's dictionary.
		/// </summary>
		public IDataObject CreateDataObject(string type)
		{
			return DataItemsFactoryUtil.CreateDataObject(type, Dictionary, "DEFAULT");
		}

		public IDataAttribute CreateDataAttribute(UInt32 tag, int dorlelioRepresentation,
		                                          int dicomRepresentation, string objectType)
		{
			return (DataItemsFactoryUtil.CreateDataAttribute(tag, dorlelioRepresentation, dicomRepresentation,
			                                                 objectType, null, "DEFAULT"));
		}

		public IDataAttributeValue CreateDataAttributeValue(int dorlelioRepresentation, UInt32 tag, string objectType)
		{
			return (DataItemsFactoryUtil.CreateDataAttributeValue(dorlelioRepresentation, tag, objectType, null, "DEFAULT"));
		}

		/// <summary>
		/// Null in gives null out. A broker failure is logged and also yields null instead of
		/// throwing.
		/// </summary>
		private IDataObject Copy(IDataObject dataObject)
		{
			IDataObject theCopy = null;
			if (dataObject != null)
			{
				try
				{
					theCopy =
						(IDataObject) Broker.GetBroker("DEFAULT").CreateInstance("IDataObject");
				}
				catch (BrokerObjectCreationException t)
				{
					LogError("Unable to create IDataObject", t);
				}
				if (theCopy != null)
				{
					theCopy.InitFrom(dataObject);
					SetDictionary(theCopy);
				}
			}
			LogSet("copy(" + theCopy + ")");
			return theCopy;
		}

		protected internal virtual string ID
		{
			get { return id; }
		}

		/// <summary>
		/// Traces the message, then throws, so callers that test status stop at this call.
		/// </summary>
		private void ThrowJobException(string str)
		{
			LogSet("JobException: " + str);
			throw new JobException(str);
		}

		/// <summary>
		/// Starts the run timer and always logs the start line with id, configuration description
		/// and in-parameters.
		/// </summary>
		protected virtual void StartLog()
		{
			if (LogEvent.timing.isOn)
			{
				if (timing != null)
				{
					timing.Start();
				}
			}
			StringBuilder logString = new StringBuilder("Starting (");
			logString.Append(ID);
			logString.Append(") ");
			logString.Append(ConfigUtil.PerformerDescriptiveForLogging(configData, name));
			IDataObject theInParameters = InParameters;
			if (theInParameters != null)
				logString.Append(" with InParameters: ").Append(EOL).Append(theInParameters.ToString());
			Log.LogInfoAlways(LogEvent.performer, logString.ToString());
		}

		/// <summary>
		/// Always logs the final status, elapsed time and both parameter sets. It then forces user
		/// progress to 1 and raises that event, for failures as well as completions.
		/// </summary>
		protected virtual void FinishedLog(String prefix)
		{
			StringBuilder logString = new StringBuilder(prefix);
			logString.Append(":");
			logString.Append(DORLELIOPerformerConstants.performerStatusStrings[(int) Status]);
			logString.Append(" (");
			if (LogEvent.timing.isOn)
			{
				if (timing != null)
				{
					timing.Stop();
					logString.Append(timing.ToString());
				}
			}
			logString.Append(") (");
			logString.Append(ID);
			logString.Append(") ");
			logString.Append(ConfigUtil.PerformerDescriptiveForLogging(configData, name));
			IDataObject theInParameters = InParameters;
			if (theInParameters != null)
				logString.Append(" with InParameters: ").Append(EOL).Append(theInParameters.ToString());
			IDataObject outParameters = OutParameters;
			if (outParameters != null)
				logString.Append(EOL).Append("with OutParameters: ").Append(EOL).Append(outParameters.ToString()).
					Append(EOL);
			Log.LogInfoAlways(LogEvent.performer, logString.ToString());
			SetUserProgress(1f, true);
			Utilities.GarbageCollector.SuggestGC();
		}

		private void LogStatistics()
		{
			if (LogEvent.statistics.isOn)
			{
				Log.LogStatistics(LogEvent.statistics,
				                  ResourceUsage.GetResourceUsage());
			}
		}

		/// <summary>
		/// Debug trace line written only when performer logging is on, shaped like
		/// "id:status:MakeProgress() 3..4" (progress..completion).
		/// </summary>
		protected internal virtual void LogSet(string str)
		{
			if (LogEvent.performer.isOn)
			{
				StringBuilder sb = new StringBuilder(ToString());
				sb.Append(":");
				sb.Append(DORLELIOPerformerConstants.performerStatusStrings[(int) Status]);
				sb.Append(":");
				sb.Append(str);
				sb.Append(" ");
				sb.Append(progress);
				sb.Append("..");
				sb.Append(completion);
				Log.LogDebug(LogEvent.performer, sb.ToString());
			}
		}

		// event
		protected void OnInitializeStepsDone()
		{
			if (initializeStepsDoneHandler != null)
			{
				initializeStepsDoneHandler(this);
			}
		}

		// event
		protected void OnCompletionStarted()
		{
			if (completionStartedHandler != null)
			{
				completionStartedHandler(this);
			}
		}

		/// <summary>
		/// Unlike LogSet, always logs, as a warning, with the optional exception.
		/// </summary>
		protected internal virtual void LogError(String str, System.Exception t)
		{
			StringBuilder sb = new StringBuilder(ToString());
			sb.Append(":");
			sb.Append(DORLELIOPerformerConstants.performerStatusStrings[(int) Status]);
			sb.Append(":");
			sb.Append(str);
			Log.LogWarning(LogEvent.performer, sb.ToString(), t);
		}

		// destructor
		~Performer()
		{
			Dispose(false);
		}

		// convenient methods
		public override string ToString()
		{
			return ID;
		}

		private void SetDisabled(bool value)
		{
			disabled = value;
		}


		public virtual IDataObject InParameters
		{
			get { return inParameters; }
		}

		public virtual PerformerStatus Status
		{
			get { return (PerformerStatus)status; }
		}

		public virtual bool IsDisabled
		{
			get { return disabled; }
		}

		public virtual bool IsHanging
		{
			get { return hanging; }
		}

		public virtual int Progress
		{
			get { return progress; }
		}

		public virtual int Completion
		{
			get { return completion; }
		}

		public virtual PerformerRunMode RunMode
		{
			get { return runMode; }
			set
			{
				LogSet("setRunMode(" + DORLELIOPerformerConstants.performerRunModeStrings[(int) value] + ")");
				runMode = value;
			}
		}

		public virtual string DataDictionaryIdVersion
		{
			get { return DataDictionaryId[Constants.CONST_ZERO]; }
		}

		public virtual string DataDictionaryIdIssuer
		{
			get { return DataDictionaryId[Constants.CONST_ONE]; }
		}

		public virtual string DataDictionaryIdModality
		{
			get { return DataDictionaryId[Constants.CONST_TWO]; }
		}

		/// <summary>
		/// Reading Dictionary first loads pimDictionary, so the type check and the cast see the
		/// same object. If it is not an IGetDataDictionary, all three values are null; each public
		/// getter builds the array anew.
		/// </summary>
		private string[] DataDictionaryId
		{
			get
			{
				String[] theVersion = new String[Constants.CONST_ONE];
				String[] theIssuer = new String[Constants.CONST_ONE];
				String[] theModality = new String[Constants.CONST_ONE];
				IDataDictionary theDictionary = Dictionary;
				if (pimDictionary is IGetDataDictionary)
				{
					theVersion[Constants.CONST_ZERO] =
						((IGetDataDictionary) theDictionary).DataDictionaryIdVersion;
					theIssuer[Constants.CONST_ZERO] =
						((IGetDataDictionary) theDictionary).DataDictionaryIdIssuer;
					theModality[Constants.CONST_ZERO] =
						((IGetDataDictionary) theDictionary).DataDictionaryIdModality;
				}

				return (new[] { theVersion[Constants.CONST_ZERO], theIssuer[Constants.CONST_ZERO], theModality[Constants.CONST_ZERO] });
			}
		}
		
		
		/// <summary>
		/// Loaded once from DAIDictionaryUtil and kept in the static field for all instances.
		/// </summary>
		public virtual IDataDictionary Dictionary
		{
			get
			{
				if (pimDictionary == null)
				{
					pimDictionary = DAIDictionaryUtil.PIMMultiDictionary;
				}
				return pimDictionary;
			}
		}

		//IPerformerTestProgressEvents ---------------------------------

		public event PerformanceTestProgressEventHandler InitializeStepsDone
		{
			// Synchronized accessors on instance members lock this, the same monitor the other
			// event accessors use.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { initializeStepsDoneHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { initializeStepsDoneHandler -= value; }
		}

		public event PerformanceTestProgressEventHandler CompletionStarted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { completionStartedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { completionStartedHandler -= value; }
		}

		//IPerformerEvents -------------------------------------------

		public event PerformerEventHandler PerformerChanged
		{
			add
			{
				lock (this)
				{
					eventHandler += value;
				}
			}
			remove
			{
				lock (this)
				{
					eventHandler -= value;
				}
			}
		}

		//IPerformerProgressEvents ------------------------------------

		public event PerformerProgressEventHandler
			PerformerProgressChanged
		{
			add
			{
				lock (this)
				{
					progressEventHandler += value;
				}
			}
			remove
			{
				lock (this)
				{
					progressEventHandler -= value;
				}
			}
		}

		//IPerformerUserProgressEvents --------------------------------

		public event UserProgressEventHandler UserProgressChanged
		{
			add
			{
				lock (this)
				{
					userProgressEventHandler += value;
				}
			}
			remove
			{
				lock (this)
				{
					userProgressEventHandler -= value;
				}
			}
		}

		public virtual bool CancelFlag
		{
			get { return cancelFlag; }
		}

		public virtual bool AbortFlag
		{
			get { return abortFlag; }
		}

		//Added for implementation of IDisposable

		public void Dispose()
		{
			// Destroy throws while running, so disposing a running performer raises a JobException
			// after the finalizer has already been suppressed.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (disposing)
				{
					LogSet("finalize()");
					Destroy();
				}
			}
		}
	}
}

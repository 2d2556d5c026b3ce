/*
 * Represents one queued unit of work and keeps its metadata, its state, its input and output data
 * objects and the repository read-locks those inputs ask for. The owning JobQueue calls Init,
 * which makes the in-parameters independent of the caller's object, locks every ROID they
 * reference, and then either writes them to a persistency file or keeps them in memory. The state
 * methods (Start, Suspend, Resume, Retry, Complete, Fail, Stop, Redo) all run under the jobQueue
 * lock. Most of them take the job out of the queue, change the status and put it back, and the
 * progress and state events they raise are posted to PostedEventQueue instead of being invoked
 * directly. WriteJob and ReadJob turn the job's fields into a tagged DataObject and back, and
 * SetJobQueue must then reattach a job that has been read back. Unlock releases the repository
 * locks once, either on completion or on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
#pragma warning disable 1591

namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{
    /// <summary>
    /// Because the class derives from MarshalByRefObject, callers in another application domain
    /// work with a proxy to this one instance rather than with a copy. The listed interfaces let
    /// queues, performers and listeners each see only the part they need.
    /// </summary>
    public class Job : MarshalByRefObject, IPerformerProgressNotify, IUserProgressNotify, IJob, ICancel, IJobUpdate, IUserProgressEvents, IJobEvents, IJobStateEvents, IGetUserProgress, ISubtaskProgressEvent, IResume, Private.Interfaces.Job.IJobPerformer, ISubtaskProgressNotify
    {
        #region Constants

        /// <summary>
        /// Prefix for the message ThrowJobException raises when a transition is requested from the
        /// wrong state, for example "Invalid state: Complete" when Start is called on a finished
        /// job.
        /// </summary>
        private const String INVALID_STATE                           = "Invalid state: ";
        /// <summary>
        /// Labels written by LogInfo and LogComplete when a transition happens.
        /// </summary>
        private const String START                                   = "Start";
        private const String COMPLETE                                = "Complete";
        private const String FAIL                                    = "Fail";
        private const String STOP                                    = "Stop";
        private const String REDO                                    = "Redo";
        private const String RETRY                                   = "Retry";
        /// <summary>
        /// Fragments used to build timed log lines, so that a completed job logs something like
        /// "&lt;job&gt;: Complete at &lt;stop time&gt; (Elapsed 2500 ms)".
        /// </summary>
        private const String AT                                      = " at ";
        private const String DOUBLE_POINT                            = ": ";
        private const String ELAPSED                                 = " (Elapsed ";
        private const String MS                                      = " ms)";

        /// <summary>
        /// Attribute tags looked up in the in-parameter tree. The LOCKED_* tags carry the ROIDs to
        /// lock and are overwritten with the locked ROIDs, while the matching ORIGINAL_* tags keep
        /// the values they had before. ROID_QUERY_PAIRS_TAG holds an array of nested objects, each
        /// with its own ROID lists.
        /// </summary>
        private const Int32 ROID_QUERY_PAIRS_TAG                     = 805377030;
        private const Int32 LOCKED_ANCESTOR_ROIDS_TAG                = 805377169;
        private const Int32 ORIGINAL_ANCESTOR_ROIDS_TAG              = 805377170;
        private const Int32 LOCKED_ROIDS_TAG                         = 805380100;
        private const Int32 REPOSITORY_SOURCE_TAG                    = 805380101;
        private const Int32 LOCK_REPOSITORY_REFERENCE_TAG            = 805380102;
        private const Int32 ORIGINAL_ROIDS_TAG                       = 805380103;
        /// <summary>
        /// Passed as the second argument to SetDataROID whenever locked and original ROID lists are
        /// written back.
        /// </summary>
        private const Int32 VR_UI                                    = 18;

        #endregion

        #region Fields

        /// <summary>
        /// Placeholder values that remain until Init or ReadJobDataObject runs.
        /// </summary>
        private String name                                          = "Unknown";
        private String type                                          = "Performer";
        /// <summary>
        /// Assigned once in the constructor and overwritten by ReadJobDataObject. It is also part
        /// of the in-parameters file name.
        /// </summary>
        private String id;
        /// <summary>
        /// Used only as a monitor. It serializes loading, caching and clearing of inParameters so
        /// that the file-backed copy and the in-memory copy are never changed at the same time.
        /// </summary>
        private Object inParametersFile                              = new Object();
        /// <summary>
        /// Nearly every mutator locks on this queue, so it must be set (by Init or SetJobQueue)
        /// before any of them runs. Holding its lock also keeps RemoveJob and AddJob paired around
        /// each change.
        /// </summary>
        protected internal JobQueue jobQueue;
        /// <summary>
        /// The in-memory in-parameters. While inParametersFileName is set, this is only a cache: it
        /// is filled while the job is Started and cleared again by ClearInParametersInMemory.
        /// </summary>
        private IDataObject inParameters;
        private IDataObject outParameters;
        /// <summary>
        /// Cleared together with performer on Retry, Complete, Fail and Stop, so that a rescheduled
        /// or finished job holds no reference to the old worker.
        /// </summary>
        internal IInteractive interactivePerformer;

        private IPerformer performer;
        
        /// <summary>
        /// When non-null, the in-parameters are persisted at this path and the InParameters getter
        /// reads them from here. It is reset to null when saving fails or when
        /// RemoveInParametersFile deletes the file.
        /// </summary>
        private String inParametersFileName;
        private JobStatus status;
        private Boolean disabled;
        /// <summary>
        /// Both flags are set by their request methods and cleared only by Retry and Redo. Neither
        /// one changes the status by itself.
        /// </summary>
        private Boolean cancelFlag;
        private Boolean abortFlag;
        /// <summary>
        /// Set through IsHanging and included in JobStateChanged events together with the status.
        /// </summary>
        private Boolean hanging;
        /// <summary>
        /// Values reported by the performer. ReadJobDataObject derives userProgress from their
        /// ratio.
        /// </summary>
        private Int32 progress;
        private Int32 completion;
        /// <summary>
        /// Scheduling priority. The default of 50 is used until Init or ReadJobDataObject sets it,
        /// and setting Priority re-files the job in the queue.
        /// </summary>
        private Int32 priority                                       = 50;
        private String submitter                                     = "Unknown";
        private DateTimeUtil earliestStartTime;
        private DateTimeUtil latestStartTime;
        /// <summary>
        /// Incremented by each Retry and reset to zero by Redo.
        /// </summary>
        private Int32 retryCount;

        private DateTimeUtil submitTime;
        private DateTimeUtil startTime;
        /// <summary>
        /// Number of seconds after stopTime at which deleteTime falls. SetStopTime and the
        /// RetainTime setter both use it.
        /// </summary>
        private Int32 retainTime                                     = 60;
        private DateTimeUtil stopTime;
        private DateTimeUtil deleteTime;
        /// <summary>
        /// One-element arrays that are recreated whenever the job is read back from its data
        /// object.
        /// </summary>
        private Int32[] inListenerUpdate                             = new Int32[1];
        private Int32[] inListenerUpdateUserProgress                 = new Int32[1];
        /// <summary>
        /// Guards against releasing the repository locks twice. It is persisted by
        /// MakeJobDataObject, so the guard survives a reload.
        /// </summary>
        private Boolean unlocked;
        /// <summary>
        /// The latest value reported through UserProgressChangedEvent, or the value derived when
        /// the job is read back.
        /// </summary>
        private Single userProgress;
        #endregion

        #region Events

        /// <summary>
        /// Subscriber lists. They are never invoked inline; each fire method wraps the current list
        /// in a PostedEvent for PostedEventQueue to deliver.
        /// </summary>
        private UserProgressEventHandler userProgressEventHandler;
        private JobStateEventHandler jobStateEventHandler;
        private JobEventHandler jobEventHandler;
        private SubtaskProgressEventHandler subtaskEventHandler;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an id from a new GUID plus "@" and the hexadecimal hash code, then passes it
        /// through JobQueue.Filter. The filtered id is the form later embedded in the in-parameters
        /// file name.
        /// </summary>
        public Job()
        {
            id = Guid.NewGuid() + "@" + Zentevik.EvvaVex.Private.Base.Utilities.Convert.ToHexString(GetHashCode(), 0, false);
            id = JobQueue.Filter(id);
        }

        #endregion

        #region Methods to be called by jobqueue only

        /// <summary>
        /// Order matters here: the submit time is taken first, then the in-parameters are detached
        /// from the caller's object, locked, and only then persisted. This way the saved file
        /// already holds the locked ROIDs and their originals. If Lock fails, the job is already
        /// marked Fail when this method returns.
        /// </summary>
        protected internal void Init(String jobName, String jobType, IDataObject theInParameters, Int32 thePriority, String theSubmitterName,
                        String theEarliestTime, String theLatestTime, Int32 theRetainTime, JobQueue theJobQueue, Boolean copyFlag)
        {
            submitTime = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());

            name = jobName;
            type = jobType;

            priority = thePriority;
            submitter = theSubmitterName;
            earliestStartTime = new DateTimeUtil(theEarliestTime);
            latestStartTime = new DateTimeUtil(theLatestTime);

            retainTime = theRetainTime;
            jobQueue = theJobQueue;

            // Round-trips the in-parameters through a stream to get an independent object. Binary
            // streaming is used unless XML logging is on; otherwise XML is used if the object
            // supports it. An object with neither form falls through to the copyFlag handling
            // below.
            if ((!LogEvent.useXML.IsOn) && (theInParameters is IBinaryStreamable))
            {
                if (LogEvent.job.isOn)
                {
                    Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.job, "Streaming Job inParameters");
                }

                Stream streamOut = new MemoryStream();
                ((IBinaryStreamable)theInParameters).ToBinaryStream(streamOut);
                // Rewinds the stream, because ToBinaryStream leaves the position at the end and
                // reading would otherwise find no data.
                streamOut.Position = 0;
                theInParameters = StreamerUtil.ReadFromBinaryStream(streamOut);
                // The round trip has already produced a separate object, so no further Copy is
                // needed.
                copyFlag = false;
            }
            else if (theInParameters is IXmlStreamable)
            {
                if (LogEvent.job.isOn)
                {
                    Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.job, "Streaming Job inParameters");
                }

                Stream streamOut = ((IXmlStreamable)theInParameters).ToXmlStream();
                theInParameters = StreamerUtil.ReadFromXmlStream(streamOut);
                // Same reason as in the binary branch: the object read back from XML is already
                // separate from the caller's.
                copyFlag = false;
            }
            else if (LogEvent.job.isOn)
            {
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.job, "Not streaming Job inParameters");
            }

            // When copyFlag is still set, Copy makes a broker-created duplicate with the
            // dictionary set. Otherwise the object is used as it is, and only a missing dictionary
            // is filled in.
            IDataObject copyInParameters = null;
            if (copyFlag)
            {
                copyInParameters = Copy(theInParameters);
            }
            else
            {
                copyInParameters = theInParameters;
                SetDictionary(copyInParameters);
            }

            if (LogEvent.job.isOn)
            {
                Log("init(" + name + ", " + type + ", " + copyInParameters + ", " + priority + ", " + submitter + ", " + earliestStartTime + ", " + latestStartTime + ", " + retainTime + ", " + jobQueue.ID + ", " + copyFlag + ")");
            }

            // Locking rewrites ROID attributes inside copyInParameters, which is why it happens
            // before the write below. If it fails, Lock sets the status to Fail and fires the
            // change event, but Init still goes on to store the parameters.
            Lock(copyInParameters);

            // Builds the file name as persistencyDir, filtered queue name, ".", id and ".in.ser".
            // For a queue "Q" this gives "Q.<id>.in.ser".
            if (jobQueue != null && jobQueue.persistencyDir != null)
            {
				inParametersFileName = Path.Combine (jobQueue.persistencyDir, jobQueue.GetFilteredJobQueueName() + "." + id + ".in.ser");
            }

            if (inParametersFileName != null)
            {
                // If the write throws, the file name is cleared and the parameters are kept in
                // memory. The job then behaves like a job in a queue without a persistency
                // directory.
                try
                {
                    StreamerUtil.WriteToFile(copyInParameters, inParametersFileName);

                    if (LogEvent.streamerUtil.isOn)
                    {
                        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.streamerUtil, DAIStreamUtil.StreamDataObject(copyInParameters, true, true));
                    }
                }
                catch (Exception t)
                {
                    LogError("Error in saving Job.inParameters", t);
                    inParametersFileName = null;
                    inParameters = copyInParameters;
                }
            }
            else
            { // in memory
                // With no persistency directory, memory is the only store for the parameters.
                inParameters = copyInParameters;
            }
        }

        /// <summary>
        /// Sets stopTime to now and deleteTime to stopTime plus retainTime seconds; for example, a
        /// stop at 10:00:00 with retainTime 60 gives 10:01:00. AddSeconds is applied to a second
        /// instance rebuilt from stopTime's string, so stopTime itself is never passed to it.
        /// </summary>
        private void  SetStopTime()
        {
            stopTime = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
            var tempTime = new DateTimeUtil(stopTime.ToString());
            deleteTime = tempTime.AddSeconds(retainTime);
        }

        /// <summary>
        /// Changes the disabled flag between RemoveJob and AddJob, the same pattern Priority and
        /// the start-time setters use, and posts a full change event while still holding the queue
        /// lock.
        /// </summary>
        private void SetDisabled(Boolean value)
        {
            lock (jobQueue)
            {
                jobQueue.RemoveJob(this);
                disabled = value;
                jobQueue.AddJob(this);

                FireJobChangedEvent();
            }
        }

        /// <summary>
        /// These four accessors return the time as a long for queue-side use, or -1 when the time
        /// is not set.
        /// </summary>
        protected internal Int64 GetEarliestStartTimeLong()
        {
            if (earliestStartTime != null)
            {
                return earliestStartTime.LongValue();
            }

            return -1;
        }

        protected internal Int64 GetLatestStartTimeLong()
        {
            if (latestStartTime != null)
            {
                return latestStartTime.LongValue();
            }
            return -1;
        }

        protected internal Int64 GetSubmitTimeLong()
        {
            if (submitTime != null)
            {
                return submitTime.LongValue();
            }

            return -1;
        }

        protected internal Int64 GetDeleteTimeLong()
        {
            if (deleteTime != null)
            {
                return deleteTime.LongValue();
            }
            
            return -1;
        }

        /// <summary>
        /// A full change notification: it posts JobChanged and also JobStateChanged and
        /// UserProgressChanged.
        /// </summary>
        protected internal virtual void FireJobChangedEvent()
        {
            FireJobChangedEvent(true);
        }

        /// <summary>
        /// The Object[] captures status and hanging at the moment of posting, so listeners see the
        /// values as they were then, even if they change before delivery.
        /// RemoveJobStateChangedTarget lets the event queue detach one subscriber.
        /// </summary>
        internal void FireJobStateChangedEvent()
        {
            if (jobStateEventHandler != null)
            {
                PostedEvent postedEvent = new PostedEvent(jobStateEventHandler, new Object[] { this, status, hanging }, new RemoveTargetDelegate(RemoveJobStateChangedTarget));
                PostedEventQueue.EventQueue.PostEvent(postedEvent);
            }
        }

        /// <summary>
        /// Progress ticks from the performer pass false, so that only JobChanged is posted for each
        /// tick. State changes pass true and also post the state and user-progress events.
        /// </summary>
        internal void FireJobChangedEvent(bool nonProgressUpdate)
        {
            if (jobEventHandler != null)
            {
                PostedEvent postedEvent = new PostedEvent(jobEventHandler, new Object[] { this, status, progress, completion }, new RemoveTargetDelegate(RemoveJobChangedTarget));
                PostedEventQueue.EventQueue.PostEvent(postedEvent);
            }

            if (nonProgressUpdate)
            {
                FireJobStateChangedEvent();
                FireUserProgressEvent(userProgress);
            }

        }

        /// <summary>
        /// The parameter shadows the field, so the value posted is the one the caller passed in.
        /// </summary>
        private void FireUserProgressEvent(float userProgress)
        {
            if (userProgressEventHandler != null)
            {
                PostedEvent postedEvent = new PostedEvent(userProgressEventHandler, new Object[] { this, userProgress }, new RemoveTargetDelegate(RemoveUserProgressTarget));
                PostedEventQueue.EventQueue.PostEvent(postedEvent);
            }
        }

        #endregion

        #region IPerformerProgressNotify Members

        /// <summary>
        /// Runs under the queue lock so that progress, completion and outParameters change together
        /// as one update. OutParameters stores a copy, and only the lightweight JobChanged event is
        /// posted.
        /// </summary>
        public void PerformerProgressChangedEvent(IPerformer performer, Int32 theProgress, Int32 theCompletion, IDataObject theOutParameters)
        {
            if (LogEvent.job.isOn)
            {
                Log("onPerformerProgressChanged(" + performer + ", " + theProgress + ", " + theCompletion + ", " + theOutParameters + ")");
            }

            lock (jobQueue)
            {
                progress = theProgress;
                completion = theCompletion;
                OutParameters = theOutParameters;
                FireJobChangedEvent(false);
            }
        }
        #endregion

        #region IUserProgressNotify Members
        /// <summary> Called by performers</summary>
        public void UserProgressChangedEvent(Object source, Single userProgress)
        {
            if (LogEvent.job.isOn)
            {
                Log("onUserProgress(" + source + ", " + userProgress + ")");
            }

            // Stored without taking the queue lock, then posted straight to UserProgressChanged
            // subscribers.
            this.userProgress = userProgress;

            FireUserProgressEvent(userProgress);
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Creates an IDataObject through the "DEFAULT" broker and fills it with InitFrom. It
        /// returns null when the input is null or the broker cannot create the instance; the
        /// creation failure is logged, not thrown. A successful copy gets the queue dictionary if
        /// it has none.
        /// </summary>
        protected IDataObject Copy(IDataObject dataObject)
        {
            IDataObject copy = null;
            if (dataObject != null)
            {
                try
                {
                    copy = (IDataObject)Broker.GetBroker("DEFAULT").CreateInstance("IDataObject");
                }
                catch (BrokerObjectCreationException bex)
                {
                    LogError("Unable to create IDataObject", bex);
                }
                
                if (copy != null)
                {
                    copy.InitFrom(dataObject);
                    SetDictionary(copy);
                }
            }

            if (LogEvent.job.isOn)
            {
                Log("Copy(" + copy + ")");
            }

            return copy;
        }

        /// <summary>
        /// Groups the nested objects that request a lock by their repository source id. Objects
        /// with source "A", "A" and "B" give {"A": [o1, o2], "B": [o3]}. When there is no
        /// persistency directory, the table is always empty, so nothing is locked or unlocked.
        /// </summary>
        private CachedHashtable CreateVersionReadLockTable(IDataObject topDataObject)
        {

            if (LogEvent.job.isOn)
            {
                Log("createVersionReadLockTable(" + topDataObject + ")");
            }

            CachedHashtable connectionTable = new CachedHashtable(3);

            if (topDataObject == null || jobQueue.persistencyDir == null)
            {
                return connectionTable;
            }

            IList nestedObjects = new ArrayList();
            // Collects every nested object carrying the lock-reference tag. The checks below then
            // keep only those with the value "TRUE", a source, and either a ROID list or query
            // pairs.
            DAIUtil.FindTagInNestedDataObjects(topDataObject, LOCK_REPOSITORY_REFERENCE_TAG, nestedObjects);
            IList listTable = null;

            foreach (IDataObject o in nestedObjects)
            {
                if (o == null) continue;

                if (o.HasAttribute(LOCK_REPOSITORY_REFERENCE_TAG) 
                    &&(o.HasAttribute(LOCKED_ROIDS_TAG) 
                    || o.HasAttribute(ROID_QUERY_PAIRS_TAG))
                    && o.HasAttribute(REPOSITORY_SOURCE_TAG)
                    && "TRUE".Equals(DAIUtil.GetStringValue(o, LOCK_REPOSITORY_REFERENCE_TAG)))
                {
                    // This local id is the repository source id. It shadows the job id field
                    // within the loop.
                    String id = DAIUtil.GetStringValue(o, REPOSITORY_SOURCE_TAG);
                    if (connectionTable.ContainsKey(id))
                    {
                        listTable = (IList)connectionTable[id];
                    }
                    else
                    {
                        listTable = new ArrayList();
                    }

                    listTable.Add(o);
                    connectionTable[id] = listTable;
                }
            }

            return connectionTable;
        }

        /// <summary>
        /// Opens a connection to the given repository and returns it only if it supports version
        /// read locks. A connection that does not is closed here. Any failure is logged and gives
        /// null, and the caller must close a returned connection.
        /// </summary>
        private IDataVersionReadLock GetVersionReadLockConnection(String repositoryID)
        {
            if (LogEvent.job.isOn)
            {
                Log("GetVersionReadLockConnection(" + repositoryID + ")");
            }
            try
            {
                // Get the repository factory, from which you can create a repository
                IDataRepositoryFactory repositoryFactory = (IDataRepositoryFactory) Private.Base.Utilities.Brokering.Factory.DataRepositoryFactory;

                // Get an instance of an IDataRepository-interface, which hosts an IDataRepository implementation
                IDataRepository dataRepository = repositoryFactory.CreateDataRepository(repositoryID);

                // Connect the repository; if your code is creating a new or unavailable repository then
                // you might expect an exception (see the MIP Developer Reference for exceptions)
                IDataRepositoryConnection connection = dataRepository.ConnectToRepository();

                if (connection is IDataVersionReadLock)
                {
                    return (IDataVersionReadLock)connection;
                }
                else
                {
                    Log("Connection does not implement IDataVersionReadLock: " + repositoryID);
                    connection.CloseRepositoryConnection();
                }
            }
            catch (Exception e)
            {
                LogError("Error in IDataVersionReadLock connection: " + repositoryID, e);
            }
            return null;
        }

        /// <summary>
        /// Appends all strings to the list, growing its capacity at most once. A null array adds
        /// nothing.
        /// </summary>
        private void AddtoArray(string[] theStrings, System.Collections.ArrayList theArray)
        {
            if (null == theStrings) return;
            if (theArray.Capacity < theArray.Count + theStrings.Length) theArray.Capacity = theArray.Count + theStrings.Length;
            for (int i = 0; i < theStrings.Length; i++) theArray.Add(theStrings[i]);

            return;
        }

        /// <summary>
        /// Gives the object the queue's dictionary only when it supports both dictionary interfaces
        /// and has none yet, so an existing dictionary is never replaced.
        /// </summary>
        private void SetDictionary(IDataObject value)
        {
            if (value != null && value is ISetDictionary && value is IGetDataDictionary)
            {
                IDataDictionary dictionary = ((IGetDataDictionary)value).Dictionary;

                if (dictionary == null)
                {
                    ((ISetDictionary)value).Dictionary = jobQueue.Dictionary;
                }
            }
        }

        /// <summary>
        /// Flattens the ROIDs stored under tag across the collection, keeping the collection's
        /// order. For an object with query pairs, the ROIDs come from each pair entry; otherwise
        /// they come from the object itself. For example, o1 holding [a, b] and o2 holding [c] give
        /// [a, b, c]. A NotPresentException returns null after logging.
        /// </summary>
        private string[] GetROIDsFromDataObjects(System.Collections.IList dataObjectCollection, Int32 tag)
        {
            bool isUsingRoidQueryPairs = false;

            int dataObjectCollectionCount = dataObjectCollection.Count;
            System.Collections.ArrayList roidCollection = new ArrayList(dataObjectCollectionCount);
            IDataObject currentDataObject = null;

            try
            {

                string[] currentROIDArray = null;
                for (int i = 0; i < dataObjectCollectionCount; i++)
                {
                    currentDataObject = (IDataObject)dataObjectCollection[i];
                    // When this attribute exists, the pair entries replace the object itself as
                    // the source of ROIDs.
                    IDataObjectArray roidQueryPairList = (IDataObjectArray)currentDataObject.GetAttributeValue(ROID_QUERY_PAIRS_TAG);
                    if (roidQueryPairList != null)
                    {
                        for (int j = 0; j < roidQueryPairList.Capacity; j++)
                        {
                            currentDataObject = roidQueryPairList[j];
                            currentROIDArray = DAIUtil.GetDataROIDArrayValue(currentDataObject, (UInt32)tag);
                            AddtoArray(currentROIDArray, roidCollection);
                            isUsingRoidQueryPairs = true;
                        }
                    }
                    else
                    {
                        // Once a query-pair object has been seen, a later plain object raises
                        // FailException. That exception is not caught here and reaches the caller.
                        if (isUsingRoidQueryPairs)
                            throw new FailException("Not allowed to have both RoidQueryPairs and single Roids in " + currentDataObject);

                        currentROIDArray = DAIUtil.GetDataROIDArrayValue(currentDataObject, (UInt32)tag);
                        AddtoArray(currentROIDArray, roidCollection);
                    }

                }

                return (string[])roidCollection.ToArray(typeof(String));
            }
            catch (NotPresentException npe)
            {
                LogError("Unable to get value for tag " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString((UInt32)tag) + " from " + currentDataObject, npe);
            }

            return null;
        }


        /// <summary>
        /// Reads the ROIDs currently under lockedROIDsTag, overwrites that tag with the locked
        /// ROIDs, and saves the previous ones under originalROIDsTag. Both arrays are cloned before
        /// they are stored.
        /// </summary>
        private void AddOriginalSelectedROIDsAttribute(String[] lockedROIDs, IDataObject dataObject, uint lockedROIDsTag, uint originalROIDsTag)
        {
            IDataObjectReadAccess source = dataObject as IDataObjectReadAccess;

            String[] originalROIDs;

            originalROIDs = source.GetDataROID(lockedROIDsTag);
            ((IDataObjectWriteAccess)dataObject).SetDataROID(lockedROIDsTag, VR_UI, -1, (String[])lockedROIDs.Clone());
            ((IDataObjectWriteAccess)dataObject).SetDataROID(originalROIDsTag, VR_UI, -1, (String[])originalROIDs.Clone());
        }

        /// <summary>
        /// Splits the flat lockedROIDs array back across the objects in the same order
        /// GetROIDsFromDataObjects used, taking each object's element count from the array. For
        /// example, with o1 holding 2 ROIDs and o2 holding 3, o1 receives entries 0–1 and o2
        /// receives entries 2–4.
        /// </summary>
        private void AddOriginalSelectedROIDsAttribute(String[] lockedROIDs, System.Collections.IList dataObjectCollection, uint lockedROIDsTag, uint originalROIDsTag)
        {
            int currentArrayIndex = 0;
            int dataObjectCollectionCount = dataObjectCollection.Count;
            
            for (int i = 0; i < dataObjectCollectionCount; i++)
            {
                IDataObject currentDataObject = (IDataObject)dataObjectCollection[i];
                IDataAttributeValue lockedROIDsAttribute = currentDataObject.GetAttributeValue(lockedROIDsTag);
                
                int lockedROIDListLength = 0;
                if (lockedROIDsAttribute != null)
                {
                    lockedROIDListLength = lockedROIDsAttribute.NrOfElements;
                    String[] currentArray = new String[lockedROIDListLength];
                    Array.Copy(lockedROIDs, currentArrayIndex, currentArray, 0, lockedROIDListLength);
                    AddOriginalSelectedROIDsAttribute(currentArray, currentDataObject, lockedROIDsTag, originalROIDsTag);
                    currentArrayIndex += lockedROIDListLength; 
                }
                else
                {
                    IDataObjectArray roidQueryPairList = (IDataObjectArray)currentDataObject.GetAttributeValue(ROID_QUERY_PAIRS_TAG);
                    IDataObject currentDataObjectInRoidQueryPairList = null;
                    // Copies the pair entries into a plain list so they can be passed through the
                    // same list-based split recursively.
                    IList currentList = new ArrayList(roidQueryPairList.Capacity);
                    
                    for (int j = 0; j < roidQueryPairList.Capacity; j++)
                    {
                        currentDataObjectInRoidQueryPairList = roidQueryPairList[j];
                        currentList.Insert(j, currentDataObjectInRoidQueryPairList);
                    }

                    // Query-pair entries are handled by recursing with this object's share of the
                    // lockedROIDs array, and currentArrayIndex is advanced past that share.
                    String[] pairROIDs = GetROIDsFromDataObjects(currentList, (Int32)lockedROIDsTag);
                    int pairROIDCount = (pairROIDs != null) ? pairROIDs.Length : 0;
                    String[] pairArray = new String[pairROIDCount];
                    Array.Copy(lockedROIDs, currentArrayIndex, pairArray, 0, pairROIDCount);
                    AddOriginalSelectedROIDsAttribute(pairArray, currentList, lockedROIDsTag, originalROIDsTag);
                    currentArrayIndex += pairROIDCount;
                }
            }
        }

        /// <summary>
        /// Locks per repository: for each source id it opens a read-lock connection and locks that
        /// repository's objects. When no connection can be opened for a source, that source is
        /// skipped without changing the job.
        /// </summary>
        protected void Lock(IDataObject dataObject)
        {
            if (LogEvent.job.isOn)
            {
                Log("lock(" + dataObject + ")");
            }

            CachedHashtable connectionTable = CreateVersionReadLockTable(dataObject);
            IEnumerator keys = connectionTable.Keys.GetEnumerator();

            while (keys.MoveNext())
            {
                Object key = keys.Current;
                IList list = (IList)connectionTable[key];

                IDataVersionReadLock connection = GetVersionReadLockConnection((String)key);
                if (connection != null)
                {
                    Lock(connection, list);
                }
            }
        }
        /// <summary>
        /// Locks DataObjects in datObjectCollection whilst using a connection obtained from the repositoryID from the DataObject.
        /// dataObject must be a tree containing pairs of LockRepositoryReferenceROIDs/LockRepositoryReferenceSource or LockRepositoryReferenceSource/LockRepositoryReferenceROIDs denoting the repository to obtain the connection from (the repositoryID) and the ROIDs to be locked (the rep ref. ROIDs).
        /// </summary>
        private void Lock(IDataVersionReadLock connection, IList dataObjectCollection)
        {
            if (LogEvent.job.isOn)
            {
                Log("lock(" + connection + ", " + dataObjectCollection + ")");
            }

            // Stays false unless one of the lock paths below locks every requested ROID. A null or
            // empty ROID list, or any exception, therefore also ends with the job marked Fail.
            Boolean pairingSucceeded = false;
            String[] inROIDs = null;
            String[] ancestorsInROIDs = null;
            try
            {


                inROIDs = GetROIDsFromDataObjects(dataObjectCollection, LOCKED_ROIDS_TAG);
                ancestorsInROIDs = GetROIDsFromDataObjects(dataObjectCollection, LOCKED_ANCESTOR_ROIDS_TAG);



                if (inROIDs != null && inROIDs.Length > 0)
                {
                    String[] outROIDs = null;
                    String[] ancestorOutROIDs = null;
                    int outROIDCount = 0;
                    bool locked = true;
                    // The ancestor path is used only when ancestor ROIDs are present and the
                    // connection is an IPkgDataVersionReadLock. It locks the ancestors first and
                    // then asks the connection for the locked counterparts of the selected ROIDs.
                    // The flag locked is set back to true whenever this path falls short, so the
                    // direct lock below runs as a fallback.
                    if (ancestorsInROIDs != null && ancestorsInROIDs.Length > 0 && connection is IPkgDataVersionReadLock)
                    {// When appending series to studies, when you replace images your calling Lock twice, one time to lock complete Study with all its Series(Called With RepoFrom as Current Series), other time to lock complete Series(Called with RepoFrom As Entire Study).. in such cases 
                        //  your child roids will be two at the same time i.e. from lock to study and other from lock to Series, because of which an exception will be thrown not finding the ROIDs.
                        locked = false;
                        try
                        {
                            if (LogEvent.job.isOn)
                            {
                                Log("Locking Ancestor ROIDs in ROIDsToLock");
                            }
                            connection.VersionReadLocks(ancestorsInROIDs, out ancestorOutROIDs);
                        }
                        catch (NotPresentException)
                        {
                            // will probably happen when trying to lock ancestors of an already locked data-object
                        }
                        catch (FailException)
                        {
                            // can happen when the server is not available
                        }
                        // check whether for all roids to be locked, locking succeeded
                        if (ancestorOutROIDs == null)
                        {
                            ancestorOutROIDs = new String[0];
                        }
                        outROIDCount = ancestorOutROIDs.Length;
                        // When only part of the ancestors were locked, the ones that did lock are
                        // released before falling back.
                        if (outROIDCount != ancestorsInROIDs.Length)
                        {
                            LogAndUnlock(connection, ancestorsInROIDs, ancestorOutROIDs, "Not all locks of Ancestor ROIDs succeeded: ");
                            locked = true;

                        }
                        else
                        {

                            try
                            {
                                // Maps each selected ROID to its counterpart under the locked
                                // ancestors. Both exception types leave outROIDs null, and the
                                // count check below then treats this as a failure.
                                outROIDs = ((IPkgDataVersionReadLock)connection).GetVersionRoids(inROIDs, ancestorOutROIDs);
                            }
                            catch (NotPresentException)
                            {
                            }
                            catch (FailException)
                            {
                                // can happen when the server is not available
                            }

                            if (outROIDs != null)
                                outROIDCount = outROIDs.Length;
                            if (outROIDCount != inROIDs.Length)
                            {
                                LogAndUnlock(connection, ancestorsInROIDs, ancestorOutROIDs, "Could not all obtain locked counterparts for  SelectedROIDs, Unlocking the ancestor ROIDs : ");
                                locked = true;
                            }
                            else
                            { // lock was succesfull, add 
                                // On success, both the ancestor and the selected ROID attributes
                                // are replaced, and their previous values are kept under the
                                // ORIGINAL_* tags. Unlock later detects this path through
                                // ORIGINAL_ANCESTOR_ROIDS_TAG.
                                AddOriginalSelectedROIDsAttribute(ancestorOutROIDs, dataObjectCollection, LOCKED_ANCESTOR_ROIDS_TAG, ORIGINAL_ANCESTOR_ROIDS_TAG);
                                AddOriginalSelectedROIDsAttribute(outROIDs, dataObjectCollection, LOCKED_ROIDS_TAG, ORIGINAL_ROIDS_TAG);
                                pairingSucceeded = true;
                            }

                        }
                    }

                    // The direct path, used when the ancestor path did not apply or did not
                    // succeed.
                    if (locked)
                    {
                        try
                        {
                            connection.VersionReadLocks(inROIDs, out outROIDs);
                        }
                        catch (NotPresentException)
                        {
                        }
                        catch (FailException)
                        {
                            // can happen when the server is not available
                        }

                        // check whether for all roids to be locked, locking succeeded
                        outROIDCount = outROIDs.Length;
                        // The lock counts as successful only when every requested ROID came back.
                        // For example, 3 requested and 2 returned releases those 2 and leaves the
                        // job to fail.
                        if (outROIDCount != inROIDs.Length)
                        {
                            LogAndUnlock(connection, inROIDs, outROIDs, "Not all locks of ROIDs succeeded: ");
                        }
                        else
                        { // lock was succesfull, add 
                            AddOriginalSelectedROIDsAttribute(outROIDs, dataObjectCollection, LOCKED_ROIDS_TAG, ORIGINAL_ROIDS_TAG);
                            pairingSucceeded = true;
                        }
                    }
                }
            }
            catch (Exception t)
            {
                LogError("Unexpected exception occured during VersionReadLock", t);
            }

            // Fails the job under the queue lock: it sets the status and stop time, logs the
            // elapsed time, drops the cached in-parameters if a file holds them, and posts a full
            // change event.
            if (!pairingSucceeded)
            {
                lock (jobQueue)
                {
                    status = JobStatus.Fail;
                    SetStopTime();
                    LogComplete("Fail, Unable to lock ROIDs: " + inROIDs + " from " + dataObjectCollection, stopTime);
                    ClearInParametersInMemory();
                    FireJobChangedEvent();
                }
            }

            ((IDataRepositoryConnection)connection).CloseRepositoryConnection();
        }

        /// <summary>
        /// Releases whatever was locked in a partial attempt, so that no locks remain held for a
        /// job that will not use them. When none were obtained, the unlock call is skipped.
        /// </summary>
        private void LogAndUnlock(IDataVersionReadLock connection, String[] inROIDs, String[] outROIDs, String msg)
        {
            int outROIDCount = outROIDs.Length;

            Log(msg + inROIDs + ", " + outROIDCount + ", " + outROIDs);
            if (outROIDCount > 0)
            {
                try
                {
                    connection.VersionReadUnlocks(outROIDs);
                }
                catch (NotPresentException npe)
                {
                    LogError("NotPresentException in unlock ROIDs", npe);
                }
                catch (FailException fe)
                {
                    LogError("FailException in unlock ROIDs: ", fe);
                }
            }
        }

        /// <summary>
        /// Reads InParameters, which may load them from the file, and releases their locks unless
        /// this has already been done.
        /// </summary>
        public virtual void Unlock()
        {
            if (LogEvent.job.isOn)
            {
                Log("unlock()");
            }

            if (!unlocked)
            {
                Unlock(InParameters);
            }
        }

        /// <summary>
        /// Mirrors Lock(IDataObject), using the same repository grouping. The unlocked flag is set
        /// after the loop whatever the outcome for each repository, so any later call does nothing.
        /// </summary>
        protected void Unlock(IDataObject dataObject)
        {
            if (!unlocked)
            {
                if (LogEvent.job.isOn)
                {
                    Log("unlock(" + dataObject + ")");
                }

                CachedHashtable connectionTable = CreateVersionReadLockTable(dataObject);
                IEnumerator keys = connectionTable.Keys.GetEnumerator();

                while (keys.MoveNext())
                {
                    Object key = keys.Current;
                    IList list = (IList)connectionTable[key];

                    IDataVersionReadLock connection = GetVersionReadLockConnection((String)key);
                    if (connection != null)
                    {
                        Unlock(connection, list);
                    }
                }

            unlocked = true;
            }
       }


        /// <summary>
        /// Only one set of ROIDs actually holds locks. If ancestor originals were recorded, the
        /// ancestor path was used and the locked ancestor ROIDs are released; otherwise the locked
        /// ROIDs are. Failures are logged with patient details anonymized, and the connection is
        /// closed either way.
        /// </summary>
        private void Unlock(IDataVersionReadLock connection, IList dataObjectCollection)
        {
            if (LogEvent.job.isOn)
            {
                Log("unlock(" + connection + ", " + dataObjectCollection + ")");
            }

            string[] outROIDs = GetROIDsFromDataObjects(dataObjectCollection, ORIGINAL_ANCESTOR_ROIDS_TAG);
            if (outROIDs == null || outROIDs.Length == 0)
            {
                outROIDs = GetROIDsFromDataObjects(dataObjectCollection, LOCKED_ROIDS_TAG);
            }
            else
            {
                outROIDs = GetROIDsFromDataObjects(dataObjectCollection, LOCKED_ANCESTOR_ROIDS_TAG);
            }

            try
            {
                connection.VersionReadUnlocks(outROIDs);
            }
            catch (Exception t)
            {
                LogError("Unable to unlock " + PatientAnonymization.AnonymizePatientInfoForDeployment(outROIDs) + " of " + dataObjectCollection, t);
            }

            ((IDataRepositoryConnection)connection).CloseRepositoryConnection();
        }

        /// <summary>
        /// Currently only writes log lines under the instance lock.
        /// </summary>
        protected internal void Shutdown()
        {
            lock (this)
            {
                if (LogEvent.job.isOn)
                {
                    Log("Shutdown()");

                    Log("Shutdown() ready...");
                }

            }
        }
        /// <summary>
        /// Writes each job field under its JobDataItemTags tag, with booleans stored as 1 or 0 and
        /// outParameters only when set. The in-parameters are not included, because they live in
        /// their own file. ReadJobDataObject reads back exactly these tags.
        /// </summary>
        protected internal virtual DataObject MakeJobDataObject()
        {
            if (LogEvent.job.isOn)
            {
                Log("Serializing " + this);
            }

            DataObject job = new DataObject();
            job.Init("Job");

            StreamerUtil.SetString(job,   (UInt32)JobDataItemTags.Id,                    id);
            StreamerUtil.SetString(job,   (UInt32)JobDataItemTags.Name,                  name);
            StreamerUtil.SetString(job,   (UInt32)JobDataItemTags.Type,                  type);

            if (outParameters != null)
            {
                DataItemsFactoryUtil.SetIDataObject(job, (UInt32)JobDataItemTags.OutParameters, outParameters);
            }

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Status,                (Int32)status);

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Disabled,              (disabled)    ? 1 : 0);
            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.CancelFlag,            (cancelFlag)  ? 1 : 0);
            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.AbortFlag,             (abortFlag)   ? 1 : 0);
            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Hanging,               (hanging)     ? 1 : 0);

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Progress,              progress);
            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Completion,            completion);

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Priority,              priority);
            StreamerUtil.SetString(job,   (UInt32)JobDataItemTags.Submitter,             submitter);
             

            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.EarliestStartTime,               earliestStartTime);
            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.LatestStartTime,                 latestStartTime);

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.RetryCount,            retryCount);
            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.RetainTime,            retainTime);
            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.SubmitTime,                      submitTime);
            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.StartTime,                       startTime);
            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.StopTime,                        stopTime);
            StreamerUtil.SetDT(job, (UInt32)JobDataItemTags.DeleteTime,                      deleteTime);

            DataItemsFactoryUtil.SetIInt32(job,  (UInt32)JobDataItemTags.Unlocked,              (unlocked)  ? 1 : 0);

            return job;
        }

        /// <summary>
        /// The data object from the most recent WriteJob, or null if the job has never been
        /// written.
        /// </summary>
        protected internal DataObject SerializedJobDataObject
        {
            get;
            private set;
        }

        /// <summary>
        /// Takes this before jobQueue, the same order RemoveInParametersFile uses. The snapshot is
        /// built and written to the file inside both locks.
        /// </summary>
        protected internal void WriteJob(String fileName)
        {
            DataObject job = null;
            lock (this)
            {
                lock (jobQueue)
                {
                    //The JobQueue lock locks the entire JobQueue including all JobQueueListeners, which, put here, prevents dependency disadvantages.
                    job = MakeJobDataObject();
                    StreamerUtil.WriteToFile(job, fileName);
                    SerializedJobDataObject = job;
                }
            }
        }

        /// <summary>
        /// The inverse of MakeJobDataObject. jobQueue and inParametersFileName are not restored, so
        /// SetJobQueue has to be called before the job is used in a queue.
        /// </summary>
        protected internal virtual void ReadJobDataObject(IDataObject job)
        {
            inListenerUpdate = new Int32[1];
            inListenerUpdateUserProgress = new Int32[1];
            id = DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.Id);
            name = DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.Name);
            type = DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.Type);

            if (job.HasAttribute((UInt32)JobDataItemTags.OutParameters))
            {
                outParameters = (IDataObject) DAIUtil.GetAttributeValue(job, (UInt32)JobDataItemTags.OutParameters);
            }
            else
            {
                outParameters = null;
            }

            status = (JobStatus)DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Status);

            disabled = (DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Disabled)     == 1);
            cancelFlag = (DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.CancelFlag) == 1);
            abortFlag = (DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.AbortFlag)  == 1);
            hanging = (DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Hanging)      == 1);

            progress = DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Progress);
            completion = DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Completion);

            priority = DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Priority);
            submitter = DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.Submitter);

            earliestStartTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.EarliestStartTime));
            latestStartTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.LatestStartTime));

            retryCount = DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.RetryCount);
            retainTime = DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.RetainTime);
            
            submitTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.SubmitTime));
            startTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.StartTime));
            stopTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.StopTime));
            deleteTime = StreamerUtil.GetDT(DAIUtil.GetStringValue(job, (UInt32)JobDataItemTags.DeleteTime));

            unlocked = (DAIUtil.GetInt32Value(job, (UInt32)JobDataItemTags.Unlocked)    == 1);

            // Recomputes user progress as a fraction; for example, progress 30 of completion 120
            // gives 0.25. A completion of zero or less gives 0 instead of an infinite or NaN
            // value.
            if (completion > 0)
            {
                userProgress = (Single)progress / completion;
            }
            else
            {
                userProgress = 0;
            }

            if (LogEvent.job.isOn)
            {
                Log("DeSerialized " + this);
            }
        }


        /// <summary>
        /// The presence of the InteractiveParameters attribute decides whether an InteractiveJob or
        /// a plain Job is created. Either one is then filled by its own ReadJobDataObject.
        /// </summary>
        protected internal static Job ReadJob(String fileName)
        {
            var job = StreamerUtil.ReadFromFile(fileName);
            Job job2 = null;
            if (!job.HasAttribute((UInt32)JobDataItemTags.InteractiveParameters))
            {
                job2 = new Job();
            }
            else
            {
                job2 = new InteractiveJob();
            }
            job2.ReadJobDataObject(job);
            return job2;
        }


		/// <summary>
		/// Attaches the queue and rebuilds the in-parameters file name with the same pattern Init
		/// uses. When persistencyDir is null, the existing file name is left unchanged.
		/// </summary>
		protected internal void SetJobQueue (JobQueue queue, String persistencyDir)
		{
            lock (this)
            {
                jobQueue = queue;
                if (jobQueue != null && persistencyDir != null)
                {
                    inParametersFileName = Path.Combine(persistencyDir, jobQueue.GetFilteredJobQueueName() + "." + id + ".in.ser");

                }
            }
        }

        /// <summary>
        /// Drops the cached in-parameters only when a file backs them and the job is not Started,
        /// because a running performer reads them through InParameters.
        /// </summary>
        void ClearInParametersInMemory()
        {
            if (inParametersFileName != null)
            {
                lock (inParametersFile)
                {
                    if (status != JobStatus.Started)
                    {
                        inParameters = null;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the in-parameters into memory first so they are still available after deletion. It
        /// then deletes the file and any file whose name begins with it, and clears the file name
        /// so the getter serves the memory copy.
        /// </summary>
        protected internal void RemoveInParametersFile()
        {
            lock (this)
            {
                if (LogEvent.job.isOn)
                {
                    Log("removeInParametersFile(): " + inParametersFileName);
                }

                lock (jobQueue)
                {
                    if (inParametersFileName != null && File.Exists(inParametersFileName))
                    {
                        inParameters = InParameters;
                        String dirName = System.IO.Path.GetDirectoryName(inParametersFileName);
                        String all = System.IO.Path.GetFileName(inParametersFileName) + "*";
                        String[] allFileNames = Directory.GetFiles (dirName, all);
                        foreach (String fileName in allFileNames)
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (System.Exception e)
                            {
                                LogError("Error in removeInParametersFile: " + fileName, e);
                            }
                        }

                        inParametersFileName = null;
                    }

                    // a job can be instantiated without any jobmanager running; i.e. some 
                    // shutdown method has to be run explicitly. (For now we apply the shutdown
                    // here.
                    Shutdown();
                }
            }
        }

        /// <summary>
        /// Logs the message when job logging is on and always throws. Callers hold the queue lock
        /// at that point, and it is released as the exception propagates.
        /// </summary>
        protected void ThrowJobException(String str)
        {
            if (LogEvent.job.isOn)
            {
                Log("JobException: " + str);
            }

            throw new JobException(str);
        }

        #endregion

        #region Logging

        /// <summary>
        /// Produces "&lt;job&gt;: &lt;status&gt;: &lt;message&gt;" at info level, and only when the
        /// caller has checked LogEvent.job.
        /// </summary>
        protected void Log(String str)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(DOUBLE_POINT);
            sb.Append(status);
            sb.Append(DOUBLE_POINT);
            sb.Append(str);

            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.job, sb.ToString());
        }

        /// <summary>
        /// Like Log, but without the status and at warning level, with the exception attached.
        /// </summary>
        protected void LogError(String str, Exception t)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(DOUBLE_POINT);
            sb.Append(str);
            
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.job, sb.ToString(), t);
        }

        /// <summary>
        /// Appends " at " and the given time to the message.
        /// </summary>
        private void LogInfo(String str, DateTimeUtil time)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(DOUBLE_POINT);
            sb.Append(str);
            sb.Append(AT);
            sb.Append(time);

            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.job, sb.ToString());
        }

        /// <summary>
        /// When both times are set, also appends stop minus start; for example, 1000 and 3500 give
        /// "(Elapsed 2500 ms)". It logs unconditionally and then suggests a garbage collection.
        /// </summary>
        private void LogComplete(String str, DateTimeUtil time)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(DOUBLE_POINT);
            sb.Append(str);
            sb.Append(AT);
            sb.Append(time);

            if ((startTime != null) && (stopTime != null))
            {
                Int64 start = startTime.Time;
                Int64 stop = stopTime.Time;

                sb.Append(ELAPSED);
                sb.Append(stop - start);
                sb.Append(MS);
            }
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfoAlways(LogEvent.job, sb.ToString());

            GarbageCollector.SuggestGC();
        }
        #endregion

        #region Public methods

        public override String ToString()
        {
            return JHSToString.ComposeJobToString(this);
        }

        #endregion

        #region IJob Members

        public String ID { get { return id; } }

        public String JobName { get { return name; } }

        public String Type { get { return type; } }

        /// <summary>
        /// For a file-backed job, this returns the cache if it is filled, or reads the file
        /// otherwise. The file copy is cached only while the job is Started, so idle jobs do not
        /// keep it in memory. A read error is logged and gives the current field, usually null.
        /// </summary>
        public IDataObject InParameters
        {
            get
            {
                if (inParametersFileName != null)
                {
                    lock (inParametersFile)
                    {
                        if (inParameters != null)
                        {
                            return inParameters;
                        }
                        else
                        {
                            try
                            {
                                IDataObject copy = StreamerUtil.ReadFromFile(inParametersFileName);
                                if (status == JobStatus.Started)
                                {
                                    inParameters = copy;
                                }
                                return copy;
                            }
                            catch (Exception t)
                            {
                                LogError("Error in loading Job inParameters", t);
                            }
                        }
                    }
                }

                return inParameters;
            }
        }

        public IDataObject OutParameters
        {
            get
            {
                return outParameters;
            }
            // Stores a copy, so later changes to the caller's object do not affect the job. A null
            // value stores null.
            set
            {
                outParameters = Copy(value);
                if (LogEvent.job.isOn)
                {
                    Log("setOutParameters(" + outParameters + ")");
                }
            }
        }

        public JobStatus Status { get { return status; } }

        public Boolean IsDisabled { get { return disabled; } }

        public Boolean IsCancelled { get { return cancelFlag; } }

        public Boolean IsHanging
        {
            get
            {
                return hanging;
            }
            // Updates the flag and posts a full change event under the queue lock, without
            // re-filing the job.
            set
            {
                if (LogEvent.job.isOn)
                {
                    Log("setHanging(" + value + ")");
                }

                lock (jobQueue)
                {
                    hanging = value;
                    FireJobChangedEvent();
                }
            }
        }

        public Int32 Progress { get { return progress; } }

        public Int32 Completion { get { return completion; } }

        public Int32 Priority
        {
            get
            {
                return priority;
            }
            // Priority can change the job's placement, so the job is removed and re-added around
            // the change.
            set
            {
                if (LogEvent.job.isOn)
                {
                    Log("setPriority(" + value + ")");
                }

                lock (jobQueue)
                {
                    jobQueue.RemoveJob(this);
                    priority = value;
                    jobQueue.AddJob(this);
                    FireJobChangedEvent();
                }
            }
        }

        public String Submitter { get { return submitter; } }

        public String EarliestStartTime
        {
            get
            {
                if (earliestStartTime != null)
                {
                    return earliestStartTime.ToString();
                }
                
                return null;
            }
            // The string is parsed by DateTimeUtil, and the job is re-filed around the change like
            // Priority. LatestStartTime below does the same.
            set
            {
                if (LogEvent.job.isOn)
                {
                    Log("setEarliestStartTime(" + value + ")");
                }

                lock (jobQueue)
                {
                    jobQueue.RemoveJob(this);
                    earliestStartTime = new DateTimeUtil(value);
                    jobQueue.AddJob(this);
                    FireJobChangedEvent();
                }
            }
        }

        public String LatestStartTime
        {
            get
            {
                if (latestStartTime != null)
                {
                    return latestStartTime.ToString();
                }

                return null;
            }
            set
            {
                if (LogEvent.job.isOn)
                {
                    Log("setLatestStartTime(" + value + ")");
                }

                lock (jobQueue)
                {
                    jobQueue.RemoveJob(this);
                    latestStartTime = new DateTimeUtil(value);
                    jobQueue.AddJob(this);
                    FireJobChangedEvent();
                }
            }
        }

        public IJobQueue Queue
        {
            get { return jobQueue; }
        }

        public Int32 RetryCount 
        {
            get { return retryCount; }
            // Changes only the counter and notifies listeners. The job stays in place in the
            // queue.
            set
            {
                if (LogEvent.job.isOn)
                {
                    Log("setRetryCount(" + value + ")");
                }

                lock (jobQueue)
                {
                    retryCount = value;
                    FireJobChangedEvent();
                }
            }
        }

        public Int32 RetainTime
        {
            get { return retainTime; }
            // A negative value is rejected before any state changes. For a stopped job, deleteTime
            // is recomputed; for example, a stop at 10:00:00 with 300 gives 10:05:00. A job that
            // has not stopped gets its deleteTime later from SetStopTime.
            set
            {
                if (value < 0)
                {
                    string errorMessage = "Retain Time cannot be less than zero";
                    Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogNonRecoverableError(LogEvent.job, errorMessage);
                    throw new FailException(errorMessage);
                }

                if (LogEvent.job.isOn)
                {
                    Log("setRetainTime(" + value + ")");
                }

                lock (jobQueue)
                {
                    jobQueue.RemoveJob(this);

                    retainTime = value;
                    if (stopTime != null)
                    {
                        DateTimeUtil temp = new DateTimeUtil(stopTime.ToString());
                        deleteTime = temp.AddSeconds(retainTime);
                    }

                    jobQueue.AddJob(this);
                    FireJobChangedEvent();
                }
            }
        }

        public String SubmitTime
        {
            get
            {
                if (submitTime != null)
                {
                    return submitTime.ToString();
                }

                return null;
            }
        }
        public String StartTime
        {
            get
            {
                if (startTime != null)
                {
                    return startTime.ToString();
                }

                return null;
            }
        }

        public String StopTime
        {
            get
            {
                if (stopTime != null)
                {
                    return stopTime.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Both modes go through SetDisabled, which re-files the job and fires a full change event.
        /// </summary>
        public void DisabledMode()
        {
            if (LogEvent.job.isOn)
            {
                Log("DisabledMode()");
            }

            SetDisabled(true);
        }

        public void EnabledMode()
        {
            if (LogEvent.job.isOn)
            {
                Log("EnabledMode()");
            }

            SetDisabled(false);
        }

        /// <summary>
        /// Same effect as CancelRequest.
        /// </summary>
        public void Cancel()
        {
            CancelRequest();
        }

        /// <summary>
        /// Allowed from Stop or Fail, and from Complete only when the queue has redoCompletedJobs
        /// set. Flags, progress, retry count and times are reset, and a new submit time is taken;
        /// completion and outParameters are left as they are. Any other state throws a
        /// JobException.
        /// </summary>
        public void Redo()
        {
            if (LogEvent.job.isOn)
            {
                Log(REDO);
            }

            lock (jobQueue)
            {
                JobStatus st = status;
                if (st == JobStatus.Stop || st == JobStatus.Fail
                    || (st == JobStatus.Complete && jobQueue.redoCompletedJobs))
                {
                    jobQueue.RemoveJob(this);

                    status = JobStatus.Scheduled;
                    disabled = false;
                    cancelFlag = false;
                    abortFlag = false;
                    hanging = false;
                    progress = 0;

                    retryCount = 0;
                    submitTime = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
                    startTime = null;
                    stopTime = null;
                    deleteTime = null;

                    jobQueue.AddJob(this);

                    LogInfo(REDO, submitTime);
                    ClearInParametersInMemory();
                    FireJobChangedEvent();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Only sets the flag. The status stays the same, and the queue is told the job is eligible
        /// so that whatever is acting on the job can react.
        /// </summary>
        public void AbortRequest()
        {
            if (LogEvent.job.isOn)
            {
                Log("AbortRequest()");
            }

            lock (jobQueue)
            {
                abortFlag = true;
                jobQueue.FireJobQueueEligibleJobEvent(this);
                FireJobChangedEvent();
            }
        }

        /// <summary>
        /// Like AbortRequest, but for the cancel flag.
        /// </summary>
        public void CancelRequest()
        {
            if (LogEvent.job.isOn)
            {
                Log("cancelRequest()");
            }

            lock (jobQueue)
            {
                cancelFlag = true;
                jobQueue.FireJobQueueEligibleJobEvent(this);
                FireJobChangedEvent();
            }
        }

        public bool CancelFlag
        {
            get { return cancelFlag; }
        }

        public bool AbortFlag
        {
            get { return abortFlag; }
        }

        #endregion

        #region IJobUpdate Members

        /// <summary>
        /// Scheduled is the only state it accepts. The job is re-filed with the Started status and
        /// a start time, which the elapsed time in LogComplete later uses.
        /// </summary>
        public void Start()
        {
            if (LogEvent.job.isOn)
            {
                Log("start() from " + status);
            }

            lock (jobQueue)
            {
                if (status == JobStatus.Scheduled)
                {
                    jobQueue.RemoveJob(this);
                    status = JobStatus.Started;
                    startTime = new DateTimeUtil(DateTimeUtil.NowInMilliSeconds());
                    jobQueue.AddJob(this);

                    LogInfo(START, startTime);
                    FireJobChangedEvent();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Accepted only from Started. Because the job is no longer Started afterwards, the cached
        /// in-parameters can be dropped.
        /// </summary>
        public void Suspend()
        {
            if (LogEvent.job.isOn)
            {
                Log("suspend() from " + status);
            }

            lock (jobQueue)
            {
                if (status == JobStatus.Started)
                {
                    status = JobStatus.Suspended;
                    ClearInParametersInMemory();
                    FireJobChangedEvent();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Returns a suspended job to Started without re-filing it in the queue.
        /// </summary>
        public void Resume()
        {
            if (LogEvent.job.isOn)
            {
                Log("resume() from " + status);
            }

            lock (jobQueue)
            {
                if (status == JobStatus.Suspended)
                {
                    status = JobStatus.Started;
                    FireJobChangedEvent();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Accepted from Started or Suspended. It reschedules the same job with a higher retry
        /// count, cleared flags and times, and no performer. The repository locks are kept.
        /// </summary>
        public void Retry()
        {
            if (LogEvent.job.isOn)
            {
                Log("retry() from " + status);
            }

            lock (jobQueue)
            {
                JobStatus st = status;
                if (st == JobStatus.Started || st == JobStatus.Suspended)
                {
                    jobQueue.RemoveJob(this);

                    status = JobStatus.Scheduled;
                    disabled = false;
                    cancelFlag = false;
                    abortFlag = false;
                    hanging = false;

                    retryCount++;
                    startTime = null;
                    stopTime = null;
                    deleteTime = null;

                    interactivePerformer = null;
                    performer = null;

                    jobQueue.AddJob(this);

                    LogInfo(RETRY, new DateTimeUtil(DateTimeUtil.NowInMilliSeconds()));

                    ClearInParametersInMemory();
                    FireJobChangedEvent();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Accepted only from Started. When the queue does not redo completed jobs, the locks are
        /// released here, and the job is saved only if that actually changed the unlocked flag.
        /// With redo enabled, the locks stay in place.
        /// </summary>
        public void Complete()
        {
            if (LogEvent.job.isOn)
            {
                Log("complete() from " + status);
            }
            Boolean initialUnLockState;

            lock (jobQueue)
            {
                if (status == JobStatus.Started)
                {
                    jobQueue.RemoveJob(this);

                    status = JobStatus.Complete;
                    interactivePerformer = null;
                    performer = null;

                    SetStopTime();
                    jobQueue.AddJob(this);

                    if (!jobQueue.redoCompletedJobs)
                    {
                        initialUnLockState = unlocked;
                        Unlock();
                        if (initialUnLockState != unlocked)
                        {
                            jobQueue.SaveJob(this);
                        }
                    }

                    LogComplete(COMPLETE, stopTime);
                    ClearInParametersInMemory();
                    return;
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// Accepted from Started or Suspended. It marks the job failed and sets stop and delete
        /// times, without releasing the locks.
        /// </summary>
        public void Fail()
        {
            if (LogEvent.job.isOn)
            {
                Log("fail() from " + status);
            }

            lock (jobQueue)
            {
                JobStatus st = status;
                if (st == JobStatus.Started || st == JobStatus.Suspended)
                {
                    jobQueue.RemoveJob(this);

                    status = JobStatus.Fail;
                    interactivePerformer = null;
                    performer = null;

                    SetStopTime();
                    jobQueue.AddJob(this);

                    LogComplete(FAIL, stopTime);
                    ClearInParametersInMemory();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        /// <summary>
        /// The only terminal transition allowed from Scheduled as well as from Started or
        /// Suspended.
        /// </summary>
        public void Stop()
        {
            if (LogEvent.job.isOn)
            {
                Log("stop() from " + status);
            }

            lock (jobQueue)
            {
                JobStatus st = status;
                if (st == JobStatus.Scheduled || st == JobStatus.Started || st == JobStatus.Suspended)
                {
                    jobQueue.RemoveJob(this);

                    status = JobStatus.Stop;
                    interactivePerformer = null;
                    performer = null;

                    SetStopTime();
                    jobQueue.AddJob(this);

                    LogComplete(STOP, stopTime);
                    ClearInParametersInMemory();
                }
                else
                {
                    ThrowJobException(INVALID_STATE + status);
                }
            }
        }

        #endregion

        #region EventListeners

        #region Private methods

        /// <summary>
        /// Passed to each PostedEvent as its RemoveTargetDelegate so that the event queue can
        /// detach one subscriber from the matching handler.
        /// </summary>
        private void RemoveUserProgressTarget(Object sender, Delegate target)
        {
            userProgressEventHandler -= (UserProgressEventHandler)target;
        }

        private void RemoveJobChangedTarget(Object sender, Delegate target)
        {
            jobEventHandler -= (JobEventHandler)target;
        }

        private void RemoveJobStateChangedTarget(Object sender, Delegate target)
        {
            jobStateEventHandler -= (JobStateEventHandler)target;
        }
        #endregion

        /// <summary>
        /// Subscriptions are changed under the instance lock. The fire methods read the handler
        /// field without taking it.
        /// </summary>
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

        public event JobStateEventHandler JobStateChanged
        {
            add
            {
                lock (this)
                {
                    jobStateEventHandler += value;
                }
            }

            remove
            {
                lock (this)
                {
                    jobStateEventHandler -= value;
                }
            }
        }

        public event JobEventHandler JobChanged
        {
            add
            {
                lock (this)
                {
                    jobEventHandler += value;
                }
            }

            remove
            {
                lock (this)
                {
                    jobEventHandler -= value;
                }
            }
        }


        #endregion

        #region IGetUserProgress Members

        /// <summary>
        /// Either the last value reported by the performer or the value derived in
        /// ReadJobDataObject.
        /// </summary>
        public Single UserProgress
        {
            get
            {
                    return userProgress;
            }
        }

        #endregion

        #region ISubtaskProgressEvent Members

        public event SubtaskProgressEventHandler SubtaskProgressChanged
        {
            add
            {
                lock (this)
                {
                    subtaskEventHandler += value;
                }
            }

            remove
            {
                lock (this)
                {
                    subtaskEventHandler -= value;
                }
            }
        }

        #endregion

        #region ISubtaskProgressNotify Members

        /// <summary>
        /// Forwards a performer's subtask report to SubtaskProgressChanged subscribers as a posted
        /// event, with the job, not the original source, as sender.
        /// </summary>
        public void SubtaskProgressEventHandler(object source, int subtaskId, string subtaskResourceId, float subtaskProgress)
        {
            if (subtaskEventHandler != null)
            {
                PostedEvent postedEvent = new PostedEvent(subtaskEventHandler, new Object[] { this, subtaskId, subtaskResourceId, subtaskProgress }, new RemoveTargetDelegate(RemoveSubTaskTarget));
                PostedEventQueue.EventQueue.PostEvent(postedEvent);
            }
        }


        private void RemoveSubTaskTarget(object sender, System.Delegate target)
        {
            subtaskEventHandler -= (SubtaskProgressEventHandler)target;
        }

        #endregion

        #region IResume Members

        /// <summary>
        /// Delegates to the performer when it supports IResume. Otherwise a FailException is built
        /// and only logged, and only when job logging is on; the call returns normally.
        /// </summary>
        public void Resume(IDataObject actionToTake)
        {
            if (performer is IResume)
            {
                ((IResume)performer).Resume(actionToTake);
                return;
            }
            FailException ex = new FailException("Either Performer is not set or , it does not support resume");
            if (LogEvent.job.isOn)
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogUserRecoverableError(LogEvent.job, "Either Performer is not set or , it does not support resume", ex);
        }

        #endregion

        #region IJobPerformer Members

        /// <summary>
        /// Cleared by Retry, Complete, Fail and Stop. Resume(IDataObject) relies on it being set.
        /// </summary>
        public IPerformer Performer
        {
            get
            {
                return performer;
            }
            set
            {
                 performer = value;
            }
        }

        #endregion
    }
}

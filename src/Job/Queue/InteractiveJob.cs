using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using System;
using System.Collections;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{
    /// <summary>
    /// InteractiveJob is used for the tasks, these tasks requires user interaction.
    /// </summary>
    public class InteractiveJob : Job, IInteractive, IInteractiveJobUpdate
    {
        /// <summary>
        /// These attribute ids key the saved job data. Changing them leaves previously saved
        /// interactive jobs unreadable by ReadJobDataObject.
        /// </summary>
        private const uint InteractiveJobInteractiveDoneId = 805781539u;

        private const uint InteractiveJobDataTypesId = 805781540u;

        private const uint InteractiveJobDataValuesId = 805781541u;

        private IList dataTypes = new ArrayList();

        private IList dataValues = new ArrayList();

        private bool interactiveDone;

        /// <summary>
        /// This method unlocks the InteractiveJob.
        /// </summary>
        public override void Unlock()
        {
            if (LogEvent.job.isOn)
            {
                Log("Unlock() interactive");
            }
            lock (jobQueue)
            {
                // The loop takes its count from dataTypes and indexes dataValues with it, which
                // relies on the paired-length rule from SetData.
                int nrOfDataTypes = dataTypes.Count;

                for (int i = 0; i < nrOfDataTypes; i++)
                {
                    Unlock((IDataObject) dataValues[i]);
                }
            }

            // The value objects are unlocked before the base job is unlocked.
            base.Unlock();
        }

        /// <summary>
        /// Not supported for an interactive job; StartInteractive must be used instead.
        /// </summary>
        /// <exception cref="Zentevik.EvvaVex.Public.Exceptions.FailException">
        /// Always reports a job error, because StartInteractive must be used instead.
        /// </exception>
        public void Start()
        {
            // Always fails, so an interactive job can only run with a performer attached through
            // StartInteractive.
            ThrowJobException("StartInteractive() must be used instead of Start()");
        }

        /// <summary>
        /// This method is used to make the job DataObject.
        /// </summary>
        /// <returns>After modifying the job DataObject, the DataObject is returned by the method.</returns>
        protected internal override DataObject MakeJobDataObject()
        {
            if (LogEvent.job.isOn)
            {
                Log("Serializing Interactive Job " + this);
            }

            DataObject job = base.MakeJobDataObject();
            // Stored as 1 for done and 0 otherwise, the encoding ReadJobDataObject expects.
            DataItemsFactoryUtil.SetIInt32(job, InteractiveJobInteractiveDoneId, interactiveDone ? 1 : 0);

            int nrOfDataTypes = 0;
            // A null list is written as an empty array, so a saved job always carries both
            // attributes.
            if (dataTypes != null)
            {
                nrOfDataTypes = dataTypes.Count;
            }
            IDataObject[] dataTypeDOs = new IDataObject[nrOfDataTypes];
            for (int i = 0; i < nrOfDataTypes; i++)
            {
                dataTypeDOs[i] = (IDataObject) dataTypes[i];
            }
            DataItemsFactoryUtil.SetIDataObjectArray(job, InteractiveJobDataTypesId, dataTypeDOs);

            int nrOfDataValues = 0;
            if (dataValues != null)
            {
                nrOfDataValues = dataValues.Count;
            }
            IDataObject[] dataValuesDOs = new IDataObject[nrOfDataValues];
            for (int i = 0; i < nrOfDataValues; i++)
            {
                dataValuesDOs[i] = (IDataObject) dataValues[i];
            }
            DataItemsFactoryUtil.SetIDataObjectArray(job, InteractiveJobDataValuesId, dataValuesDOs);

            return job;
        }

        /// <summary>
        /// This method de-serializes the job DataObject.
        /// </summary>
        /// <param name="job">Job DataObject is the parameter.</param>
        protected internal override void ReadJobDataObject(IDataObject job)
        {
            base.ReadJobDataObject(job);

            // The flag is stored as an integer. Only 1 reads back as done; any other stored value
            // gives false.
            interactiveDone = (DAIUtil.GetInt32Value(job, InteractiveJobInteractiveDoneId) == 1);

            // When the attribute is absent, the null array leaves the list empty instead of
            // failing.
            var dataTypesArray = (DataObjectArray) DAIUtil.GetAttributeValue(job, InteractiveJobDataTypesId);
            int nrOfElements = 0;
            if (dataTypesArray != null)
            {
                nrOfElements = dataTypesArray.NrOfElements;
            }
            dataTypes = new ArrayList(nrOfElements);
            for (int i = 0; i < nrOfElements; i++)
            {
                dataTypes.Add(dataTypesArray[i]);
            }

            var dataValuesArray = (DataObjectArray) DAIUtil.GetAttributeValue(job, InteractiveJobDataValuesId);
            nrOfElements = 0;
            if (dataValuesArray != null)
            {
                nrOfElements = dataValuesArray.NrOfElements;
            }
            dataValues = new ArrayList(nrOfElements);
            for (int i = 0; i < nrOfElements; i++)
            {
                dataValues.Add(dataValuesArray[i]);
            }

            if (LogEvent.job.isOn)
            {
                Log("DeSerialized Interactive Job " + this);
            }
        }

        /// <summary>
        /// This interface provides data attribute information.
        /// </summary>
        /// <param name="controlData">Contains information about data attribute.</param>
        /// <param name="valueData">Contains the value of data attribute.</param>
        /// <exception cref="Zentevik.EvvaVex.Public.Exceptions.FailException">
        /// Throws FailException if interactiveDone() is already called.
        /// </exception>
        public virtual void SetData(IDataObject controlData, IDataObject valueData)
        {
            if (LogEvent.job.isOn)
            {
                Log("setData(" + controlData + ", " + valueData + ")");
            }

            if (interactiveDone)
            {
                throw new FailException("cannot setData() when setInteractiveDone() is called");
            }

            // Control data and value data are appended as a pair, so index i of dataTypes always
            // belongs to index i of dataValues. Unlock, StartInteractive and the saved arrays all
            // depend on both lists keeping the same length and order.
            dataTypes.Add(Copy(controlData));
            IDataObject valueDataCopy = Copy(valueData);
            dataValues.Add(valueDataCopy);

            // LOCK the data before saving the Job 
            Lock(valueDataCopy);

            lock (jobQueue)
            {
                jobQueue.SaveJob(this);
            }
            if (interactivePerformer != null)
            {
                try
                {
                    // The performer receives the caller's control data but the stored copy of the
                    // value, which is the same object that was locked and saved.
                    interactivePerformer.SetData(controlData, valueDataCopy);
                    // OutParameters is refreshed after every accepted pair, so it reflects the
                    // performer's state after the latest input.
                    OutParameters = ((IPerformer) interactivePerformer).OutParameters;
                }
                catch (FailException)
                {
                    //Rethrow
                    throw;
                }
                catch (Exception exc)
                {
                    if (LogEvent.job.IsOn)
                    {
                        LogError("Unrecoverable Error " + exc.Message, exc);
                    }
                    try
                    {
                        Fail();
                    }
                    catch (Exception ex)
                    {
                        LogError("Error occurred while failing the job", ex);
                    }
                    return;
                }
            }
            lock (jobQueue)
            {
                FireJobChangedEvent();
            }
        }

        /// <summary>
        /// This interface provides information about data.
        /// </summary>
        /// <param name="controlData">Contains information about data attribute.</param>
        /// <returns>
        /// When interactivePerformer exists, it gets the data from controlData and 
        /// returns the IDataObject data else it returns null.
        /// </returns>
        public virtual IDataObject GetData(IDataObject controlData)
        {
            var dataInput = default(IDataObject);

            lock (jobQueue)
            {
                if (interactivePerformer != null)
                {
                    dataInput = interactivePerformer.GetData(controlData);
                }
                else
                {
                    // Without a performer there is nothing to query, so the result is null and the
                    // stored pairs are not consulted.
                    return null;
                }
            }
            return dataInput;
        }

        /// <summary>
        /// This method sets the interactiveDone Boolean status of that task, saves the job
        /// and forwards the status to the interactive performer, if present.
        /// </summary>
        public virtual void SetInteractiveDone()
        {
            lock (jobQueue)
            {
                // The flag is set and saved under the queue lock. After this, every SetData call
                // throws FailException.
                interactiveDone = true;
                jobQueue.SaveJob(this);
            }
            // The performer is notified outside the lock, after the saved state already records
            // completion.
            if (interactivePerformer != null)
            {
                interactivePerformer.SetInteractiveDone();
            }
        }

        /// <summary>
        /// Indicates whether the interactive part of the job is done.
        /// </summary>
        /// <returns>
        /// Returns true, if SetInteractiveDone has been called for this job. Else returns false.
        /// </returns>       
        public virtual bool InteractiveDone
        {
            get
            {
                return interactiveDone;
            }
        }
        /// <summary>
        /// This method checks whether the job is waiting for user input.
        /// </summary>
        /// <returns>
        /// Returns true, if an interactive performer is present and is waiting for input. Otherwise returns false.
        /// </returns>
        public virtual bool IsWaitingForInput
        {
            get
            {
                if (LogEvent.job.isOn)
                {
                    Log("isWaitingForInput()");
                }
                // This is false until StartInteractive has attached a performer.
                return ((interactivePerformer != null) && (interactivePerformer.IsWaitingForInput));
            }
        }

        /// <summary>
        /// This interface starts performing the interactive job.
        /// </summary>
        /// <param name="theInteractivePerformer">
        /// Sets the interactiveJobPerformer to the provided interactivePerformer.
        /// </param>
        /// <exception cref="Zentevik.EvvaVex.Public.Exceptions.FailException">
        /// Throws FailException when start of the job fails.
        /// </exception>
        public virtual void StartInteractive(IInteractive theInteractivePerformer)
        {
            if (LogEvent.job.isOn)
            {
                Log("StartInteractive(" + theInteractivePerformer + ") from " + Status);
            }
            lock (jobQueue)
            {
                // base.Start runs before the performer is assigned. If it throws, the job keeps
                // its previous performer and nothing is replayed.
                base.Start();
                interactivePerformer = theInteractivePerformer;
                int nrOfDataTypes = dataTypes.Count;
                // Pairs restored by ReadJobDataObject, or added before the start, are replayed to
                // the new performer in their original order.
                for (int i = 0; i < nrOfDataTypes; i++)
                {
                    interactivePerformer.SetData((IDataObject) dataTypes[i], (IDataObject) dataValues[i]);
                }
                // The done flag is forwarded only after all pairs, so the performer sees the
                // complete input before completion.
                if (interactiveDone)
                {
                    interactivePerformer.SetInteractiveDone();
                }
            }
        }
    }
}

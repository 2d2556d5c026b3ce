namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Public.Interfaces.Job;
    using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;

    /// <summary>
    /// Abstract base class for implementing IInteractivePerformer interface.
    /// </summary>
    /// <seealso cref="Zentevik.EvvaVex.Private.Base.Job.Performer.Performer" />
    /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.Job.IInteractive" />
    public abstract class InteractivePerformer : Performer, IInteractive
    {
        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="controlData">The control data.</param>
        /// <param name="val">The value.</param>
        public abstract void SetData(IDataObject controlData, IDataObject val);

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="controlData">The control data.</param>
        /// <returns>return data whic is required by interactive performer.</returns>
        public abstract IDataObject GetData(IDataObject controlData);

        /// <summary>
        /// Gets a value indicating whether this instance is interactive done.
        /// </summary>        
        public virtual bool InteractiveDone
        {
            // Read without taking the lock, so a caller can see the flag a moment before a waiting
            // performer has been resumed.
            get
            {
                return interactiveDone;
            }
        }

        /// <summary>
        /// Sets the interactive done.
        /// </summary>
        public virtual void SetInteractiveDone()
        {
            // Setting the flag and resuming happen under one lock so a concurrent mode change
            // cannot resume the same wait a second time in between.
            lock (this)
            {
                interactiveDone = true;
                if (IsWaitingForInput)
                {
                    // A performer already blocked waiting for input is woken here; one not yet
                    // waiting will find the flag set when it checks.
                    ResumeFromWaitingForInput();
                }
            }
        }

        /// <summary>
        /// Disabled mode.
        /// </summary>
        public override void DisabledMode()
        {
            // The mode change and the resume share a lock with SetInteractiveDone, so only one of
            // them acts on a given wait.
            lock (this)
            {
                base.DisabledMode();

                // A performer parked waiting for input would otherwise stay parked after being
                // disabled, so it is resumed to notice the new mode.
                if (IsWaitingForInput)
                {
                    ResumeFromWaitingForInput();
                }
            }
        }

        /// <summary>
        /// Enabled mode.
        /// </summary>
        public override void EnabledMode()
        {
            lock (this)
            {
                base.EnabledMode();

                // Resuming after enabling lets a waiting performer re-evaluate with the new mode
                // instead of staying blocked.
                if (IsWaitingForInput)
                {
                    ResumeFromWaitingForInput();
                }
            }
        }

        /// <summary>
        ///  Sets the value accroding to Performer Run Mode
        /// </summary>
        ///  <value>
        /// run mode.
        /// </value>
        public override PerformerRunMode RunMode
        {
            set
            {
                lock (this)
                {
                    // The base setter runs before the resume so the woken performer sees the new
                    // run mode.
                    base.RunMode = value;
                    if (IsWaitingForInput)
                    {
                        ResumeFromWaitingForInput();
                    }                    
                }
            }
        }
    }
}

namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
    using System;
    using System.Collections.Generic;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
    using Zentevik.EvvaVex.Public.Interfaces.Job;
    using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;

    /// <summary>
    /// The performer factory class
    /// </summary>
    /// <seealso cref="System.MarshalByRefObject" />
    /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformerFactory" />
    public class PerformerFactory : MarshalByRefObject, IPerformerFactory
    {
        #region Private Fields

        /// <summary>
        /// The interactive map
        /// </summary>
        private static Dictionary<string, bool> interactiveMap = new Dictionary<string, bool>();

        /// <summary>
        /// The factory
        /// </summary>
        private static IPerformerFactory FACTORY = new PerformerFactory();

        #endregion Private Fields

        /// <summary>
        /// Determines whether the specified type is interactive.
        /// </summary>
        /// <param name="jobType">Type of the job.</param>
        /// <returns>flag to know whether the specified type is interactive.</returns>         
        public static bool IsInteractive(string jobType)
        {
            // determine if Performer of passed type is IInteractive or not
            // - create an instance of it and, using is operator on it determine

            bool isInteractivePerformer = false;

            // Lookup and creation happen under one lock, so two threads asking for the same
            // unknown type create only one probe performer.
            IPerformer performer;
            lock (interactiveMap)
            {
                // determine if this type of performer has already been created
                if (!interactiveMap.TryGetValue(jobType, out isInteractivePerformer))
                {
                    // Unable to get cached information so create a performer and check it
                    // This cache will have have an entry for this performer type now.
                    try
                    {
                        // The probe is made only for its type; CreatePerformerOfType records the
                        // interactive flag as a side effect, and Destroy releases the probe
                        // straight away.
                        performer = FACTORY.CreatePerformerOfType(jobType);
                        performer.Destroy();
                        // Creation caches the flag before returning, so this lookup finds the
                        // entry whenever creation succeeded.
                        interactiveMap.TryGetValue(jobType, out isInteractivePerformer);
                    }
                    catch (Exception ex)
                    {
                        // On failure nothing is cached, so the result stays false and the next
                        // call for this type tries to create the performer again.
                        LogEvent.performer.LogWarning("Error in finding performer of " + jobType, ex);
                    }
                }
            }         

            // An unknown or failing job type reports false rather than throwing.
            return isInteractivePerformer;
        }

        /// <summary>
        /// This method triggers the job to execute as soon as possible.
        /// </summary>
        /// <param name="performerType">
        /// Type of the performer.
        /// </param>
        /// <returns>performer reference.</returns>  
        public virtual IPerformer CreatePerformerOfType(string performerType)
        {
            Zentevik.EvvaVex.Private.Interfaces.Config.Setting.IConfigurationAccessLayer performerConfigAccess =
                Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Factory.ConfigurationAccessLayer;

            Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject performerConfigData =
                performerConfigAccess.GetPerformerOfType(performerType);
            
            Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformer performerObject = null;
            Exception performerCreationFailureReason = null;
            // Configured performers name their implementing class explicitly; unconfigured ones
            // fall back to the naming convention below.
            if (performerConfigData != null)
            {
                try
                {
                    // we have configured the performer attributes in the JOB_CONFIG/Performer tier so get
                    // that attribute whose value represents the implementing class
                    string actualPerformerType =
                        Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(
                        performerConfigData,
                        Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DictionaryLookup.PerformerImplementationType);
                    // With no implementation type attribute, performerObject stays null and the
                    // method throws further down.
                    if (actualPerformerType != null)
                    {
                        // We have all the information that is necessary to create an object of type IPerformer
                        // but before that just check kind of class this is -- it could be a Script, or it could 
                        // be a Compiled Assembly, etc.
                        performerObject =
                            (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformer)Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Factory.CreateInstance(actualPerformerType);

                        if (performerObject != null)
                        {
                           // Init is given the configured data object unchanged; no procedure type
                           // or node name is added on this path.
                           performerObject.Init(performerConfigData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is kept rather than rethrown so the single failure path below
                    // can log it and throw a JobException.
                    performerCreationFailureReason = ex;
                }
            }
            else
            {
                try
                {
                    // there is no configuration in the JOB_CONFIG/Performer tier for this performer
                    // so create a performer instance regardless.
                    // append the string 'Performer' to the string identifying the type of the performer
                    // than is passed to this method
                    string actualPerformerType = performerType;
                    // The check ignores case, so "Scan", "ScanPerformer" and "SCANPERFORMER" keep
                    // or gain one suffix: "Scan" becomes "ScanPerformer".
                    if (!actualPerformerType.ToUpper().EndsWith("PERFORMER"))
                    {
                        actualPerformerType = actualPerformerType + "Performer";
                    }

                    performerObject = (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformer)
                                      Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Factory.CreateInstance(
                                      actualPerformerType);
                    // we need to build up a data object that meets the needs of the Performer
                    // pass the performer type in the procedure type attribute
                    Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IDataDictionary dictionary =
                            Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DAIDictionaryUtil.ConfigDictionary;
                    // The generated configuration uses the dictionary's definition of the
                    // performer class when there is one, and the generic "Performer" type
                    // otherwise.
                    performerConfigData =
                         (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)
                          Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Broker.CreateInstance("IDataObject", null);
                    if (dictionary.HasObjectTypeDefinition(actualPerformerType))
                    {
                        ((Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject.IPkgDataObject)performerConfigData).Init(actualPerformerType, dictionary);
                    }
                    else
                    {
                        performerConfigData.Init("Performer");
                    }

                    Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IString v =
                        (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IString)
                          Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Broker.CreateInstance("IString", null);
                    // The procedure type holds the job type as passed in, before the suffix is
                    // appended.
                    v.Value = performerType;

                    uint tag = Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DictionaryLookup.ProcedureType;
                    Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IDataAttributeDefinition adtmp =
                        dictionary.get_AttributeDefinition(tag);
                    // Init is called only inside both attribute-definition checks; if either tag
                    // is missing from the dictionary the performer is returned without Init.
                    if (adtmp != null)
                    {
                        Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttribute procedureTypeAttribute =
                            Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DataItemsFactoryUtil.CreateDataAttribute(
                            tag,
                            15,
                            adtmp.DICOMRepresentation,
                            "Performer",
                            dictionary,
                            "DEFAULT");
                        ((Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeModifyValue)
                            procedureTypeAttribute).Value = (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue)v;
                        ((Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObjectModify)
                            performerConfigData).AddAttribute(procedureTypeAttribute);

                        Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IString s =
                            (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IString)
                              Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Broker.CreateInstance("IString", null);
                        // The node name is the runtime class name of the created object, which may
                        // differ from the suffixed name used to create it.
                        string pt = performerObject.GetType().Name;
                        s.Value = pt;

                        tag = Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DictionaryLookup.MsgNodeName;
                        Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IDataAttributeDefinition ad = dictionary.get_AttributeDefinition(tag);
                        if (ad != null)
                        {
                            Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttribute msgNodeAttribute =
                                Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DataItemsFactoryUtil.CreateDataAttribute(
                                tag,
                                15,
                                ad.DICOMRepresentation,
                                "Performer",
                                dictionary,
                                "DEFAULT");
                            ((Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeModifyValue)
                                msgNodeAttribute).Value = (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue)s;
                            ((Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObjectModify)
                                performerConfigData).AddAttribute(msgNodeAttribute);

                            performerObject.Init(performerConfigData);
                        }
                    }
                }
                catch (Public.Exceptions.BrokerObjectCreationException e)
                {
                    performerCreationFailureReason = e;
                }
                catch (Public.Exceptions.NotPresentException e)
                {
                    performerCreationFailureReason = e;
                }
                catch (Exception e)
                {
                    performerCreationFailureReason = e;
                }
            }

            // Every failure path ends here, so callers get either an object or a JobException and
            // never null.
            if (performerObject == null || performerCreationFailureReason != null)
            {
                string message = "Unable to create performer for PerformerType " +
                    performerType;
                if (performerCreationFailureReason != null)
                {
                    message = message + " Exception: " + performerCreationFailureReason;
                }
                // The message is logged before throwing so the cause is recorded even if the
                // caller drops the exception.
                LogEvent.performer.LogInfoAlways(message);


                throw new Public.Exceptions.JobException(message);
            }

            // Determine if this performer is one of the IInteractive subclasses
            // and add an entry to a cache (interactiveMap) that caches this information -- this information
            // will be used whenever the type of the performer is known instead of having
            // to instantialte the performer and find out what it is.
            lock (interactiveMap)
            {
                // The first result for a job type is kept; later creations never overwrite it.
                if (!interactiveMap.ContainsKey(performerType))
                {
                    // The key is the job type as requested, not the suffixed class name, to match
                    // the key IsInteractive looks up.
                    bool interactive = (performerObject is IInteractive);
                    interactiveMap[performerType] = interactive;
                }                
            }

            return performerObject;
        }
    }
}

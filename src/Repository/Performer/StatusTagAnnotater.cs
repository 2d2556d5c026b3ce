using System;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Repository.Performer {
    // summary class for annotating db transfer status (called in the right context by PerformerServicePrivilege)
	public class StatusTagAnnotater
	{
        /// <summary>
        /// Upper bound on save attempts after version conflicts; once reached, the loop ends
        /// without saving and without reporting failure.
        /// </summary>
        const int maxNRSaveRetries = 10;

        // API method to implement the caller function
		static public string GetAnnotationLevel(uint tag, IDataRepositoryConnection connection, string repositoryId)
		{
			IDataObject cfgDataObject = null;

			// get repo configuration with the given key (same mechanism as in RepositoryUtilization)
			try
			{
				ConfigurationAccessLayer accessLayer = Factory.ConfigurationAccessLayer;
				cfgDataObject = accessLayer.GetRepositoryDefinition(repositoryId);
			}
			catch(InitializationException ex)
			{
				throw new FailException("StatusTagAnnotator.getAnnotationLevel", ex);
			}

			return StatusTagAnnotater.GetAnnotationLevel(tag, connection, cfgDataObject); // returns IOD name of the instance level

		}


        // API method to implement the caller function
		static public string GetAnnotationLevel(uint tag, IDataRepositoryConnection connection, IDataObject configuration)
		{
			// security checks
			if(!(connection is IGetDataDictionary))
			{			
				Log.LogWarning(LogEvent.performer, "Status tag annotation requested, but the source repository does not provide the IGetDataDicitonary interface");

				return null;
			}

			// check the configuration object
			string configLevel = null;
			if(configuration == null)
			{			
				Log.LogWarning(LogEvent.performer, "UNEXPECTED: Status tag annotation requested,  but configuration is null. Using DEFAULT search mode for status attribute.");				
			}
			else
            {				
                // The configured search level; a missing value, or one that is not one of the four
                // known names, falls back to DEFAULT below.
                configLevel =  ConfigUtil.GetConfigStringValue(configuration, 805376515u, false);
            }

			// The names are compared case-insensitively, so "series_level" is accepted.
			if(configLevel == null) configLevel = "DEFAULT";

			else if ( (String.Compare(configLevel, "DEFAULT", true) != 0) &&
				(String.Compare(configLevel, "EXAMINATION_LEVEL", true) != 0) &&
				(String.Compare(configLevel, "SERIES_LEVEL", true) != 0) && 
				(String.Compare(configLevel, "IMAGE_LEVEL", true) != 0) )
			{
				Log.LogWarning(LogEvent.performer, "Status tag annotation requested, but configured search level is invalid:" + configLevel + " Switching over to DEFAULT mode.");
				configLevel = "DEFAULT";
			}

			// look up dictionary values
			IDataDictionary theDictionary = ((IGetDataDictionary) connection).Dictionary;
			string attributeLevel = null;
			IDataObjectTypeDefinition attDef = null;

			// set search mode based on the key set in the configured repository 
			if(String.Compare(configLevel, "DEFAULT", true) == 0)
			{
				// DEFAULT searches the hierarchy starting at Series, whereas the explicit levels
				// search only the single level named.
				attDef = DAIDictionaryUtil.SearchAttributeInHierarchy(tag, theDictionary, "Series");
			}
			else
			{
				string theLevel;

				if(String.Compare(configLevel, "SERIES_LEVEL", true) == 0) 
				{
					theLevel = "Series";
				}
				else if (String.Compare(configLevel, "IMAGE_LEVEL", true) == 0)
				{
					theLevel = "Image";
				}
				else theLevel = "Examination";

				attDef = DAIDictionaryUtil.SearchAttributeAtLevel(tag, theDictionary, theLevel);
			}
			
			// check result
			if(attDef != null)
			{
				string objectType = attDef.Name;
				// The result is the top super type of the type that defines the tag, not that type
				// itself; null means the tag was not found.
				attributeLevel = DAIDictionaryUtil.GetTopSuperObjectType(objectType, theDictionary);
			}

			else Log.LogWarning(LogEvent.performer, "Status tag annotation requested, but annotation tag [" + tag + "] not found in dictionary");

			return attributeLevel;
		}// public string GetAnnotationLevel(uint tag, IDataRepositoryConnection connection, IDataObject configuration) ...



		//	called from performer service (type-safe wrt item type)
		static public bool AnnotateSet(ISet objectSet, uint transferStatusTag, string statusValue)
		{
			// A null or empty set counts as success.
			if((objectSet == null) || (objectSet.Count <= 0)) 
			{
				return true;
			}
			
			bool totalStatus = true;

			// Pkg interfaces as Pkg might have been implemented on top of Public 
			
			foreach(object item in objectSet)
			{
                IDataObject dataObject = null;
				// check item type and case down to the data object instance
				if(item is IStorableObject)
				{
					dataObject = ((IStorableObject) item).OriginalDataObject;
				}
                else if (item is IDataObject)
				{
					dataObject = (IDataObject) item;
				}
				else 
				{
					// A single item of an unknown type aborts the whole set and skips the items
					// after it, while a failed annotation only clears the overall status.
					return false; // premature exit due to unexpected dataset format
				}

				if(!AnnotateObject(dataObject, transferStatusTag, statusValue))
				{
					totalStatus = false;
				}

			} // foreach ...

			return totalStatus;
		}// AnnotateSet(...) ...



        static public bool AnnotateObject(IDataObject dataObject, uint transferStatusTag, string statusValue)
		{
		    string roid = null;

			bool returnStatus = true;
			
			// Pkg interfaces as Pkg might have been implemented on top of Public
			if(dataObject is IStorableObject) 
			{
				dataObject = ((IStorableObject) dataObject).OriginalDataObject;
			}
			// checks
			if(dataObject is IPersistentDataObject)
			{
                try
                {
                    // A ROID that cannot be read is treated as not persistent and reported as
                    // failure.
                    roid = ((IPersistentDataObject) dataObject).ROID;

                }
                catch (Exception)
                {
                    return false; 
                }
                
			}
			else 
			{
				return false; // premature exit due to unexpected dataset format
			}

			// write-back
			IDataObjectWriteAccess writeObject = dataObject as IDataObjectWriteAccess;
			if (writeObject == null)
			{
				Log.LogWarning(LogEvent.performer, "No write access for updating status tag for ROID " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid) + ": ");
				returnStatus = false;
			}
			else
			{
				try 
				{
					int nrSaveRetries = 0;
					bool success = false;
					// Retries only on a version conflict; any other exception leaves the loop
					// through the outer handlers.
					while (!success && nrSaveRetries < maxNRSaveRetries)
				    {
				        try
				            {
				                writeObject.SetString(transferStatusTag, 15, -1, new string[] { statusValue }); // -1 works as empty string array value to transfer size 0 forward as VL field length
                                ((IPersistentDataObject)dataObject).Save();
				                success = true;
				            }
                        catch (NotPresentException e)
                        {
                            if (LogEvent.performer.isOn)
                            {
                                Log.LogWarning(LogEvent.performer, "Repository does not contain DataObject (" + dataObject + "), Skipping Annotation.. " + e.Message);
                            }
                            // An object that is no longer in the repository counts as success, so
                            // the caller goes on with the rest of the set.
                            return true;  // Need to break away from iteration, because the DataObject is not found anymore in the repository
                        }
                        catch (WrongVersionException e)
				            {
				                nrSaveRetries++;
                                if (LogEvent.performer.isOn)
					            {
                                    Log.LogInfo(LogEvent.performer, "WrongVersion exception catched, retry attempt " + nrSaveRetries, e);
					            }
					            ((IPersistentDataObject) dataObject).ForceLoad(); // make the object in the reference space conqruent to the counterpart in the repository space
				            }
				    }
				}
				catch (NotEnoughResourcesException ex)
				{
					Log.LogWarning(LogEvent.performer, "Warning updating status tag in repository with ROID " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid) + ": " + ex.Message, ex);
					returnStatus = false;
				}
				catch (Exception ex) // ERROR
				{
					Log.LogNonRecoverableError(LogEvent.performer, "Error updating status tag in repository with ROID " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid) + ": " + ex.Message, ex);
					returnStatus = false;
				}
			}

			return returnStatus;

		}

	}


} // namespace annotater ...

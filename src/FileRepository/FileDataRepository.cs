#region --- using directives ---

using System;
using System.IO;
using System.Xml;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.FileRepository;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using PMIILogging = Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit;

#endregion

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
	/// <summary>
	///  Serves as a Factory for a File Repository Connection.
	///  Implements the IDataRepository interface as defined in MIP
	/// </summary>
	/// <remarks>
	///  A Serialized version of the InformationModel is a part of the MIP reference software.
	///  The serialized metadata dictionary is taken from serializations folder which
	///  are processed by DataDictionaryFactory. To Re-build serialized dictionary the path
	///  should be changed to point to assembled information models made by
	///  InformationModelAssemblyUtility
	/// </remarks>
	public class FileDataRepository : MarshalByRefObject,
		IDataRepository,
		IGetDataDictionary,
		IDataObjectFactory,
		IDataAttributeFactory,
		IDataAttributeValueFactory,
		IBrokerContext,
		IFileDataRepositoryInit
	{
		#region --- Constructor ---
		/// <summary>
		/// Constructor for the File Repository
		/// </summary>
		public FileDataRepository()
		{
			// Constructor logging is gated on the event switch so the message string is only built
			// when the repository log is on.
			if (LogEvent.repository.isOn)
				Log.LogInfo(LogEvent.repository,
					"FileDataRepository()");

			// Setting the property instead of the field also fetches the broker for the context,
			// so contextBroker is ready before Init creates the verifier, administrator and
			// connections.
			BrokerContext = brokerContext;

			// fileBundle is set to null in GetProperties, so GetProperty returns null here and
			// fileName keeps its default of "data.apf".
			GetProperties();

			// A new instance always starts uninitialised; both Init overloads refuse to run a
			// second time once this becomes true.
			initialized = false;
		}
		/// <summary>
		/// Static, so the value is shared by every repository instance in the process.
		/// </summary>
		protected internal static bool useXML = false;

		// --- Representation of the Configuration Parameters---
		protected internal PropertyBundle fileBundle = null;

		/// <summary>
		/// Relative default; Init with a configuration object replaces it with the configured home
		/// directory.
		/// </summary>
		protected internal string homeDir = ".";

		/// <summary>
		/// Bare file name; the configuration-driven Init prefixes it with homeDir before loading.
		/// </summary>
		protected internal string fileName = "data.apf";
		protected internal string dataDictionaryIndexFile = "FileDataDictionaryIndex.apf";

		// --- Support for ControlData Import/Export/Registration ---
		protected internal static bool filterNonConfiguredAttributes = true;

		/// <summary>
		/// Fills in the configuration parameters
		/// </summary>
		protected internal virtual void GetProperties()
		{
			// The bundle is reset on every call, so a configured value never carries over from an
			// earlier call.
			fileBundle = null;
			object value = GetProperty("fileName");
			if (value != null)
				fileName = (string)value;
		}

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IPublicExtensible"/>
		/// <summary>
		/// Gets a configuration parameter
		/// </summary>
		/// <param name="propertyName">The parameter name</param>
		/// <returns>The parameter value</returns>
		public virtual object GetProperty(string propertyName)
		{
			// Missing bundle, missing key or a lookup that throws all give null, and callers treat
			// null as "keep the default".
			object value = null;

			if (fileBundle != null)
			{
				try
				{
					value = fileBundle[propertyName];
				}
				catch (Exception)
				{
				}
			}

			return value;
		}
		#endregion

		#region --- Setup and Teardown ---
		protected internal IDataDictionary dataDictionary = null;
		private IFileRepositoryAdministration administrator = null;
		protected internal IDataObjectVerifier verifier = null;
		protected internal IBroker contextBroker = null;

		#region --- IFileDataRepositoryInit ---
		#region --- IDataRepositoryInit ---
		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository.IDataRepositoryInit"/>
		/// <summary>
		/// Initialises the file repository using a DORLELIO_Public_Data_Access_Configuration object
		/// </summary>
		/// <param name="initializationData">DORLELIO_Public_Data_Access_Configuration DataObject</param>
		/// <exception cref="FailException"> When the initialization fails</exception>
		public virtual void Init(IDataObject initializationData)
		{
			lock (this)
			{
				// The check runs inside the lock, so two threads calling Init at once cannot both
				// set up the repository.
				if (initialized)
					throw new FailException("FileDataRepository is already initialised with another identity.");
				else
				{
					try
					{
						// Stays false when no configuration object is given, so recovery from a
						// corrupt file is then never tried.
						bool restoreOnFailure = false;
						if (initializationData != null)
						{
							homeDir = GetHomeDir(initializationData);
							// Joins home directory and the configured file name (default data.apf); for example homeDir
							// "C:\\dorlelio" gives "C:\\dorlelio" + separator + "data.apf".
							fileName = homeDir + SystemConstants.fileSeparator + GetFileName(initializationData);
							dataDictionaryIndexFile = GetDataDictionaryIndexFileName(initializationData);

							// Read after the file names so a missing home directory fails before
							// the restore flag matters.
							restoreOnFailure = GetRestoreOnFailure(initializationData);
						}

						// Calls the three-argument Init while still holding the lock; the lock is
						// re-entrant on the same thread, so there is no deadlock.
						Init(fileName, dataDictionaryIndexFile, restoreOnFailure);
					}
					catch (Exception e)
					{
						// Any failure, including one already wrapped as FailException, is logged
						// and wrapped again so callers see a single exception type.
						Log.LogNonRecoverableError(LogEvent.repositoryConnection,
							e.Message, e);

						throw new FailException(e.Message, e);
					}
				}
			}
		}
		#endregion
		#endregion

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository.IDataRepository"/>
		/// <summary>
		/// Connects to file repository. Will check the states of both Repository Element 
		/// and Data Dictionary. If the Checks does not pass an Exception is thrown.
		/// </summary>
		/// <returns>reference to the Data Repository Connection element</returns>
		public virtual IDataRepositoryConnection ConnectToRepository()
		{
			if (LogEvent.repository.isOn)
				Log.LogInfo(LogEvent.repository,
					"connectToRepository()");

			// Connections need the dictionary and administrator made by SetupRepository, so they
			// cannot be handed out earlier.
			if (!initialized)
				throw new FailException("FileDataRepository is not initialised");

			// a connection will be dispatched per call to connect_to_repository
			return Connection;
		}

		/// <summary>
		/// The connection object will be created and returned from this property.
		/// <ul>
		/// <li>Create a broker proxy</li>
		/// <li>Initialise the connection object.</li>
		/// <li>Return the connection object</li>
		/// </ul>
		/// </summary>
		private IDataRepositoryConnection Connection
		{
			get
			{
				// Each read of this property makes a new connection from the broker; all of them
				// share this repository's single administrator.
				IDataRepositoryConnection
					connection = (IDataRepositoryConnection)
					contextBroker.CreateInstance("IDataRepositoryConnection");

				((IFileRepositoryConnectionInit)connection)
					.Init((IDataRepository)this,
					administrator);

				return connection;
			}
		}
		#endregion

		#region --- IDataRepository ---

		public string DataDictionaryIdVersion
		{
			get
			{
				// Throws if read before Init, since dataDictionary is still null then.
				return dataDictionary.DataDictionaryIdVersion;
			}
		}

		public string DataDictionaryIdIssuer
		{
			get
			{
				return dataDictionary.DataDictionaryIdIssuer;
			}
		}

		public string DataDictionaryIdModality
		{
			get
			{
				return dataDictionary.DataDictionaryIdModality;
			}
		}

		public virtual IDataDictionary Dictionary
		{
			get
			{
				return dataDictionary;
			}
		}

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObjectFactory"/>
		/// <summary>
		/// Creates a data object
		/// </summary>
		/// <param name="type">The object type</param>
		/// <returns>A new data object</returns>
		/// <exception cref="FailException"> When the creation fails</exception>
		public virtual IDataObject CreateDataObject(string type)
		{
			// Objects are made through the broker named by brokerContext, so they match the
			// repository's context.
			return DataItemsFactoryUtil.CreateDataObject(type,
				dataDictionary,
				brokerContext);
		}

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeFactory"/>
		/// <summary>
		/// Creates a data attribute
		/// </summary>
		/// <param name="tag">The tag</param>
		/// <param name="dorlelioRepresentation">The DORLELIO representation</param>
		/// <param name="dicomRepresentation">The DICOM representation</param>
		/// <param name="objectType">The object type</param>
		/// <returns>A new data attribute</returns>
		/// <exception cref="FailException"> When the creation fails</exception>
		public virtual IDataAttribute CreateDataAttribute(uint tag,
			int dorlelioRepresentation,
			int dicomRepresentation,
			string objectType)
		{
			return DataItemsFactoryUtil.CreateDataAttribute(tag,
				dorlelioRepresentation,
				dicomRepresentation,
				objectType,
				dataDictionary,
				brokerContext);
		}

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValueFactory"/>
		/// <summary>
		/// Creates a data attribute value
		/// </summary>
		/// <param name="dorlelioRepresentation">The DORLELIO representation</param>
		/// <param name="tag">The tag</param>
		/// <param name="objectType">The object type</param>
		/// <returns>A new data attribute value</returns>
		/// <exception cref="FailException"> When the creation fails</exception>
		public virtual IDataAttributeValue CreateDataAttributeValue(int dorlelioRepresentation,
			uint tag,
			string objectType)
		{
			return DataItemsFactoryUtil
				.CreateDataAttributeValue(dorlelioRepresentation,
				tag,
				objectType,
				dataDictionary,
				brokerContext);
		}

		#endregion

		#region --- IFileRepositoryPlusInit ---
		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository.IFileRepositoryPlusInit"/>
		/// <summary>
		/// Initialises the file repository
		/// </summary>
		/// <param name="file">The file path name</param>
		/// <param name="indexFile">The data dictionary index file path name</param>
		/// <exception cref="FailException"> When the initialization fails</exception>
		public virtual void Init(String file,
			String indexFile)
		{
			// Restore on failure is off here, so a corrupt file makes this overload throw.
			Init(file, indexFile, false);
		}

		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository.IFileRepositoryPlusInit"/>
		/// <summary>
		/// Initialises the file repository
		/// </summary>
		/// <param name="file">The file path name</param>
		/// <param name="indexFile">The data dictionary index file path name</param>
		/// <param name="restoreOnFailure">When true and the init fails with original file, the file
		/// is restored to a version before last save</param>
		/// <exception cref="FailException"> When the initialization fails</exception>
		public virtual void Init(String file,
			String indexFile,
			bool restoreOnFailure)
		{
			lock (this)
			{
				if (initialized)
					throw new FailException("FileDataRepository is already initialised with another identity.");
				else
				{
					// Null arguments keep the current names, which lets the configuration path
					// pass the names it already stored in the fields.
					if (file != null)
						fileName = file;
					if (indexFile != null)
						dataDictionaryIndexFile = indexFile;

					try
					{

						FileDataAdministration.LogControlFlow("started Init'ing the repository with file : "
							+ fileName);
						// initialized is set only after SetupRepository returns, so a failed setup
						// leaves the instance open to recovery or to another Init.
						SetupRepository();
						initialized = true;
						FileDataAdministration.LogControlFlow("Init'ing the repository sucess with file : "
							+ fileName);
					}
					catch (FailException fe)
					{
						// Only a FailException whose inner cause is exactly XmlException, and not
						// a subtype, counts as a corrupt file; other failures are rethrown at
						// once.
						if (fe.InnerException != null &&
							fe.InnerException.GetType() == typeof(XmlException))
						{
							// File is corrupt. Try restoring
							if (restoreOnFailure)
							{
								Log.LogInfo(LogEvent.repositoryAdministration,
									"Init failed with original file. ReInit'ing");
								// Reinit gives false instead of throwing, so a failed restore
								// reaches the rethrow below.
								initialized = Reinit();
							}
						}

						// The message also appears when no restore was tried, for example when
						// restoreOnFailure is false.
						if (!initialized)
						{
							Log.LogInfo(LogEvent.repositoryAdministration,
								"Even ReInit failed. Exiting...");
							// Rethrows the first FailException, not any error from Reinit, keeping
							// the original stack.
							throw;
						}

					}
				}
			}
		}

		private bool GetRestoreOnFailure(IDataObject dataObject)
		{
			// Defaults to 1 when the attribute is missing, so restore is on unless the
			// configuration sets another value.
			uint restoreOnFailure =
				DAIUtil.GetUInt16Value(dataObject,
				restoreOnFailureAttribute,
				((ushort)1));
			// Only exactly 1 turns restore on; 0, 2 or any other value turns it off.
			return (restoreOnFailure == 1);
		}

		/// <summary>
		/// Tries, in order, the main file after setting a bad temp file aside, then the backup
		/// file. It returns false instead of throwing so Init can rethrow the first error.
		/// </summary>
		private bool Reinit()
		{
			bool reinitSuccess = false;

			string originalFile = fileName;
			string backupFile = fileName + ".bak";
			string tempFile = fileName + ".temp";

			try
			{
				// A leftover temp file is seen as the cause of the failed load. It is renamed to
				// ".corrupt" so the retry below loads the main file and the recursive call cannot
				// pick it again.
				if (File.Exists(tempFile))
				{
					Log.LogWarning(LogEvent.repository,
						"Loading the contents of file temporary file "
						+ tempFile + " failed. Hence trying to load from the normal file "
						+ originalFile);
					// If this rename fails, recovery stops here, since a retry would meet the
					// same temp file again.
					if (!MoveFile(tempFile, tempFile + ".corrupt"))
					{
						Log.LogWarning(LogEvent.repository,
							"Unable to rename the file " + tempFile + " to " + tempFile + ".corrupt");
						return false;
					}

					// The administrator from the failed attempt is closed and cleared, since
					// SetupAdministrator throws when one still exists.
					administrator.CloseAdministration();
					administrator = null;

					try
					{
						// SetupDictionary keeps the dictionary it already loaded, so the retry
						// rebuilds only the verifier and the administrator.
						SetupRepository();
						reinitSuccess = true;
						FileDataAdministration.LogControlFlow(
							"ReInit with normal file Successful.");

					}
					catch (Exception)
					{
						FileDataAdministration.LogControlFlow(
							"ReInit with normal file failed. Trying with backup.");
						// The temp file has been renamed by now, so this call goes to the backup
						// branch or gives up.
						reinitSuccess = Reinit();
					}


				}
				else if (File.Exists(backupFile))
				{
					Log.LogWarning(LogEvent.repository,
						"Loading the contents of file " + originalFile + " failed. Hence trying to load from the back up file "
						+ backupFile);
					// The damaged main file is kept as ".corrupt" and replaces any older file with
					// that name. The result is not checked; the next move fails if the main file
					// is still there.
					MoveFile(fileName, fileName + ".corrupt");
					// When the backup cannot be moved into place no setup is tried, and the result
					// stays false.
					if (MoveFile(backupFile, fileName))
					{
						// Re-initialize after renaming the backup file to the intended file.
						administrator.CloseAdministration();
						administrator = null;
						// A failure here is caught below and logged, and the result stays false.
						SetupRepository();
						reinitSuccess = true;
					}
					else
					{
						Log.LogWarning(LogEvent.repository,
							"Unable to rename the file " + backupFile + " to " + fileName);
					}
				}
				else
				{
					// With no temp or backup file there is nothing to recover from, so the result
					// stays false.
					Log.LogWarning(LogEvent.repository,
						"ReInit failed. Both bakup and temporary files do not exist.Replace SetupRegistry "
						+ " with a fresh copy manually and restart the application.");
				}
			}
			catch (Exception e)
			{
				// Errors are logged but not thrown, so Init decides what to do from the false
				// result.
				Log.LogWarning(LogEvent.repository,
					"Exception occurred while restoring the backup file : " +
					e.Message, e);
			}

			return reinitSuccess;
		}

		/// <summary>
		/// Any existing destination is deleted first, because File.Move does not overwrite. Any
		/// exception gives false, so callers must check the result.
		/// </summary>
		private bool MoveFile(string sourceFile, string destinationFile)
		{
			try
			{
				if (File.Exists(destinationFile))
					File.Delete(destinationFile);

				File.Move(sourceFile, destinationFile);
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region --- IBrokerContext ---
		/// <summary>
		/// Default context; changing it must go through BrokerContext so that contextBroker
		/// follows.
		/// </summary>
		protected internal string brokerContext = "FILE";

		/// <see cref="Zentevik.EvvaVex.Private.Interfaces.Utilities.IBrokerContext"/>
		/// <summary>
		/// Gets/Sets the broker context
		/// </summary>
		public virtual string BrokerContext
		{
			get
			{
				return brokerContext;
			}
			set
			{
				brokerContext = value;
				// Fetches a new broker for the new context. An administrator that already exists
				// keeps the context it was given.
				contextBroker = Broker.GetBroker(brokerContext);
			}
		}
		#endregion
		/// <summary>
		/// The order matters: the verifier reads the dictionary, and the administrator needs both
		/// the dictionary and the verifier.
		/// </summary>
		protected internal virtual void SetupRepository()
		{
			SetupDictionary();
			SetupVerifier();
			SetupAdministrator();
		}

		protected internal bool initialized;


		protected internal virtual void SetupDictionary()
		{
			// The dictionary is loaded only once per instance and is kept when Reinit runs setup
			// again.
			if (dataDictionary == null)
			{
				dataDictionary = DataDictionaryFactory.CreateDataDictionary(null,
					dataDictionaryIndexFile,
					InfoModelResourceLocator.assembly);
			}
		}

		/// <summary>
		/// Requires exactly one home directory value; a missing attribute, null or no value, or
		/// several values all throw FailException.
		/// </summary>
		protected internal virtual string GetHomeDir(IDataObject dataObject)
		{
			string value = null;
			if (dataObject != null)
			{
				string[] tempValue =
					dataObject.GetString(0x30011024);
				if (tempValue != null)
				{
					if (tempValue.Length == 1)
						value = tempValue[0];
					else
						throw new FailException("Unable to get HomeDir from configuration data "
							+ dataObject);
				}
			}
			if (value == null)
			{
				if (LogEvent.repository.isOn)
					Log.LogInfo(LogEvent.repository,
						"Home Directory not retrieved from DataObject");

				throw new FailException("Unable to get HomeDir from configuration data "
					+ dataObject);
			}
			return value;
		}

		/// <summary>
		/// Falls back to the current fileName when the attribute is missing, has more or fewer than
		/// one value, or holds null.
		/// </summary>
		protected internal virtual string GetFileName(IDataObject dataObject)
		{
			string value = null;
			// Retrieve the file name
			string[] tempValue = dataObject.GetString(fileAttribute);
			if (tempValue != null)
			{
				int numValues = tempValue.Length;
				if (numValues == 1)
					if (tempValue[0] != null)
						value = tempValue[0];
			}
			if (value == null)
			{
				if (LogEvent.repository.isOn)
					Log.LogInfo(LogEvent.repository,
						"File name not retrieved from DataObject passed. Default used");
				value = fileName;
			}
			return value;
		}

		/// <summary>
		/// Same fallback rule as GetFileName, using the current dictionaryIndexFile value as the
		/// default.
		/// </summary>
		protected internal virtual string GetDataDictionaryIndexFileName(IDataObject dataObject)
		{
			string value = null;
			// Retrieve the file name
			string[] tempValue = dataObject.GetString(dataDictionaryIndexFileAttribute);
			if (tempValue != null)
			{
				int numValues = tempValue.Length;
				if (numValues == 1)
					if (tempValue[0] != null)
						value = tempValue[0];
			}
			if (value == null)
			{
				if (LogEvent.repository.isOn)
					Log.LogInfo(LogEvent.repository,
						"Data Dictionary File name not retrieved from DataObject "
						+ "passed. Default dictionary " + dataDictionaryIndexFile
						+ " used.");
				value = dataDictionaryIndexFile;
			}
			return value;
		}

		protected internal uint fileAttribute = 0x30015006; // DORLELIO_Public_Data_Access_Configuration.DORLELIO_File_Name
		protected internal uint dataDictionaryIndexFileAttribute = 0x30015007; // DORLELIO_Public_Data_Access_Configuration.DORLELIO_Meta_Data_Dictionary_File_Names
		protected internal uint restoreOnFailureAttribute = 0x300114D6; // DORLELIO_Public_Data_Access_Configuration.Restore_To_Last_Save_On_Failure

		/// <summary>
		/// The dictionary must be loaded first, because the verifier is given it through
		/// Dictionary.
		/// </summary>
		protected internal virtual void SetupVerifier()
		{
			verifier = (IDataObjectVerifier)
				contextBroker.CreateInstance("IDataObjectVerifier");

			verifier.LogLevel = IDataObjectVerifierLogLevelEnum.warningsLogged_infoLogged;
			verifier.DataObjectCheckLevel = IDataObjectVerifierDataVerificationLevelEnum.allDataObjectAttributesVerified;
			// Of the seven tolerance flags only the sixth is true; the verifier's own signature
			// gives their meaning.
			verifier.SetAcceptanceTolerance(false,
				false,
				false,
				false,
				false,
				true,
				false);
			verifier.InformationModelVerifyMode = IDataObjectVerifierInformationModelVerificationModeEnum.doNotVerifyDataObjectAgainstInformationModel;
			verifier.DataDictionary = Dictionary;
		}

		protected internal virtual void SetupAdministrator()
		{
			// Stops a second setup from replacing the administrator that existing connections
			// already hold; Reinit clears the field before it runs setup again.
			if (administrator != null)
				throw new FailException("Only one administrator can be created per repository instance.");

			administrator = (IFileRepositoryAdministration)
				contextBroker.CreateInstance("IFileRepositoryAdministration");

			// Passes the repository as the object factory, so objects the administrator creates
			// use the same dictionary and broker context.
			administrator.Init(fileName,
				(IDataObjectFactory)this,
				verifier,
				dataDictionary,
				filterNonConfiguredAttributes);

			((IBrokerContext)administrator).BrokerContext = brokerContext;
		}
	}
}

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
	using System.Text;
	using System.Threading;
	using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
	using Zentevik.EvvaVex.Private.Base.Utilities.IO;
	using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
	using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
    using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
	using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Streamer;
	using Zentevik.EvvaVex.Private.Interfaces.FileRepository;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities.Threading;	

	public class FileDataAdministration : IFileRepositoryAdministration
    {
		protected internal string brokerContext = "FILE";
        protected bool filterNonConfiguredAttributes = true;
		private IDataDictionary dataDictionary = null;
	    private IDataObjectVerifier verifier = null;
        protected internal IBroker contextBroker = null;
		private string fileName = null;
		private object fileLocation = null;
	    private IDataObjectFactory dataObjectFactory = null;
        private IDataObjectCache cache = null;
		protected bool initialized = false;

        #region External Functions

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        private static extern IntPtr CreateFile(string filename, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern void CloseHandle(IntPtr handle);
        #endregion


		/// <summary>
		/// Seeded with the tick count at construction, so the first stamp is later than the moment
		/// the object was built.
		/// </summary>
		protected internal long before = Environment.TickCount;

		public FileDataAdministration()
        {
			// Assigning through the setter also looks up the broker for the "FILE" context.
			this.BrokerContext = brokerContext;
        }

        /// <summary>
		/// Initializes the repository with a file name.
        /// If the repository is found in the resource path env specified by RESOURCE_PATH,
        /// file name would include the resource path.
       	/// </summary>
		/// <param name	="repFileName"></param>
		/// <param name="doFactory"></param>
		/// <param name="objectVerifier"></param>
		/// <param name="theDictionary"></param>
		public virtual void Init(	string repFileName,
										IDataObjectFactory doFactory,
										IDataObjectVerifier objectVerifier,
										IDataDictionary theDictionary,
										bool filtering)
		{
			// Init may run only once per instance. A second call throws.
			if (initialized)
			{
				ThrowLogFailException("FileDataAdministration is already initialised");
			}
		    this.fileName = repFileName;
			this.verifier = objectVerifier;

			// Broker the infrastructure
			dataObjectFactory = doFactory;

			this.dataDictionary = theDictionary;
			this.filterNonConfiguredAttributes = filtering;

			// Runs before initialized is set, so an exception here leaves the object
			// uninitialised.
			SetupAdministrationObject();

			initialized = true;
		}

		/// <summary>
		/// Root Object containing all tastruct and other objects..
		/// </summary>
		public virtual IHierarchicalDataObject Root
		{
			get
			{
			    return this.cache.Root;
			}
		}

	    public virtual string RepositoryFile
	    {
	        get
	        {
	            return this.fileName;
	        }
	    }
        /// <summary>
		/// DataObject Factory for this repository.
		/// </summary>
		public virtual IDataObjectFactory DataObjectFactory
		{
			get
			{
			    return this.dataObjectFactory;
			}
		}

		/// <summary>
		/// DataObject Verifier for this <see cref="IFileRepositoryAdministration"/>.
		/// </summary>
		public virtual IDataObjectVerifier DataObjectVerifier
		{
			get
			{
			    return this.verifier;
			}
		}

        /// <summary>
		/// DataDictionary for this Repository.
		/// </summary>
		public virtual IDataDictionary Dictionary
		{
			get
			{
			    return this.dataDictionary;
			}
		}

		/// <summary>
		/// Shuts down all the activities of the instances of
		/// this interface type.
		/// </summary>
		public virtual void CloseAdministration()
		{
			if (this.cache != null)
			{
			    this.cache.Close();
			}
		}

        #region IDataAccess Members and IDataCreate Members

		/// <summary>
		/// Access the <see cref="IPersistentDataObject"/> object with the specified Repository OID
		/// if exists else return null.
		/// </summary>
		/// <param name="roid">PersistentDataObject Repository OID.</param>
		/// <returns>Registered Storable Data Object.</returns>
		public virtual IPersistentDataObject AccessObject(string roid)
		{
			return this.cache.AccessObject(roid);
		}

		/// <summary>
		/// Collection of persistent objects is returned corresponding to the roids collection.
		/// The roid in the collection is replaced with the corresponding object.
		/// If the object doesn't exist null is put.
		/// </summary>
		/// <param name="roids"></param>
		/// <returns></returns>
		public virtual IList AccessObjects(IList roids)
		{
			return this.cache.AccessObjects(roids);
		}

        /// <summary>
		/// Creates an object corresponding the given data object and assigns the ROID.
		/// </summary>
		/// <param name="dataObject"></param>
		/// <param name="parentDataObject"></param>
		/// <param name="createdObject"></param>
		public virtual void CreateObject(IDataObject dataObject,
										   IPersistentDataObject parentDataObject,
										   out IPersistentDataObject createdObject)
		{
			IDataObject complete = this.CreateNewObjectWithROID(dataObject);

			this.cache.CreateObject(complete, parentDataObject, out createdObject);
		}

		/// <summary>
		/// Creates collection of objects corresponding the given collection of data objects.
		/// </summary>
		/// <param name="dataObjects"></param>
		/// <param name="parentDataObject"></param>
		/// <param name="createdObjectCltn"></param>
		public virtual void CreateObjects(IList dataObjects,
											IPersistentDataObject parentDataObject,
											out IList createdObjectCltn)
		{
			// One write lock covers the whole batch. EndWrite runs in finally, so the lock is
			// released even if one item fails. The results keep the input order.
			this.cache.BeginWrite();

			try
			{
				IOrderedCollection outCollection = Factory.CreateIOrderedCollection();
				int dataObjectCount = dataObjects.Count;

				IPersistentDataObject createdObject = null;

				for (int i = 0; i < dataObjectCount; i++)
				{
					IDataObject dataObject = (IDataObject) dataObjects[i];
					this.CreateObject(dataObject, parentDataObject, out createdObject);
					outCollection.Add(createdObject);
				}

				createdObjectCltn = outCollection;
			}
			finally
			{
				this.cache.EndWrite();
			} 
		}

		/// <summary>
		/// Create a persistent copy of the tastruct tree of the dataObject in the cache.
		/// </summary>
		/// <param name="dataObject"></param>
		/// <param name="parent"></param>
		/// <param name="bulkDataCluster"></param>
		/// <param name="createdObject"></param>
		public virtual void CreateObjectWithBulk(IDataObject dataObject,
													IPersistentDataObject parent,
													IBulkDataCluster bulkDataCluster,
													out IPersistentDataObject createdObject)
		{
			IDataObject complete = this.CreateNewObjectWithROID(dataObject);

			this.cache.CreateObjectWithBulk(complete, parent, bulkDataCluster, out createdObject);
		}

		/// <summary>
		/// Create a persistent copy of indivdual objects of the collection in the cache.
		/// </summary>
		/// <param name="dataObjectCltn"></param>
		/// <param name="parent"></param>
		/// <param name="bulkDataCluster"></param>
		/// <param name="createdObjectCltn"></param>
		public virtual void CreateObjectsWithBulk(	IList dataObjectCltn,
													IPersistentDataObject parent,
													IBulkDataCluster bulkDataCluster,
													out IList createdObjectCltn)
		{
			this.cache.BeginWrite();

			try
			{
				int dataObjectCount = dataObjectCltn.Count;

				IOrderedCollection outCollection = Factory.CreateIOrderedCollection();

				IPersistentDataObject createdObject = null;

				for (int i = 0; i < dataObjectCount; i++)
				{
					IDataObject dataObject = (IDataObject) dataObjectCltn[i];
					this.CreateObjectWithBulk(dataObject, parent, bulkDataCluster, out createdObject);
					outCollection.Add(createdObject);
				}

				createdObjectCltn = outCollection;
			}
			finally
			{
				this.cache.EndWrite();
			} 
		}
        #endregion

		#region IDataStore Members

		/// <summary>
		/// Stores a persistent copy of the tastruct tree of the dataObject in the cache.
		/// </summary>
		/// <param name="dataObject"></param>
		/// <param name="parent"></param>
		/// <param name="storedObject"></param>
		public virtual void StoreObject(IDataObject dataObject,
									      IPersistentDataObject parent,
									      out IPersistentDataObject storedObject)
		{
			IDataObject complete = this.CreateNewObjectWithROID(dataObject);
			
			this.cache.StoreObject(complete, parent, out storedObject);
		}

		/// <summary>
		/// Store a persistent copy of the indivdual objects in the collection to the cache.
		/// </summary>
		/// <param name="dataObjectCltn"></param>
		/// <param name="parent"></param>
		/// <param name="storedObjectCltn"></param>
		public virtual void StoreObjects(IList dataObjectCltn,
										   IPersistentDataObject parent,
										   out IList storedObjectCltn)
		{
			this.cache.BeginWrite();

			try
			{
				IOrderedCollection outCollection = Factory.CreateIOrderedCollection();
				int dataObjectCount = dataObjectCltn.Count;
				IPersistentDataObject storedObject = null;

				for (int i = 0; i < dataObjectCount; i++)
				{
					IDataObject dataObject = (IDataObject) dataObjectCltn[i];
					this.StoreObject(dataObject, parent, out storedObject);
					outCollection.Add(storedObject);
				}

				storedObjectCltn = outCollection;
			}
			finally
			{
				this.cache.EndWrite();
			} 
		}

		#endregion
	
		#region IDataDelete Members
		
		/// <summary>
		/// Delete the object from the cache.
		/// </summary>
		/// <param name="dataObject"></param>
		public virtual void DeleteObject(IPersistentDataObject dataObject)
		{
			this.cache.DeleteObject(dataObject);
		}

		/// <summary>
		/// Delete the objects contained in the <paramref name="objects"/> collection
		/// from the cache.
		/// </summary>
		/// <param name="objects"></param>
		/// <param name="deletedObjects"></param>
		public virtual void DeleteObjects(IList objects, out IList deletedObjects)
		{
			this.cache.DeleteObjects(objects, out deletedObjects);
		}

		#endregion

		#region ISaveCache Members

		/// <summary>
		/// Reload the contents of the cache from the file.
		/// </summary>
		public virtual void ClearCache()
		{
			// Rereads the file and replaces the root, so any cache changes not yet saved are lost.
			IPersistentDataObject persistentDataObject = LoadPersistentData();

			((IDataObjectCacheModify) this.cache).ReinitializeRoot(persistentDataObject);
		}

        /// <summary>
		/// Saves the contents of the cache from memory to a backing store.
		/// </summary>
		public virtual void SaveCache()
		{
			if (LogEvent.fileAccess.isOn)
			{
				Log.LogInfo(LogEvent.fileAccess, "saveCache for " + fileLocation);
			}
			LogControlFlow("saveCache for " + fileLocation + "StackTrace :: \n " + ExceptionHelper.GetStackTraceFromCurrentThread());


		    // The write lock is held across both the .temp write and the backup swap, so the cache
		    // cannot change between them.
		    this.cache.BeginWrite();

			try
			{
				// The dictionary is checked before anything is written, so a mismatch never
				// touches the files.
				if (!CheckDictionaryConsistency())
				{
					this.ThrowLogFailException("Inconsistent dictionary present, Check dictionary.");
				}

				// A location found as a URL cannot be written, so saving is refused before any
				// file is created.
				if (fileLocation is Uri)
				{
					this.ThrowLogFailException("Cannot saveCache from URL: " + fileLocation);
				}

				LogControlFlow("writing .temp file");
				WriteToFile((IPersistentDataObject) this.cache.Root);
				LogControlFlow("writing to .temp file sucessfull.");

				LogControlFlow("Taking backup.");
				this.MakeBackup();
				LogControlFlow("Taking backup sucessfull.");
			}
			finally
			{
				this.cache.EndWrite();
			}
		}

		#endregion
        
		
	    #region IBrokerContext Members
	    /// <summary>
		/// Sets and gets the broker context for the this object.
		/// </summary>
		public virtual string BrokerContext
		{
			get
			{
				return this.brokerContext;
			}

			set
			{
				this.brokerContext = value;
				this.contextBroker = Broker.GetBroker(this.brokerContext);
			}
		}
		#endregion


        protected internal virtual IDataObject CreateNewObjectWithROID(IDataObject dataObject)
		{
			IDataObject complete = this.dataObjectFactory.CreateDataObject(dataObject.Type);
			((IPkgDataObject)complete).CopyFrom(dataObject); 

			string roid = null;
			if (dataObject is IPersistentDataObject)
			{
				roid = ((IPersistentDataObject) dataObject).ROID;
				if (roid == null)
				{
					roid = CreateNewROID();
				}
				// A ROID supplied by the caller is replaced if the cache already has it, so a
				// stored copy never takes over an existing object's ID. A null ROID is also
				// replaced with a fresh one.
				if (this.cache.HasROID(roid))
				{
					roid = CreateNewROID();
				}
			}
			else
			{
				roid = CreateNewROID();
			}

			((IPersistentDataObjectInit)complete).ROID = roid;

			return complete;
		}
        protected internal virtual void SetupAdministrationObject()
		{
			string loc1 = null;
			string backupFileLocation = null;
			bool backupFound = false;

			// Names ending in .apf are opened directly, so they get no .temp or .bak recovery at
			// startup.
			if (this.fileName.EndsWith(".apf") == false)
			{            
				this.fileLocation = null;

				Zentevik.EvvaVex.Private.Base.Utilities.Stream.ResourceBaseLocation found = null;

				System.IO.Stream inputStream = ResourceUtil.GetResourceAsStream(this.fileName, (System.Reflection.Assembly) null, ref found);

				if (inputStream != null)
				{
					if (found is ResourceBaseDir)
					{
						this.fileLocation = System.IO.Path.Combine(found.Path, this.fileName);
					}
				}
				else if(File.Exists(this.fileName + ".temp") == false)
				{
					//.temp is not there. Because for getting the errorOnSavecache problem behvior
					//this module will accept only .bak to continue to start.
					if (!File.Exists(this.fileName + ".bak"))
					{
						//Resource not Found.  Throw exception.
						this.ThrowLogFailException("Resource: " + this.fileName + " not found");  
					}
					else
					{
						LogControlFlow("Resource: " + this.fileName + " not found. Moving the existing backup.");
						// When only the .bak exists, it becomes the main file again, so startup
						// continues from the last good version.
						File.Move(this.fileName + ".bak", this.fileName);
						TouchFile(this.fileName);
					}
				}
    
				// A leftover .temp means a save did not finish. The .temp is loaded in place of
				// the main file. Afterwards the names are put back and MakeBackup promotes the
				// .temp.
				if (File.Exists(this.fileName + ".temp") == true)
				{
					LogControlFlow(".temp file found. So trying with that first.");
					loc1 = (string) this.fileLocation;
					backupFileLocation = this.fileName;
					this.fileName = this.fileName + ".temp";
					backupFound = true;
				}            

				if(inputStream != null)
				{
					inputStream.Close();
					inputStream = null;
					found = null;
				}
			}
            
			IPersistentDataObject cachePersistentDataObject = LoadPersistentData();

			if (backupFound)
			{
				if(loc1 != null)
				{
					this.fileLocation = loc1;
				}
				else
				{
					loc1 = (string) this.fileLocation;
					// When the .temp was found through the resource path, the location ends in
					// ".temp". The suffix is cut so that MakeBackup works on the main file's path.
					this.fileLocation = loc1.Substring(0, loc1.IndexOf(".temp"));
				}

				//making the fileName as back
				this.fileName = backupFileLocation;
				LogControlFlow("Loading .temp file successfull.");
				MakeBackup();
			}

			// The cache is created only after the data has loaded, so a failed load leaves no
			// cache behind.
			this.cache = (IDataObjectCache) this.contextBroker.CreateInstance("IDataObjectCache"); 
			bool filtering = this.filterNonConfiguredAttributes;

			// Filtering is turned off only when exactly one of the two log events is on. When both
			// are on, or both are off, the setting from Init is kept.
			if (LogEvent.fileDisableVerifyXor1.isOn ^ LogEvent.fileDisableVerifyXor2.isOn)
			{
				filtering = false;
			}

			// A value stored in the loaded root overrides both Init and the log switches, because
			// it is applied last. Only "TRUE" or "FALSE", in any case, have an effect. Any other
			// value leaves filtering as it was.
			string disabled = Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(cachePersistentDataObject, 805769226u);

			if (disabled != null)
			{
				if (String.Compare(disabled, "TRUE", true, CultureInfo.InvariantCulture) == 0)
					filtering = false;
				else if (String.Compare(disabled, "FALSE", true, CultureInfo.InvariantCulture) == 0)
					filtering = true;
			}

			this.cache.Init(	cachePersistentDataObject,
								this.dataDictionary,
								this.dataObjectFactory,
								this.verifier,
								filtering);

			((IBrokerContext)(this.cache)).BrokerContext = this.brokerContext;
		}

        /// <summary>
		/// Load the persistent tree object which contains the hierarchy
        /// of the tastruct tree.
		/// </summary>
		protected internal virtual IPersistentDataObject LoadPersistentData()
		{
			IPersistentDataObject persistentDataObject = null;            

			persistentDataObject = ReadFromFile();
			
			return persistentDataObject;
		}

		private IPersistentDataObject ReadFromFile()
		{
			if (this.fileName.EndsWith(".apf"))
			{
				return ReadFromInputStream();
			}
			//These variables are used in finally and catch clauses.
			this.fileLocation = null;

			Zentevik.EvvaVex.Private.Base.Utilities.Stream.ResourceBaseLocation found = null;
			int contToLoop = 5;
			bool fileAccessed = false;
			System.IO.Stream inputStream = null;

			// Up to 5 attempts with a 1 s sleep between them, about 4 s of waiting in total, in
			// case another process still holds the file. After the fifth miss this throws.
			while (contToLoop > 0 && fileAccessed == false)
			{            
				inputStream = ResourceUtil.GetResourceAsStream(this.fileName, (System.Reflection.Assembly) null, ref found);

				if (inputStream != null)
				{
					if (found is ResourceBaseDir)
					{
						this.fileLocation = System.IO.Path.Combine(found.Path, this.fileName);
					}
					fileAccessed = true;
				}
				else
				{
					contToLoop--;
					fileAccessed = false;

					if (contToLoop > 0)
					{
						//if some other process is writing it, we got to wait.
						Log.LogDebug(LogEvent.fileAccess, "Waiting for process to release file: " + this.fileName);
						Thread.Sleep(1000);
					}
					else
					{
						//Resource not Found.  Throw exception.
						this.ThrowLogFailException("Resource: " + this.fileName + " not found");
					}
				}
			}

			IPersistentDataObject persistentDataObject = null;

			try
			{
				if (LogEvent.fileAccess.isOn) 
					Log.LogInfo(LogEvent.fileAccess, "Accessing resource " + this.fileName);

				// Only XML is read here. .apf names are routed to ReadFromInputStream before this
				// point.
				IDataObjectInputStream streamer = (IDataObjectInputStream) Broker.GetBroker("XML_STREAMER").CreateInstance("IDataObjectInputStream");
				((IDataObjectInputStreamCtl) streamer).Dictionary = dataDictionary;
				persistentDataObject = streamer.ReadPersistentDataObject(inputStream);
			} 
			catch (Exception exception)
			{
				//we moved the return statement out of the the catch statement as the finally is always executed
				// so if you want to throw an exception it is not required to return a value.
				this.ThrowLogFailException("Error in accessing resource: " + this.fileName, exception);                
			} 
			finally
			{
				try
				{
					if (inputStream != null)
					{
						inputStream.Close();
					}
				}
				catch (Exception exception)
				{
					this.ThrowLogFailException("Error in closing reader: " + this.fileName, exception);
				}
			}            

			return persistentDataObject;
		}

		private IPersistentDataObject ReadFromInputStream()
		{
			//These variables are used in finally and catch clauses.
			System.IO.Stream inputStream = null;
			this.fileLocation = null;
            
			try
			{
				inputStream = new BufferedStream(new FileStream(this.fileName, FileMode.Open, FileAccess.Read));
				this.fileLocation = new System.IO.FileInfo(this.fileName).FullName;
				// From here on fileName holds the full path, which is the name MakeBackup and
				// later reads use.
				this.fileName = (string) this.fileLocation;
			}
			catch (FileNotFoundException fNFEEx)
			{
				try
				{
					if (LogEvent.fileAccess.isOn)
					{
						Log.LogInfo(LogEvent.fileAccess , "Resource : " + this.fileName + " not found, now starting search in 'RESOURCE_PATH", fNFEEx);
					}
					Zentevik.EvvaVex.Private.Base.Utilities.Stream.ResourceBaseLocation found = null;
					inputStream = ResourceUtil.GetResourceAsStream(this.fileName, System.Reflection.Assembly.GetExecutingAssembly(), ref found);

					if (inputStream != null)
					{
				        // Any non-null value marks the resource as found. A resource found in a
				        // directory stores its full path; otherwise the stream's text form is stored.
				        if (found is ResourceBaseDir)
				        {
				            this.fileLocation = System.IO.Path.Combine(found.Path, this.fileName);
				        }
				        else
				        {
				            this.fileLocation = inputStream.ToString();
				        }
					}
				}
				catch (Exception exception1)
				{
					//we moved the return statement out of the the catch statement as the finally is always executed
					// so if you want to throw an exception it is not required to return a value.
					this.ThrowLogFailException("Error in opening resource: " + this.fileName, exception1);
				}
			}
    
			// Null means neither the direct open nor the resource search produced a stream.
			if (this.fileLocation == null)
			{
				this.ThrowLogFailException("Resource: " + this.fileName + " not found");
			}

			IPersistentDataObject persistentDataObject = null;

			try
			{
				if (LogEvent.fileAccess.isOn) 
					Log.LogInfo(LogEvent.fileAccess, "Accessing file " + this.fileLocation);

				string broker = null;

				// The streamer is chosen by file extension: binary for .apf, XML otherwise.
				// WriteToFile uses the same rule, so a file is written back in the form it was
				// read in.
				if (this.fileName.EndsWith(".apf"))
				{
					broker = "STREAMER";
				}
				else
				{
					broker = "XML_STREAMER";
				}

				IDataObjectInputStream streamer = (IDataObjectInputStream) Broker.GetBroker(broker).CreateInstance("IDataObjectInputStream");
				IDataObjectInputStreamCtl streamerctl = (IDataObjectInputStreamCtl) streamer;
            
				streamerctl.Dictionary = dataDictionary;
				streamerctl.DataObjectFactory = dataObjectFactory;
				persistentDataObject = streamer.ReadPersistentDataObject(inputStream);
			} 
			catch (Exception exception1)
			{
				ThrowLogFailException("Error in accessing resource: " + this.fileLocation, exception1);  
			} 
			finally
			{
				try
				{
					if (inputStream != null)
					{
						inputStream.Close();
					}
				}
				catch (Exception exception2)
				{
                    ThrowLogFailException("Error in closing input stream: " + this.fileLocation, exception2);   
				}
			}
			return persistentDataObject;
		}

		private void WriteToFile(IPersistentDataObject dataObject)
		{
	        if (LogEvent.fileAccess.isOn) 
		        Log.LogInfo(LogEvent.fileAccess, "writeToFile: " + this.fileName);

			try
			{
				string broker = null;

				if (this.fileName.EndsWith(".apf"))
				{
					broker = "STREAMER";
				}
				else
				{
					broker = "XML_STREAMER";
				}

				IDataObjectOutputStream streamer = (IDataObjectOutputStream) Broker.GetBroker(broker).CreateInstance("IDataObjectOutputStream");
				// The binary writer has none of these settings.
				if (streamer is IDataObjectOutputStreamCtl streamerctl)
				{
				streamerctl.Dictionary = dataDictionary;
				streamerctl.IsUsingHexForBulk = true;
				streamerctl.IsWritingAttributeNames = true;
				streamerctl.IsWritingDICOMRepresentation = false;
				((IDataObjectOutputStreamSettings) streamerctl).IsWritingTagNumber = true;
				((IDataObjectOutputStreamSettings) streamerctl).IsWritingRepresentation = true;
				((IPkgDataObjectOutputStreamCtl) streamerctl).WriteBulkValues(false);
				}

				// Writing the .temp file first; it replaces the original in MakeBackup.
				string tempFileName = fileLocation + ".temp";

				using (FileStream fout = FileUtil.GetFullAccessStreamForWrite(tempFileName))
				{
					streamer.WritePersistentDataObject(fout, dataObject);

					fout.Flush();
					LogControlFlow("writing .temp file successful, file : " + tempFileName); 
				}
				
				// The streamer is disposed only after the file stream has closed.
				if (streamer is IDisposable)
					((IDisposable) streamer).Dispose();

				streamer = null;

				LogControlFlow("writing .temp file successful, clearing cache.");
				TouchFile(tempFileName);
				LogControlFlow("Clearing cache successful.");
			} 
			catch (Exception exception)
			{
                this.ThrowLogFailException("Could not save Configuration data: " + this.fileName, exception);
			} 
		}

        /// <summary>
        /// Checks for version of data dictionary used.
        /// </summary>
        /// <returns></returns>
		private bool CheckDictionaryConsistency()
		{
			string repVersion1 = "";
			string repIssuer1 = "";
			string repModality1 = "";

			repVersion1 = this.dataDictionary.DataDictionaryIdVersion;
			repIssuer1 = this.dataDictionary.DataDictionaryIdIssuer;
			repModality1 = this.dataDictionary.DataDictionaryIdModality;

			string dictVersion1 = "";
			string dictIssuer1 = "";
			string dictModality1 = "";

			IDataDictionaryIndexFileReader indexFileReader = (IDataDictionaryIndexFileReader) this.dataDictionary;
            string dataDictionaryFile = indexFileReader.DataDictionaryIndexFile;

			// With no index file there is nothing to compare, so the dictionary is treated as
			// consistent.
			if (dataDictionaryFile == null)
			{
				if (LogEvent.repositoryAdministration.isOn)
				{
					Log.LogInfo(LogEvent.repositoryAdministration, "No Data Dictionary Index File returned by Data Dictionary");
				}
				return true;
			}

			indexFileReader.ReadVersionFromIndexFile(dataDictionaryFile,
													 out dictVersion1,
													 out dictIssuer1,
													 out dictModality1);

			// All three fields must match, compared case-insensitively with the invariant culture.
			if ((string.Compare(repVersion1, dictVersion1, true, CultureInfo.InvariantCulture) == 0) &&
				(string.Compare(repIssuer1, dictIssuer1, true, CultureInfo.InvariantCulture) == 0) &&
				(string.Compare(repModality1, dictModality1, true, CultureInfo.InvariantCulture) == 0))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This function makes the backup of existing file. This is the place for us
		/// to ensure that we are not messing up with the file.
		/// Rename the old file as .BAK i.e *.apf.bak.
        /// This cannot be undone without any direct manual access to the file.
		/// </summary>
		private void MakeBackup()
		{
			string backupPFile = (string) this.fileLocation;
			string oldDataFile = backupPFile + ".bak";

			int numberOfRetrys = 5;
			bool isSucuseeded = false;
			Exception exception = null;

            //This loop is for making the backup.
			while (numberOfRetrys > 0 && (isSucuseeded == false))
			{
				try
				{
					if (LogEvent.fileAccess.isOn) 
						Log.LogInfo(LogEvent.fileAccess, "Making backup of " + backupPFile + " to " + oldDataFile);

					// With no original file, the .temp is promoted if present, otherwise the .bak
					// is. This path returns at once without retrying.
					if (File.Exists(backupPFile) == false)
					{
						Log.LogInfo(LogEvent.repositoryAdministration, "File doesn't exist. Skipping backup. File : " + backupPFile);

						if (File.Exists(backupPFile + ".temp") == true)
						{
							LogControlFlow("Moving .temp to normal :: " + backupPFile);
							File.Move(backupPFile + ".temp", backupPFile);
							LogControlFlow("Moving .temp to normal successful.");

							LogControlFlow("Flushing normal file");
							TouchFile(backupPFile);
							LogControlFlow("Flushing normal file successfull.");
						}
						else if (File.Exists(oldDataFile) == true)
						{
							LogControlFlow("Moving .bak to normal :: " + oldDataFile);
							File.Move(oldDataFile, backupPFile);
							LogControlFlow("Moving .bak to normal successful.");

							LogControlFlow("Flushing normal file");
							TouchFile(backupPFile);
							LogControlFlow("Flushing normal file successfull.");
						}

						return;
					}
					else
					{
						//updating backup file;
						LogControlFlow("Making backup of " + backupPFile + " to " + oldDataFile);
						
						//Deleting the .bak file
						if (File.Exists(oldDataFile) == true)
						{
							
							// The read-only flag is cleared so that File.Delete does not fail on a
							// protected backup.
							File.SetAttributes(oldDataFile, File.GetAttributes(oldDataFile) & ~FileAttributes.ReadOnly);
							LogControlFlow("Deleting the existing backup file.");
							File.Delete(oldDataFile);
							LogControlFlow("Deleted the existing backup file.");
						}

						//move orginal file to .bak file
						FileAttributes attributes = File.GetAttributes(backupPFile);
						// A read-only original is neither moved to .bak nor replaced. This still
						// counts as success, and any .temp stays where it is.
						if ((System.Nullable<FileAttributes>)((attributes) & (FileAttributes.ReadOnly)) == FileAttributes.ReadOnly )
						{
							Log.LogWarning(LogEvent.fileAccess, backupPFile + " file is write protected, backup file is not created.");
						}
						else
						{
							LogControlFlow("Moving normal to .bak :: " + backupPFile + " :: to :: " + oldDataFile);
							File.Move(backupPFile, oldDataFile);
							LogControlFlow("Moving normal to .bak successful.");

							LogControlFlow("Flushing .bak file");
							TouchFile(oldDataFile);
							LogControlFlow("Flushing successful");

							//moving .temp file to original file
							if (File.Exists(backupPFile + ".temp") == true)
							{
								LogControlFlow("Moving .temp to normal :: " + backupPFile + ".temp :: to " + backupPFile);
								File.Move(backupPFile + ".temp", backupPFile);
								LogControlFlow("Moving .temp to normal successful.");

								LogControlFlow("Flushing normal file");
								TouchFile(backupPFile);
								LogControlFlow("Flushing normal file succesfull");
							}
						}

						isSucuseeded = true;
					}
				}
				catch (Exception exception1)
				{
					isSucuseeded = false;
					numberOfRetrys--;

					if (numberOfRetrys > 0)
					{
						Thread.Sleep(1000);
					}
					else
					{
						exception = exception1;
					}
				}
			}

			if (isSucuseeded == false)
			{
                StringBuilder strBuffer = new StringBuilder("Unable to make backup of last working repository.");
				// File paths appear in the message only when patient information may be logged.
				if (PatientAnonymization.LogPatientInfo == true)
				{
					strBuffer.Append(".  Error in makeBackup() from " + backupPFile + " to " + oldDataFile);
					strBuffer.Append("\n");
				}
				strBuffer.Append("Resolution:\n1. Makesure the repository OR path to the repository has");
				strBuffer.Append(" write permission to the current process.\n2. Repository may be ");
				strBuffer.Append(" corrupt.  Try restoring the repository from old backup");

                string strMssg = strBuffer.ToString();
				Log.LogUserRecoverableError(LogEvent.fileAccess, strMssg);
				
				FailException failException = new FailException(strMssg, exception);
				((IAlreadyLogged)failException).AlreadyLogged = true;
				throw failException;
			}
		}

		// Create a new ROID.  This routine ensures that the ROID created 
		// is a new ROID.
	    protected internal virtual string CreateNewROID()
		{
			// The ROID is the tick stamp as a string. Each retry calls TimeStamp again, which
			// always advances, so the recursion keeps trying new values until the cache does not
			// hold one.
			string roid = TimeStamp.ToString();
			if (!this.cache.HasROID(roid))
				return roid; 
			else 
				return CreateNewROID();
		}

		private long TimeStamp
		{
			get
			{
				int stamp = Environment.TickCount;
				// Waits until the millisecond tick count moves past the last value handed out, so
				// two calls never return the same stamp. The sleep is 10*10*1000 ticks of 100 ns,
				// which is 10 ms. For example, if before is 5000 and TickCount is still 5000, it
				// sleeps about 10 ms, reads 5010, stores it and returns it.
				while (stamp == this.before)
				{
					try
					{
						Thread.Sleep(new TimeSpan(10L * 10L * 1000L));
					}
					catch (System.Threading.ThreadInterruptedException e)
					{
						Log.LogUserRecoverableError(LogEvent.fileAccess, e.Message, e);
					}
					stamp = Environment.TickCount;
				}
				this.before = stamp;
				return this.before;
			}
		}

		#region throwFailException methods

        /// <summary>
		/// Write to Log and throws FailException
		/// </summary>
		private void ThrowLogFailException(string msg)
		{
			Log.LogUserRecoverableError(LogEvent.repositoryAdministration, msg);
			throw new FailException(msg);
		}

		private void ThrowLogFailException(string msg, Exception t)
		{
			Log.LogUserRecoverableError(LogEvent.repositoryAdministration, msg, t);
			throw new FailException(msg, t);
		}

		public static void LogControlFlow(string theMessageToLog)
		{
			if (LogEvent.controlFlow.IsOn)
			{				
				Log.LogInfo(LogEvent.controlFlow, theMessageToLog);
			}
		}

		#endregion

		/// <summary>
		/// Flushes the given file by opening and closing a handle to it.
		/// </summary>
		/// <param name="theFileName"></param>
		private static void TouchFile(String theFileName)
		{
		    if (System.IO.File.Exists(theFileName))
            {
                const uint FILE_READ_DATA = 0x00000001;
                const uint FILE_SHARE_READ = 0x00000001;
                const uint OPEN_EXISTING = 3;

                IntPtr handle = CreateFile(theFileName, FILE_READ_DATA, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0x60000080, IntPtr.Zero);

                // -1 is the Win32 invalid handle value. It is reported as FileNotFoundException,
                // which MakeBackup's retry loop catches.
                if (handle == new IntPtr(-1))
                {
                    throw new FileNotFoundException("Unable to open file", theFileName);
                }
                CloseHandle(handle);
		    }
            else
            {
                // A missing file is only logged, never an error.
                if (LogEvent.controlFlow.IsOn)
                    Log.LogInfo(LogEvent.controlFlow, "Specified file is not found. File : " + theFileName);
            }
		}

	}

}

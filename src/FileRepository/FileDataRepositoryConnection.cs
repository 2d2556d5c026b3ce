#region --- using directives ---

using System;
using System.Collections;
using System.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.FileRepository;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using PMIILogging = Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;

#endregion

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
	/// <summary>
	///  Implements the IDataRepositoryConnection interface as defined in MIP
	/// </summary>
	public class FileDataRepositoryConnection : MarshalByRefObject,
		IDataRepositoryConnection,
		IDataObjectFactory,
		IDataAttributeFactory,
		IDataAttributeValueFactory,
		IDataRepositoryAdmin,
		IGetDataDictionary,
		IDataAccess,
		IDataCreate,
		IDataStore,
		IDataDelete,
		IGetDataQueryExpressionFactory,
		IDataQueryEvaluate,
		IAsynchronousDataQueryEvaluate,
		IDataQueryItemsFactory,
		ISaveCache,
		IManageCache,
		IFileRepositoryConnectionInit
	{
		#region --- Constructor ---
		/// <summary>
		/// Constructor for the File Repository
		/// </summary>
		public FileDataRepositoryConnection()
		{
			// Logged only when the connection log is on; the broker creates one connection per
			// ConnectToRepository call.
			if (LogEvent.repositoryConnection.isOn)
				Log.LogInfo(LogEvent.repositoryConnection,
					LogFormat.ClassName(this) + "()");
		}
		#endregion

		#region --- Setup and Teardown ---
		private IDataRepository repository = null;
		private IDataDictionary dataDictionary = null;
		protected internal IFileRepositoryAdministration administrator = null;
		private IQueryController queryController = null;
		protected internal string brokerContext = "FILE";

		#region --- IFileRepositoryConnectionInit ---
		/// <see cref="IFileRepositoryConnectionInit"/>
		/// <summary>
		/// Initialises a file repository connection
		/// </summary>
		/// <param name="fileRepository">The file repository</param>
		/// <param name="fileAdministrator">The file repository administrator</param>
		public virtual void Init(IDataRepository fileRepository,
			IFileRepositoryAdministration fileAdministrator)
		{
			// Must be called before any other member; all data calls go to the administrator set
			// here and would fail while it is null.
			repository = fileRepository;
			administrator = fileAdministrator;
			// The dictionary is taken from the administrator once, so all connections share the
			// repository's dictionary.
			dataDictionary = administrator.Dictionary;
		}

		#endregion
		/// <see cref="IDataRepositoryConnection"/>
		/// <summary>
		/// Gets the root object of the repository
		/// </summary>
		public virtual IHierarchicalDataObject Root
		{
			get
			{
				// Every connection returns the same root, because every connection shares one
				// administrator.
				return administrator.Root;
			}
		}

		/// <see cref="IDataRepositoryConnection"/>
		/// <summary>
		/// Closes the repository connection
		/// </summary>
		/// <exception cref="FailException">When the connection cannot be closed
		/// </exception>
		public virtual void CloseRepositoryConnection()
		{
		}

		#region --- IDataObjectFactory ---
		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObjectFactory"/>
		/// <summary>
		/// Creates a data object
		/// </summary>
		/// <param name="type">The object type</param>
		/// <returns>A new data object</returns>
		/// <exception cref="FailException"> When the creation fails</exception>
		public virtual IDataObject CreateDataObject(string type)
		{
			// Object creation goes to the repository, so objects made here match objects made
			// through the repository itself.
			return ((IDataObjectFactory)repository).CreateDataObject(type);
		}
		#endregion

		#region --- IDataAttributeFactory ---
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
			// Goes to the repository, which uses its own dictionary and broker context.
			return ((IDataAttributeFactory)repository)
				.CreateDataAttribute(tag,
				dorlelioRepresentation,
				dicomRepresentation,
				objectType);
		}
		#endregion

		#region --- IDataAttributeValueFactory ---
		/// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValueFactory"/>
		/// <summary>
		/// Creates a data attribute value
		/// </summary>
		/// <param name="dorlelioRepresentation">The DORLELIO representation</param>
		/// <param name="tag">The tag</param>
		/// <param name="objectType">The object type</param>
		/// <returns>A new data attribute value</returns>
		/// <exception cref="FailException"> When the creation fails</exception>
		public virtual IDataAttributeValue CreateDataAttributeValue(int
			dorlelioRepresentation,
			uint tag,
			string objectType)
		{
			// Goes to the repository, like the other factory methods.
			return ((IDataAttributeValueFactory)repository)
				.CreateDataAttributeValue(dorlelioRepresentation,
				tag,
				objectType);
		}
		#endregion

		#region --- IDataRepositoryAdmin ---
		/// <see cref="IDataRepositoryAdmin"/>
		/// <summary>
		/// Gets the capacity on administrative device
		/// </summary>
		/// <exception cref="FailException">When unable to get the capacity</exception>
		public virtual long AdminCapacity
		{
			get
			{
				try
				{
					// Capacity is measured for the volume that holds the repository file, found
					// through its full path.
					String repositoryFile = administrator.RepositoryFile;

					FileInfo fi = new FileInfo(repositoryFile);
					String idName = fi.FullName;


					// The total is read once and kept. A device that reports 0 bytes is asked
					// again on every call, because 0 means "not yet read".
					if (!TotalDeviceSpaceObtained)
					{
						totalDeviceSpace = FileDeviceAccessor
							.GetTotalDeviceSpace(idName);
					}

					// Value in bytes, not a percentage, unlike AdminFree.
					return totalDeviceSpace;
				}
				catch (IOException ioe)
				{
					// Only IOException is wrapped; other exceptions reach the caller unchanged.
					throw new FailException(ioe.Message, ioe);
				}
			}
		}

		/// <see cref="IDataRepositoryAdmin"/>
		/// <summary>
		/// Gets the capacity on bulk device
		/// </summary>
		/// <exception cref="FailException">When unable to get the capacity</exception>
		public virtual long BulkCapacity
		{
			// Fixed at zero; bulk data is not stored by this repository.
			get
			{
				// We will not support bulk data.
				return 0L;
			}
		}

		/// <see cref="IDataRepositoryAdmin"/>
		/// <summary>
		/// Gets the free space on administrative device
		/// </summary>
		/// <exception cref="FailException">When unable to get disk free space</exception>
		public virtual float AdminFree
		{
			get
			{
				try
				{
					// Reads the same path as AdminCapacity, so both measure the same volume.
					String repositoryFile = administrator.RepositoryFile;

					FileInfo fi = new FileInfo(repositoryFile);
					String idName = fi.FullName;


					// Shares the cached total with AdminCapacity, so whichever runs first fills
					// it.
					if (!TotalDeviceSpaceObtained)
					{
						totalDeviceSpace = FileDeviceAccessor
							.GetTotalDeviceSpace(idName);
					}

					// Read again on every call because free space changes, unlike the total.
					float adminFree = FileDeviceAccessor
						.GetFreeDeviceSpace(idName);

					// Get percentage
					return (adminFree == 0 || totalDeviceSpace == 0)
						? 0F : (adminFree / totalDeviceSpace) * 100;
				}
				catch (IOException ioe)
				{
					// As in AdminCapacity, only IOException is turned into FailException.
					throw new FailException(ioe.Message, ioe);
				}
			}
		}

		/// <see cref="IDataRepositoryAdmin"/>
		/// <summary>
		/// Gets the free space on bulk device
		/// </summary>
		/// <exception cref="FailException">When unable to get disk free space</exception>
		public virtual float BulkFree
		{
			// Fixed at zero for the same reason as BulkCapacity.
			get
			{
				// We will not support bulk data.
				return 0F;
			}
		}
		#endregion

		#region --- IDataAccess ---
		/// <see cref="IDataAccess"/>
		/// <summary>
		/// Gets the reference to data dictionary
		/// </summary>
		/// <exception cref="FailException">When unable to get the data dictionary</exception>
		public string DataDictionaryIdVersion
		{
			get
			{
				// Valid only after Init, because dataDictionary is null until then.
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
		#endregion
		public IDataDictionary Dictionary
		{
			get
			{
				// The same object the repository holds, not a copy made for this connection.
				return dataDictionary;
			}
		}

		#region --- IDataAccess ---
		/// <see cref="IDataAccess"/>
		/// <summary>
		/// Accesses the data object
		/// </summary>
		/// <param name="roid">The reference object id</param>
		/// <returns> The data object</returns>
		/// <exception cref="FailException">When unable to access the object</exception>
		/// <exception cref="StorageSystemUnavailableException">When the storage in unavailable</exception>
		/// <exception cref="PropertySetAccessFailedException">When the object property set cannot be accessed</exception>
		public virtual IPersistentDataObject AccessObject(string roid)
		{
			// All access, create, store, delete and cache calls go straight to the shared
			// administrator without extra checks or locking here.
			return ((IDataAccess)administrator).AccessObject(roid);
		}

		/// <see cref="IDataAccess"/>
		/// <summary>
		/// Accesses the data objects
		/// </summary>
		/// <param name="roids">The reference object ids</param>
		/// <returns>The data objects</returns>
		/// <exception cref="FailException">When unable to access the objects</exception>
		/// <exception cref="StorageSystemUnavailableException">When the storage in unavailable</exception>
		/// <exception cref="PropertySetAccessFailedException">When the object property set cannot be accessed</exception>
		public virtual IList AccessObjects(IList roids)
		{
			// The list is passed on unchanged; how empty or null lists are handled is decided by
			// the administrator.
			return ((IDataAccess)administrator).AccessObjects(roids);
		}
		#endregion

		#region --- IDataCreate ---
		/// <see cref="IDataCreate"/>
		/// <summary>
		/// Creates the object
		/// </summary>
		/// <param name="dataObject">The data object</param>
		/// <param name="parentDataObject">The parent data object</param>
		/// <param name="createdObject">The created object</param>
		/// <exception cref="UnsupportedValueForAttributeException">When the values of an attribute are outside the supported range</exception>
		/// <exception cref="WrongPropertyValueForAttributeException">When the Property does not correspond to the given Data Attribute</exception>
		/// <exception cref="WrongNumberOfValuesForAttributeException">When the number of values does not correspond to
		/// the required number of values for the given Data Attribute</exception>
		/// <exception cref="WrongRepresentationType">When we cannot store the value or we have wrong representation type or data error
		/// </exception>
		/// <exception cref="InvalidIEObjectStructureNameSpaceException">
		/// When an object in the IODS has a namespace, this exception is thrown
		/// if the object to create, or the parent, isn't within a namespace.
		/// </exception>
		/// <exception cref="StorageSystemUnavailableException">When the storage in unavailable</exception>
		/// <exception cref="StorageSystemFullException">When the storage in full</exception>
		/// <exception cref="FailException">When unable to create the data object</exception>
		public virtual void CreateObject(IDataObject dataObject,
			IPersistentDataObject parentDataObject,
			out IPersistentDataObject createdObject)
		{
			((IDataCreate)administrator).CreateObject(dataObject,
				parentDataObject,
				out createdObject);
		}

		/// <see cref="IDataCreate"/>
		/// <summary>
		/// Creates the data object
		/// </summary>
		/// <param name="dataObjects">The collection of data objects</param>
		/// <param name="parentDataObject">The parent data object</param>
		/// <param name="createdObjectCltn">The collection of created objects</param>
		/// <exception cref="FailException">When unable to create data objects</exception>
		/// <exception cref="WrongAttributeSpecifiedException">When the attribute class does not correspond to the data object description</exception>
		/// <exception cref="NotSupportedAttributeValuesException">When the values of an attribute are outside the supported range</exception>
		/// <exception cref="WrongPropertyValueException">When the Property does not correspond to the given Data Attribute</exception>
		/// <exception cref="InvalidNumberOfValuesException">When the number of values does not correspond to
		/// the required number of values for the given Data Attribute</exception>
		/// <exception cref="WrongRepresentationType">When we cannot store the value or we have wrong representation type or data error
		/// </exception>
		/// <exception cref="InvalidObjectNamespaceException">
		/// When an object in the IODS has a namespace, this exception is thrown
		/// if the object to create, or the parent, isn't within a namespace.
		/// </exception>
		/// <exception cref="StorageUnavailableException">When storage unavailable</exception>
		/// <exception cref="StorageFullException">When storage full</exception>
		public virtual void CreateObjects(IList dataObjects,
			IPersistentDataObject parentDataObject,
			out IList createdObjectCltn)
		{
			((IDataCreate)administrator).CreateObjects(dataObjects,
				parentDataObject,
				out createdObjectCltn);
		}

		/// <see cref="IDataCreate"/>
		/// <summary>
		/// Creates an object with bulk data
		/// </summary>
		/// <param name="dataObject">Data Object</param>
		/// <param name="parent">Data Object Parent</param>
		/// <param name="bulkDataCluster">Cluster specifying bulk data for transfer</param>
		/// <param name="createdObject">The created object</param>
		/// <exception cref="UnsupportedValueForAttributeException">When the values of an attribute are outside the supported range</exception>
		/// <exception cref="WrongPropertyValueForAttributeException">When the Property does not correspond to the given Data Attribute</exception>
		/// <exception cref="WrongNumberOfValuesForAttributeException">When the number of values does not correspond to
		/// the required number of values for the given Data Attribute</exception>
		/// <exception cref="WrongRepresentationType">When we cannot store the value or we have wrong representation type or data error
		/// </exception>
		/// <exception cref="InvalidIEObjectStructureNameSpaceException">
		/// When an object in the IODS has a namespace, this exception is thrown
		/// if the object to create, or the parent, isn't within a namespace.
		/// </exception>
		/// <exception cref="StorageSystemUnavailableException">When the storage in unavailable</exception>
		/// <exception cref="StorageSystemFullException">When the storage in full</exception>
		/// <exception cref="FailException">When unable to create the object</exception>
		/// <exception cref="UnsupportedRepositoryFeatureException">When the feature is not supported</exception>
		public virtual void CreateObjectWithBulk(IDataObject dataObject,
			IPersistentDataObject parent,
			IBulkDataCluster bulkDataCluster,
			out IPersistentDataObject createdObject)
		{
			((IDataCreate)administrator).CreateObjectWithBulk(dataObject,
				parent,
				bulkDataCluster,
				out createdObject);
		}

		/// <see cref="IDataCreate"/>
		/// <summary>
		/// Creates objects with bulk data
		/// </summary>
		/// <param name="dataObjectCltn">The collection of data objects</param>
		/// <param name="parent">Data Object Parent</param>
		/// <param name="bulkDataCluster">Cluster specifying bulk data for transfer</param>
		/// <param name="createdObjectCltn">The collection of created objects</param>
		/// <exception cref="FailException">When unable to create data objects</exception>
		/// <exception cref="WrongAttributeSpecifiedException">When the attribute class does not correspond to the data object description</exception>
		/// <exception cref="NotSupportedAttributeValuesException">When the values of an attribute are outside the supported range</exception>
		/// <exception cref="WrongPropertyValueException">When the Property does not correspond to the given Data Attribute</exception>
		/// <exception cref="InvalidNumberOfValuesException">When the number of values does not correspond to
		/// the required number of values for the given Data Attribute</exception>
		/// <exception cref="WrongRepresentationType">When we cannot store the value or we have wrong representation type or data error
		/// </exception>
		/// <exception cref="InvalidObjectNamespaceException">
		/// When an object in the IODS has a namespace, this exception is thrown
		/// if the object to create, or the parent, isn't within a namespace.
		/// </exception>
		/// <exception cref="StorageUnavailableException">When storage unavailable</exception>
		/// <exception cref="StorageFullException">When storage full</exception>
		public virtual void CreateObjectsWithBulk(IList dataObjectCltn,
			IPersistentDataObject parent,
			IBulkDataCluster bulkDataCluster,
			out IList createdObjectCltn)
		{
			((IDataCreate)administrator).CreateObjectsWithBulk(dataObjectCltn,
				parent,
				bulkDataCluster,
				out createdObjectCltn);
		}
		#endregion

		#region --- IDataStore ---
		/// <see cref="IDataStore"/>
		/// <summary>
		/// Stores a data object
		/// </summary>
		/// <param name="dataObject">The data object to be stored</param>
		/// <param name="parent">The parent data object</param>
		/// <param name="storedObject">The stored data object</param>
		/// <exception cref="FailException">When unable to store data object</exception>
		public virtual void StoreObject(IDataObject dataObject,
			IPersistentDataObject parent,
			out IPersistentDataObject storedObject)
		{
			((IDataStore)administrator).StoreObject(dataObject, parent, out storedObject);
		}

		/// <see cref="IDataStore"/>
		/// <summary>
		/// Stores the collection of data objects
		/// </summary>
		/// <param name="dataObjectCltn">The data objects to be stored</param>
		/// <param name="parent">The parent data object</param>
		/// <param name="storedObjectCltn">The stored data objects</param>
		/// <exception cref="FailException">When unable to store the data objects</exception>
		public virtual void StoreObjects(IList dataObjectCltn,
			IPersistentDataObject parent,
			out IList storedObjectCltn)
		{
			((IDataStore)administrator).StoreObjects(dataObjectCltn,
				parent,
				out storedObjectCltn);
		}
		#endregion

		#region --- IDataDelete ---
		/// <see cref="IDataDelete"/>
		/// <summary>
		/// Deletes a data object
		/// </summary>
		/// <param name="dataObject">The data object to be deleted</param>
		/// <exception cref="FailException">When unable to delete the data object</exception>
		public virtual void DeleteObject(IPersistentDataObject dataObject)
		{
			((IDataDelete)administrator).DeleteObject(dataObject);
		}

		/// <see cref="IDataDelete"/>
		/// <summary>
		/// Deletes the collection of data objects
		/// </summary>
		/// <param name="objects">The data objects to be deleted</param>
		/// <param name="deletedObjects">The deleted data objects</param>
		/// <exception cref="FailException">When unable to delete the data object</exception>
		public virtual void DeleteObjects(IList objects,
			out IList deletedObjects)
		{
			((IDataDelete)administrator).DeleteObjects(objects,
				out deletedObjects);
		}
		#endregion

		#region --- IGetDataQueryExpressionFactory ---
		/// <see cref="IGetDataQueryExpressionFactory"/>
		/// <summary>
		/// Gets the reference to Query Expression Factory
		/// </summary>
		public IDataQueryExpressionFactory DataQueryExpressionFactory
		{
			get
			{
				// Always uses the "EVDB" broker, not this connection's brokerContext, so
				// expressions come from the same place as the query controller. A new factory is
				// made on each read.
				return (IDataQueryExpressionFactory)Broker.GetBroker("EVDB")
					.CreateInstance("IDataQueryExpressionFactory");
			}
		}
		#endregion

		#region --- IDataQueryEvaluate ---
		/// <see cref="IDataQueryEvaluate"/>
		/// <summary>
		/// Evaluates the data query
		/// </summary>
		/// <param name="dataQuery">The data query to be evaluated</param>
		/// <returns>The data query result</returns>
		/// <exception cref="FailException">When the evaluation fails</exception>
		public virtual IList Evaluate(IDataQuery dataQuery)
		{
			// The query controller is created on first use, so connections that never query do not
			// pay for it.
			if (queryController == null)
				SetupQueryController();
			// Each connection has its own controller, so queries on one connection do not share
			// state with another.
			return ((IDataQueryEvaluate)queryController).Evaluate(dataQuery);
		}

		/// <see cref="IDataQueryEvaluate"/>
		/// <summary>
		/// Evaluates the data query using the given data objects as domain
		/// </summary>
		/// <param name="dataQuery">The data query to be evaluated</param>
		/// <param name="domain">The data objects domain</param>
		/// <returns>The data query result</returns>
		/// <exception cref="FailException">When the evaluation fails</exception>
		public virtual IList EvaluateRestrictedDomain(IDataQuery dataQuery,
			IList domain)
		{
			// Same lazy setup as Evaluate; the domain list goes to the controller unchanged.
			if (queryController == null)
				SetupQueryController();
			return ((IDataQueryEvaluate)queryController)
				.EvaluateRestrictedDomain(dataQuery, domain);
		}
		#endregion

		#region --- IDataQueryItemsFactory ---
		/// <see cref="IDataQueryItemsFactory"/>
		/// <summary>
		/// Creates a data query
		/// </summary>
		/// <returns>The data query that was created</returns>
		/// <exception cref="FailException">When the creation fails</exception>
		public virtual IDataQuery CreateDataQuery()
		{
			// Queries come from this connection's context broker, while the evaluator comes from
			// "EVDB", so both brokers must know these types.
			return (IDataQuery)Broker.GetBroker(brokerContext)
				.CreateInstance("IDataQuery");
		}


		/// <see cref="IDataQueryItemsFactory"/>
		/// <summary>
		/// Creates a data sort attribute
		/// </summary>
		/// <returns>The data attribute that was created</returns>
		/// <exception cref="FailException">When the creation fails</exception>
		public virtual IDataSortAttribute CreateDataSortAttribute()
		{
			// Made through the connection's context broker, like CreateDataQuery; a new instance
			// on each call.
			return (IDataSortAttribute)Broker.GetBroker(brokerContext)
				.CreateInstance("IDataSortAttribute");
		}
		#endregion

		#region --- IAsynchronousDataQueryEvaluate ---
		/// <see cref="IAsynchronousDataQueryEvaluate"/>
		/// <summary>
		/// Starts the evaluation of the data query on separate thread
		/// </summary>
		/// <param name="dataQuery">The data query to be evaluated</param>
		/// <exception cref="FailException">When unable to start evaluation</exception>
		public virtual void StartEvaluate(IDataQuery dataQuery)
		{
			// Starts the controller if needed, so asynchronous calls work before any synchronous
			// Evaluate.
			if (queryController == null)
				SetupQueryController();
			((IAsynchronousDataQueryEvaluate)queryController).StartEvaluate(dataQuery);
		}

		/// <see cref="IAsynchronousDataQueryEvaluate"/>
		/// <summary>
		/// Starts the evaluation of the data query using the given data objects as domain on separate thread
		/// </summary>
		/// <param name="dataQuery">The data query to be evaluated</param>
		/// <param name="domain">The data objects domain</param>
		/// <exception cref="FailException">When unable to start evaluation</exception>
		public virtual void StartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
		{
			// Same lazy setup as StartEvaluate, with the given domain.
			if (queryController == null)
				SetupQueryController();
			((IAsynchronousDataQueryEvaluate)queryController).StartEvaluateRestrictedDomain(dataQuery, domain);
		}

		/// <see cref="IAsynchronousDataQueryEvaluate"/>
		/// <summary>
		/// Stops the currently running evaluation of the data query
		/// </summary>
		/// <exception cref="FailException">When unable to stop the evaluation</exception>
		public virtual void StopEvaluate()
		{
			// If no evaluation ran before, this still creates the controller just so it can be
			// stopped.
			if (queryController == null)
				SetupQueryController();
			((IAsynchronousDataQueryEvaluate)queryController).StopEvaluate();
		}

		/// <see cref="IAsynchronousDataQueryEvaluate"/>
		/// <summary>
		/// Gets result of evaluation on running thread
		/// </summary>
		/// <param name="milliseconds">The time in milliseconds</param>
		/// <param name="resultsSincePreviousCall">The results of the query since previous call</param>
		/// <returns>When true the evaluation is completed</returns>
		/// <exception cref="FailException">When unable to get the query result</exception>
		public virtual bool GetTimedOutQueryResult(int milliseconds, out IList resultsSincePreviousCall)
		{
			// Returns true once evaluation is done; the out list holds only results added since
			// the last call.
			if (queryController == null)
				SetupQueryController();
			// The timeout in milliseconds is passed to the controller unchanged.
			return ((IAsynchronousDataQueryEvaluate)queryController).GetTimedOutQueryResult(milliseconds, out resultsSincePreviousCall);
		}
		#endregion

		#region --- IManageCache ---
		/// <see cref="IManageCache"/>
		/// <summary>
		/// Clears the cache
		/// </summary>
		/// <exception cref="FailException">When the cache cannot be cleared for some reason</exception>
		public virtual void ClearCache()
		{
			((IManageCache)administrator).ClearCache();
		}
		#endregion

		#region --- ISaveCache ---
		/// <see cref="ISaveCache"/>
		/// <summary>
		/// Saves the cache in encapsulated storage repositories
		/// </summary>
		/// <exception cref="FailException">When the cache cannot be saved for some reason</exception>
		public virtual void SaveCache()
		{
			((ISaveCache)administrator).SaveCache();
		}
		#endregion
		#endregion

		#region --- Private Members ---
		/// <summary>
		/// The null check is repeated here, but without locking two threads on one connection can
		/// still each create a controller.
		/// </summary>
		private void SetupQueryController()
		{
			if (queryController == null)
			{
				// The broker key "queryController" differs from the interface name; it must match
				// what the EVDB broker registers.
				IQueryController controller = (IQueryController)Broker.GetBroker("EVDB")
					.CreateInstance("queryController");

				// The connection passes itself, so queries run against this connection's
				// administrator and dictionary.
				controller.Init((IDataRepositoryConnection)this, true);
				queryController = controller;
			}
		}

		/// <summary>
		/// Zero is the "not yet read" marker, so a total of 0 is never cached.
		/// </summary>
		private bool TotalDeviceSpaceObtained
		{
			get
			{
				return !(totalDeviceSpace == 0);
			}
		}

		/// <summary>
		/// Stored per connection, so each new connection reads the device total again.
		/// </summary>
		private long totalDeviceSpace = 0; // in Bytes
		#endregion
	}
}

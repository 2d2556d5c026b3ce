/*
 * Puts one repository behind a single client object that implements many data-access interfaces.
 * Most calls go to an underlying repository connection, and returned objects are registered in a
 * client-side RepositoryCache. A client either builds its own connection from a repository
 * definition, creating the repository lazily through the factory, or wraps a connection passed to
 * its constructor; a non-null connection is what marks it open, and Close clears the cache,
 * connection, dictionary, query controller and bulk service. Queries go straight to the connection
 * when it implements the query interfaces, otherwise through a lazily built QueryController fed
 * with cache-aware wrappers. Media and repository-updated events are fanned out to local listener
 * lists, context objects are mirrored to the repository and connection, and static weak-reference
 * lists track created, open and closed clients for a published statistics provider.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Text;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Repository.Query;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Metrics;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Applications.Services;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Metrics;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;







namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    //---------------------------
    // RepositoryClient
    //---------------------------

    /// <MetaDataID>{a82379d3-f3f7-4bfa-a643-c51111deed1b}</MetaDataID>
    public class RepositoryClient : MarshalByRefObject, IMediaEvents, IMediaNotify, IRepositoryClientAdministration, IRepositoryClient, IDataRepositoryAdmin, IDataRepositoryConnection, IDataAccess, IDataCreate, IDataObjectFactory, IDataAttributeFactory, IDataAttributeValueFactory, IDataStore, IDataDelete, IVerifyUsability, IDataSourceConnection, IDataSinkConnection, IGetDataQueryExpressionFactory, IDataQueryItemsFactory, IDataQueryEvaluate, IAsynchronousDataQueryEvaluate, IGetDataDictionary, ICheapAccess, IRepositoryUpdatedEvent, IDICOMAssociationContext, IContextAccess
    {

        //---- Class variables --------------------------
        /// <MetaDataID>{e21313dd-e9ba-44ae-a17b-06b3333b0b19}</MetaDataID>
        protected IDataRepository dataRepository;
        /// <MetaDataID>{b683527c-63e2-4024-9424-79c831be31b3}</MetaDataID>
        protected IDataRepositoryConnection connection;
        /// <MetaDataID>{25d3545c-edf5-4f13-b11b-54580fd68241}</MetaDataID>
        private readonly IRepositoryDefinition repositoryDefinition;
        /// <MetaDataID>{3b86dd51-5d81-409e-b681-0439a394b970}</MetaDataID>
        protected RepositoryCache cache;

        /// <MetaDataID>{f8fc8da8-ac39-4f70-8070-c5cae918f11c}</MetaDataID>
        private IRepositoryDictionary dictionary;
        /// <MetaDataID>{b73afde0-2141-4476-ba98-9a294a2defc9}</MetaDataID>
        private IQueryController queryController;
        /// <MetaDataID>{2bf52361-042f-4aaa-a2de-3de75e3df747}</MetaDataID>
        private IRepositoryStoreCreate createPersistent;
        /// <MetaDataID>{ddc93b9b-746e-49fe-807a-8bbdf5940ac1}</MetaDataID>
        private IBulkDataService bulkDataService;

        /// <MetaDataID>{520edfd9-9101-43ab-848d-081fcefa3a5f}</MetaDataID>
        private UIntKeyArrayHashtable contextObjects;

        //the list of created, opened and closed repository clients.
        /// <MetaDataID>{9b3f1817-513d-4a77-8b98-e453b8344861}</MetaDataID>
        static List<WeakReference> createdRepositoryClients;
        /// <MetaDataID>{cb670c22-8bc6-4931-a56c-6c177bcad20f}</MetaDataID>
        static List<WeakReference> openRepositoryClients;
        /// <MetaDataID>{ab2e59f6-2801-402c-8454-69d926a73dac}</MetaDataID>
        static List<WeakReference> closedRepositoryClients;

        /// <MetaDataID>{8173b8d0-e6c1-4922-95cf-67209b85b2d7}</MetaDataID>
        readonly EventHandler<System.EventArgs> externalCloseHandler;

        /// <summary>
        /// Tag of the attribute inside the repository configuration data that holds the
        /// usage-settings data object. FillRepositoryUsageHashtable also uses it as the key under
        /// which that whole object is cached, so asking GetRepositoryUsageSettings for this same
        /// tag returns the data object itself.
        /// </summary>
        private const uint RepositoryUsageSettingsTag = 805377230u;
        //-----------------------------------------------

        /// <MetaDataID>{50765145-fdbd-40c6-bfae-d43d389449fe}</MetaDataID>
        event RepositoryClientEventHandler openingEvent;
        /// <MetaDataID>{39a0a4c0-a69f-4c44-8ce5-f2ec9b7d126b}</MetaDataID>
        public event RepositoryClientEventHandler Opening
        {
            // Synchronized on an instance accessor locks on this client, so concurrent
            // subscriptions cannot lose a delegate in the read-modify-write of the backing field;
            // the other three lifecycle events use the same pattern.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                openingEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                openingEvent -= value;
            }
        }

        /// <MetaDataID>{6662e333-e7c0-412d-8e8b-e7a0cd618785}</MetaDataID>
        void RaiseOpening()
        {
            // Called from Open before the repository is looked up, so handlers run even when
            // opening later fails, and an exception from a handler propagates out of Open. The log
            // text falls back to a placeholder for a connection-built client, whose RepositoryID
            // is null.
            if (openingEvent != null)
            {
                if (LogEvent.notification.isOn)
                    Log.LogInfo(LogEvent.notification, "Opening: " + (RepositoryID ?? "<<no id provided>>"));
                openingEvent(this);
            }
        }

        /// <MetaDataID>{87409fd5-d3bb-4b3a-8cee-8ebf281f0004}</MetaDataID>
        event RepositoryClientEventHandler openedEvent;
        /// <MetaDataID>{38f8a4bf-6f13-44f5-865d-3b57c0762593}</MetaDataID>
        public event RepositoryClientEventHandler Opened
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                openedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                openedEvent -= value;
            }
        }

        /// <MetaDataID>{928ac58b-babe-40d8-9570-04f201971919}</MetaDataID>
        void RaiseOpened()
        {
            // Raised only at the end of a successful Open, after PreRaiseOpened; the
            // connection-taking constructor calls PreRaiseOpened but never raises this event.
            if (openedEvent != null)
            {
                if (LogEvent.notification.isOn)
                    Log.LogInfo(LogEvent.notification, "Opened: " + (RepositoryID ?? "<<no id provided>>"));
                openedEvent(this);
            }
        }

        /// <MetaDataID>{58f6b386-72ec-48a6-91c3-f5ad09932e37}</MetaDataID>
        event RepositoryClientEventHandler closingEvent;
        /// <MetaDataID>{a5c381b9-06ef-43c0-94bf-6eaa4a1765d4}</MetaDataID>
        public event RepositoryClientEventHandler Closing
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                closingEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                closingEvent -= value;
            }
        }

        /// <MetaDataID>{3cb9e0a6-c5f0-498a-a404-55ffd7471c63}</MetaDataID>
        void RaiseClosing()
        {
            // First step of InternalClose, so handlers still see a live connection and cache; a
            // handler that throws stops the close before anything is torn down.
            if (closingEvent != null)
            {
                if (LogEvent.notification.isOn)
                    Log.LogInfo(LogEvent.notification, "Closing: " + (RepositoryID ?? "<<no id provided>>"));
                closingEvent(this);
            }
        }

        /// <MetaDataID>{462d8e5c-4b33-44a1-8395-4f153722d0d8}</MetaDataID>
        event RepositoryClientEventHandler closedEvent;
        /// <MetaDataID>{a58abaa3-ff62-4db0-bed5-684c2e19a522}</MetaDataID>
        public event RepositoryClientEventHandler Closed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                closedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                closedEvent -= value;
            }
        }
        /// <MetaDataID>{5c7d1b3f-26f2-4e3d-9c05-b00e25d21ca9}</MetaDataID>
        void RaiseClosed()
        {
            // Last step of InternalClose, after every field has been cleared, so handlers already
            // observe IsOpen returning false.
            if (closedEvent != null)
            {
                if (LogEvent.notification.isOn)
                    Log.LogInfo(LogEvent.notification, "Closed: " + (RepositoryID ?? "<<no id provided>>"));
                closedEvent(this);
            }
        }

        /// <MetaDataID>{e02780ad-ea00-4a2e-8ba4-0843f24be5d0}</MetaDataID>
        readonly Dictionary<uint, Object> repositoryUsageUintToObjectHash = new Dictionary<uint, Object>(10);

        /// <MetaDataID>{fccc7946-7808-4804-ac4c-fc1f1db68862}</MetaDataID>
        void FillRepositoryUsageHashtable()
        {
            // An entry means the usage data object was found earlier, because it is the first
            // thing this method stores. When the lookup fails nothing is cached, so each later
            // call retries it; Close clears the table so the configuration is read again after
            // reopening.
            if (repositoryUsageUintToObjectHash.Count > 0)
            {
                return;
            }
            // The repository object is asked first, then the connection; reading DataRepository
            // may create the repository through the factory if it does not exist yet.
            IConfiguration repnConfig = DataRepository as IConfiguration;
            if (repnConfig == null)
            {
                repnConfig = connection as IConfiguration;
                if (repnConfig == null)
                {
                    Log.LogDebug(LogEvent.repositoryClient, "Configuation cant be read for: " + RepositoryHumanReadableName);
                    return;
                }
            }
            IDataObject dataObject = repnConfig.ConfigurationData;
            if (dataObject == null)
            {
                Log.LogDebug(LogEvent.repositoryClient, "Configuration data not present for: " + RepositoryHumanReadableName);
                return;
            }
            // no deep copy.
            IDataObject repnUsageDO = DAIUtil.GetDataObjectValue(dataObject, RepositoryUsageSettingsTag);
            if (repnUsageDO == null)
            {
                Log.LogDebug(LogEvent.repositoryClient, "Repository Usage information not present in configuration for: " + RepositoryHumanReadableName);
                return;
            }
            // Stored under the settings tag itself; GetRepositoryUsageSettings later decodes
            // single values from this object and caches them under their own tags in the same
            // table.
            repositoryUsageUintToObjectHash[RepositoryUsageSettingsTag] = repnUsageDO;
        }
        /// <param name="theRepositoryDefinition"></param>
        /// <MetaDataID>{21000ee7-5b75-4bbf-bbe3-bf18cdf7af72}</MetaDataID>
        public RepositoryClient(IRepositoryDefinition theRepositoryDefinition)
        {
            // A client built from a definition starts unopened: connection stays null until Open,
            // and the definition supplies RepositoryID, RepositoryType and the display name.
            repositoryDefinition = theRepositoryDefinition;
            // Registers the client in the static created list through a weak reference, so the
            // tracking does not keep it alive; Open later moves it to the open list.
            AddCreatedRepositoryClient(this);
        }

        /// <MetaDataID>{68d503d0-57f3-4263-8eab-f0f797ee3bfe}</MetaDataID>
        public RepositoryClient(IDataRepositoryConnection theConnection)
        {
            // A client built around an existing connection is open from the start and has no
            // definition, so RepositoryID, RepositoryType and RepositoryHumanReadableName return
            // null, DataRepository stays null, and Open returns true at once.
            connection = theConnection;
            AddOpenRepositoryClient(this);
            // PreRaiseOpened is virtual and called from a constructor, so an override runs before
            // any derived constructor body has executed and cannot rely on fields that body sets.
            PreRaiseOpened();
            IDataRepositoryConnectionEvents connectionWithEvents = connection as IDataRepositoryConnectionEvents;
            if (connectionWithEvents != null)
            {
                // The handler removes itself from the connection before closing, so it fires at
                // most once per client. It reads externalCloseHandler, which this statement
                // assigns, so the field already holds the delegate by the time the connection can
                // raise the event.
                externalCloseHandler = delegate(System.Object sender, EventArgs args)
                                              {
                                                  ((IDataRepositoryConnectionEvents)sender).ClosingConnection -= externalCloseHandler;
                                                  // Passing true tells InternalClose that the
                                                  // connection is already closing, so it skips
                                                  // CloseRepositoryConnection and only drops the
                                                  // reference and the local state.
                                                  InternalClose(true);
                                              };
                connectionWithEvents.ClosingConnection += externalCloseHandler;
            }
        }

        //---- IRepositoryClient methods --------------------
        /// <MetaDataID>{5260b5a0-0f96-40eb-b6d5-f09abdfa9d35}</MetaDataID>
        public virtual bool Open()
        {
            // Convenience overload that discards the failure reason; callers that need the
            // exception use Open(out Exception).
            Exception error;
            return Open(out error);
        }

        /// <MetaDataID>{4635fa05-7fdd-45a3-b606-67774dd96ab2}</MetaDataID>
        public virtual bool Open(out Exception error)
        {
            // An existing connection counts as success without raising Opening or Opened again, so
            // repeated Open calls are harmless and a connection-built client never reconnects.
            error = null;
            if (connection != null)
            {
                return true;
            }
            RaiseOpening();

            // Returns false with error still null when no repository can be built, for example
            // when the definition has no RepositoryID or the factory throws; no Opened event
            // follows in that case.
            dataRepository = DataRepository;
            if (dataRepository == null)
            {
                return false;
            }

            string machine = RepositoryID;

            if(LogEvent.repositoryClient.isOn)
                Log.LogInfoAlways(LogEvent.repositoryClient,LogFormat.ClassName(this) + "creating data repository connection to: " + machine);
            try
            {
                // The association usage has to reach the repository before ConnectToRepository,
                // because it is set on the repository object and not on the resulting connection.
                // The value comes from the IDICOMAssociationContext setter near the end of this
                // class.
                IDICOMAssociationContext associationContext = dataRepository as IDICOMAssociationContext;
                if (associationContext != null)
                {
                    associationContext.AssociationUsage = this.associationContext;
                }
                connection = dataRepository.ConnectToRepository();
                // Moves the client from the created or closed list into the open list reported by
                // the statistics provider.
                AddOpenRepositoryClient(this);
            }
            catch (Exception repositoryError)
            {
                // A throwing ConnectToRepository is reported through error and not rethrown;
                // connection is reset so IsOpen stays false.
                error = repositoryError;
                connection = null;
            }
            // Also covers a repository that returns a null connection without throwing; in that
            // case error is null.
            if (connection == null)
            {
                if (LogEvent.repositoryClientException.IsOn)
                    Log.LogInfo(LogEvent.repositoryClientException, LogFormat.ClassName(this) + "Failed to create data repository connection to: " + machine + ".", error);
                return false;
            }
            // PreRaiseOpened gives a derived class its chance to prepare before public Opened
            // subscribers run.
            PreRaiseOpened();
            RaiseOpened();
            return true;
        }

        /// <MetaDataID>{49e61fa4-75e9-4ccd-9c02-ff939fe25ad9}</MetaDataID>
        public IRepositoryStoreCreate CreateAndStore
        {
            get
            {
                // Built once per open period with the client cache and data dictionary, and
                // cleared on close. The cast requires RepositoryCache to return the concrete
                // RepositoryCache type, and reading Dictionary first builds the repository
                // dictionary, which holds only the PIIM dictionary if the client is not open yet.
                if (createPersistent == null)
                {
                    createPersistent = new StoreCreate(this, (RepositoryCache)RepositoryCache, Dictionary);
                }
                return createPersistent;
            }
        }

        /// <MetaDataID>{f6ba35a4-80f7-4e99-96c8-9809ad4ac29e}</MetaDataID>
        protected virtual void PreRaiseOpened()
        {
        }

        /// <MetaDataID>{f37761ec-7029-4080-bce0-334956dba1da}</MetaDataID>
        public virtual bool IsOpen()
        {
            // Open state is exactly a non-null connection; Open, both constructors and
            // InternalClose keep this in step.
            return connection != null;
        }

        /// <MetaDataID>{f1e52d41-9c82-46f4-968a-0bb78a35e38c}</MetaDataID>
        void ClearEvents()
        {
            // Each forwarding subscription on the source exists only while its local listener list
            // is non-empty. A non-empty list therefore means MediaEvent or
            // OnRepositoryUpdatedEvent is still attached and has to be detached before the local
            // listeners are dropped.
            if (mediaEjectEventListenerList.Count != 0)
            {
                GetMediaEvents().Ejected -= MediaEvent;
                mediaEjectEventListenerList.Clear();
            }
            if (mediaInsertEventListenerList.Count != 0)
            {
                GetMediaEvents().Inserted -= MediaEvent;
                mediaInsertEventListenerList.Clear();
            }

            if (repositoryUpdatedListenerList.Count != 0)
            {
                GetRepositoryUpdatedEvent().RepositoryUpdated -= OnRepositoryUpdatedEvent;
                repositoryUpdatedListenerList.Clear();
            }

        }

        /// <MetaDataID>{8b92daaf-0365-4ee2-85c6-acf153cb2a67}</MetaDataID>
        public virtual void Close()
        {
            // Passing false makes InternalClose actively close the connection; the external-close
            // handler passes true instead.
            InternalClose(false);
        }
        /// <MetaDataID>{2eddab87-c7ea-4008-9fe1-304af9117967}</MetaDataID>
        private void InternalClose(bool closing)
        {
            // Order of the close: Closing handlers, the derived-class hook, the move to the closed
            // statistics list, cache disposal, event detachment and connection close, then
            // clearing the lazily built helpers and raising Closed. Calling it on a client that is
            // already closed still raises both events.
            RaiseClosing();
            PostRaiseClosing();
            AddClosedRepositoryClient(this);
            // Because the cache is disposed here, the next RepositoryCache access after close
            // builds a fresh, empty cache.
            if (cache != null)
            {
                cache.Dispose();
                cache = null;
            }
            if (connection != null)
            {
                // Event forwarding is torn down here. ClearEvents reads the event sources through
                // GetMediaEvents and GetRepositoryUpdatedEvent, and those prefer DataRepository, so
                // this runs before dataRepository is cleared further down.
                ClearEvents();
                if (!closing)
                    connection.CloseRepositoryConnection();
                connection = null;
            }
            // All of these are rebuilt lazily on next use. Since the repository is cleared too,
            // the next Open calls the factory again, and the dictionary, store-create helper and
            // query controller are built against the new connection.
            dictionary = null;
            createPersistent = null;
            dataRepository = null;
            queryController = null;
            // The bulk service is disposed only if it implements IDisposable; either way the
            // reference is dropped, so BulkDataService creates and initializes a new one on next
            // access.
            IDisposable disposableBulkService = bulkDataService as IDisposable;
            if (disposableBulkService != null)
                disposableBulkService.Dispose();
            bulkDataService = null;
            // Clearing the usage table forces FillRepositoryUsageHashtable to read the
            // configuration again after reopening.
            repositoryUsageUintToObjectHash.Clear();
            RaiseClosed();
        }

        /// <MetaDataID>{0bb627f4-2783-43e6-84d4-4d5f501f09e8}</MetaDataID>
        protected virtual void PostRaiseClosing()
        {
        }


        /// <MetaDataID>{95f5ab01-dc18-4d76-97ca-b6d48b124ef8}</MetaDataID>
        public virtual IDataRepository DataRepository
        {
            get
            {
                // Created once through the repository factory from RepositoryID and kept until
                // close. With no ID, as for connection-built clients, the repository stays null
                // and each access only repeats the cheap null check.
                if (dataRepository == null)
                {
                    try
                    {
                        string id = RepositoryID;
                        if (id != null)
                        {
                            IDataRepositoryFactory factory = Factory.DataRepositoryFactory;
                            dataRepository = factory.CreateDataRepository(id);
                            // Context objects set before the repository existed are copied onto it
                            // here, because the indexer setter only forwards to a repository that
                            // already exists. Example: after this[7] = x on an unopened client,
                            // creating the repository assigns its [7] = x.
                            IContextAccess dataRepositoryAcess = dataRepository as IContextAccess;
                            // The Count check matters because Tags returns null, not an empty
                            // array, when there are no entries, and the foreach would fail on
                            // null.
                            if (contextObjects != null && contextObjects.Count > 0 && dataRepositoryAcess != null)
                            {
                                foreach (uint tag in this.Tags)
                                {
                                    dataRepositoryAcess[tag] = this[tag];
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in the factory or in the context copy leaves the repository
                        // null, which Open reports as false with no exception.
                        dataRepository = null;
                        // Failed to create repository
                    }
                }
                return dataRepository;
            }
        }

        /// <MetaDataID>{3f1b4d00-68f6-4663-adb7-62c7a99156ea}</MetaDataID>
        public virtual IDataRepositoryConnection RepositoryConnection
        {
            get
            {
                return connection;
            }
        }

        /// <MetaDataID>{13c31532-59f4-4133-a876-782568d9f75b}</MetaDataID>
        public virtual IRepositoryDefinition RepositoryDefinition
        {
            get
            {
                return repositoryDefinition;
            }
        }

        /// <MetaDataID>{3f566bd0-7567-4f3c-bc90-cac535c5212a}</MetaDataID>
        public virtual IRepositoryCache RepositoryCache
        {
            get
            {
                // Lazily created and owned by this client; InternalClose disposes it.
                // SynchronizeParent and the statistics read the field directly so they never
                // create one.
                if (cache == null)
                {
                    cache = new RepositoryCache(this);
                }
                return cache;
            }
        }

        /// <MetaDataID>{1c574039-5627-4a15-8028-5c56ccf28781}</MetaDataID>
        public virtual void ClearCache(Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic.ISet<string> roidsToKeep, ObjectTypeLevel lowestLevelToKeep)
        {
            // Does nothing when no cache has been created yet instead of creating one only to
            // clear it; the set of ROIDs to keep and the lowest level are passed to the cache
            // unchanged.
            if (cache != null)
            {
                cache.Clear(roidsToKeep, lowestLevelToKeep);
            }
        }

        /// <MetaDataID>{00de5706-c9bf-4f09-be30-1b1ef1554fec}</MetaDataID>
        public virtual IRepositoryDictionary RepositoryDictionary
        {
            get
            {
                // Cached after the first call. It is built from the connection present at that
                // moment, so reading it before Open gives a dictionary without the connection's
                // own entries until Close clears it.
                if (dictionary == null)
                {
                    dictionary = GetDictionaryFromConnection();
                }
                return dictionary;
            }
        }

        /// <MetaDataID>{d77b5e38-7340-424b-8ee4-8f880dd10e7f}</MetaDataID>
        public virtual IPullClient PullClient
        {
            get
            {
                // Each access builds a new RepositoryCache and PullClient, separate from the
                // client's shared cache, so objects pulled through it are not seen by
                // AccessStorableObject and that cache is not disposed on Close.
                IRepositoryCache cache = new RepositoryCache(this);
                IPullClient client = new PullClient(this, cache);
                return client;
            }
        }

        /// <MetaDataID>{49d9ec80-bfb8-4067-94e2-a1f8fb899247}</MetaDataID>
        public virtual string RepositoryID
        {
            get
            {
                // A null ID is what makes DataRepository skip the factory, so clients without a
                // definition never create a repository of their own.
                if (repositoryDefinition == null)
                    return null;
                else
                    return repositoryDefinition.RepositoryID;
            }
        }

        /// <MetaDataID>{31d7b8e9-8521-4cc2-9c87-b2a974ae5bac}</MetaDataID>
        public virtual string RepositoryType
        {
            get
            {
                if (repositoryDefinition == null)
                    return null;
                else
                    return repositoryDefinition.RepositoryType;
            }
        }

        /// <MetaDataID>{4afd3a31-4fdb-4761-9a4d-95184a8f0f5d}</MetaDataID>
        public virtual string RepositoryHumanReadableName
        {
            get
            {
                if (repositoryDefinition == null)
                    return null;
                else
                    return repositoryDefinition.RepositoryHumanReadableName;
            }
        }

        /// <MetaDataID>{aba6e9b9-3d1a-46bc-aa7f-2503f1cbe18e}</MetaDataID>
        public virtual IStorableObject AccessStorableObject(IStorableObjectKey key)
        {
            // This lookup and the other key and ROID lookups in this class are answered by the
            // shared cache, which is created on first use.
            return RepositoryCache.AccessStorableObject(key);
        }

        /// <MetaDataID>{a7346826-d968-4d93-aaa3-c886c403cc03}</MetaDataID>
        public virtual IList AccessStorableObjects(IList keys)
        {
            return RepositoryCache.AccessStorableObjects(keys);
        }

        /// <MetaDataID>{d7ec23f0-d141-4058-ba97-64e9be68b8c6}</MetaDataID>
        public virtual IStorableObject AccessStorableObjectForROID(string roid)
        {
            return RepositoryCache.AccessStorableObjectForROID(roid);
        }

        /// <MetaDataID>{57bb95a7-402b-4b84-9853-4147a5737060}</MetaDataID>
        public virtual IList AccessStorableObjectsForROIDs(IList roids)
        {
            return RepositoryCache.AccessStorableObjectsForROIDs(roids);
        }


        /// <MetaDataID>{d9e458ea-9d4d-44f8-b336-c4dcf34ee0ed}</MetaDataID>
        public virtual void Synchronize(IStorableObject storableObject)
        {
            RepositoryCache.Synchronize(storableObject);
        }

        /// <MetaDataID>{e01da1b9-9ea1-4b77-8dcf-906c79f9d7b8}</MetaDataID>
        public virtual IStorableObject RootObject
        {
            get
            {
                return RepositoryCache.RootObject;
            }
        }

        /// <MetaDataID>{e6c09b78-7a6b-4e05-8d32-0cb48cc1bef0}</MetaDataID>
        public virtual IStorableObjectKey RootKey
        {
            get
            {
                return RepositoryCache.RootKey;
            }
        }

        //---- IRepositoryClientAdministration methods -------------------
        /// <MetaDataID>{0fd7c59d-9978-46ba-8e00-d78145ca231c}</MetaDataID>
        public virtual long AdminCapacity
        {
            get
            {
                // The capacity and free-space properties all require the connection to implement
                // IDataRepositoryAdmin. A closed client has a null connection, which fails the
                // type test, so they throw FailException and not a null reference error.
                if (!(connection is IDataRepositoryAdmin))
                {
                    throw new FailException("Cannot determine Admin Capacity");
                }
                return ((IDataRepositoryAdmin)connection).AdminCapacity;
            }
        }

        /// <MetaDataID>{edb56c07-afd3-4612-9910-f7ac82c5fb4f}</MetaDataID>
        public virtual long BulkCapacity
        {
            get
            {
                if (!(connection is IDataRepositoryAdmin))
                {
                    throw new FailException("Cannot determine Bulk Capacity");
                }
                return ((IDataRepositoryAdmin)connection).BulkCapacity;
            }
        }

        /// <MetaDataID>{b9bdb84a-9d28-4a88-8362-3c08bba3ceba}</MetaDataID>
        public virtual float AdminFree
        {
            get
            {
                if (!(connection is IDataRepositoryAdmin))
                {
                    throw new FailException("Cannot determine Admin Free");
                }
                return ((IDataRepositoryAdmin)connection).AdminFree;

            }
        }

        /// <MetaDataID>{079c2d1b-547a-43f5-9578-ac260becac23}</MetaDataID>
        public virtual float BulkFree
        {
            get
            {
                if (!(connection is IDataRepositoryAdmin))
                {
                    throw new FailException("Cannot determine Bulk Free");
                }
                return ((IDataRepositoryAdmin)connection).BulkFree;
            }
        }

        /// <MetaDataID>{8d04c18f-06e8-44c5-95d1-cccb75f7b91d}</MetaDataID>
        public IBulkDataService BulkDataService
        {
            get
            {
                // Created by name through the object factory and initialized with this client
                // once; the cast throws if the factory returns another type. Close disposes and
                // drops it.
                if (bulkDataService == null)
                {
                    bulkDataService = (IBulkDataService)Factory.CreateInstance("BulkDataService");
                    bulkDataService.Init(this);
                }
                return bulkDataService;
            }
        }

        //---- IDataRepositoryConnection methods ---------------------
        /// <MetaDataID>{fe64da0c-29ec-4499-8fcb-110e561ddaaa}</MetaDataID>
        public virtual IHierarchicalDataObject Root
        {
            get
            {
                // Same object as RootObject: the connection-level root is served from the client
                // cache and not read from the connection directly.
                return RepositoryCache.RootObject;
            }
        }

        /// <MetaDataID>{c2b9a5ee-d35d-4bf8-b132-22004b94b647}</MetaDataID>
        public virtual void CloseRepositoryConnection()
        {
            // Lets code holding this client as an IDataRepositoryConnection close it like a plain
            // connection; it runs the full client close, including closing the inner connection.
            Close();
        }

        //---- IDataCreate methods -------------------
        /// <MetaDataID>{920c0bc0-82ab-4cf0-8508-3aa33818b809}</MetaDataID>
        public virtual void CreateObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject obj)
        {
            // Pattern shared by the create and store methods: the connection creates the object,
            // the cache registers it, and the out value is replaced by the cached storable object.
            // AddStorableObject runs before SynchronizeParent, which guarantees the cache exists
            // when the parent is looked up there.
            if (!(connection is IDataCreate))
            {
                throw new FailException("Cannot createObject");
            }
            ((IDataCreate)connection).CreateObject(dataObject, parent, out obj);
            IStorableObject result = RepositoryCache.AddStorableObject(obj);
            // SynchronizeParent reads parent.ROID whenever the cache is a
            // SynchronizedRepositoryCache, so a null parent cannot be passed in that setup.
            SynchronizeParent(parent);
            obj = result;
        }

        /// <MetaDataID>{a89de9a5-0365-4928-842a-751be9b2ec29}</MetaDataID>
        public virtual void CreateObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList objectCltn)
        {
            if (!(connection is IDataCreate))
            {
                throw new FailException("Cannot createObjects");
            }
            ((IDataCreate)connection).CreateObjects(dataObjectCltn, parent, out objectCltn);
            // Batch form of the same steps; the caller gets the list returned by the cache, not
            // the connection's list.
            IList resultList = RepositoryCache.AddStorableObjects(objectCltn);
            SynchronizeParent(parent);
            objectCltn = resultList;
        }

        /// <MetaDataID>{a40ddd27-8a01-4c4c-8bb8-69a8258420bf}</MetaDataID>
        public virtual void CreateObjectWithBulk(IDataObject dataObject, IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IPersistentDataObject createdObject)
        {
            if (!(connection is IDataCreate))
            {
                throw new FailException("Cannot createObjectWithBulk");
            }
            ((IDataCreate)connection).CreateObjectWithBulk(dataObject, parent, bulkDataCluster, out createdObject);
            IStorableObject result = RepositoryCache.AddStorableObject(createdObject);
            SynchronizeParent(parent);
            createdObject = result;
        }

        /// <MetaDataID>{b9e270c2-e0f6-4aa2-9c57-fc249da44a3e}</MetaDataID>
        public virtual void CreateObjectsWithBulk(IList dataObjectCltn, IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IList objectCltn)
        {
            if (!(connection is IDataCreate))
            {
                throw new FailException("Cannot createObjectsWithBulk");
            }
            ((IDataCreate)connection).CreateObjectsWithBulk(dataObjectCltn, parent, bulkDataCluster, out objectCltn);
            IList resultList = RepositoryCache.AddStorableObjects(objectCltn);
            SynchronizeParent(parent);
            objectCltn = resultList;
        }

        //---- IDataObjectFactory methods ------------------
        /// <MetaDataID>{eac172b9-4a3c-46dd-88d8-59baa69f6158}</MetaDataID>
        public virtual IDataObject CreateDataObject(string type)
        {
            if (!(connection is IDataObjectFactory))
            {
                throw new FailException("Cannot createDataObject");
            }
            return ((IDataObjectFactory)connection).CreateDataObject(type);
        }

        //---- IDataAttributeFactory method -----------------
        /// <MetaDataID>{70931f94-c6fc-44fa-bbd4-a70f94ae907f}</MetaDataID>
        public virtual IDataAttribute CreateDataAttribute(uint tag, int dorlelioRepresentation, int dicomRepresentation, string objectType)
        {
            IDataAttributeFactory Factory = connection as IDataAttributeFactory;
            if (Factory == null)
            {
                throw new FailException("Cannot createDataAttribute");
            }
            return Factory.CreateDataAttribute(tag, dorlelioRepresentation, dicomRepresentation, objectType);
        }

        //---- IDataAttributeValueFactory method ------------
        /// <MetaDataID>{225cc1ea-1fe1-4156-bb37-a2cb1a6e32a4}</MetaDataID>
        public virtual IDataAttributeValue CreateDataAttributeValue(int dorlelioRepresentation, uint tag, string objectType)
        {
            IDataAttributeValueFactory Factory = connection as IDataAttributeValueFactory;
            if (Factory == null)
            {
                throw new FailException("Cannot createDataAttributeValue");
            }
            return Factory.CreateDataAttributeValue(dorlelioRepresentation, tag, objectType);
        }

        //---- IDataStore methods ----------------------
        /// <MetaDataID>{16f3ed76-5ef2-47a2-930c-8f0661dca33f}</MetaDataID>
        public virtual void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject obj)
        {
            // Same flow as CreateObject through IDataStore: the stored object is registered in the
            // cache, the cached parent is refreshed, and the cached object replaces the out value.
            if (!(connection is IDataStore))
            {
                throw new FailException("Cannot storeObject");
            }
            ((IDataStore)connection).StoreObject(dataObject, parent, out obj);
            IStorableObject result = RepositoryCache.AddStorableObject(obj);
            SynchronizeParent(parent);
            obj = result;
        }

        /// <MetaDataID>{016e028b-f3e9-4846-b5cd-f05ae32fb4b4}</MetaDataID>
        public virtual void StoreObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjectCltn)
        {
            if (!(connection is IDataStore))
            {
                throw new FailException("Cannot storeObjects");
            }
            ((IDataStore)connection).StoreObjects(dataObjectCltn, parent, out storedObjectCltn);
            IList resultList = RepositoryCache.AddStorableObjects(storedObjectCltn);
            SynchronizeParent(parent);
            storedObjectCltn = resultList;
        }

        //---- IDataDelete methods -------------
        /// <MetaDataID>{2cf6490a-23e2-44b6-be96-dbf944f16db2}</MetaDataID>
        public virtual void DeleteObject(IPersistentDataObject dataObject)
        {
            // If the connection throws, the cache and deleted marks stay untouched. Only after a
            // successful delete is the ROID marked, for clients that also implement
            // ISynchronizedRepositoryClient, and evicted from the cache.
            if (!(connection is IDataDelete))
            {
                throw new FailException("Cannot deleteObject");
            }
            ((IDataDelete)connection).DeleteObject(dataObject);
            ISynchronizedRepositoryClient synchronizedClient = this as ISynchronizedRepositoryClient;
            if (synchronizedClient != null)
            {
                synchronizedClient.MarkDeleted(dataObject.ROID);
            }
            RepositoryCache.RemoveStorableObjectForROID(dataObject.ROID, true);
        }

        /// <MetaDataID>{f1e32c5d-4977-42f2-9c1a-a72143c508ba}</MetaDataID>
        public virtual void DeleteObjects(IList dataObjectCltn, out IList deletedObjectCltn)
        {
            if (!(connection is IDataDelete))
            {
                throw new FailException("Cannot deleteObject");
            }
            // Initialized so the finally block can run even if the connection throws before
            // assigning the out list; the cleanup then works with whatever list was assigned,
            // possibly null.
            deletedObjectCltn = null;
            try
            {
                ((IDataDelete)connection).DeleteObjects(dataObjectCltn, out deletedObjectCltn);
            }
            finally
            {
                // The cleanup runs whether or not the delete succeeded, so objects the connection
                // reported as deleted are evicted even after a partial failure. Its own errors are
                // logged and swallowed, so they never replace an exception coming from
                // DeleteObjects.
                try
                {
                    ISynchronizedRepositoryClient synchronizedClient = this as ISynchronizedRepositoryClient;
                    if (synchronizedClient != null && deletedObjectCltn != null)
                    {
                        foreach (IPersistentDataObject obj in deletedObjectCltn)
                        {
                            synchronizedClient.MarkDeleted(obj.ROID);
                        }
                    }
                    // DataObjectsToRoids returns null for a null list, and that null is handed to
                    // the cache as is.
                    RepositoryCache.RemoveStorableObjectsForROIDs(DataObjectsToRoids(deletedObjectCltn), true);
                }
                catch (Exception exception)
                {
                    Log.LogInfo(LogEvent.repositoryClient, "Failure when removing deleted objects from the client", exception);
                }
            }
        }

        //---- IVerifyUsability methods -------------
        /// <MetaDataID>{90c22d39-8109-43eb-84ec-90ba84289f2d}</MetaDataID>
        public virtual bool VerifyUsability(out uint statusCode, out string statusText)
        {
            // Without the interface, including on a closed client, it reports false with status
            // code 1 and an explanatory text instead of throwing.
            if (connection is IVerifyUsability)
            {
                return ((IVerifyUsability)connection).VerifyUsability(out statusCode, out statusText);
            }
            statusCode = 1;
            statusText = "IVerifyUsability not supported";
            return false;
        }

        //---- IDataSourceConnection methods ---------
        /// <MetaDataID>{f1e45cb0-78ce-4f7d-8dc6-c1b11f3cb6b4}</MetaDataID>
        public virtual IDataObject PullObject(out int parentSequenceNumber, out int transferControl)
        {
            // Forwards straight to the connection; the pulled object is not registered in the
            // cache.
            if (!(connection is IDataSourceConnection))
            {
                throw new FailException("Cannot pullObject");
            }
            IDataObject result = ((IDataSourceConnection)connection).PullObject(out parentSequenceNumber, out transferControl);
            return result;
        }

        /// <MetaDataID>{308b9b49-9fe6-4d6c-a431-a25b054c8429}</MetaDataID>
        public virtual IList PullObjects(out int parentSequenceNumber, out int transferControl)
        {
            parentSequenceNumber = 0;
            transferControl = 0;
            return null;
        }

        /// <MetaDataID>{b49cc23c-b44a-4a24-8213-97ee0b2b7ddd}</MetaDataID>
        public virtual void CloseSourceConnection()
        {
            // Closing the source side closes the whole client, connection included.
            Close();
        }

        //---- IDataSinkConnection methods -------------
        /// <MetaDataID>{c1d0d421-06f7-47db-aacb-bbcd7f09129b}</MetaDataID>
        public virtual void PushObject(IDataObject dataObject, int parentSequenceNumber, int transferControl)
        {
        }
        /// <MetaDataID>{53b3971d-ce0f-4dd9-99da-cff6d7c34534}</MetaDataID>
        public virtual void PushObjectWithBulk(IDataObject dataObject,
                                              int parentSequenceNumber,
                                              int transferControl,
                                              IBulkDataCluster bulkDataCluster)
        {
        }

        /// <MetaDataID>{6bd4512a-e604-4ee3-9be6-f58c4122a82c}</MetaDataID>
        public virtual void PushObjects(IList dataObjects, int parentSequenceNumber, int transferControl)
        {
        }
        /// <MetaDataID>{865807ed-eae6-46e5-8f12-ff802e19071b}</MetaDataID>
        public virtual void PushObjectsWithBulk(IList dataObjects,
                                               int parentSequenceNumber,
                                               int transferControl,
                                               IBulkDataCluster bulkDataCluster)
        {
        }

        /// <MetaDataID>{91e17a95-d38f-4aff-8717-4e6733bfebe0}</MetaDataID>
        public virtual void CloseSinkConnection()
        {
        }

        //---- IDataQueryItemsFactory methods --------
        /// <MetaDataID>{f163c54f-af2e-41eb-8aa5-48d29fcab96b}</MetaDataID>
        public virtual IDataQuery CreateDataQuery()
        {
            // Returns null when neither the connection nor a query controller can supply the items
            // factory, for example on a closed client, where CreateQueryController does nothing.
            IDataQueryItemsFactory itemsFactory = GetDataQueryItemsFactory();
            IDataQuery result = null;
            if (itemsFactory != null)
            {
                result = itemsFactory.CreateDataQuery();
            }
            return result;
        }

        //---- IDataQueryItemsFactory method -----------------
        /// <MetaDataID>{c38a1df6-fda5-445a-975e-fae70a780b22}</MetaDataID>
        public virtual IDataSortAttribute CreateDataSortAttribute()
        {
            return GetDataQueryItemsFactory().CreateDataSortAttribute();
        }

        //---- IGetDataQueryExpressionFactory methods --------
        /// <MetaDataID>{987882bd-f091-4095-9269-49d3b4a764ac}</MetaDataID>
        public virtual IDataQueryExpressionFactory GetDataQueryExpressionFactory()
        {
            // Picks its source the same way as the other query entry points: the connection when
            // it implements the interface, otherwise the query controller.
            return (GetGetDataQueryExpressionFactory()).DataQueryExpressionFactory;
        }

        //---- IDataQueryEvaluate methods ---------------------
        /// <MetaDataID>{b470d097-4cbc-4c3a-a947-b963ce161381}</MetaDataID>
        public virtual IList Evaluate(IDataQuery dataQuery)
        {
            // Results are wrapped in a QueryResultList tied to this client. When the connection
            // evaluates directly, its results are not passed through AddStorableObjects here; only
            // the query-controller path uses the cache-registering wrappers below.
            return new QueryResultList((GetDataQueryEvaluate()).Evaluate(dataQuery), this);
        }

        /// <MetaDataID>{a7e674ad-83bd-414c-806f-8393678cebb2}</MetaDataID>
        public virtual IList EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            // The domain list is wrapped in a QueryWrapper before it reaches the evaluator.
            return new QueryResultList((GetDataQueryEvaluate()).EvaluateRestrictedDomain(dataQuery, new QueryWrapper(domain)), this);
        }

        //---- IAsynchronousDataQueryEvaluate methods ---------
        /// <MetaDataID>{42b00686-ab62-4d48-a952-101240b7038a}</MetaDataID>
        public virtual void StartEvaluate(IDataQuery dataQuery)
        {
            // Asynchronous evaluation has no cache step in this class; results from
            // GetTimedOutQueryResult come back as the evaluator returns them.
            GetAsynchronousDataQueryEvaluate().StartEvaluate(dataQuery);
        }

        /// <MetaDataID>{49et22f6-ab62-4d48-a952-101240r5478a}</MetaDataID>
        public virtual void StartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            GetAsynchronousDataQueryEvaluate().StartEvaluateRestrictedDomain(dataQuery, domain);
        }

        /// <MetaDataID>{32a00695-ab62-4d48-a952-101250f3587a}</MetaDataID>
        public virtual void StopEvaluate()
        {
            GetAsynchronousDataQueryEvaluate().StopEvaluate();
        }

        /// <MetaDataID>{44a56926-ab62-4d48-a952-101240byt35a}</MetaDataID>
        public virtual bool GetTimedOutQueryResult(int milliseconds, out IList resultsSincePreviousCall)
        {
            return GetAsynchronousDataQueryEvaluate().GetTimedOutQueryResult(milliseconds, out resultsSincePreviousCall);
        }

        //---- IGetDataDictionary methods ---------------------
        /// <MetaDataID>{7a1fa23e-f595-4908-99d3-9e695c375026}</MetaDataID>
        public virtual string DataDictionaryIdVersion
        {
            get
            {
                // Each of the three identifier properties builds the whole array again and picks
                // one slot: 0 is the version, 1 the issuer, 2 the modality.
                return DataDictionaryId[0];
            }
        }

        /// <MetaDataID>{57add371-2ea4-4e29-98d7-90bf7e6041af}</MetaDataID>
        public virtual string DataDictionaryIdIssuer
        {
            get
            {
                return DataDictionaryId[1];
            }
        }

        /// <MetaDataID>{11a7a8f5-3f55-4baa-8325-f542b0ef179a}</MetaDataID>
        public virtual string DataDictionaryIdModality
        {
            get
            {
                return DataDictionaryId[2];
            }
        }
        /// <MetaDataID>{a7dade83-d183-4817-88d5-77fad1d5321e}</MetaDataID>
        private string[] DataDictionaryId
        {
            get
            {
                // All three stay null when the repository dictionary has no data dictionary;
                // reading RepositoryDictionary may build and cache that dictionary first.
                string version = null;
                string issuer = null;
                string modality = null;
                IDataDictionary dataDictionary = RepositoryDictionary.DataDictionary;
                if (dataDictionary != null)
                {
                    version = dataDictionary.DataDictionaryIdVersion;
                    issuer = dataDictionary.DataDictionaryIdIssuer;
                    modality = dataDictionary.DataDictionaryIdModality;
                }
                return new[] { version, issuer, modality };
            }
        }

        /// <MetaDataID>{95015af3-b305-4b76-8ba4-29ff5bb56945}</MetaDataID>
        public IDataDictionary Dictionary
        {
            get
            {
                return RepositoryDictionary.DataDictionary;
            }
        }

        /// <MetaDataID>{673622ae-f75c-40bf-9bf1-96c847d02104}</MetaDataID>
        IRepositoryDictionary GetDictionaryFromConnection()
        {
            // Three outcomes: no connection dictionary gives the PIIM dictionary alone; a plain
            // connection dictionary is layered as secondary under the PIIM dictionary as primary;
            // a connection dictionary that already is an IMultiDataDictionary is used unchanged.
            IDataDictionary dataDictionary = null;
            if ((connection != null) && (connection is IGetDataDictionary))
            {
                dataDictionary = ((IGetDataDictionary)connection).Dictionary;
            }
            if (dataDictionary == null)
            {
                dataDictionary = DAIDictionaryUtil.PIIMDictionary;
            }
            else if (!(dataDictionary is IMultiDataDictionary))
            {
                IMultiDataDictionary multiDataDictionary = new MultiDataDictionary();
                multiDataDictionary.Init(DAIDictionaryUtil.PIIMDictionary);
                multiDataDictionary.AddSecondaryDataDictionary(dataDictionary);
                dataDictionary = multiDataDictionary;
            }
            // The chosen dictionary is wrapped together with this client, and RepositoryDictionary
            // caches the result until close.
            IRepositoryDictionary result = new RepositoryDictionary(this, dataDictionary);
            return result;
        }

        /// <MetaDataID>{4be86bfe-4739-4fb6-93f3-995aba5bf0b9}</MetaDataID>
        private static IList DataObjectsToRoids(IList dataObjects)
        {
            // Null in gives null out. Every element has to be an IPersistentDataObject or the cast
            // throws, and the output keeps input order with one ROID per object, duplicates
            // included.
            if (dataObjects == null)
                return null;
            IList result = new ArrayList();
            var count = dataObjects.Count;
            for (var i = 0; i < count; i++)
            {
                var pDataObj = (IPersistentDataObject)dataObjects[i];
                var roid = pDataObj.ROID;
                result.Add(roid);
            }
            return result;
        }

        /// <MetaDataID>{3f076c3a-363a-4f3b-9cc5-f8c40843d3eb}</MetaDataID>
        void CreateQueryController()
        {
            // Built at most once per open period and only on an open client. On a closed client it
            // returns with the controller still null, which the Get helpers below turn into a null
            // result.
            if (queryController != null)
            {
                return;
            }
            if (!IsOpen())
            {
                return;
            }
            queryController = new QueryController();
            // The controller receives the cache-aware evaluator and intermediate-result wrappers
            // plus the connection's own expression and items factories; each is null when the
            // connection lacks the matching interface.
            queryController.Init(this,
                                  RepositoryDictionary.DataDictionary,
                                  GetNativeQueryEvaluator(),
                                  GetNativeQueryExpressionFactory(),
                                  GetNativeQueryItemsFactory(),
                                  GetNativeIntermediateQueryResult());
        }

        /// <MetaDataID>{0b598724-d897-499e-837f-23cc2f62a7de}</MetaDataID>
        IDataQueryEvaluate GetNativeQueryEvaluator()
        {
            // Returns a cache-registering wrapper only when the connection itself implements
            // IDataQueryEvaluate; a closed client or a connection without it yields null.
            if (connection == null)
            {
                return null;
            }
            if (!(connection is IDataQueryEvaluate))
            {
                return null;
            }
            RepositoryQueryEvaluator repositoryQueryEvaluator = new RepositoryQueryEvaluator(connection as IDataQueryEvaluate, this);
            return repositoryQueryEvaluator;
        }

        /// <summary>
        /// Wraps the connection's evaluator so each query result list is registered in the owning
        /// client's cache and the cache's list is returned in place of the native one; it reads
        /// outer.RepositoryCache on every call, so it follows whatever cache the client currently
        /// has.
        /// </summary>
        class RepositoryQueryEvaluator : Public.Interfaces.DataAccess.Query.IDataQueryEvaluate
        {
            readonly IDataQueryEvaluate nativeEvaluator;
            readonly RepositoryClient outer;
            public RepositoryQueryEvaluator(IDataQueryEvaluate theNativeEvaluator, RepositoryClient outer)
            {
                this.outer = outer;
                nativeEvaluator = theNativeEvaluator;
            }

            public IList Evaluate(IDataQuery dataQuery)
            {
                IList resultOfQuery = nativeEvaluator.Evaluate(dataQuery);
                return outer.RepositoryCache.AddStorableObjects(resultOfQuery);
            }

            public IList EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
            {
                IList resultOfQuery = nativeEvaluator.EvaluateRestrictedDomain(dataQuery, domain);
                return outer.RepositoryCache.AddStorableObjects(resultOfQuery);
            }
        }

        /// <MetaDataID>{9c719730-5868-456b-81d2-2d5711e891b1}</MetaDataID>
        IDataQueryExpressionFactory GetNativeQueryExpressionFactory()
        {
            if (connection == null)
            {
                return null;
            }
            if (!(connection is IGetDataQueryExpressionFactory))
            {
                return null;
            }
            return ((IGetDataQueryExpressionFactory)connection).DataQueryExpressionFactory;
        }

        /// <MetaDataID>{e786586c-6c16-472d-9813-ba3d451855b1}</MetaDataID>
        IDataQueryItemsFactory GetNativeQueryItemsFactory()
        {
            // A null connection or one without the interface gives null, which
            // CreateQueryController passes on to the controller.
            return connection as IDataQueryItemsFactory;
        }

        /// <MetaDataID>{76d41cc5-c012-4a72-a23f-38fcc163a214}</MetaDataID>
        IIntermediateQueryResult GetNativeIntermediateQueryResult()
        {
            if (connection == null)
            {
                return null;
            }
            if (!(connection is IIntermediateQueryResult))
            {
                return null;
            }

            IIntermediateQueryResult nativeIntermediateQueryResult = (IIntermediateQueryResult)connection;
            RepositoryIntermediateQueryResult result = new RepositoryIntermediateQueryResult(nativeIntermediateQueryResult, this);
            return result;
        }

        /// <summary>
        /// Cache-registering wrapper over the connection's intermediate query result: evaluated
        /// lists and each NextIntermediateQueryResult object are added to the client cache, and the
        /// cached objects are returned.
        /// </summary>
        class RepositoryIntermediateQueryResult : IIntermediateQueryResult
        {
            readonly IIntermediateQueryResult nativeIntermediateQueryResult;
            readonly IDataQueryEvaluate nativeEvaluator;
            readonly RepositoryClient outer;
            public RepositoryIntermediateQueryResult(IIntermediateQueryResult theNativeIntermediateQueryResult, RepositoryClient outer)
            {
                nativeIntermediateQueryResult = theNativeIntermediateQueryResult;
                // The same connection object is cast to IDataQueryEvaluate, so it has to implement
                // both interfaces or the constructor throws InvalidCastException.
                nativeEvaluator = (IDataQueryEvaluate)nativeIntermediateQueryResult;
                this.outer = outer;
            }

            public IList Evaluate(IDataQuery dataQuery)
            {
                IList resultOfQuery = nativeEvaluator.Evaluate(dataQuery);
                IList result = outer.RepositoryCache.AddStorableObjects(resultOfQuery);
                return result;
            }

            public IList EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
            {
                IList resultOfQuery = nativeEvaluator.EvaluateRestrictedDomain(dataQuery, domain);
                IList result = outer.RepositoryCache.AddStorableObjects(resultOfQuery);
                return result;
            }

            public void SetIntermediateQueryResultMode()
            {
                // Switching to intermediate-result mode is forwarded unchanged; only the returned
                // objects pass through the cache.
                nativeIntermediateQueryResult.SetIntermediateQueryResultMode();
            }

            public IHierarchicalDataObject NextIntermediateQueryResult
            {
                get
                {
                    IHierarchicalDataObject nativeNextIntermediateQueryResult = nativeIntermediateQueryResult.NextIntermediateQueryResult;
                    IStorableObject result = outer.RepositoryCache.AddStorableObject(nativeNextIntermediateQueryResult);
                    return result;
                }
            }
        }

        /// <MetaDataID>{eaaca2d3-1579-48cf-8de4-dd6f1e88d959}</MetaDataID>
        IGetDataQueryExpressionFactory GetGetDataQueryExpressionFactory()
        {
            // Resolution order shared by the four Get helpers: the connection itself if it
            // implements the interface, otherwise the query controller, built on first need and
            // cast to the interface; on a closed client the result is null.
            if (connection is IGetDataQueryExpressionFactory)
            {
                return connection as IGetDataQueryExpressionFactory;
            }
            if (queryController == null)
            {
                CreateQueryController();
            }
            IGetDataQueryExpressionFactory result = null;
            if (queryController != null)
            {
                result = queryController as IGetDataQueryExpressionFactory;
            }

            return result;
        }

        /// <MetaDataID>{bfd04153-8bd9-42ac-a7c9-54d6bc7ad09b}</MetaDataID>
        IDataQueryItemsFactory GetDataQueryItemsFactory()
        {
            if (connection is IDataQueryItemsFactory)
            {
                return connection as IDataQueryItemsFactory;
            }
            if (queryController == null)
            {
                CreateQueryController();
            }
            IDataQueryItemsFactory result = null;
            if (queryController != null)
            {
                result = queryController as IDataQueryItemsFactory;
            }
            return result;
        }

        /// <MetaDataID>{e201b49c-37bf-4a2f-9ae0-36f0ad1de174}</MetaDataID>
        IDataQueryEvaluate GetDataQueryEvaluate()
        {
            if (connection is IDataQueryEvaluate)
            {
                return connection as IDataQueryEvaluate;
            }
            if (queryController == null)
            {
                CreateQueryController();
            }
            IDataQueryEvaluate result = null;
            if (queryController != null)
            {
                result = queryController as IDataQueryEvaluate;
            }
            return result;
        }

        /// <MetaDataID>{658c506d-ed8f-4891-885d-c1c4ac88e5bb}</MetaDataID>
        IAsynchronousDataQueryEvaluate GetAsynchronousDataQueryEvaluate()
        {
            // This helper casts the controller directly, so a controller without the asynchronous
            // interface throws InvalidCastException instead of yielding null as the other helpers
            // would.
            if (connection is IAsynchronousDataQueryEvaluate)
            {
                return (IAsynchronousDataQueryEvaluate)connection;
            }
            if (queryController == null)
            {
                CreateQueryController();
            }
            IAsynchronousDataQueryEvaluate result = null;
            if (queryController != null)
            {
                result = (IAsynchronousDataQueryEvaluate)queryController;
            }
            return result;
        }

        //---- IDataAccess methods ----------------------------
        /// <MetaDataID>{7b232782-050c-4535-a5d0-4e2b3bd5988c}</MetaDataID>
        public virtual IPersistentDataObject AccessObject(string roid)
        {
            // IDataAccess reads are served from the shared cache, created on first use, and return
            // the cached storable objects.
            IStorableObject result = RepositoryCache.AccessStorableObjectForROID(roid);
            return result;
        }

        /// <MetaDataID>{9731238e-a752-41a8-9412-90bed883c557}</MetaDataID>
        public virtual IList AccessObjects(IList roidCltn)
        {
            return RepositoryCache.AccessStorableObjectsForROIDs(roidCltn);
        }

        /// <MetaDataID>{4bdcf75f-2182-4e84-b6e6-1ceb1738d526}</MetaDataID>
        public virtual IDataQueryExpressionFactory DataQueryExpressionFactory
        {
            get
            {
                IDataQueryExpressionFactory result = GetDataQueryExpressionFactory();
                return result;
            }
        }

        //---- IMediaEvents methods ------------------------
        /// <MetaDataID>{7c1372c0-f409-449d-ad10-e9590df34a57}</MetaDataID>
        IMediaEvents mEvent;
        /// <MetaDataID>{0a381235-c668-4e9a-be55-162c31a1dc9d}</MetaDataID>
        IMediaEvents GetMediaEvents()
        {
            // The source is chosen once and kept for the life of the client: the repository when
            // one exists (reading DataRepository may create it), otherwise the connection. If the
            // repository exists but lacks IMediaEvents the result is null and the connection is
            // not consulted.
            if (mEvent == null)
            {
                IDataRepository repositoryDataSource = DataRepository;
                if(repositoryDataSource != null)
                    mEvent = repositoryDataSource as IMediaEvents;
                else
                    mEvent = connection as IMediaEvents;

            }
            return mEvent;
        }

        /// <MetaDataID>{f4af9607-740f-4f71-87ca-b05d93267139}</MetaDataID>
        readonly List<MediaEventHandler> mediaEjectEventListenerList = new List<MediaEventHandler>(5);

        /// <exclude>Excluded</exclude>
        public event MediaEventHandler Ejected
        {
            add
            {
                // Only the first local listener subscribes MediaEvent to the source, so one source
                // subscription fans out to all local listeners. When no event source exists the
                // listener is not stored and is never called.
                lock(mediaEjectEventListenerList)
                {
                    IMediaEvents repositoryMediaEvents = GetMediaEvents();
                    if (repositoryMediaEvents != null)
                    {
                        if (mediaEjectEventListenerList.Count == 0)
                        {
                            repositoryMediaEvents.Ejected += MediaEvent;
                        }
                        mediaEjectEventListenerList.Add(value);
                    }
                }
            }
            remove
            {
                lock (mediaEjectEventListenerList)
                {
                    IMediaEvents repositoryMediaEvents = GetMediaEvents();
                    if (repositoryMediaEvents != null)
                    {
                        // The source subscription is dropped as soon as the last local listener is
                        // removed; Inserted below follows the same scheme with its own list.
                        mediaEjectEventListenerList.Remove(value);
                        if (mediaEjectEventListenerList.Count == 0)
                        {
                            repositoryMediaEvents.Ejected -= MediaEvent;
                        }
                    }
                }
            }
        }

        /// <MetaDataID>{2a12295d-1190-453a-9167-e8c33d6ed21c}</MetaDataID>
        readonly List<MediaEventHandler> mediaInsertEventListenerList = new List<MediaEventHandler>(5);

        /// <exclude>Excluded</exclude>
        public event MediaEventHandler Inserted
        {
            add
            {
                lock (mediaInsertEventListenerList)
                {
                    IMediaEvents repositoryMediaEvents = GetMediaEvents();
                    if (repositoryMediaEvents != null)
                    {
                        if (mediaInsertEventListenerList.Count == 0)
                        {
                            repositoryMediaEvents.Inserted += MediaEvent;
                        }
                        mediaInsertEventListenerList.Add(value);
                    }
                }
            }
            remove
            {
                lock (mediaInsertEventListenerList)
                {
                    IMediaEvents repositoryMediaEvents = GetMediaEvents();
                    if (repositoryMediaEvents != null)
                    {
                        mediaInsertEventListenerList.Remove(value);
                        if (mediaInsertEventListenerList.Count == 0)
                        {
                            repositoryMediaEvents.Inserted -= MediaEvent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event type code that selects the insert listener list; every other code is dispatched to
        /// the eject listeners.
        /// </summary>
        private const int MediaInsertedEventType = 1;

        /// <MetaDataID>{9e127427-f61b-48c9-a3e2-74ee037c239c}</MetaDataID>
        public void MediaEvent(object sender, int eventType)
        {
            List<MediaEventHandler> mediaListenerList;
            // Example: eventType 1 goes to the Inserted listeners, while 0 or 2 go to the Ejected
            // listeners. Listeners receive this client as sender, not the object that raised the
            // event.
            if (eventType == MediaInsertedEventType)
                mediaListenerList = mediaInsertEventListenerList;
            else
                mediaListenerList = mediaEjectEventListenerList;


            // The list lock is held while handlers run, so add and remove on the same event from
            // other threads wait until dispatch has finished.
            lock (mediaListenerList)
            {
                List<MediaEventHandler> failureMediaEventListernerList = null;
                int listernersCount = mediaListenerList.Count;
                for (int iListener = 0; iListener < listernersCount; iListener++)
                {
                    MediaEventHandler mediaEventHandler = mediaListenerList[iListener];
                    // A throwing listener does not stop the others; the exception is reported and
                    // the listener collected for removal.
                    try
                    {
                        mediaEventHandler(this, eventType);
                    }
                    catch (Exception e)
                    {
                        UnHandledExceptionUtil.ShowExceptionInTestMode("Unhandled Exception on RepositoryClient Insert/Eject event of " + sender, e);

                        if (failureMediaEventListernerList == null)
                            failureMediaEventListernerList = new List<MediaEventHandler>(5);
                        failureMediaEventListernerList.Add(mediaEventHandler);
                    }
                }

                // Failed listeners are removed after the loop so the indices used above stay
                // valid; if that empties the list, the source subscription is detached just as the
                // remove accessor does it.
                if (failureMediaEventListernerList != null)
                {
                    listernersCount = failureMediaEventListernerList.Count;
                    for (var iListener = 0; iListener < listernersCount; iListener++)
                        mediaListenerList.Remove(failureMediaEventListernerList[iListener]);
                    if (mediaListenerList.Count == 0)
                    {
                        IMediaEvents et = GetMediaEvents();
                        if (et != null)
                        {
                            if (eventType == MediaInsertedEventType)
                                et.Inserted -= MediaEvent;
                            else
                                et.Ejected -= MediaEvent;

                        }
                    }
                }
            }

        }


        //---- IMediaNotify methods ------------------------
        /// <MetaDataID>{f8106bc0-6002-4be0-8e3d-7c533c475a21}</MetaDataID>
        public virtual bool FullAccessCheap
        {
            get
            {
                // A repository implementing ICheapAccess decides. Otherwise the repository type
                // name decides: DICOMNetworkRepository and ClientWebDBRepository give false, and
                // any other type, including null for a connection-built client, gives true.
                IDataRepository dataRepository = DataRepository;
                bool result = true;
                ICheapAccess repositoryCheapAccess = dataRepository as ICheapAccess;
                if (repositoryCheapAccess == null)
                {
                    switch (RepositoryType)
                    {
                        case "DICOMNetworkRepository":
                        case "ClientWebDBRepository":
                            result = false;
                            break;
                        default:
                            result = true;
                            break;
                    }
                }
                else
                {
                    result = repositoryCheapAccess.FullAccessCheap;
                }
                return result;
            }
        }

        /// <MetaDataID>{3ac7fc81-f469-40d1-9745-9da23fbbb62c}</MetaDataID>
        public virtual bool FullAccessAllowed
        {
            get
            {
                // Same decision rule as FullAccessCheap but reading FullAccessAllowed. Example: a
                // ClientWebDBRepository whose repository object lacks ICheapAccess gets false from
                // both properties.
                IDataRepository dataRepository = DataRepository;
                bool result = true;
                ICheapAccess repositoryCheapAccess = dataRepository as ICheapAccess;
                if (repositoryCheapAccess == null)
                {
                    switch (RepositoryType)
                    {
                        case "DICOMNetworkRepository":
                        case "ClientWebDBRepository":
                            result = false;
                            break;
                        default:
                            result = true;
                            break;
                    }
                }
                else
                {
                    result = repositoryCheapAccess.FullAccessAllowed;
                }

                return result;
            }
        }

        //---- IRepositoryClientAdministration methods -------------
        /// <MetaDataID>{47ca59c3-9db7-4e01-962c-65fb3edb3995}</MetaDataID>
        object IRepositoryClientAdministration.GetRepositoryUsageSettings(uint tag)
        {
            // Returns null when no usage data object could be found. Once it is found, each
            // requested tag is decoded once and cached, so later calls return the same boxed value
            // or array.
            FillRepositoryUsageHashtable();
            if (repositoryUsageUintToObjectHash.Count == 0)
            {
                Log.LogDebug(LogEvent.repositoryClient, "No Repository Usage information found for: " + RepositoryHumanReadableName);
                return null;
            }
            object value;
            // A cached hit returns directly; this includes the settings tag itself, which maps to
            // the whole usage data object.
            if (repositoryUsageUintToObjectHash.TryGetValue(tag, out value))
            {
                return value;
            }
            IDataObject repnUsageDO = (IDataObject)repositoryUsageUintToObjectHash[RepositoryUsageSettingsTag];

            int PMSVR;
            // The stored value representation of the tag decides which typed reader is used below.
            AttributeInfoUtil.GetStoredDorlelioVR(repnUsageDO, tag, out PMSVR);

            IDataObjectReadAccess ROAccess = (IDataObjectReadAccess)repnUsageDO;
            // Singular representations return element 0 of the reader's result, plural ones the
            // whole result. Example: a signedInt32 value stored as {5} comes back as the int 5,
            // while signedInt32s gives the full array. The singular cases need at least one stored
            // element.
            switch (PMSVR)
            {
                case VR.asciiChars:
                    value = ROAccess.GetString(tag);
                    break;
                case VR.asciiChar:
                    value = ROAccess.GetString(tag)[0];
                    break;
                case VR.dataObjs:
                    value = ROAccess.GetDataObject(tag);
                    break;
                case VR.dataObj:
                    value = ROAccess.GetDataObject(tag)[0];
                    break;
                case VR.dblFlts64:
                    value = ROAccess.GetDouble(tag);
                    break;
                case VR.dblFlt64:
                    value = ROAccess.GetDouble(tag)[0];
                    break;
                case VR.int16s:
                    value = ROAccess.GetInt16(tag);
                    break;
                case VR.int16:
                    value = ROAccess.GetInt16(tag)[0];
                    break;

                case VR.nativeBulkData:
                    value = ROAccess.GetBulkData(tag)[0];
                    break;
                case VR.null_VR:
                    value = ROAccess.GetByte(tag);
                    break;
                case VR.objectRef:
                    value = ROAccess.GetDataROID(tag)[0];
                    break;
                case VR.objectRefs:
                    value = ROAccess.GetDataROID(tag);
                    break;

                case VR.signedInt32:
                    value = ROAccess.GetInt32(tag)[0];
                    break;
                case VR.signedInt32s:
                    value = ROAccess.GetInt32(tag);
                    break;
                case VR.signedInt64:
                    value = ROAccess.GetInt64(tag)[0];
                    break;
                case VR.signedInt64s:
                    value = ROAccess.GetInt64(tag);
                    break;
                case VR.singleFlt32:
                    value = ROAccess.GetSingle(tag)[0];
                    break;
                case VR.singleFlts32:
                    value = ROAccess.GetSingle(tag);
                    break;
                case VR.unsignedInt16:
                    value = ROAccess.GetUInt16(tag)[0];
                    break;
                case VR.unsignedInt16s:
                    value = ROAccess.GetUInt16(tag);
                    break;
                case VR.unsignedInt32:
                    value = ROAccess.GetUInt32(tag)[0];
                    break;
                case VR.unsignedInt32s:
                    value = ROAccess.GetUInt32(tag);
                    break;
                default:
                    // Unhandled representations are logged and return null without caching, so the
                    // same tag is examined again on the next call.
                    Log.LogDebug(LogEvent.repositoryClient, "Invalid object type for tag: " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag));
                    return null;
            }
            // Because values are cached by tag, a later change to the configuration data is not
            // seen until Close clears the table.
            repositoryUsageUintToObjectHash[tag] = value;
            return value;
        }

        //----------------------------------------------------

        /// <summary>
        /// Gets the Repository updated event of a Repository.
        /// </summary>
        /// <MetaDataID>{17c1c864-d8b9-48a2-9a48-a8b216dd2862}</MetaDataID>
        IRepositoryUpdatedEvent repUpdatedEvent;

        /// <summary>
        /// Gets the repository updated event.
        /// </summary>
        /// <returns></returns>
        /// <MetaDataID>{494d9937-3734-45ce-8c82-2c1e98da7bfb}</MetaDataID>
        IRepositoryUpdatedEvent GetRepositoryUpdatedEvent()
        {
            // Same one-time source choice as GetMediaEvents: the repository when it exists,
            // otherwise the connection, kept for the client's lifetime.
            if (repUpdatedEvent == null)
            {
                IDataRepository repositoryDataSource = DataRepository;
                if (repositoryDataSource != null)
                    repUpdatedEvent = repositoryDataSource as IRepositoryUpdatedEvent;
                else
                    repUpdatedEvent = connection as IRepositoryUpdatedEvent;
            }
            return repUpdatedEvent;
        }

        /// <MetaDataID>{a2bdc77c-2daf-4814-921f-34e9ac4721ab}</MetaDataID>
        readonly List<RepositoryUpdatedEventHandler> repositoryUpdatedListenerList = new List<RepositoryUpdatedEventHandler>(5);

        /// <MetaDataID>{82179f8f-c76e-4a37-add0-b45fdc24fca7}</MetaDataID>
        public event RepositoryUpdatedEventHandler RepositoryUpdated
        {
            add
            {
                // Same fan-out scheme as the media events: OnRepositoryUpdatedEvent stays
                // subscribed on the source only while local listeners exist, and a listener added
                // when there is no source is dropped without notice.
                lock (repositoryUpdatedListenerList)
                {
                    IRepositoryUpdatedEvent et = GetRepositoryUpdatedEvent();
                    if (et != null)
                    {
                        if (repositoryUpdatedListenerList.Count == 0)
                            et.RepositoryUpdated += OnRepositoryUpdatedEvent;
                        repositoryUpdatedListenerList.Add(value);
                    }
                }
            }
            remove
            {
                lock (repositoryUpdatedListenerList)
                {
                    IRepositoryUpdatedEvent et = GetRepositoryUpdatedEvent();
                    if (et != null)
                    {
                        repositoryUpdatedListenerList.Remove(value);
                        if (repositoryUpdatedListenerList.Count == 0)
                            et.RepositoryUpdated -= OnRepositoryUpdatedEvent;
                    }
                }
            }
        }

        /// <MetaDataID>{a0ecd4a951ddd488}</MetaDataID>
        public void OnRepositoryUpdatedEvent(object sender)
        {
            // Dispatches under the list lock with this client as sender. Failing listeners are
            // collected without reporting, removed after the loop, and the source subscription is
            // detached if none remain.
            lock (repositoryUpdatedListenerList)
            {
                List<RepositoryUpdatedEventHandler> failureEventListernerList = null;
                int listernersCount = repositoryUpdatedListenerList.Count;
                for (int iListener = 0; iListener < listernersCount; iListener++)
                {
                    RepositoryUpdatedEventHandler repositoryUpdatedHandler = repositoryUpdatedListenerList[iListener];
                    try
                    {
                        repositoryUpdatedHandler(this);
                    }
                    catch (Exception)
                    {
                        if (failureEventListernerList == null)
                            failureEventListernerList = new List<RepositoryUpdatedEventHandler>(5);
                        failureEventListernerList.Add(repositoryUpdatedHandler);
                    }
                }
                if (failureEventListernerList != null)
                {
                    listernersCount = failureEventListernerList.Count;
                    for (var iListener = 0; iListener < listernersCount; iListener++)
                        repositoryUpdatedListenerList.Remove(failureEventListernerList[iListener]);
                    if (repositoryUpdatedListenerList.Count == 0)
                    {
                        IRepositoryUpdatedEvent et = GetRepositoryUpdatedEvent();
                        if (et != null)
                        {
                            et.RepositoryUpdated -= OnRepositoryUpdatedEvent;
                        }
                    }
                }
            }

        }

        /// <MetaDataID>{065ac538-39f6-46a8-9adb-ead629175c61}</MetaDataID>
        private class CockpitInfoProvider : ICockpitInfoProvider
        {
            /// <summary>
            /// Stateless statistics provider published once by the static constructor; all content
            /// comes from the static CockpitInfo, and Reset has nothing to do because CanReset is
            /// false.
            /// </summary>
            public CockpitInfoProvider()
            {
            }
            /// <MetaDataID>{7e1e979c-7bb2-466c-ae0f-4c73f1871698}</MetaDataID>
            public string LongName
            {
                get
                {
                    return "Repository Client Statistics";
                }
            }

            /// <MetaDataID>{316314bd-5791-4cd7-9665-dbaa1019cfd2}</MetaDataID>
            public string ShortName
            {
                get
                {
                    return "RepositoryClient";
                }
            }

            /// <MetaDataID>{af96ea91-52ca-4bad-8d8d-6c94c5394696}</MetaDataID>
            public bool HasDetails
            {
                get
                {
                    return true;
                }
            }

            /// <MetaDataID>{5820be45-b9ff-4e4c-b01f-e595c36fd831}</MetaDataID>
            public bool CanReset
            {
                get
                {
                    return false;
                }
            }

            /// <MetaDataID>{e5532793-e620-402e-bc39-ffc702344cb1}</MetaDataID>
            public string Info(bool details)
            {
                return RepositoryClient.CockpitInfo(details);
            }

            /// <MetaDataID>{2f0a3c6a-9f29-47c5-83ac-d78ca8302635}</MetaDataID>
            public void Reset()
            {
            }
        }
        /// <MetaDataID>{efc215d9-30b2-4ee5-9ee0-6565c76fb3e2}</MetaDataID>
        static RepositoryClient()
        {
            // The three tracking lists exist before any instance can register, and the provider is
            // published once per application domain when the class is first used.
            createdRepositoryClients = new List<WeakReference>();
            openRepositoryClients = new List<WeakReference>();
            closedRepositoryClients = new List<WeakReference>();
            PublishedCockpitInfoProviders.Publish(new CockpitInfoProvider());
        }

        /// <MetaDataID>{d3f41dfd-0350-4440-9ad7-04760cfe2add}</MetaDataID>
        static void AddInfo(string header, bool details, List<WeakReference> clients, StringBuilder info)
        {
            // Copies the list under the shared lock, then formats outside it so formatting does
            // not block registration. Only clients still alive are counted, and the header is
            // inserted at the remembered start once the count is known. Example: three references
            // with one collected give Open repository client instances:  2, followed by two ID
            // lines.
            int count = 0;
            int start = info.Length;
            WeakReference[] clone;
            lock (typeof(CockpitInfoProvider))
            {
                clone = new WeakReference[clients.Count];
                clients.CopyTo(clone);
            }
            foreach (WeakReference weakReference in clone)
            {
                RepositoryClient repositoryClient = (RepositoryClient)weakReference.Target;
                if (repositoryClient == null)
                    continue;
                count++;
                string id = (!string.IsNullOrEmpty(repositoryClient.RepositoryID)) ? repositoryClient.RepositoryID : "<<no id available>>";
                info.Append("    Repository ID: "); info.Append(id); info.Append("\n");
                // Cache details are printed only for open clients; reading the cache field
                // directly means no cache is created just for statistics.
                if (details && repositoryClient.connection != null)
                {
                    if (repositoryClient.cache == null)
                    {
                        info.Append("        No cache\n");
                    }
                    else
                    {
                        AddCacheInfo(info, repositoryClient.cache);
                    }
                }
            }
            info.Insert(start, header + " repository client instances:  " + count + "\n");
            info.Append("\n");
        }
        /// <MetaDataID>{59cd320e-0fd8-4651-8fb1-c18c24438f27}</MetaDataID>
        static string CockpitInfo(bool details)
        {
            // Sections appear in the order open, closed, created, each with its own header and a
            // blank line after it.
            StringBuilder info = new StringBuilder(256);
            AddInfo("Open", details, openRepositoryClients, info);
            AddInfo("Closed", details, closedRepositoryClients, info);
            AddInfo("Created", details, createdRepositoryClients, info);
            return info.ToString();
        }

        /// <MetaDataID>{2df7808a-d198-47ff-893f-5c2220dcb9e9}</MetaDataID>
        static void AddCacheInfo(StringBuilder info, RepositoryCache cache)
        {
            // A null map is taken to mean the cache is being changed, and a placeholder line is
            // written in place of the table.
            IDictionary<string, int> occurrencesPerObjectType = cache.OccurrencesPerObjectType;
            if (occurrencesPerObjectType == null)
            {
                info.Append("        Cache being modified. Wait a sec...\n");
                return;
            }
            info.Append("        Cached objects\n");
            info.Append("            ObjectType    | Number\n");
            info.Append("        ------------------+-------\n");
            // Copied into a list so the entries can be sorted by type hierarchy level before
            // printing.
            List<KeyValuePair<string, int>> occurrences = new List<KeyValuePair<string, int>>(occurrencesPerObjectType);
            occurrences.Sort(ObjectTypeComparison);
            foreach (KeyValuePair<string, int> keyValue in occurrences)
            {
                // Pads the type name with 16 spaces and cuts it to 17 characters, so shorter names
                // are left-aligned in a 17-wide column and longer ones are truncated.
                string objectType = keyValue.Key + "                ";
                objectType = objectType.Substring(0, 17);
                string occurrencesText = keyValue.Value.ToString();
                // Right-aligns the count in six characters: for 42 the eight-character string of
                // six spaces and 42, minus its first two characters, leaves four spaces and 42.
                occurrencesText = ("      " + occurrencesText).Substring(occurrencesText.Length);
                info.Append("        ");
                info.Append(objectType);
                info.Append(" |");
                info.Append(occurrencesText);
                info.Append("\n");
            }
            info.Append("\n");
        }

        /// <MetaDataID>{a3fe085d-0900-4f06-9ce4-8d69f4b54538}</MetaDataID>
        static int ObjectTypeComparison(KeyValuePair<string, int> left, KeyValuePair<string, int> right)
        {
            // Ordering is delegated to IsKindOfCache.CompareOnHierarchyLevel on the object type
            // names.
            return IsKindOfCache.CompareOnHierarchyLevel(left.Key, right.Key);
        }

        /// <MetaDataID>{f99f224d-9eed-49ce-acb9-5f764bfffae3}</MetaDataID>
        static void Remove(List<WeakReference> clients, RepositoryClient client)
        {
            // Removes every entry that points to this client, duplicates included; an
            // InvalidOperationException while reading Target also removes the entry.
            clients.RemoveAll(weakRef =>
            {
                try
                {
                    return weakRef.Target == client;
                }
                catch (InvalidOperationException)
                {
                    return true;
                }
            } );
        }

        /// <MetaDataID>{6d28cfbd-7438-484f-969d-5138a2f6015d}</MetaDataID>
        static void AddOpenRepositoryClient(RepositoryClient client)
        {
            // All list changes take the same lock on the provider type that AddInfo uses for
            // copying. The client is added to the open list and dropped from the closed and
            // created lists, then dead references are pruned.
            lock (typeof(CockpitInfoProvider))
            {
                openRepositoryClients.Add(new WeakReference(client));
                Remove(closedRepositoryClients, client);
                Remove(createdRepositoryClients, client);
                CleanRepositoryClients();
            }
        }

        /// <MetaDataID>{66ed4437-1b05-41e0-a2a0-919870adf6b3}</MetaDataID>
        static void AddClosedRepositoryClient(RepositoryClient client)
        {
            // Moves the client from the open list to the closed list; the created list is not
            // touched here.
            lock (typeof(CockpitInfoProvider))
            {
                Remove(openRepositoryClients, client);
                closedRepositoryClients.Add(new WeakReference(client));
                CleanRepositoryClients();
            }
        }

        /// <MetaDataID>{e99300a0-c5b1-4c54-8b27-9d57ed1905c1}</MetaDataID>
        static void AddCreatedRepositoryClient(RepositoryClient client)
        {
            lock (typeof(CockpitInfoProvider))
            {
                createdRepositoryClients.Add(new WeakReference(client));
                CleanRepositoryClients();
            }
        }

        /// <MetaDataID>{6dff02e6-e5a6-4de3-9774-fddc726cad91}</MetaDataID>
        static void CleanRepositoryClients(List<WeakReference> clients)
        {
            // Re-enters the lock its callers already hold, which a monitor allows on the same
            // thread. Dead entries are collected first and removed afterwards, because a List
            // cannot be changed while it is enumerated.
            lock (typeof(CockpitInfoProvider))
            {
                IList<WeakReference> toBeRemoved = new List<WeakReference>();
                foreach (WeakReference item in clients)
                {
                    if (item.Target == null)
                        toBeRemoved.Add(item);
                }
                foreach (WeakReference item in toBeRemoved)
                    clients.Remove(item);
            }
        }

        /// <exclude>Excluded</exclude>
        static void CleanRepositoryClients()
        {
            // Prunes all three lists on every registration, so entries for collected clients do
            // not accumulate.
            CleanRepositoryClients(createdRepositoryClients);
            CleanRepositoryClients(openRepositoryClients);
            CleanRepositoryClients(closedRepositoryClients);
        }
        /// <MetaDataID>{347e923b-5e36-4b8f-8ad9-56613b8e5e00}</MetaDataID>
        string associationContext = AssociationContextConstants.Default;
        /// <MetaDataID>{3269c3e3-b867-42f0-bfdb-85f1f59b6bea}</MetaDataID>
        string IDICOMAssociationContext.AssociationUsage
        {
            set
            {
                // Only stored here; Open hands it to the repository before connecting, so setting
                // it after Open does not reach the existing connection.
                associationContext = value;
            }
        }

        /// <MetaDataID>{c64dc4ce-c099-4eca-88be-ea67a2ee39ce}</MetaDataID>
        void SynchronizeParent(IPersistentDataObject parent)
        {
            // Acts only on a SynchronizedRepositoryCache that already exists: clearing ChildKeys
            // on the cached parent means the child list known before this create or store is not
            // kept. A parent that is not in the cache is left alone.
            if (cache != null && cache is SynchronizedRepositoryCache)
            {
                IStorableObject parentStorableObject = cache.GetCachedStorableObject(parent.ROID);
                if (parentStorableObject != null)
                {
                    parentStorableObject.ChildKeys = null;
                }
            }
        }
        #region IContextAccess Members

        /// <exclude>Excluded</exclude>
        public virtual object this[uint tag]
        {
            get
            {
                // Returns null for any tag while nothing has ever been set; otherwise the table
                // decides what a missing tag gives.
                if (contextObjects == null)
                    return null;
                return contextObjects[tag];

            }
            set
            {
                // The table is created on first write and each value is written through to the
                // repository and connection that exist now; a repository created later receives
                // all entries from the DataRepository getter. The field, not the DataRepository
                // property, is read so a write never triggers repository creation.
                if (contextObjects == null)
                    contextObjects = new UIntKeyArrayHashtable(8);
                contextObjects[tag] = value;
                IContextAccess repositoryAcess = dataRepository as IContextAccess;
                if (repositoryAcess != null)
                {
                    repositoryAcess[tag] = value;
                }
                repositoryAcess = connection as IContextAccess;
                if (repositoryAcess != null)
                {
                    repositoryAcess[tag] = value;
                }
            }
        }

        /// <exclude>Excluded</exclude>
        object IContextAccess.this[uint tag]
        {
            get
            {
                // The explicit interface member forwards to the virtual indexer so overrides in
                // derived clients also apply to calls made through IContextAccess.
                return this[tag];
            }
            set
            {
                this[tag] = value;
            }
        }

        /// <MetaDataID>{2fc88fef-45cb-4033-a412-df446cf8b169}</MetaDataID>
        public virtual void Remove(uint tag)
        {
            // Removal, like Clear below, is mirrored to the same two targets as the setter, each
            // only when it exists and implements IContextAccess.
            if (contextObjects != null)
                contextObjects.Remove(tag);
            IContextAccess repositoryAcess = dataRepository as IContextAccess;
            if (repositoryAcess != null)
            {
                repositoryAcess.Remove(tag);
            }
            repositoryAcess = connection as IContextAccess;
            if (repositoryAcess != null)
            {
                repositoryAcess.Remove(tag);
            }
        }


        /// <MetaDataID>{1769bf94-eabe-4cbd-b90a-737799525a9c}</MetaDataID>
        public virtual void Clear()
        {
            if (contextObjects != null)
                contextObjects.Clear();
            IContextAccess repositoryAcess = dataRepository as IContextAccess;
            if (repositoryAcess != null)
            {
                repositoryAcess.Clear();
            }
            repositoryAcess = connection as IContextAccess;
            if (repositoryAcess != null)
            {
                repositoryAcess.Clear();
            }
        }

        /// <MetaDataID>{3128f275-78be-48c1-91fd-796daacf2cc6}</MetaDataID>
        public virtual int Count
        {
            get
            {
                if (contextObjects == null)
                    return 0;
                return contextObjects.Count;
            }
        }

        /// <MetaDataID>{9c831e0a-526c-4e38-8b58-7e21dc2b3bb7}</MetaDataID>
        public virtual uint[] Tags
        {
            get
            {
                // Returns null, not an empty array, when there are no entries; the DataRepository
                // getter checks Count first for this reason.
                if (contextObjects == null || contextObjects.Count == 0)
                    return null;
                int count = contextObjects.Count;
                uint[] tags = new uint[count];
                contextObjects.GetKeys(tags);
                return tags;
            }
        }

        /// <MetaDataID>{19e2b794-fb21-4d29-8d32-72d6ae56f35f}</MetaDataID>
        public virtual object[] Objects
        {
            get
            {
                if (contextObjects == null || contextObjects.Count == 0)
                    return null;
                int count = contextObjects.Count;
                object[] objects = new object[count];
                // Values are copied in the table's own order into a new array sized to the current
                // count.
                contextObjects.CopyTo(objects, 0);
                return objects;
            }
        }

        /// <MetaDataID>{9e4e0edd-dea3-41d4-ab66-de1d286ada12}</MetaDataID>
        public virtual bool ContainsTag(uint tag)
        {
            if (contextObjects == null)
                return false;
            return contextObjects.ContainsKey(tag);
        }

        /// <MetaDataID>{986d9f4a-c851-4c46-86b0-10a64c404a66}</MetaDataID>
        public virtual bool ContainsObject(object theObject)
        {
            if (contextObjects == null)
                return false;
            return contextObjects.ContainsValue(theObject);
        }

        #endregion              
    }
}

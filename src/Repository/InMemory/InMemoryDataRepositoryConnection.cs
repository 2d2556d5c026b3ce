using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.DataAccess.Query.OnMemory;
using Zentevik.EvvaVex.Private.Base.Repository.Query;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    /// <summary>Basic implementation of the IDataRepositoryConnection for in memory usage. </summary>
    /// <remarks>
    ///   While the C# object model is single hierarchy, these interface objects duplicate the child in the parent, thus
    ///   they need special casting to convert from one type to another type. Beware that the In Memory type of
    ///   IDataRepository implementations does object management way different from the persistent type of
    ///   implementations. The main differences being: <ol> <li>the In Memory implementations are a reference to an
    ///   object as it is left to an application thread the persistent implementations place physical copies of their
    ///   object in and out of those application threads. The physical copies have a slow down effect in memory and time
    ///   when using the interface for those types. But as the copying is local to App Computer and server, persistence
    ///   can be just as fast for many use cases when mid-tier caching on the App Computer CPU is improving the
    ///   time.</li> <li>another major difference is that all objects are always present in a IDataRepositoryConnection
    ///   instance in memory, while in the persistent flavor only a relatively small number of objects can be active at a
    ///   time.</li> </ol> ROIDs are generated with the format DataObjectType_nnnnn , with nnnnn starting at 1 for each
    ///   new type introduced to the repository. Thus the first patient stored will be obtained with roid "PATIENT_00001"
    ///   and the first image "IMAGE_00001".
    /// </remarks>
    internal class InMemoryDataRepositoryConnection
        : IDataRepositoryConnection, IGetDataDictionary, IDataStore, IDataAccess, IDataDelete, IContextualBulkClusterFactory, IDataObjectFactory, IDataAttributeValueFactory, IGetDataQueryExpressionFactory, IDataQueryEvaluate, IAsynchronousDataQueryEvaluate, IDataQueryItemsFactory, IDataQueryExpressionFactory, IDataRepositoryAdmin
    {
        /// <summary>
        /// Shared by every connection in the process, so connection ids are unique across stores;
        /// the first connection gets suffix 1.
        /// </summary>
        private static int counter;
        private InMemoryDataStore store;
        private DataDictionary dictionary;
        private readonly string id;
        private QueryExpressionFactory queryExpressionFactory;
        private QueryController queryController;

        /// <summary>Creates a in memory data store to be used by an application.</summary>
        /// <remarks>
        ///   Each IDataRepository can open multiple instances. Each instance shares the same internal in memory store.
        /// </remarks>
        /// <param name="store">The shared in memory store to be used by this connection.</param>
        internal InMemoryDataRepositoryConnection(InMemoryDataStore store)
        {
            // The store counts its open connections; each connection adds one here and gives one
            // back when it is closed.
            store.AddRef();
            // Interlocked keeps the suffix unique when connections open on several threads at
            // once, e.g. "REPO-1", "REPO-2".
            this.id = store.RepositoryId + "-" + Interlocked.Increment(ref counter);
            this.dictionary = store.Dictionary;
            this.store = store;
        }

        #region IDataRepositoryConnection

        /// <summary>closes and releases all resources associated with this connection.</summary>      
        void IDataRepositoryConnection.CloseRepositoryConnection()
        {
            // The lock makes closing happen once: a second close finds store null and does not
            // release the store again.
            lock (this)
            {
                if (store != null)
                {
                    store.Release();
                    store = null;
                }
            }
        }

        IHierarchicalDataObject IDataRepositoryConnection.Root
        {
            get
            {
                // Read store once into a local so a close on another thread between the null check
                // and the use cannot cause a NullReferenceException.
                InMemoryDataStore myStore = store;
                if (myStore == null)
                {
                    // After CloseRepositoryConnection, every store-backed member throws
                    // NoConnectionException carrying this connection's id.
                    throw new NoConnectionException(id);
                }
                return myStore.Root;
            }
        }
        #endregion

        #region IGetDataDictionary

        string IGetDataDictionary.DataDictionaryIdVersion
        {
            get { return dictionary.DataDictionaryIdVersion; }
        }

        string IGetDataDictionary.DataDictionaryIdIssuer
        {
            get { return dictionary.DataDictionaryIdIssuer; }
        }

        string IGetDataDictionary.DataDictionaryIdModality
        {
            get { return dictionary.DataDictionaryIdModality; }
        }

        IDataDictionary IGetDataDictionary.Dictionary
        {
            get { return dictionary; }
        }
        #endregion

        #region IDataStore
        /// <summary>
        ///   Place an IDataObject in the store by assigning an ROID and adding it to the proper list of the parents'
        ///   children.
        /// </summary>
        /// <remarks>
        ///   The dataObject instance is obtained via the IDataObjectFactory. The dataObject is a new object and still
        ///   holds its data, while the storedObject is the same C# object constructed by this store. It is always an
        ///   instance of InMemoryPersistentDataObject. Its ROID will be automatically assigned and used to set it in the
        ///   parent's list of children.
        /// </remarks>
        /// <param name="dataObject">Implementation of IDataObject to be stored.</param>
        /// <param name="parent">Implementation of IDataObject for the parent. It already has to be stored.</param>
        /// <exception cref="ArgumentNullException">When parent or dataObject is null.</exception>
        /// <exception cref="ArgumentException">When wrong implementation class or persistent flag state is found.</exception>
        void IDataStore.StoreObject(IDataObject dataObject, IPersistentDataObject parent,
                                    out IPersistentDataObject storedObject)
        {
            // Gives the out parameter a value before any exception is thrown.
            storedObject = null;
            var myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            if (dataObject == null)
            {
                string msg = "dataObject";
                throw new ArgumentNullException(msg);
            }
            if (parent == null)
            {
                string msg = "parent";
                throw new ArgumentNullException(msg);
            }
            // Only objects made by this store's factory can be linked into its tree, so other
            // IPersistentDataObject implementations are refused.
            var myParent = parent as InMemoryPersistentDataObject;
            if (myParent == null)
            {
                string msg = "Wrong Implementation class";
                throw new ArgumentException(msg, "parent");
            }
            // A null ROID means the parent has never been stored, so it is not yet reachable in
            // the tree.
            if (myParent.ROID == null)
            {
                string msg = "Parent is not persisted";
                throw new ArgumentException(msg, "parent");
            }
            var myChild = dataObject as InMemoryPersistentDataObject;
            if (myChild == null)
            {
                string msg = "Wrong Implementation class";
                throw new ArgumentException(msg, "dataObject");
            }
            // A child that already has a ROID is already in the store; storing it again would give
            // it a second key and a second parent.
            if (myChild.ROID != null)
            {
                string msg = "Child is already persisted";
                throw new ArgumentException(msg, "dataObject");
            }
            // The store assigns the ROID, records the object under it and adds it to the parent's
            // children in one locked step.
            myStore.Store(myParent, myChild);
            // The stored object is the same instance that was passed in, not a copy.
            storedObject = myChild;
        }

        /// <summary>
        ///   Places all IDataObjects dataObjectCltn in the store by assigning a ROID and adding them to the proper list
        ///   of the parents' children.
        /// </summary>
        /// <remarks>
        ///   Each dataObject instance is obtained via the IDataObjectFactory. The dataObject is a new object and still
        ///   holds its data, while the storedObject is the same C# object constructed by this store. It is always a
        ///   collection of InMemoryPersistentDataObject instances. Their ROIDs will be automatically assigned and used to
        ///   set them in the parent's list of children.
        /// </remarks>
        /// <param name="dataObjectCltn">IList of implementations of IDataObject to be stored.</param>
        /// <param name="parent">Implementation of IDataObject for the parent. It already has to be persisted.</param>
        /// <exception cref="ArgumentNullException">When parent or the list is null.</exception>
        /// <exception cref="ArgumentException">
        ///   When children in the list or parent are of wrong implementation class or their
        ///   persistent flag is in the wrong state.
        /// </exception>
        void IDataStore.StoreObjects(IList dataObjectCltn, IPersistentDataObject parent,
                                     out IList storedObjectCltn)
        {
            var myStore = store;
            if (myStore == null)
            {
                storedObjectCltn = null;
                throw new NoConnectionException(id);
            }

            if (dataObjectCltn == null)
            {
                string msg = "dataObjectCltn";
                throw new ArgumentNullException(msg);
            }
            if (parent == null)
            {
                string msg = "parent";
                throw new ArgumentNullException(msg);
            }
            var myParent = parent as InMemoryPersistentDataObject;
            if (myParent == null)
            {
                string msg = "Wrong Implementation class";
                throw new ArgumentException(msg, "parent");
            }
            if (myParent.ROID == null)
            {
                string msg = "Parent is not persisted";
                throw new ArgumentException(msg, "parent");
            }
            // Every element is checked before any is stored, so one bad element means none of the
            // list is stored.
            var storingList = new System.Collections.Generic.List<InMemoryPersistentDataObject>(dataObjectCltn.Count);
            foreach (object myObject in dataObjectCltn)
            {
                var myChild = myObject as InMemoryPersistentDataObject;
                if (myChild == null)
                {
                    string msg = "Wrong Implementation class in input set";
                    throw new ArgumentException(msg, "dataObjectCltn");
                }
                if (myChild.ROID != null)
                {
                    string msg = "Already persisted child in input set";
                    throw new ArgumentException(msg, "dataObjectCltn");
                }
                storingList.Add(myChild);
            }
            // The whole list is stored under one lock; with no error in between, ROIDs of one type
            // are numbered in list order.
            myStore.Store(myParent, storingList);
            storedObjectCltn = storingList;
        }
        #endregion

        #region IDataAccess

        /// <summary>Gets the IDataObject instance for a ROID. This will be a IPersistentDataObject instance.</summary>
        /// <remarks>
        ///   The returned object instance is created by the store. The store will make sure that it has all its
        ///   attributes in memory.
        /// </remarks>
        /// <param name="roid">The ROID of the object to be accessed.</param>
        /// <exception cref="ArgumentNullException">When roid is null or empty.</exception>
        /// <exception cref="NotPresentException">When a implementation could not be found for input data.</exception>
        IPersistentDataObject IDataAccess.AccessObject(string roid)
        {
            // Rejected before the connection check, so a null or empty roid gives
            // ArgumentNullException even on a closed connection.
            if (string.IsNullOrEmpty(roid))
            {
                throw new ArgumentNullException("roid");
            }
            var myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            InMemoryPersistentDataObject myObject = myStore.Access(roid);
            if (myObject == null)
            {
                throw new NotPresentException(roid + " in " + myStore.RepositoryId);
            }
            return myObject;
        }

        /// <summary>Get the IPersistentDataObject instances in an IList for all ROIDs in an IList.</summary>
        /// <remarks>
        ///   The returned object instance is created by the store. The store will make sure that it has all its
        ///   attributes in memory.
        /// </remarks>
        /// <param name="roidCltn">IList of ROIDs of IPersistentDataObject instances.</param>
        IList IDataAccess.AccessObjects(IList roidCltn)
        {
            InMemoryDataStore myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            // roidCltn being null is not checked and fails here; the result can hold fewer entries
            // than roidCltn when some ROIDs are missing.
            var objCltn = new System.Collections.Generic.List<InMemoryPersistentDataObject>(roidCltn.Count);
            //ignoring missing roids on purpose according to spec
            foreach (string roid in roidCltn)
            {
                // Access returns null for a null, empty or unknown ROID, so such entries are
                // skipped as well.
                InMemoryPersistentDataObject myObject = myStore.Access(roid);
                if (myObject == null)
                {
                    continue;
                }
                objCltn.Add(myObject);
            }
            return objCltn;
        }
        #endregion

        #region IDataObjectFactory

        /// <summary>Create an instance of an arbitrary type defined in the current dictionary.</summary>
        /// <remarks>
        ///   This factory function will give an instance of either a IPersistentDataObject or of a IDataObject type,
        ///   depending on whether the type given was defined as a nested type or not in the dictionary. The instance is
        ///   a fresh object with all aspects of the type already created in memory.
        /// </remarks>
        /// <param name="type">A known type string from the dictionary.</param>
        /// <exception cref="ArgumentNullException">when type is null or empty.</exception>
        IDataObject IDataObjectFactory.CreateDataObject(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            var myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            IDataObject dataObject;
            Checks myChecks = myStore.Check;
            // Nested types become plain InMemoryDataObject values with no ROID; only the other
            // types become InMemoryPersistentDataObject and can be passed to StoreObject.
            if (dictionary.IsNested(type))
            {
                dataObject = new InMemoryDataObject(dictionary, type, myChecks);
            }
            else
            {
                dataObject = new InMemoryPersistentDataObject(dictionary, type, myChecks);
            }
            return dataObject;
        }
        #endregion

        #region IContextualBulkClusterFactory
        /// <summary>
        ///   Gets the IBulkDataCluster of the persistent object the cluster is to be associated with.
        /// </summary>
        /// <param name="size">Length of the IContextualBulkCluster to be allocated. Not used.</param>
        /// <param name="commonObjectRoid">The ROID of the IPersistentDataObject the cluster will be associated with.</param>
        /// <param name="attributeTag">The attribute associated with the cluster. Will not be checked.</param>
        /// <returns>IBulkDataCluster instance of the data store's object.</returns>
        IBulkDataCluster IContextualBulkClusterFactory.AllocContextualBulkCluster(long size, string commonObjectRoid, uint attributeTag)
        {
            InMemoryDataStore myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            // The stored object itself is returned as the bulk cluster, so size and attributeTag
            // have no effect on the result.
            var myObject = myStore.Access(commonObjectRoid);
            if (myObject == null)
            {
                // An unknown, null or empty ROID gives FailException here, while AccessObject
                // gives NotPresentException or ArgumentNullException.
                throw new FailException("provided ROID does not exist: " + commonObjectRoid);
            }
            return myObject;
        }
        #endregion

        #region IDataDelete

        /// <summary>Deletes a persisted IDataObject instance including its children.</summary>
        /// <remarks>
        ///   If the object passed represents the protected root object of the repository, then an exception will be
        ///   thrown.
        /// </remarks>
        /// <param name="dataObject">Implementation of IDataObject instance to be deleted.</param>
        /// <exception cref="NotPresentException">When that dataObject is not known by the store.</exception>
        void IDataDelete.DeleteObject(IPersistentDataObject dataObject)
        {
            var myStore = store;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            // The ROID is read from the object, so an object that was never stored has a null ROID
            // and is not found by the store.
            string roid = dataObject.ROID;
            // The delete includes all children; deleting the root throws InProtectedException.
            if (!store.Delete(roid))
            {
                throw new NotPresentException(roid + " in " + myStore.RepositoryId);
            }
        }

        /// <summary>
        ///   Deletes all the IPersistentDataObject instances from a list except the children that are also in the same
        ///   list. Returns a list of the objects actually deleted at output.
        /// </summary>
        /// <remarks>If any of the objects passed represents the protected root object of the repository, then an exception will be thrown.</remarks>
        /// <param name="dataObjectCltn">IList of Implementation of IDataObject instances to be deleted.</param>
        /// <param name="deletedObjectCltn">IList of Implementation of IDataObject instances actually deleted.</param>
        void IDataDelete.DeleteObjects(IList dataObjectCltn, out IList deletedObjectCltn)
        {
            InMemoryDataStore myStore = store;
            deletedObjectCltn = null;
            if (myStore == null)
            {
                throw new NoConnectionException(id);
            }
            // Only the ROIDs are passed to the store, which ignores ROIDs that are no longer
            // present.
            var roidCltn = new System.Collections.Generic.List<string>(dataObjectCltn.Count);
            foreach (IPersistentDataObject persistent in dataObjectCltn)
            {
                roidCltn.Add(persistent.ROID);
            }
            // A child already deleted together with its parent earlier in the list is not found
            // again, so each deleted object appears once.
            deletedObjectCltn = myStore.Delete(roidCltn);
        }
        #endregion

        #region IDataQueryEvaluate
        /// <summary>The QueryExpressionFactory for the current repository instance.</summary>
        private QueryExpressionFactory DataQueryExpressionFactory
        {
            get
            {
                // Double-checked creation: the factory is created once per connection, on first
                // use, while the lock is only taken when it is still missing.
                if (queryExpressionFactory == null)
                {
                    lock (this)
                    {
                        if (queryExpressionFactory == null)
                        {
                            // The factory is built for all entity kinds (EntityIdToken.All).
                            queryExpressionFactory = new QueryExpressionFactory(this, new short[] { (short)EntityIdToken.All }, true);
                        }
                    }
                }
                return queryExpressionFactory;
            }
        }

        /// <summary>The QueryController for the current repository instance.</summary>
        private QueryController QueryController
        {
            get
            {
                if (queryController == null)
                {
                    lock (this)
                    {
                        // The second check stops a thread that waited on the lock from replacing a
                        // controller another thread already made.
                        if (queryController == null)
                        {
                            // Init runs before the field is set, so no thread sees the controller
                            // before it is initialised.
                            var controller = new QueryController();
                            controller.Init(this, true);
                            queryController = controller;
                        }
                    }
                }
                return queryController;
            }
        }


        /// <summary>Gets the data query expressions factory.</summary>
        IDataQueryExpressionFactory IGetDataQueryExpressionFactory.DataQueryExpressionFactory
        {
            get { return DataQueryExpressionFactory; }
        }


        /// <summary>Evaluate the data query.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="dataQuery">The data query object to be evaluated.</param>
        /// <returns>The result list of data objects.</returns>
        IList IDataQueryEvaluate.Evaluate(IDataQuery dataQuery)
        {
            return QueryController.Evaluate(dataQuery);
        }


        /// <summary>Evaluate the data query with restricted domain.</summary>
        /// <remarks>Conforms to version 2.9 of the Data Access Standard.</remarks>
        /// <param name="dataQuery">The data query object to be evaluated.</param>
        /// <param name="domain">Restricted domain of matching data objects. Can be null. Must have same type as QueryResultType in dataQuery if not null. Must have at most maxQueryCount elements</param>
        /// <returns>The result list of the evaluated query with the restricted domain.</returns>
        IList IDataQueryEvaluate.EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            return QueryController.EvaluateRestrictedDomain(dataQuery, domain);
        }
        #endregion

        #region IAsynchronousDataQuery
        /// <summary>Starts evaluating the given query.</summary>
        /// <remarks>Conforms to version 2.9 of the Data Access Standard.</remarks>
        /// <param name="dataQuery">The query expression.</param>
        void IAsynchronousDataQueryEvaluate.StartEvaluate(IDataQuery dataQuery)
        {
            QueryController.StartEvaluate(dataQuery);
        }


        /// <summary>Starts evaluating the given query within the given restricted domain.</summary>
        /// <remarks>Conforms to version 2.9 of the Data Access Standard.</remarks>
        /// <param name="dataQuery">The query expression.</param>
        /// <param name="domain">Restricted domain of matching data objects. Can be null. Must have same type as QueryResultType in dataQuery if not null.</param>
        void IAsynchronousDataQueryEvaluate.StartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            QueryController.StartEvaluateRestrictedDomain(dataQuery, domain);
        }


        /// <summary>Stops the previous StartEvaluate or StartEvaluateRestrictedDomain.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        void IAsynchronousDataQueryEvaluate.StopEvaluate()
        {
            QueryController.StopEvaluate();
        }


        /// <summary>Gets (part of) the data query results of the current asynchronous query.</summary>
        /// <remarks>Conforms to version 2.9 of the Data Access Standard.</remarks>
        /// <param name="milliseconds">The (approximate) amount of time the caller is willing to wait for new (ROIDs of) the objects in the result set of the query.</param>
        /// <param name="resultsSincePreviousCall">Value of property ResultsSincePreviousCall of AsynchronousDataQuery.</param>
        /// <returns>Value of property EndOfQueryEvaluation of AsynchronousDataQuery.</returns>
        bool IAsynchronousDataQueryEvaluate.GetTimedOutQueryResult(int milliseconds, out IList resultsSincePreviousCall)
        {
            return QueryController.GetTimedOutQueryResult(milliseconds, out resultsSincePreviousCall);
        }
        #endregion

        #region IDataQueryItemsFactory
        /// <summary>Constructs a data query with default values.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <returns>The data query (instance).</returns>
        IDataQuery IDataQueryItemsFactory.CreateDataQuery()
        {
            return QueryController.CreateDataQuery();
        }


        /// <summary>Constructs a sort attribute with default values.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <returns>The sort attribute (instance).</returns>
        IDataSortAttribute IDataQueryItemsFactory.CreateDataSortAttribute()
        {
            return QueryController.CreateDataSortAttribute();
        }
        #endregion

        #region IDataQueryExpressionFactory
        /// <summary>Creates a query expression that is always true, thus matching every object of the correct type.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.AlwaysTrue()
        {
            return DataQueryExpressionFactory.AlwaysTrue();
        }


        /// <summary>Creates the logical AND of two query expressions.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="firstExpression">First term of the logical AND.</param>
        /// <param name="secondExpression">Second term of the logical AND.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.And(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
        {
            return DataQueryExpressionFactory.And(firstExpression, secondExpression);
        }


        /// <summary>Creates the logical OR of two query expressions.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="firstExpression">First term of the logical OR.</param>
        /// <param name="secondExpression">Second term of the logical OR.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Or(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
        {
            return DataQueryExpressionFactory.Or(firstExpression, secondExpression);
        }


        /// <summary>Creates the logical negation of a query expression.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="expression">Expression to be negated.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Not(IDataQueryExpression expression)
        {
            return DataQueryExpressionFactory.Not(expression);
        }


        /// <summary>Creates a query expression that tests for the existence of an attribute.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test for.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Exists(uint tag)
        {
            return DataQueryExpressionFactory.Exists(tag);
        }


        /// <summary>Creates a query expression that tests for equality of an attribute and a value.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test an equality for.</param>
        /// <param name="val">Value of the attribute to test.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Equals(uint tag, IDataAttributeValue val)
        {
            return DataQueryExpressionFactory.Equals(tag, val);
        }


        /// <summary>Creates a query expression that tests if a attribute value is less than a value.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test a less than for.</param>
        /// <param name="val">Value of the attribute to test.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Less(uint tag, IDataAttributeValue val)
        {
            return DataQueryExpressionFactory.Less(tag, val);
        }


        /// <summary>Creates a query expression that tests if a attribute value is less than or equal to a value.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test a less than or equal for.</param>
        /// <param name="val">Value of the attribute to test.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.LessEqual(uint tag, IDataAttributeValue val)
        {
            return DataQueryExpressionFactory.LessEqual(tag, val);
        }


        /// <summary>Creates a query expression that tests if a attribute value is greater than a value.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test a greater than for.</param>
        /// <param name="val">Value of the attribute to test.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Greater(uint tag, IDataAttributeValue val)
        {
            return DataQueryExpressionFactory.Greater(tag, val);
        }


        /// <summary>Creates a query expression that tests if a attribute value is greater than or equal to a value.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the attribute to test a greater than or equal for.</param>
        /// <param name="val">Value of the attribute to test.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.GreaterEqual(uint tag, IDataAttributeValue val)
        {
            return DataQueryExpressionFactory.GreaterEqual(tag, val);
        }


        /// <summary>Creates a query expression that tests if a string attribute matches some wild card.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the string attribute to test a match for.</param>
        /// <param name="wildcard">String to test match of string attribute for.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Matches(uint tag, string wildcard)
        {
            return DataQueryExpressionFactory.Matches(tag, wildcard);
        }


        /// <summary>Creates a query expression that tests if an array attribute contains a match for another data query.</summary>
        /// <remarks>Conforms to version 2.2 of the Data Access Standard.</remarks>
        /// <param name="tag">Tag of the array attribute to test containment for.</param>
        /// <param name="subquery">Data query to find a match in that attribute value array.</param>
        /// <returns>The query expression.</returns>
        IDataQueryExpression IDataQueryExpressionFactory.Contains(uint tag, IDataQueryExpression subquery)
        {
            return DataQueryExpressionFactory.Contains(tag, subquery);
        }
        #endregion

        #region IDataAttributeValueFactory

        /// <summary>Create an instance of a IDataAttributeValue type.</summary>
        /// <param name="dorlelioRepresentation">Value representation as defined in DataAccessUtil::dorlelioRepresentation.</param>
        /// <param name="tag">Tag of the attribute the instance is to be used for. Not used.</param>
        /// <param name="objectType">Type of the DataObject, only if dorlelioRepresentation is DORLELIO_DATA_OBJECT.</param>
        IDataAttributeValue IDataAttributeValueFactory.CreateDataAttributeValue(int dorlelioRepresentation, uint tag, string objectType)
        {
            IDataAttributeValue dataAttributeValue;
            switch (dorlelioRepresentation)
            {
                case (int)DorlelioVr.UN:
                    dataAttributeValue = new ByteArrayAttributeValue();
                    break;
                case (int)DorlelioVr.SS:
                    dataAttributeValue = new Int16AttributeValue();
                    break;
                case (int)DorlelioVr.SSA:
                    dataAttributeValue = new Int16ArrayAttributeValue();
                    break;
                case (int)DorlelioVr.US:
                    dataAttributeValue = new UInt16AttributeValue();
                    break;
                case (int)DorlelioVr.USA:
                    dataAttributeValue = new UInt16ArrayAttributeValue();
                    break;
                case (int)DorlelioVr.SL:
                    dataAttributeValue = new Int32AttributeValue();
                    break;
                case (int)DorlelioVr.SLA:
                    dataAttributeValue = new Int32ArrayAttributeValue();
                    break;
                case (int)DorlelioVr.UL:
                    dataAttributeValue = new UInt32AttributeValue();
                    break;
                case (int)DorlelioVr.ULA:
                    dataAttributeValue = new UInt32ArrayAttributeValue();
                    break;
                case (int)DorlelioVr.SLL:
                    dataAttributeValue = new Int64AttributeValue();
                    break;
                case (int)DorlelioVr.SLLA:
                    dataAttributeValue = new Int64ArrayAttributeValue();
                    break;
                case (int)DorlelioVr.FL:
                    dataAttributeValue = new SingleAttributeValue();
                    break;
                case (int)DorlelioVr.FLA:
                    dataAttributeValue = new SingleArrayAttributeValue();
                    break;
                case (int)DorlelioVr.FD:
                    dataAttributeValue = new DoubleAttributeValue();
                    break;
                case (int)DorlelioVr.FDA:
                    dataAttributeValue = new DoubleArrayAttributeValue();
                    break;
                case (int)DorlelioVr.ST:
                    dataAttributeValue = new StringAttributeValue();
                    break;
                case (int)DorlelioVr.STR:
                    dataAttributeValue = new StringArrayAttributeValue();
                    break;
                case (int)DorlelioVr.DRO:
                    dataAttributeValue = new DataROIDAttributeValue();
                    break;
                case (int)DorlelioVr.DROA:
                    dataAttributeValue = new DataROIDArrayAttributeValue();
                    break;
                case (int)DorlelioVr.DSQ:
                    // A sequence value is a data object made by this connection's factory, so
                    // objectType must be a known type name and the connection must be open.
                    dataAttributeValue = (IDataAttributeValue)((IDataObjectFactory)this).CreateDataObject(objectType);
                    break;
                case (int)DorlelioVr.DSA:
                    dataAttributeValue = new DataObjectArray();
                    break;
                case (int)DorlelioVr.BQ:
                    // Bulk data made here has no common object or attribute;
                    // AllocContextualBulkCluster is the way to get one tied to a stored object.
                    dataAttributeValue = new BulkData(); //with no common Object or attribute
                    break;
                case (int)DorlelioVr.CS:
                    // CS values use the same byte array storage as UN.
                    dataAttributeValue = new ByteArrayAttributeValue();
                    break;
                default:
                    // Any representation not listed above, including values outside the
                    // enumeration, is refused.
                    throw new ArgumentException("Unexpected DorlelioVr :" + VRStringUtil.DorlelioVrDefinitionString(dorlelioRepresentation), "dorlelioRepresentation");
            }

            return dataAttributeValue;
        }
        #endregion

        #region IDataRepositoryAdmin

        long IDataRepositoryAdmin.AdminCapacity
        {
            get
            {
                // The Process handle is disposed after each read; each property takes a new
                // snapshot.
                using (Process myProcess = Process.GetCurrentProcess())
                {
                    // Capacity is the virtual memory size of the whole process, not what this
                    // store uses; BulkCapacity reports the same value.
                    return myProcess.VirtualMemorySize64;
                }
            }
        }

        long IDataRepositoryAdmin.BulkCapacity
        {
            get
            {
                using (Process myProcess = Process.GetCurrentProcess())
                {
                    return myProcess.VirtualMemorySize64;
                }
            }
        }

        float IDataRepositoryAdmin.AdminFree
        {
            get
            {
                using (Process myProcess = Process.GetCurrentProcess())
                {
                    long maxMemory = myProcess.VirtualMemorySize64;
                    long currenMemory = myProcess.WorkingSet64;
                    // Free is the percentage of virtual memory not in the working set, e.g. 4000
                    // MB virtual and 1000 MB working set gives (4000-1000)*100/4000 = 75.
                    var freePercentage = ((maxMemory - currenMemory) * 100.0f) / maxMemory;
                    return freePercentage;
                }
            }
        }

        float IDataRepositoryAdmin.BulkFree
        {
            get
            {
                using (Process myProcess = Process.GetCurrentProcess())
                {
                    long maxMemory = myProcess.VirtualMemorySize64;
                    long currenMemory = myProcess.WorkingSet64;
                    // Computed the same way as AdminFree, so the two values agree.
                    var freePercentage = ((maxMemory - currenMemory) * 100.0f) / maxMemory;
                    return freePercentage;
                }
            }
        }
        #endregion
    }
}

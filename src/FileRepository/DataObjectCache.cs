using System;
using System.Collections;
using System.Collections.Generic;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Threading;

using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities;

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
    /// <summary>
    /// The Data Object Cache is responsible for maintaining and accessing the Data Object/Information Model tree.
    /// </summary>
	public class DataObjectCache : IDataObjectCache, IDataObjectCacheModify, IBrokerContext
    {

        //HashTable used to store roids and associated objects for quick lookup
        private Dictionary<string, IPersistentDataObject> roidTable = new Dictionary<string, IPersistentDataObject>(191);

        //Log messages
        protected const string removingUnknownObjectTypeMsg = "Removing unknown object of type :";
        protected const string removingErroroneousObjectTypeMsg = "Removing erroneous object of type :";

        /*
         * Members
        */

        //The factory for creating data objects
	    private IDataObjectFactory dataObjectFactory;

        //The dataDictionary for verification of objects and hierarchies
        private IDataDictionary dataDictionary;

        //Object verifier
        private IDataObjectVerifier verifier;

        //flag to indicate if the dataObjects passed must be verified
        private bool filterInputObjects;

        //The truth cache handle...root node for the data object cache tree
        private IPersistentDataObject root;

        //Synchronizer
        private ISynchronizeReadWrite synchronizer;

        //Context
        private string brokerContext = "DEFAULT";
        private IBroker contextBroker;

        //Initialized
        private bool initialized;

        //Init
        /// <summary>
        /// Initialises the cache with the root and adds the DataObjects to the roidTable 
        /// (if verification is not done, it will be verified before initialising the table.
        /// </summary>
        /// <param name="rootObject">The datatobject rootnode for the cache</param> 
        /// <param name="dictionary">The dataDictionary that needs to be used for hierarchy checking</param>
        /// <param name="doFactory">The Dataobject factory to be used to create containers for results while filtering the dataobject</param>
        /// <param name="objectVerifier">The object verifier to be used to verify the dataobjectPassed</param>
        /// <param name="doFiltering">Denotes if the input dataobjects passed in constructor must be verified/filtered</param>
        public virtual void Init(IPersistentDataObject rootObject, IDataDictionary dictionary, IDataObjectFactory doFactory, IDataObjectVerifier objectVerifier, bool doFiltering)
        {
            // Init may run only once per instance. Because the flag is set only after every step
            // succeeds, a call that throws part way can be made again.
            if (initialized)
            {
                throw new FailException("DataObjectCache is already initialised with another identity.");
            }

            // Filtering calls the verifier on every node, so a missing verifier is refused here
            // rather than failing later inside SetupCache.
            if (doFiltering && objectVerifier == null)
            {
                string message = "Cannot verify or filter data objects if verifier is not passed";
                Log.LogUserRecoverableError(LogEvent.dataObjectCache, message);
                throw new FailException(message);
            }

            this.dataObjectFactory = doFactory;
            this.dataDictionary = dictionary;
            this.verifier = objectVerifier;
            this.filterInputObjects = doFiltering;
            // This assigns the field to itself only to run the setter. The setter resolves
            // contextBroker, which SetupSynchronizer needs on the next line.
            this.BrokerContext = brokerContext;

            // The synchronizer must exist before any public read or write method is used.
            // SetupCache itself takes no lock.
            SetupSynchronizer();
            SetupCache(rootObject);
            this.initialized = true;
        }

        //Get for root node.
        public virtual IHierarchicalDataObject Root
        {
            get
            {
                return root;
            }
        }


        //HasROID
        /// <summary>
        /// Checks if the passed roid exists
        /// </summary>
        /// <param name="roid">The roid to be Tested for existence</param>
        /// <returns>true if roid found else false</returns>
        public virtual bool HasROID(string roid)
        {
            // The lookup runs inside the read region, so it cannot overlap a write.
            BeginRead();
            try
            {
                return roidTable.ContainsKey(roid);
            }
            finally
            {
                EndRead();
            }
        }

        //Close
        /// <summary>
        /// Closes the cache.
        /// </summary>
        public virtual void Close()
        {
            // root and roidTable are both nulled. Any later lookup, create or delete on this
            // instance will dereference a null table.
            BeginWrite();
            root = null;
            roidTable = null;
            EndWrite();
        }

        /// <summary>
        /// Reinitializes the cache with new root and regenerates the roidTable.
        /// </summary>
        /// <param name="newRoot">The dataobject rootnode to replace the existing</param>
        public virtual void ReinitializeRoot(IPersistentDataObject newRoot)
        {
            BeginWrite();
            try
            {
                // The whole table is rebuilt under the write lock, so readers never see a
                // half-built ROID table.
                SetupCache(newRoot);
            }
            finally
            {
                EndWrite();
            }
        }

        // synchronization for the calls

        //BeginRead
        /// <summary>
        /// Begin the synchronized read region.  Call before reading the cache.
        /// </summary>
        public virtual void BeginRead()
        {
            synchronizer.BeginRead();
        }

        //EndRead
        /// <summary>
        /// End the synchronized read region.  Call after reading the cache.
        /// </summary>
        public virtual void EndRead()
        {
            synchronizer.EndRead();
        }

        //BeginWrite
        /// <summary>
        /// Begin the synchronized write region.  Call before writing the cache.
        /// </summary>
        public virtual void BeginWrite()
        {
            synchronizer.BeginWrite();
        }

        //EndWrite
        /// <summary>
        /// End the synchronized write region.  Call after writing the cache.
        /// </summary>
        public virtual void EndWrite()
        {
            synchronizer.EndWrite();
        }

        //NonMTSafeAccessObject
        /// <summary>
        /// Gets the data object associated with a ROID.  Does not synchronize access, however.
        /// Internal use only.
        /// </summary>
        /// <param name="roid">The RDN with respect to the root node of the object to access.</param>
        /// <exception cref="FailException">If argument passed is null</exception>
        /// <exception cref="NotPresentException">If no object exists with the specified roid</exception>
        /// <returns>The cache object for retrieval</returns>
        protected internal virtual IPersistentDataObject NonMTSafeAccessObject(string roid)
        {
            // A null key is reported as a FailException rather than the dictionary's own
            // ArgumentNullException.
            if (roid == null)
            {
                throw new FailException("Cannot access object when roid = null.");
            }

            IPersistentDataObject result;
            // This performs no locking. Callers must already hold the read or write region.
            if (!roidTable.TryGetValue(roid, out result))
            {
                // The ROID is passed through AnonymizePatientInfoForDeployment before it goes into
                // the message, because a ROID may carry patient data.
                throw new NotPresentException("The dataobject with ROID " + roid.AnonymizePatientInfoForDeployment() + " does not exist in the cache.");
            }

            return result;
        }

        //AccessObject
        /// <summary>
        /// Gets the data object associated with a ROID.  Synchronizes access to the cache.  Use for accessing the cache from outside this assembly.
        /// </summary>
        /// <param name="roid">The ROID of the object to access.</param>
        /// <exception cref="NotPresentException">If data object cache does not contain an object with specified roid</exception>
        /// <returns>The cache object for access</returns>
        public virtual IPersistentDataObject AccessObject(string roid)
        {
            BeginRead();
            try
            {
                return NonMTSafeAccessObject(roid);
            }
            finally
            {
                EndRead();
            }
        }

        //AccessObjects
        /// <summary>
        /// Access a collection of objects with as few locks as possible.  
        /// </summary>
        /// <param name="roids">A collection of roids to access</param>
        /// <returns>A collection of data objects requested, in no particular order</returns>
        public virtual IList AccessObjects(IList roids)
        {
            // One read region covers the whole batch. If any ROID is missing, NotPresentException
            // ends the call and no partial result is returned.
            BeginRead();
            try
            {
                IOrderedCollection resultCltn = Factory.CreateIOrderedCollection();
                for (int i = 0, c = roids.Count; i < c; ++i)
                {
                    // Each element must be a string ROID, or the cast throws InvalidCastException.
                    IPersistentDataObject result = NonMTSafeAccessObject((string)roids[i]);
                    resultCltn.Add(result);
                }
                return resultCltn;
            }
            finally
            {
                EndRead();
            }
        }

        //CreateObject
        /// <summary>
        /// Creates an object in the cache.  Synchronized write access.
        /// </summary>
        /// <param name="dataObject">The data object to be put in the cache</param>
        /// <param name="parentDataObject">The parent under which the data object is to be placed in the cache</param>
        /// <param name="createdObject">Persistent Object after its creation</param>
        /// <exception cref="FailException">If hierarchy is not permitted or the data object fails verification.</exception>
        /// <exception cref="NotPresentException">If no parent object corresponding to argument parentroid</exception>
        public virtual void CreateObject(IDataObject dataObject,
                                 IPersistentDataObject parentDataObject, out IPersistentDataObject createdObject)
        {
            // A null bulk cluster means the object references no bulk data.
            CreateObject(dataObject, parentDataObject, null, out createdObject);
        }

        //CreateObjects
        /// <summary>
        /// Creates a collection of dataObjects in the Cache.  Synchronized write access.
        /// </summary>
        /// <remarks>Less efficient than calling CreateObject for each dataObject.  Used to 
        /// implement CreateObjects in bulk data convenience functions</remarks>
        /// <param name="dataObjects">A collection of dataObjects to create.</param>
        /// <param name="parentDataObject">The parent under which dataObjects are to be placed.</param>
        /// <param name="createdObjectCltn">Array of successfully created objects</param>
        /// <exception cref="FailException">If hierarchy is not permitted after a call to CheckHierarchy.</exception>
        /// <exception cref="NotPresentException">If the parentDataObject is not present in the cache</exception>
        public virtual void CreateObjects(IList dataObjects,
                                  IPersistentDataObject parentDataObject, out IList createdObjectCltn)
        {
            CreateObjects(dataObjects, parentDataObject, null, out createdObjectCltn);
        }

        //CreateObjectWithBulkData
        /// <summary>
        /// Creates an object in the cache that references data stored in bulkData. Synchronized write access.
        /// </summary>
        /// <param name="dataObject">Data object that will contain the reference to the bulk Cluster. This will contain the identifier and URI"/> elements.</param>
        /// <param name="parent">The parent under which the data object is to be placed in the cache. This parent must be a DICOMMediaRepresentation</param>
        /// <param name="bulkDataCluster">The cluster that contains the data pertaining to this dataset</param>
        /// <param name="createdObject">Persistent Object after its creation</param>
        /// <exception cref="FailException">If hierarchy is not permitted after a call to CheckHierarchy.</exception>
        /// <exception cref="NotPresentException">If the parent reference is not part of the hierarchy tree.</exception>
        public virtual void CreateObjectWithBulk(IDataObject dataObject,
                                         IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IPersistentDataObject createdObject)
        {
            CreateObject(dataObject, parent, bulkDataCluster, out createdObject);
        }


        //CreateObjectsWithBulk
        /// <summary>
        /// Creates a collection of dataObjects in the Cache.  Synchronized write access.
        /// </summary>
        /// <remarks>Less efficient than calling CreateObject for each dataObject.  Used to 
        /// implement CreateObjects in bulk data convenience functions</remarks>
        /// <param name="dataObjectCltn">A collection of dataObjects to create.</param>
        /// <param name="parent">The parent under which dataObject is to be placed.</param>
        /// <param name="bulkDataCluster">Cluster containing the original dataset for reference in dataObjectCltn</param>
        /// <param name="createdObjectCltn">Array of successfully created objects</param>
        /// <exception cref="FailException">If hierarchy is not permitted after a call to CheckHierarchy.</exception>
        /// <exception cref="NotPresentException">If no object exists with the parent reference</exception>
        public virtual void CreateObjectsWithBulk(IList dataObjectCltn,
                                          IPersistentDataObject parent, IBulkDataCluster bulkDataCluster, out IList createdObjectCltn)
        {
            CreateObjects(dataObjectCltn, parent, bulkDataCluster, out createdObjectCltn);
        }
		
		/// <summary>
        /// Stores an object in the cache. Synchronized write access.
        /// </summary>
        /// <param name="dataObject">The data object to be put in the cache</param>
        /// <param name="parent">The parent under which the data object is to be placed in the cache</param>
        /// <param name="storedObject">The dataobject Object that is stored</param>
        /// <exception cref="FailException">If hierarchy is not permitted after a call to CheckHierarchy.</exception>
        /// <exception cref="NotPresentException">If no object exists with the parent reference</exception>
        public virtual void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject)
        {
          // Storing goes through the same path as creating. Both verify the object and add it
          // under the parent.
          CreateObject(dataObject, parent, null, out storedObject);
        }
		
		//StoreObjects
        /// <summary>
        /// Stores a collection of dataObjects in the Cache. Synchronized write access.
        /// </summary>
        /// <remarks>Less efficient than calling CreateObject for each dataObject.  Used to 
        /// implement CreateObjects in bulk data convenience functions</remarks>
        /// <param name="dataObjectCltn">A collection of dataObjects to store</param>
        /// <param name="parent">The parent under which dataObjects are to be placed</param>
        /// <param name="storedObjectCltn">Created objects in cache</param>
        /// <exception cref="FailException">If hierarchy is not permitted after a call to CheckHierarchy.</exception>
        /// <exception cref="NotPresentException">If no object exists with the parent reference</exception>
        public virtual void StoreObjects(IList dataObjectCltn,
                                  IPersistentDataObject parent, out IList storedObjectCltn)
        {
         CreateObjects(dataObjectCltn, parent, null, out storedObjectCltn);
        }

		#region delete object
        //RemoveObjectFromROIDTable
        /// <summary>
        /// Recursively remove objects from roidtable, one at a time 
        /// until the entire branch is removed.
        /// </summary>
        /// <param name="dataObject">The dataobject to remove from table</param>
        private void RemoveObjectFromROIDTable(IPersistentDataObject dataObject)
        {
            // A null node ends recursion quietly, which mirrors GenerateROIDTable.
            if (dataObject == null)
            {
                return;
            }
            IList children = ((IHierarchicalDataObject)dataObject).Children;
            int count;
            // Children are removed before their own node (post-order), so the whole branch under
            // dataObject leaves the table. Only the ROID entries go; the child links themselves
            // are untouched.
            for (count = 0; count < children.Count; count++)
            {
                RemoveObjectFromROIDTable((IPersistentDataObject)children[count]);
            }
            // Dictionary.Remove returns false rather than throwing when the ROID is already
            // absent.
            roidTable.Remove(dataObject.ROID);
        }

        //NonMTSafeDeleteObject
        /// <summary>
        /// Removes an object from the Cache.  Unsynchronized access.  For internal use only.
        /// </summary>
        /// <param name="dataObject">The data object to be removed</param>
        /// <exception cref="FailException">If hierarchy does not contain specified data object</exception>
        /// <exception cref="FailException">If argument is null</exception>
        /// <exception cref="NotPresentException">If the involved object is not present in the cache.</exception>
        protected internal virtual void NonMTSafeDeleteObject(IPersistentDataObject dataObject)
        {
            try
            {

                //Check for null argument
                if (dataObject == null)
                {
                    // A null argument is only logged, and the call returns without throwing.
                    Log.LogUserRecoverableError(LogEvent.dataObjectCache, "Cannot delete null object");
                    return;
                }

                //Get the object wrapper
                if (!roidTable.ContainsKey(dataObject.ROID))
                {
                    // The message names only the type, not the ROID, so no patient data reaches
                    // the log.
                    string message = "Data object " + dataObject.Type + " is not present in the cache.";
                    Log.LogWarning(LogEvent.dataObjectCache, message);
                    throw new NotPresentException(message);
                }

                //Get the dataObject for deletion
                IHierarchicalDataObjectModify parent = (IHierarchicalDataObjectModify)((IHierarchicalDataObject)dataObject).Parent;

                // Only the root has no parent. Deleting it is refused with a warning rather than
                // an exception, so the tree and table stay unchanged.
                if (parent == null)
                {
                    Log.LogWarning(LogEvent.dataObjectCache, "Object " + dataObject.Type +
                                   " could not be deleted from the cache. The Object to be deleted might be the root");
                    return;
                }

                //Remove the specified object from its parent (only if it actually has a 
                //parent)
                if (((IHierarchicalDataObject)parent).Children.Contains((IHierarchicalDataObject)dataObject))
                {
                    // The parent link is cut first and the ROID entries for the branch are dropped
                    // second. Both happen under the caller's lock, so readers see either the old
                    // state or the new one.
                    parent.RemoveChild(dataObject);
                    RemoveObjectFromROIDTable(dataObject);
                }
                else
                {
                    // An object whose parent does not list it as a child is left in the table.
                    // Only a warning is logged.
                    Log.LogWarning(LogEvent.dataObjectCache, "Object " + dataObject.Type + " could not be deleted from the cache.");
                }
            }
            catch (NotPresentException x)
            {
                // Exceptions are logged here and then rethrown unchanged, so callers still see the
                // original type.
                Log.LogWarning(LogEvent.dataObjectCache, "Data object " + dataObject.GetType() + " cannot be deleted", x);
                throw;
            }
            catch (FailException x)
            {
                Log.LogWarning(LogEvent.dataObjectCache, x.Message, x);
                throw;
            }
        }

        //DeleteObject
        /// <summary>
        /// Removes an object from the Cache.  Synchronized write access.
        /// </summary>
        /// <param name="dataObject">The data object to be removed</param>
        /// <exception cref="FailException">If hierarchy does not contain specified data object</exception>
        /// <exception cref="FailException">If argument is null</exception>
        /// <exception cref="NotPresentException">If the involved object is not present in the cache.</exception>
        public virtual void DeleteObject(IPersistentDataObject dataObject)
        {
            BeginWrite();
            try
            {
                NonMTSafeDeleteObject(dataObject);
            }
            finally
            {
                EndWrite();
            }
        }

        //DeleteObjects
        /// <summary>
        /// Removes a collection of dataObjects from the cache.
        /// </summary>
        /// <param name="objects">Collection of dataobjects to delete</param>
        /// <param name="deletedObjects">Deleted objects in the cache</param>
        /// <exception cref="FailException">If hierarchy does not contain specified data object</exception>
        /// <exception cref="FailException">If argument is null</exception>
        /// <exception cref="NotPresentException">If the involved object is not present in the cache.</exception>
        public virtual void DeleteObjects(IList objects, out IList deletedObjects)
        {
            // Assigned before the lock is taken so that the out parameter is definitely assigned
            // on every path.
            deletedObjects = null;

            BeginWrite();
            deletedObjects = new ArrayList();
            // The loop works on a copy, so the caller's list is never modified.
            IList deleteCltn = new ArrayList(objects);

            try
            {
                int count;
                // The head of the copy is taken each pass, so each object is attempted once in
                // input order. deletedObjects holds only the ones that succeeded.
                for (count = deleteCltn.Count; count > 0; count--)
                {
                    var deleteObject = (IPersistentDataObject)deleteCltn[0];
                    deleteCltn.RemoveAt(0);
                    NonMTSafeDeleteObject(deleteObject);
                    deletedObjects.Add(deleteObject);
                }
            }
            catch (NotPresentException)
            {
                // All-or-nothing: objects deleted so far are put back before the exception
                // propagates. Example: with four objects, where the third is not present, the
                // first two are restored and the exception is rethrown.
                ResotreDeletedObjects(deletedObjects);
                throw;
            }
            catch (InProtectedException)
            {
                ResotreDeletedObjects(deletedObjects);
                throw;
            }
            finally
            {
                // The write lock is held across both the restore and the rethrow, so no reader
                // sees the partially deleted state.
                EndWrite();
            }
        }

        private void ResotreDeletedObjects(IList deletedObjects)
        {
            if (deletedObjects != null)
            { //implies objects have been deleted  and need to be resurrected.
                IHierarchicalDataObject dataObject;
                IHierarchicalDataObject tempparent;
                IHierarchicalDataObjectModify parent;
                int count;
                for (count = 0; count < deletedObjects.Count; count++)
                {
                    // Objects are restored in the order they were deleted.
                    dataObject = (IHierarchicalDataObject)deletedObjects[count];
                    //re add parent
                    tempparent = dataObject.Parent;
                    if (tempparent != null)
                    {
                        parent = (IHierarchicalDataObjectModify)tempparent; // object has to be present in the tree before it could be deleted
                        if (parent != null)
                        {
                            parent.AddChild((IDataObject)dataObject);
                        }
                        ((IHierarchicalDataObjectModify)dataObject).Parent = tempparent;
                        // The ROIDs of the whole branch are re-entered. If any ROID is already
                        // present, GenerateROIDTable throws FailException.
                        GenerateROIDTable((IPersistentDataObject)dataObject);
                    }
                }
            }
        }
        #endregion

        //ClearCache
        /// <summary>
        /// Clears the DataObjectCache of all contents, for preparation for shutdown.
        /// </summary>
        public virtual void ClearCache()
        {
            BeginWrite();
            root = null;
            // The table object itself is kept, unlike Close, so the cache can be refilled through
            // ReinitializeRoot.
            roidTable.Clear();
            EndWrite();
        }
		
		/// <summary>
        /// The context whithin which the DataObjectCache instance is instantiated
        /// </summary>
        public virtual string BrokerContext
        {
            get { return brokerContext; }

            set
            {
                brokerContext = value;
                // Changing the context also swaps the broker. The synchronizer created earlier is
                // not recreated here.
                this.contextBroker = Broker.GetBroker(brokerContext);
            }
        }
		
		/// <summary>
        /// Sets up or reinitializes the new cache with the passed rootobject.
        /// </summary>
        /// <param name="newRootObject">The root object for the new cache</param>
        /// <exception cref="FailException">If the filter input read option is set and the rootobject failed filtering</exception>
        protected internal virtual void SetupCache(IPersistentDataObject newRootObject)
        {
            // The filterInputObjects flag performs dataobject verification and filtering
            IPersistentDataObject tempRootObject = newRootObject;
            // Filtering happens before the table is cleared. If filtering throws, the previous
            // root and table are left as they were.
            if (filterInputObjects)
            {
                // The root is filtered with a null parent, so the verifier's hierarchy check sees
                // no parent for it.
                tempRootObject = (IPersistentDataObject)FilterDataObject(newRootObject, null);
            }

            // A null result means either a null root was passed or the root type is unknown to the
            // information model. Both are rejected.
            if (tempRootObject != null)
            {
                // The old entries must go first, or every ROID of the new tree would be treated as
                // a duplicate by GenerateROIDTable.
                roidTable.Clear();
                root = tempRootObject;
                // If a duplicate ROID is found partway through, the exception leaves root replaced
                // and the table only partly filled.
                GenerateROIDTable(root);
            }
            else
            {
                string message = "DataObject passed was verified and found to be invalid";
                Log.LogNonRecoverableError(LogEvent.dataObjectCache, message);
                throw new FailException(message);
            }
        }

        /// <summary>
        /// Initializes the cache's synchronizers for reading and writing.
        /// </summary>
        protected internal virtual void SetupSynchronizer()
        {
            // The synchronizer type is resolved by interface name through the context broker, so
            // each context can supply its own implementation.
            synchronizer = (ISynchronizeReadWrite)contextBroker.CreateInstance("ISynchronizeReadWrite");
        }


        /// <summary>
        /// Creates the data object in the cache APIs
        /// </summary>
        /// <remarks>
        /// This method is the consolidated implementation of the public APIs CreateObject and CreateObjects
        /// </remarks>
        /// <exception cref="FailException">If verification fails for the dataObject</exception>
        /// <exception cref="NotPresentException">If the parentDataObject is not present in the cache</exception>
        /// <param name="dataObject">The dataObject to be created in the cache</param>
        /// <param name="parentDataObject">The parentObject of the dataObject</param>
        /// <param name="bulkDataCluster">Cluster containing the bulkdata references</param>
        /// <param name="persistentDataObject">The persistent dataobject returned on creation</param>
        private void NonMTSafeCreateObject(IDataObject dataObject,
                               IPersistentDataObject parentDataObject, IBulkDataCluster bulkDataCluster, out IPersistentDataObject persistentDataObject)
        {
            // The out parameter is assigned early so that it is defined even when an exception is
            // thrown below.
            persistentDataObject = null;

            //Get ObjectWrapper
            if (!roidTable.ContainsKey(parentDataObject.ROID))
            {
                throw new NotPresentException("Data object '" + parentDataObject.Type + "' is not present in the cache.");
            }

            //Add the child with the specified ROID to the specified parent DataObject.
            if (dataObject != null)
            {
                // A null dataObject skips all checks and leaves the tree unchanged, and null is
                // returned as the created object.
                string type = dataObject.Type;

                // The hierarchy check runs before attribute verification. An object that is both
                // misplaced and incomplete is therefore reported as misplaced.
                if (!verifier.VerifyHierarchy(dataObject, (IHierarchicalDataObject)parentDataObject))
                {
                    throw new FailException(type + " is not allowed as child of object type " + parentDataObject.Type);
                }

                if (!verifier.VerifyDataObject(dataObject))
                {
                    throw new FailException(type + " failed verification. This could be because of missing mandatory attributes");
                }

                IHierarchicalDataObjectModify parent = (IHierarchicalDataObjectModify)parentDataObject;
                IHierarchicalDataObject previousParent = ((IHierarchicalDataObject)dataObject).Parent;
                // The child is linked in both directions: the parent's Children list, and the
                // child's Parent reference on the next line.
                parent.AddChild((IHierarchicalDataObject)dataObject);
                ((IHierarchicalDataObjectModify)dataObject).Parent = (IHierarchicalDataObject)parentDataObject;
                // The ROIDs of the new object and any subtree it already carries are registered. A
                // ROID clash throws FailException.
                try
                {
                    GenerateROIDTable((IPersistentDataObject)dataObject);
                }
                catch (FailException)
                {
                    RemoveOwnROIDEntries((IPersistentDataObject)dataObject);
                    parent.RemoveChild((IPersistentDataObject)dataObject);
                    ((IHierarchicalDataObjectModify)dataObject).Parent = previousParent;
                    throw;
                }
            }
            // The same instance that was passed in is returned, cast to the persistent interface.
            persistentDataObject = (IPersistentDataObject)dataObject;
        }
        private void RemoveOwnROIDEntries(IPersistentDataObject dataObject)
        {
            if (dataObject == null)
            {
                return;
            }
            IPersistentDataObject existing;
            if (roidTable.TryGetValue(dataObject.ROID, out existing) && ReferenceEquals(existing, dataObject))
            {
                roidTable.Remove(dataObject.ROID);
            }
            IList children = ((IHierarchicalDataObject)dataObject).Children;
            for (int count = 0; count < children.Count; count++)
            {
                RemoveOwnROIDEntries((IPersistentDataObject)children[count]);
            }
        }

        /// <summary>
        /// Create/store a dataobject API. This synchronized READ/WRITE apis takes care of actual creation/storing the dataobjects.
        /// </summary>
        /// <param name="dataObject">The dataobject to be stored</param>
        /// <param name="parentDataObject">The parent under which the dataobject must be placed</param>
        /// <param name="bulkDataCluster">The cluster containing the bulk data references if any. NULL if bulkdata is not refrerenced.</param>
        /// <param name="persistentDataObject"> The persistent DataObject created in the cache.</param>
        private void CreateObject(IDataObject dataObject, IPersistentDataObject parentDataObject,
                          IBulkDataCluster bulkDataCluster, out IPersistentDataObject persistentDataObject)
        {
            BeginWrite();
            try
            {
                // The bulk cluster is forwarded to the creation step, but it takes no part in the
                // checks or the tree change.
                NonMTSafeCreateObject(dataObject, parentDataObject, bulkDataCluster,
                                      out persistentDataObject);
            }
            finally
            {
                EndWrite();
            }
        }
        /// <summary>
        /// Create/store multiple dataobject API. This synchronized READ/WRITE apis takes care of batch creation/storing of dataobjects
        /// </summary>
        /// <param name="dataObjects">The dataobjects to be stored as a collection</param>
        /// <param name="parentDataObject">The parent under which the dataobject must be placed</param>
        /// <param name="bulkDataCluster">The cluster containing the bulk data references if any. NULL if bulkdata is not refrerenced.</param>
        /// <param name="objectCltn">The persistent DataObject created in the cache.</param>
        private void CreateObjects(IList dataObjects,
                           IPersistentDataObject parentDataObject, IBulkDataCluster bulkDataCluster, out IList objectCltn)
        {
            // One write lock covers the whole batch. If item k fails, items before k stay created
            // and no collection is returned, because the exception ends the call.
            BeginWrite();
            try
            {
                IPersistentDataObject persistentDataObject = null;
                // Results are kept in input order, one entry per input. A null input gives a null
                // entry.
                IOrderedCollection createdObjects = Factory.CreateIOrderedCollection();

                int count;
                for (count = 0; count < dataObjects.Count; count++)
                {
                    var dataObject = (IDataObject)dataObjects[count];

                    NonMTSafeCreateObject(dataObject, parentDataObject, bulkDataCluster,
                                          out persistentDataObject);
                    createdObjects.Add(persistentDataObject);
                }
                objectCltn = createdObjects;
            }
            finally
            {
                EndWrite();
            }
        }

        /// <summary>
        /// Generates/regenerates new roidtable from the dataobjects present in the cache.
        /// </summary>
        /// <param name="persistentDataObject">The persistent object whose roids to be inserted into the table. This should be sent with the passed with root of the dataobject or any child whose roids to be inserted/reinserted.</param>
        /// <exception cref="FailException">if the dataobject passed has already been inserted into the table.</exception>
        private void GenerateROIDTable(IPersistentDataObject persistentDataObject)
        {
            // Null nodes are skipped, so sparse child lists and a null root do not throw here.
            if (persistentDataObject == null)
            {
                return;
            }

            string roid = persistentDataObject.ROID;
            IPersistentDataObject existingObj;
            // The node is registered before its children (pre-order). A duplicate stops the walk
            // at that node.
            if (!roidTable.TryGetValue(roid, out existingObj))
            {
                //Add one to the global table of objects if it doesn't exist.
                roidTable.Add(roid, persistentDataObject);
            }
            else
            {
                // The message names both colliding types and the anonymised ROID, and never the
                // raw ROID.
                throw new FailException("Duplicate ROID Found for object of type " + persistentDataObject.Type + ". The Roid " + roid.AnonymizePatientInfoForDeployment() + " is already assigned to " + existingObj.Type);
            }

            try
            {
                IList children = ((IHierarchicalDataObject)persistentDataObject).Children;
                int count;
                for (count = 0; count < children.Count; count++)
                {
                    var child = (IPersistentDataObject)children[count];

                    GenerateROIDTable(child);
                }
            }
            catch (NotPresentException x)
            {
                Log.LogWarning(LogEvent.dataObjectCache, "DataObject is no longer in cache: " + x.Message);
                // A NotPresentException raised while walking children is turned into
                // FailException, so callers see one failure type for a bad tree.
                throw new FailException(x.Message, x);
            }
        }

        //FilterDataObject
        /// <summary>
        /// Function filters the DataObject to be passed to the output
        /// according to :
        /// 1) The Information Model 
        /// 2) The hierarchy defined 
        /// The function scans the hierarchy and data objects recursively in a depth first manner and filters
        /// the objects and their sub-objects.
        /// </summary>
        /// <exception cref="FailException">If any of the DataObjects is not valid</exception>
        /// <param name="dataObject">The data object (to be verified) within the filter input param</param>
        /// <param name="parent">The parent object of the data object within the filter input param</param>
        internal IHierarchicalDataObject FilterDataObject(IHierarchicalDataObject dataObject, IHierarchicalDataObject parent)
        {
            try
            {
                //Check for null argument
                if (dataObject == null)
                {
                    // A null node filters to null. SetupCache treats a null root as invalid.
                    return null;
                }

                IDataObject dataObj = (IDataObject)dataObject;
                string type = dataObj.Type;

                //Check if the object is defined in the information model
                if (!dataDictionary.HasObjectTypeDefinition(type))
                {
                    // The isOn test avoids building the message string when this log event is
                    // switched off.
                    if (LogEvent.dataObjectCache.isOn)
                    {
                        Log.LogInfo(LogEvent.dataObjectCache, removingUnknownObjectTypeMsg + type);
                    }

                    //Remove the data object from the parent of the current dataObject
                    if (parent != null)
                    {
                        ((IHierarchicalDataObjectModify)parent).RemoveChild(dataObject);
                    }

                    return null;
                }

                // check if the dataobject belongs to IM and Hierarchy Checking has been done in above if block.
                if (!verifier.VerifyHierarchy(dataObj, parent))
                {
                    // A known type in the wrong place is a hard failure and aborts the whole
                    // filter, unlike an unknown type, which is only pruned.
                    throw new FailException(type + " is not allowed as child of object type " + parent.Type);
                }

                // Unlike the create path, this overload is given a second argument of null.
                if (!verifier.VerifyDataObject(dataObj, null))
                {
                    throw new FailException(type + " failed verification. This could be because of missing mandatory attributes");
                }

                //filter the child objects recursively in a depth first manner

                //Get the list of dataobjects belonging to the current object.
                IList childList = dataObject.Children;

                //Scan through the list of object trees belonging to the current object.
                int i = 0;
                while (i < childList.Count)
                {
                    //Filter the current branch of the data object tree
                    int countBefore = childList.Count;
                    FilterDataObject((IHierarchicalDataObject)childList[i], dataObject);
                    if (childList.Count == countBefore)
                    {
                        i++;
                    }
                }


                // The same instance comes back, possibly with unknown descendants removed; the
                // tree is changed in place rather than copied.
                return dataObject;
            }
            catch (NotPresentException x)
            {
                // A NotPresentException met while filtering is logged as non-recoverable and
                // raised again as FailException.
                Log.LogNonRecoverableError(LogEvent.dataObjectCache, x.Message, x);
                throw new FailException(x.Message, x);
            }
        }
    }
}

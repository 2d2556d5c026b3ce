using System;
using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.InformationModels.Piim;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Logging = Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    /// <summary>
    /// StoreCreate wrapper for c# interface.
    /// Basically annotates everything but FOREIGN objects under construction.
    /// The hard part is handling in memory copies of undersized objects so that
    /// the undersized and ROID annotated object stays consistent in memory as well as in the repository.
    /// This version of the implementation keeps all undersized objects in memory under lock.
    /// </summary>
    internal sealed class StoreCreate : IRepositoryStoreCreate, IBulkDataCluster
    {
        private readonly RepositoryCache cache;
        private readonly RepositoryClient client;
        private readonly IDataDictionary dictionary;
        private readonly IDataRepositoryConnection connection;
        private readonly IDataStore store;
        private readonly IDataStoreAnnotateConstruction storeAnnotate;
        private readonly IBulkClusterFactory clusterFactory;
        private readonly IContextualBulkClusterFactory contextualClusterFactory;

        internal StoreCreate(RepositoryClient client, RepositoryCache cache, IDataDictionary dictionary)
        {
            this.client = client; 
            this.cache = cache;
            this.dictionary = dictionary;
            this.connection = client.RepositoryConnection;
            this.store = connection as IDataStore;
            this.storeAnnotate = connection as IDataStoreAnnotateConstruction;
            this.clusterFactory = connection as IBulkClusterFactory;
            this.contextualClusterFactory = connection as IContextualBulkClusterFactory;
        }

        // Unwraps only thru StoreCreate generating wrappers

        private MyType UnwrapStorableAs<MyType>(IDataObject dataObject, out IStorableObject storable) where MyType : class, IDataObject
        {
            // A storable wrapper is replaced by its original, and the wrapper is returned through
            // storable. A bare persistent object with a ROID is looked up in the cache instead.
            // Without a ROID, storable stays null.
            storable = dataObject as IStorableObject;
            if(storable != null)
            {   // A storable object
                dataObject = storable.OriginalDataObject;
            }
            else if(dataObject is IPersistentDataObject)
            {   // Check if the persistent object is cached.
                var roid = ((IPersistentDataObject)dataObject).ROID;
                if(roid != null)
                {   // Get the storableObject from the cache.
                    storable = cache.GetCachedStorableObject(roid);
                }
            }
            // The as cast returns null on a type mismatch, and callers treat null as an invalid
            // argument.
            return dataObject as MyType;
        }

        private MyType UnwrapStorable<MyType>(IDataObject dataObject, out IStorableObject storable) where MyType : IDataObject
        {
            storable = dataObject as IStorableObject;
            if(storable != null)
            {   // A storable object
                dataObject = storable.OriginalDataObject;
            }
            else if(dataObject is IPersistentDataObject)
            {   // Check if the persistent object is cached.
                var roid = ((IPersistentDataObject)dataObject).ROID;
                if(roid != null)
                {   // Get the storableObject from the cache.
                    storable = cache.GetCachedStorableObject(roid);
                }
            }
            // Unlike UnwrapStorableAs, this is a hard cast and throws InvalidCastException on a
            // mismatch.
            return (MyType)dataObject;
        }

        private MyType UnwrapComplete<MyType>(IDataObject dataObject, out IStorableObject storable) where MyType : IDataObject
        {
            dataObject = UnwrapStorable<MyType>(dataObject, out storable);
            // A second unwrap layer strips the StoreCreateDataObject wrapper, so the store
            // receives the object the client created.
            if(dataObject is StoreCreateDataObject)
            {
                dataObject = ((StoreCreateDataObject)dataObject).Original;
            }
            return (MyType)dataObject;
        }

        private List<MyType> UnwrapComplete<MyType>(IList dataObjects, out List<IStorableObject> storables) where MyType : IDataObject
        {
            var types = new List<MyType>(dataObjects.Count);
            storables = new List<IStorableObject>(dataObjects.Count);
            foreach(var dataObject in dataObjects)
            {   // Unwrap all
                IStorableObject storable;
                var myobj = UnwrapComplete<MyType>((IDataObject)dataObject, out storable);
                types.Add(myobj);
                // Uncached objects are left out of storables, so that list can be shorter than the
                // returned list and does not line up with it by index.
                if(storable != null)
                {   // Only return actual cached objects
                    storables.Add(storable);
                }
            }
            return types;
        }

        private static bool OriginalIs<MyType>(IStorableObject storable) where MyType : class
        {
            return storable.OriginalDataObject is MyType;
        }

        /// <summary>
        /// Create dataobject in memory.
        /// </summary>
        public IDataObject CreateDataObject(string type)
        {
            var dataObject = client.CreateDataObject(type);
            // Only types that are persistent or defined in the dictionary get wrapped. FOREIGN,
            // compared ignoring case, is always returned unwrapped.
            if(dataObject is IPersistentDataObject || dictionary.GetObjectTypeDefinition(type) != null)
            {   // Only wrap those data objects that can be persisted
                if(String.Compare(type, "FOREIGN", true) != 0)
                {
                    return new StoreCreateDataObject(dataObject, dictionary);
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Forwards to object.LinkChild.
        /// Could be done differently if stability would not be an issue,
        /// e.g. deferreing changes in memory to the 
        /// </summary>
        public bool LinkChildToParent(IDataObject parentAsDataObject, IDataObject childAsDataObject)
        {
            IStorableObject childAsStorable;
            var child = UnwrapStorableAs<IHierarchicalDataObjectModify>(childAsDataObject, out childAsStorable);
            if(child == null)
            {   // Not a valid child for this operation.
                return false;
            }
            var parent = parentAsDataObject as IHierarchicalDataObject;
            if(parent != null)
            {   // ... note that we don't need to call AddChild as it called back.
                child.Parent = parent;
                if(childAsStorable != null)
                {
                    var parentAsStorable = parent as IStorableObject;
                    if(parentAsStorable != null)
                    {   // Normal ... something is wrong if someone to try to LinkParentChild(null,child)
                        // ParentKey mirrors the in-memory link. It is null when the parent is not
                        // cached.
                        childAsStorable.ParentKey = parentAsStorable.Key;
                    }
                    else
                    {
                        childAsStorable.ParentKey = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Forwards to object.AddChild,
        /// Could be done differently if stability would not be an issue.
        /// </summary>
        public bool LinkParentChild(IDataObject parentAsDataObject, IDataObject childAsDataObject, bool sameType)
        {
            IStorableObject childAsStorable;
            var child = UnwrapStorableAs<IHierarchicalDataObjectModify>(childAsDataObject, out childAsStorable);
            if(child == null)
            {   // Not a valid child for this operation.
                return false;
            }
            IStorableObject parentAsStorable;
            var parent = UnwrapStorableAs<IHierarchicalDataObject>(parentAsDataObject, out parentAsStorable);
            var parentMod = parent as IHierarchicalDataObjectModify;
            // With sameType set, the child is inserted only when parent and child have the same
            // runtime type. Otherwise only the child's Parent field is set, and the parent's
            // children are left as they are.
            if(parentMod != null && (!sameType || parentMod.GetType() == child.GetType()))
            {   // Insert
                parentMod.AddChild(child); // Sets parent
                if(parentAsStorable != null)
                {
                    // Clearing ChildKeys forces the next access to read the child keys from the
                    // repository again, so the cache stays consistent with the insert.
                    parentAsStorable.ChildKeys = null; // Cause new cached read from repository
                }
                child.Parent = parent;
            }
            else
            {
                if(parentAsStorable != null)
                {   // Just copy parent field and don't change children
                    // The storable wrapper is used as the parent, rather than the unwrapped
                    // original, so the child points at the cached instance.
                    child.Parent = (IHierarchicalDataObject)parentAsStorable;
                }
                else if(parent != null)
                {   // Only parent domain object (presumably being a valid storable object)
                    // We shouldn't really get here, because request to insert child without parent into itself is suspect
                    child.Parent = parent;
                }
            }
            if(childAsStorable != null)
            {
                if(parentAsStorable != null)
                {
                    childAsStorable.ParentKey = parentAsStorable.Key;
                }
                else
                {   // We shouldn't really get here, because request to insert child without parent into itself is suspect
                    childAsStorable.ParentKey = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Called by DataDictionary
        /// </summary>
        public void Discard(IStorableObject inMemoryObject)
        {
            // Only objects that wrap a StoreCreateDataObject are discarded. Everything else is
            // left alone.
            if(!OriginalIs<StoreCreateDataObject>(inMemoryObject))
            {   // Not our business ... defensive
                return;
            }
            // The ROID is marked deleted before the entry is removed, so the cache records the
            // deletion.
            cache.MarkDeleted(((IPersistentDataObject)inMemoryObject).ROID);
            cache.Remove(((IPersistentDataObject)inMemoryObject).ROID);
        }

        /// <summary>
        /// Called by DataDictionary.
        /// </summary>
        public void DiscardHierarchy(IStorableObject inMemoryObject)
        {
            if(!OriginalIs<StoreCreateDataObject>(inMemoryObject))
            {   // Not our business ... defensive
                return;
            }
            // Children are discarded before their parent, and the recursion bottoms out on leaves
            // with no children.
            foreach(IStorableObject child in ((IHierarchicalDataObject)inMemoryObject).Children)
            {   // Recursively discard children first
                DiscardHierarchy(child);
            }
            Discard(inMemoryObject);
        }

        /// <summary>
        /// Gets client.
        /// </summary>
        public IRepositoryClient Client { get { return client; } }

        /// <summary>
        /// Signal possibility (or lack of) to annotate and use data store.
        /// </summary>
        public bool CanAnnotate { get { return storeAnnotate != null; } }

        /// <summary>
        /// Signal possibility (or lack of) to delete.
        /// </summary>
        public bool CanDelete { get { return connection is IDataDelete; } }

        /// <summary>
        /// Store has the possibility to annotate under construction objects.
        /// All undersized objects are replaced with their annotated counterparts in the cache.
        /// </summary>
        private void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject, bool annotate)
        {
            IStorableObject storable;
            dataObject = UnwrapComplete<IDataObject>(dataObject, out storable);
            IStorableObject parentAsStorable;
            parent = UnwrapStorable<IPersistentDataObject>(parent, out parentAsStorable);

            // Catch OutAlreadyPresent and force discard of children.
            // Other exceptions may require this as well in the future.
            var mustDiscard = false;
            var alreadyPresent = false;
            IPersistentDataObject stored = null;
            try
            {
                if(annotate && storeAnnotate != null)
                {
                    storeAnnotate.StoreObjectAnnotateUnderConstruction(dataObject, parent, out stored);
                }
                else
                {
                    store.StoreObject(dataObject, parent, out stored);
                }
                // This is set only after the store call returns, so a failure inside the call
                // never counts as success.
                mustDiscard = true;
            }
            catch(OutAlreadyPresentException)
            {
                mustDiscard = true;
                alreadyPresent = true;
                throw;
            }
            finally
            {
                // A successful store and an OutAlreadyPresentException both set mustDiscard, so
                // the in-memory copies are dropped in either case. Any other exception leaves it
                // false, and the cache is left exactly as it was before the call.
                if(mustDiscard)
                {
                    // The discard, the parent invalidation and the replacement all run under one
                    // cache lock. Other threads therefore never see the old object removed and the
                    // new one not yet added.
                    lock(cache)
                    {
                        if(storable != null)
                        {
                            // Condition: Discard all children in memory
                            Discard(storable);
                        }
                        if(parentAsStorable != null)
                        {   // Condition: Parent is no longer valid in memory
                            // Clearing ChildKeys makes the next access read the child list from
                            // the repository again, so the newly stored child shows up there.
                            parentAsStorable.ChildKeys = null;
                        }
                        // After OutAlreadyPresentException, stored is still null. The else branch
                        // then returns null and lets the OutAlreadyPresentException propagate.
                        if(stored != null)
                        {   // Condition: Replace weak object with valid one in cache
                            // A stored object without a ROID cannot be keyed in the cache, so it
                            // is matched against the parent's children instead.
                            if(stored.ROID != null)
                            {
                                storedObject = cache.AddStorableObject(stored);
                            }
                            else 
                            {   // DICOM-MEDIA workaround for repository bug fix
                                storedObject = FixDicomMediaChildren(parentAsStorable, parent, stored, 0);
                            }
                        }
                        else
                        {   // Unspecified exception
                            storedObject = null;
                            if(!alreadyPresent)
                            {
                                throw new FailException("Stored object is null without a relevant exception");
                            }
                        }
                    }
                }
                else
                {   // Condition: Excplicitly return weak object
                    storedObject = null;
                }
            }
        }

        private IPersistentDataObject FixDicomMediaChildren(IStorableObject parentAsStorable, IPersistentDataObject parent, IPersistentDataObject stored, int recurse)
        {
            // DICOM-MEDIA work around for real strange problems repository has with DICOM-MEDIA
            // First check if old parent has no identity and is Image
            ObjectTypeLevel level = RepositoryUtil.GetObjectTypeLevel(stored);
            bool done;
            // Walks upward only while the parent has no ROID. The first call must be at Image
            // level, and each deeper call increments recurse, so recurse > 0 lets the walk
            // continue through any level. It stops at the first ancestor that has a ROID.
            if(parent.ROID == null && (recurse > 0 || level == ObjectTypeLevel.Image))
            {   // Preferably handle up-stream, so only use when gooing down-stream
                var parentParent = (IPersistentDataObject)((IHierarchicalDataObject)parent).Parent;
                parentParent = UnwrapStorable<IPersistentDataObject>(parentParent, out parentAsStorable);
                // The repaired parent comes back from the recursive call already resolved, so done
                // skips the second synchronize or access below.
                parent = FixDicomMediaChildren(parentAsStorable, parentParent, parent, recurse + 1);
                done = true;
                parentAsStorable = parent as IStorableObject;
            }
            else
            {
                done = false;
            }
            // Second try to repair current stored object
            var result = stored;
            // A child can only be matched under a parent that has a ROID. Otherwise the code falls
            // through to relinking the child to the unidentified parent.
            if(parent.ROID != null && ((recurse > 0) || (level == ObjectTypeLevel.Image)))
            {   // Parent should have ROID
                if(!done)
                {   // Record still not synchronized
                    if(parentAsStorable != null)
                    {
                        // Synchronize refreshes the cached parent so that its Children include the
                        // object just stored.
                        parentAsStorable.Synchronize();
                        parent = parentAsStorable;
                    }
                    else
                    {
                        // The parent is not cached, so a fresh copy is read from the repository by
                        // its ROID.
                        parent = ((IDataAccess)client.RepositoryConnection).AccessObject(parent.ROID);
                    }
                }
                var childrenListData = ((IHierarchicalDataObject)parent).Children;
                if(childrenListData != null && childrenListData.Count > 0)
                {   // OK found children that could (possibly) be this object ... look for a match
                    uint[] tags;
                    // The key tags depend on the parent's level, one level below it. For example,
                    // a Series parent compares children on the image key attributes. Any other
                    // level falls back to every tag of the stored object.
                    switch(RepositoryUtil.GetObjectTypeLevel(parent))
                    {
                        case ObjectTypeLevel.Root: tags = PIIMKeyAttributes.PatientKeyAttributeTags; break;
                        case ObjectTypeLevel.Patient: tags = PIIMKeyAttributes.StudyKeyAttributeTags; break;
                        case ObjectTypeLevel.Study: tags = PIIMKeyAttributes.ExaminationKeyAttributeTags; break;
                        case ObjectTypeLevel.Examination: tags = PIIMKeyAttributes.SeriesKeyAttributeTags; break;
                        case ObjectTypeLevel.Series: tags = PIIMKeyAttributes.ImageKeyAttributeTags; break;
                        default: tags = stored.AttributeTags; break;
                    }
                    var storedType = stored.Type;
                    foreach(IPersistentDataObject cand in childrenListData)
                    {   // Only identified objects can match
                        if(cand.ROID != null)
                        {
                            var candType = cand.Type;
                            // A candidate matches only when its type is equal and it is equal on
                            // every chosen key tag. The first match wins.
                            if(RepositoryUtil.ObjectTypeComparer.Compare(storedType, candType) == 0 && CompareUtil.CompareObjectsOnTags(stored, cand, tags) == CompareResult.Equal)
                            {   // Found it
                                result = cand as IStorableObject;
                                if(result == null)
                                {   // Fallback ... instantiate cached copy if not there
                                    // The candidate is not a storable object, so it is added to
                                    // the cache, and the cached instance is returned.
                                    result = cache.AddStorableObject(cand);
                                }
                                break; // Found what we wanted so get out of loop
                            }
                        }
                    }
                }
            }
            else
            {   // Back up parent diffused link by setting it on childersh
                // No identified parent is available, so the parent link is set on the stored
                // object itself, and the unidentified object is returned.
                LinkChildToParent(parent, stored);
            }
            return result;
        }


        /// <summary>
        /// Store list has the possibility to annotate under construction objects.
        /// As a matter of efficiency on the client, no old instances are listed for update in case of annotations in the cache.
        /// </summary>
        private void StoreObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjects, bool annotate)
        {
            List<IStorableObject> storables;
            dataObjectCltn = UnwrapComplete<IDataObject>(dataObjectCltn, out storables);
            IStorableObject parentAsStorable;
            parent = UnwrapStorable<IPersistentDataObject>(parent, out parentAsStorable);

            // Catch OutAlreadyPresent and force discard of children.
            // Other exceptions may require this as well in the future.
            var mustDiscard = false;
            IList stored = null;
            try
            {
                if(annotate && storeAnnotate != null)
                {
                    storeAnnotate.StoreObjectsAnnotateUnderConstruction(dataObjectCltn, parent, out stored);
                }
                else
                {
                    store.StoreObjects(dataObjectCltn, parent, out stored);
                }
                mustDiscard = true;
            }
            catch(OutAlreadyPresentException)
            {
                mustDiscard = true;
                throw;
            }
            finally 
            {
                if(mustDiscard)
                {
                    lock(cache)
                    {
                        foreach(IStorableObject storable in storables)
                        {
                            if(storable != null)
                            {
                                // Condition: Discard all children in memory
                                Discard(storable);
                            }
                        }
                        if(parentAsStorable != null)
                        {   // Condition: Parent is no longer valid in memory
                            parentAsStorable.ChildKeys = null;
                        }
                        if(stored != null)
                        {   // Condition: Replace weak objects with valid one in cache
                            storedObjects = new List<IPersistentDataObject>(stored.Count);
                            foreach(IPersistentDataObject p in stored)
                            {
                                var result = p;
                                if(result.ROID != null)
                                {
                                    result = cache.AddStorableObject(result);
                                }
                                else
                                {   // DICOM-MEDIA workaround for repository bug fix
                                    result = FixDicomMediaChildren(parentAsStorable, parent, result, 0);
                                }
                                storedObjects.Add(result);
                            }
                        }
                        else
                        {   // Condition: Excplicitly return weak objects
                            storedObjects = null;
                        }
                    }
                }
                else 
                {   // Condition: Excplicitly return weak objects
                    storedObjects = null;
                }
            }
        }


        /// <summary>
        /// Annotate dataobject before storing.
        /// </summary>
        public void StoreObjectAnnotateUnderConstruction(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject)
        {
            StoreObject(dataObject, parent, out storedObject, true);
        }

        /// <summary>
        /// Annotate list of dataobjects on the same level in the dictionary before storing.
        /// </summary>
        public void StoreObjectsAnnotateUnderConstruction(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjectCltn)
        {
            StoreObjects(dataObjectCltn, parent, out storedObjectCltn, true);
        }


        /// <summary>
        /// Store dataobject and align with in memory copy prior to object storage,
        /// </summary>
        public void StoreObject(IDataObject dataObject, IPersistentDataObject parent, out IPersistentDataObject storedObject)
        {
            StoreObject(dataObject, parent, out storedObject, false);
        }

        /// <summary>
        /// Store list of dataobjects on the same level in the dictionary and align with in memory copy prior to object storage,
        /// </summary>
        public void StoreObjects(IList dataObjectCltn, IPersistentDataObject parent, out IList storedObjectCltn)
        {
            StoreObjects(dataObjectCltn, parent, out storedObjectCltn, false);
        }

        /// <summary>
        /// Allocate bulk in the store if the underlying options allows it.
        /// </summary>
        /// <param name="size">Nominal size of allocation.</param>
        /// <param name="commonObjectROID"></param>
        /// <param name="attributeTag">uint?</param>
        public IBulkDataCluster AllocContextualBulkCluster(long size, string commonObjectROID, uint attributeTag)
        {
            // A contextual allocation that fails with FailException is logged and then falls back
            // to a plain allocation. Other exceptions propagate to the caller.
            if(contextualClusterFactory != null)
            {
                try
                {
                    return contextualClusterFactory.AllocContextualBulkCluster(size, commonObjectROID, attributeTag);
                }
                catch(FailException fe)
                {
                    Logging.Log.LogInfoAlways(LogEvent.StoreCreate, "Unable to alocate contextual bulk", fe);
                }
            }
            return AllocBulkCluster(size);
        }

        /// <summary>
        /// Allocate bulk in the store if the underlying options allows it.
        /// </summary>
        /// <param name="size">Nominal size of allocation.</param>
        private IBulkDataCluster AllocBulkCluster(Int64 size)
        {
            if(clusterFactory != null)
            {
                return clusterFactory.AllocBulkCluster(size);
            }
            // With no factory, this instance serves as the cluster. It creates standalone
            // BulkData, and Extend and Truncate do nothing.
            return this;
        }

        /// <summary>
        /// Implements IBulkDataCluster.CreateBulkData
        /// </summary>
        IBulkData IBulkDataCluster.CreateBulkData(Int64 size)
        {
            var result = new BulkData();
            result.Init(size);
            return result;
        }

        void IBulkDataCluster.Extend(Int64 size)
        {
        }

        void IBulkDataCluster.Truncate()
        {
        }

        /// <summary>
        /// Close the store.
        /// </summary>
        public void CloseRepositoryConnection()
        {
        }

        /// <summary>
        /// Forwards to client.
        /// </summary>
        public IHierarchicalDataObject Root { get { return client.Root; } }

        /// <summary>
        /// Current dictionary modality descriptor.
        /// </summary>
        public string DataDictionaryIdIssuer { get { return dictionary.DataDictionaryIdIssuer; } }

        /// <summary>
        /// Current dictionary modality descriptor.
        /// </summary>
        public string DataDictionaryIdModality { get { return dictionary.DataDictionaryIdModality; } }

        /// <summary>
        /// Current dictionary version descriptor.
        /// </summary>
        public string DataDictionaryIdVersion { get { return dictionary.DataDictionaryIdVersion; } }

        /// <summary>
        /// Get current data dictionary.
        /// </summary>
        public IDataDictionary Dictionary { get { return dictionary; } }

        /// <summary>
        /// Delete persistent data object from the repository.
        /// </summary>
	    public void DeleteObject(IPersistentDataObject dataObject)
        {
            var storable = dataObject as IStorableObject;
            IStorableObjectKey key;
            if(storable != null)
            {   // Include "identity" tests so another child cannot sneek in while the parent key is updated in cache
                // Key is contaminated with cache if set ... force set it before anything else
                dataObject = (IPersistentDataObject)storable.OriginalDataObject;
                key = storable.Key;
                var par = storable.TryGetParentKey;
                storable = par == null ? null : par.StorableObject;
            }
            else
            {
                key = null;
            }
            // If this throws, the cached parent's child list is left unchanged.
            client.DeleteObject(dataObject); // Might throw NotPresentException ... try harder next time.
            if(storable != null)
            {   // Update current cached parent if alive
                lock(cache)
                {
                    var children = storable.TryGetChildKeys;
                    if(children != null)
                    {
                        for(var i = 0; i < children.Count; i++)
                        {
                            var cachedKey = (IStorableObjectKey)children[i];
                            // Matching uses reference identity, so only this exact key instance is
                            // removed, and a different key that happens to compare equal is left
                            // in place.
                            if(ReferenceEquals(key, cachedKey))
                            {
                                // Removal stops after the first match, which stays index-safe
                                // because the loop breaks right away.
                                children.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete list of persitttent data objects from the repository.
        /// Deleted objects will be retured in deletedObjectCltn.
        /// Any deleted objects are replaced with unkeyed instances of themselves with the purpose of causing
        /// them to be unmodifyable and thus in accorddance with the sdk specification.
        /// Returned not present and protected exceptions are simply ignored. Other exceptions are transcribed to FailException.
        /// </summary>
        public void DeleteObjects(IList dataObjectCltn, out IList deletedObjectCltn)
        {
            // Capacity is set to the input count. The result may hold fewer items, because objects
            // that fail are skipped.
            deletedObjectCltn = new ArrayList(dataObjectCltn.Count); // Faster than list growing
            foreach(IPersistentDataObject dataObject in dataObjectCltn)
            {
                try
                {
                    DeleteObject(dataObject);
                    // Return objects that have been deleted, but not objects that are failed on
                    deletedObjectCltn.Add(dataObject);
                }
                // Other exceptions that come from the repository must cause failexception/disconanection.
                // Not much further should in theory be done with a BRS here ... but some say that BRS rather fail than crash
                catch(NoConnectionException)
                {
                    // A lost connection is rethrown unchanged so that the caller can react to the
                    // disconnect itself.
                    throw;
                }
                catch(NotPresentException)
                {
                    // Partial result specifically on the repository
                }
                catch(InProtectedException)
                {
                    // Partial result specifically on the repository
                }
                catch(Exception ex)
                {
                    // Any other failure stops the loop. Objects deleted before it stay deleted,
                    // but the partial list is not returned, because the exception escapes.
                    throw new FailException("Exception when deleting using StoreCreate", ex);
                }
            }
        }
    }
}

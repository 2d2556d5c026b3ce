using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{

    /// <summary>
    /// RepositoryCache maps roids to StorableObjects.
    /// 
    /// It is thus the memory version of the local portion of a repository.
    /// </summary>
    /// <remarks>
    /// The dispose part for the RepositoryCache class is just for
    /// CoverityAllocResourceNotFreed error.
    /// Since Clear() does not clear the ROOTObject, we need to dispose whatever is left
    /// at Disposing path.
    /// </remarks>
    public class RepositoryCache : IRepositoryCache, IDisposable
    {
        private static int roidID = 0;
        internal Dictionary<string, CacheObjectLock> roidToObject;
        protected IRepositoryClient client;
        protected IDataRepositoryConnection connection;

        protected IStorableObject rootObject;

        private int lockedObjectsInCache = 0;
        /// <summary>
        /// Entries are weak, so this list never keeps a non-persistent wrapper alive by itself.
        /// Dead entries are pruned during lookups and during Clear.
        /// </summary>
        private readonly List<WeakReference> nonPersistentObjects = new List<WeakReference>();

        /// <summary>
        /// Constructs the repository cache of the repository client.
        /// </summary>
        public RepositoryCache(IRepositoryClient theRepositoryClient)
        {
            // Lookups ignore case, so roids that differ only in letter case share one cache entry.
            // The dictionary is presized to avoid rehashing while it fills.
            roidToObject = new Dictionary<string, CacheObjectLock>(3071, StringComparer.OrdinalIgnoreCase);
            client = theRepositoryClient;
            connection = client.RepositoryConnection;
        }

        /// <summary>
        /// Add a data object to this cache. 
        /// </summary>
        /// <remarks>
        /// If an object with the same roid is already in the cache, then it is returned.
        /// </remarks>
        /// <param name="dataObject">object to add to cache. Should contain a roid.</param>
        /// <returns>storable object in the cache.</returns>
        public virtual IStorableObject AddStorableObject(IDataObject dataObject)
        {
            // A null data object yields null. If the roid is already cached, the existing wrapper
            // is returned and the new data object is ignored.
            if (dataObject == null) return null;
            string roid = GetROID(dataObject);
            IStorableObject cachedStorableObject = GetCachedStorableObject(roid);
            if (cachedStorableObject == null)
            {
                // CreateStorableObject also puts the new wrapper into roidToObject, so the next
                // call with the same roid finds it.
                cachedStorableObject = CreateStorableObject(null, dataObject, null, roid);
                // if the data object is not persistent and this is a new storable object
                // (not already in the cache) we'll add it to a separate list of the
                // cache (that is unlimited), such that we can find this
                // non-persistent object when adding the same data object later.
                // This warrants some non-persistent objects to remain in memory
                // during the entire session (although the assumption was/is that most non-persistent data objects,
                // will be derived objects, and will not consume memory).
                if (!(dataObject is IPersistentDataObject))
                {
                    nonPersistentObjects.Add(new WeakReference(cachedStorableObject));
                }
            }
            return cachedStorableObject;
        }

        /// <summary>
        /// Add a non data object to this cache. 
        /// </summary>
        /// <param name="fakeParent">Parent of non data object.</param>
        /// <param name="dataObject">Non data object, this should not contain a roid</param>
        /// <returns>storable object in the cache.</returns>
        /// <remarks>
        /// a repository that does not have access to PIMCDataImpl package cannot 
        /// directly check if an given IDataObject is actually a derived one.
        /// While it is possible to get the storable object in the cache for testing
        /// if the dataObject is non-persistent (returned storable object does not have original object)
        /// this does not cause considerable performance-hit, as there is this special "Add" which
        /// assumes the given dataObject is not-persistent (as caller knows the object is not persistent).
        /// </remarks>
        public virtual IStorableObject AddNonStorableObject(IStorableObject fakeParent, IDataObject dataObject)
        {
            if (dataObject == null) return null;
            string roid = GetROID(dataObject);
            IStorableObject cachedStorableObject = GetCachedStorableObject(roid);
            if (cachedStorableObject == null)
            {
                // fakeParent is dereferenced here, so it must not be null whenever the roid is not
                // already cached.
                cachedStorableObject = CreateStorableObject(fakeParent.Key, dataObject, null, roid);
                // because the data object is not persistent for sure
                // (the caller told us so, otherwise we would have called Add), and
                // this is a new storable object
                // (not already in the cache) we'll do additional work,
                // we will add it to a separate list of the
                // cache (that is unlimited), such that we can find this
                // non-persistent object when adding the same data object later.
                // (contrary to the general "Add" method, this avoids table searching,
                // as this Add assumes the caller knows the dataObject is not persistent).
                nonPersistentObjects.Add(new WeakReference(cachedStorableObject));
            }
            return cachedStorableObject;
        }

        private IStorableObject GetCachedNonPersistent(IDataObject dataObject)
        {
            IStorableObject result = null;

            // The loop walks backwards so that RemoveAt(i) does not shift entries that are still
            // to be visited. Every later match overwrites result, so when several entries wrap the
            // same data object, the one with the lowest index wins.
            for (int i = (nonPersistentObjects.Count - 1); i >= 0; i--)
            {
                try
                {
                    IStorableObject cachedObject = null;

                    if (nonPersistentObjects[i].IsAlive)
                    {
                        cachedObject = (IStorableObject) nonPersistentObjects[i].Target;
                    }

                    if (cachedObject != null)
                    {
                        // This compares references, not values. Only the very same data object
                        // instance finds its earlier wrapper.
                        if (cachedObject.OriginalDataObject == dataObject)
                        {
                            result = cachedObject;
                        }
                    }
                    else
                    {
                        // The target was collected between the IsAlive check and the read, or was
                        // never alive, so the slot is dropped.
                        nonPersistentObjects.RemoveAt(i);
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading an entry discards that entry rather than aborting
                    // the lookup.
                    nonPersistentObjects.RemoveAt(i);
                }
            }
            return result;
        }

        /// <summary>
        /// This uses statistics on non-locked cache objects determining the occurrences per objecttype.
        /// </summary>
        /// <remarks>
        /// This is merely the re-implementation of CacheTest method 'SimplestRepoObjectKeyStatistics'. 
        /// </remarks>
        public System.Collections.Generic.IDictionary<string, int> OccurrencesPerObjectType
        {
            get
            {
                // Ordinal keys make type names that differ in case count separately. A missing
                // object or a missing type is counted under "<null>".
                System.Collections.Generic.IDictionary<string, int> occurrencesPerObjectType
                    = new System.Collections.Generic.Dictionary<string, int>(27,
                        System.StringComparer.Ordinal);

                try
                {
                    foreach (CacheObjectLock cacheObjectLock in roidToObject.Values)
                    {
                        IStorableObject objectInCache = cacheObjectLock.StorableObject;
                        string possibleObjectType;
                        if (objectInCache != null)
                        {
                            possibleObjectType = objectInCache.ObjectType ?? "<null>";
                        }
                        else
                        {
                            possibleObjectType = "<null>";
                        }
                        int countSoFar;
                        occurrencesPerObjectType.TryGetValue(possibleObjectType, out countSoFar);
                        occurrencesPerObjectType[possibleObjectType] = countSoFar+1;
                    }
                }
                catch (InvalidOperationException)
                {
                    //happens also in CacheTest.SimplestRepoObjectKeyStatistics() sometimes (collection modified, don't know reason) ...
                    //this method is in CacheTest called very often so any returned stats will counteract the failing one

                    occurrencesPerObjectType = null;
                    // no reporting, as no need to log such a specific cache failure, it's fine and will be done once success
                }
                return occurrencesPerObjectType;
            }
        }

        /// <summary>
        /// Add a collection of data objects to this cache.
        /// </summary>
        /// <seealso cref="AddStorableObject"/>
        /// <param name="dataObjects">objects to add to cache</param>
        /// <returns>ilist of storable objects in the cache.</returns>
        public virtual IList AddStorableObjects(IList dataObjects)
        {
            // A null list yields null. Null elements produce null entries in the result.
            if (dataObjects == null) return null;
            IList storableObjects = new ArrayList();
            foreach (IDataObject dataObject in dataObjects)
            {
                IStorableObject storableObject = AddStorableObject(dataObject);
                storableObjects.Add(storableObject);
            }
            return storableObjects;
        }

        /// <summary>
        /// Access for the IStorableObject that represents the data object with in the cache given the 
        /// storable object key.
        /// </summary>
        /// <remarks>
        ///  This method never attempts to retrieve objects from a persistent storage, but ONLY
        ///  from memory, and returns null in case it does not exist.
        /// </remarks>
        /// <param name="key">key that identifies the data object in the cache</param>
        /// <returns>storable object representation that is held in the cache.</returns>
        public virtual IStorableObject AccessStorableObject(IStorableObjectKey key)
        {
            if (key == null) return null;
            string roid = key.ROID;
            return GetStorableObject(key, roid);
        }

        /// <summary>
        /// Access for a list of IStorableObjects that represent the data objects with in the cache
        /// for a list of storable object keys.
        /// </summary>
        /// <remarks>
        /// <para>This method never attempts to retrieve objects from a persistent storage, but ONLY
        ///  from memory and returns null in cases that the key in the list does not exist.</para>
        /// 
        /// <para>Note that this logic has been separated (placed in one separate and uninterupted block) in order
        /// to increase the access speed of the collection for multiple ROIDs.</para>
        /// </remarks>
        /// <param name="keys">ilist of keys that represent the data objects in the cache.</param>
        /// <returns>ilist of storable objects that are held in the cache.</returns>
        public virtual IList AccessStorableObjects(IList keys)
        {
            if (keys == null) return null;
            return GetStorableObjects(keys, null);
        }

        /// <summary>
        /// Access for the IStorableObject that represents the data object with in the cache given the 
        /// roid.
        /// </summary>
        /// <remarks>
        /// This method never attempts to retrieve objects from a persistent storage, but ONLY
        /// from memory and returns null in cases that the roid does not exist.
        /// </remarks>
        /// <param name="roid">roid that identifies the data object in the cache</param>
        /// <returns>storable object that is held in the cache.</returns>
        public virtual IStorableObject AccessStorableObjectForROID(string roid)
        {
            if (roid == null) return null;
            return GetStorableObject(null, roid);
        }

        /// <summary>
        /// Access for a list of IStorableObjects that represent the data objects with in the cache
        /// for a list of data object roids.
        /// </summary>
        /// <remarks>
        /// This method never attempts to retrieve objects from a persistent storage, but ONLY
        /// from memory and returns null in cases that the item in the list does not exist.
        /// 
        /// <para>Note that this logic has been separated (placed in one separate and uninterupted block) in order
        /// to increase the access speed of the collection for multiple ROIDs.</para>
        /// </remarks>
        /// <param name="roids">ilist of roids that identify data objects in the cache</param>
        /// <returns>ilist of storable objects that are held in the cache.</returns>
        public virtual IList AccessStorableObjectsForROIDs(IList roids)
        {
            if (roids == null) return null;
            return GetStorableObjects(null, roids);
        }

        /// <summary>
        /// Remove a storable object from the cache identified with the key.
        /// </summary>
        /// <param name="key">key that identifies ithe object to remove.</param>
        /// <param name="removeFromParent">flag indicating whether the object 
        /// should also be removed from its parent storable object. </param>
        public virtual void RemoveStorableObject(IStorableObjectKey key, bool removeFromParent)
        {
            if (key == null) return;
            string roid = key.ROID;
            RemoveStorableObject(roid, removeFromParent);
        }

        /// <summary>
        /// Remove a series of storable object from the cache identified with the keys.
        /// </summary>
        /// <param name="keys">ilist of keys that identify the objects to remove.</param>
        /// <param name="removeFromParent">flag indicating whether the object 
        /// should also be removed from his parent storable object. </param>
        public virtual void RemoveStorableObjects(IList keys, bool removeFromParent)
        {
            if (keys == null) return;
            IList roids = KeysToRoids(keys);
            RemoveStorableObjectList(roids, removeFromParent);
        }

        /// <summary>
        /// Remove a storable object from the cache identified with the roid.
        /// </summary>
        /// <param name="roid">roid that identifies ithe object to remove.</param>
        /// <param name="removeFromParent">flag indicating whether the object 
        /// should also be removed from its parent storable object. </param>
        public virtual void RemoveStorableObjectForROID(string roid, bool removeFromParent)
        {
            if (roid == null) return;
            RemoveStorableObject(roid, removeFromParent);
        }

        /// <summary>
        /// Remove a series of storable object from the cache identified with the roids.
        /// </summary>
        /// <param name="roids">ilist of roids that identify ithe objects to remove.</param>
        /// <param name="removeFromParent">flag indicating whether the object 
        /// should also be removed from its parent storable object. </param>
        public virtual void RemoveStorableObjectsForROIDs(IList roids, bool removeFromParent)
        {
            if (roids == null) return;
            RemoveStorableObjectList(roids, removeFromParent);
        }

        /// <summary>
        /// Synchronize the cached storable object from the persistent data object that
        /// is retrieved by the connection of the client.
        /// </summary>
        public virtual void Synchronize(IStorableObject storableObject)
        {
            if (connection == null || storableObject == null) return;
            IStorableObjectKey key = storableObject.Key;
            // The root is refreshed from connection.Root, because it is not looked up by roid.
            if (storableObject != RootObject)
            {
                string roid = key.ROID;
                if (roid == null) return;
                // If the object has gone from the repository, Init receives null data.
                IDataObject dataFromConnection = RetrieveDataObject(roid, true);
                storableObject.Init(client, this, key, dataFromConnection);
            }
            else
            {
                IHierarchicalDataObject root = connection.Root;
                rootObject.Init(client, this, key, root);
            }
        }

        /// <summary>
        /// Get key for the parent data object.
        /// </summary>
        public virtual IStorableObjectKey GetParentKey(IHierarchicalDataObject dataObject)
        {
            if (dataObject == null) return null;
            IStorableObjectKey parentKey = null;
            IHierarchicalDataObject parent;
            try
            {
                parent = dataObject.Parent;
            }
            catch (NotPresentException nfe)
            {
                parent = null;
                Log.LogInfo(LogEvent.repositoryClientException, LogFormat.ClassName(this)
                  + "Failed to getParent for repository: " + client.RepositoryID
                  + ".", nfe);
            }
            // A missing parent becomes null here, and AddStorableObject returns null for it, so
            // the parent key is null.
            IStorableObject parentObject = AddStorableObject(parent);
            if (parentObject != null)
            {
                parentKey = parentObject.Key;
            }
            return parentKey;
        }

        /// <summary>
        /// Get keys for the child data objects.
        /// </summary>
        public virtual IList GetChildKeys(IHierarchicalDataObject dataObject)
        {
            IList childKeys = new ArrayList();
            // A null data object gives an empty list, never null.
            if (dataObject == null) return childKeys;
            IList children;
            try
            {
                children = dataObject.Children;
            }
            catch (NotPresentException)
            {
                // refrain from logging
                children = null;
            }
            if (children != null)
            {
                foreach (IDataObject child in children)
                {
                    IStorableObject storableObject = AddStorableObject(child);
                    // Children that cannot be wrapped are left out of the returned keys.
                    if (storableObject != null)
                    {
                        childKeys.Add(storableObject.Key);
                    }
                }
            }
            return childKeys;
        }

        /// <summary>
        /// Gets the root storable object in the cache.
        /// </summary>
        /// <remarks>It lazy instantiates the root object thus the 
        /// method is not thread safe but this method
        /// is only called upon session start or after a remote logout.</remarks>
        public virtual IStorableObject RootObject
        {
            get
            {
                // The root is created once, on first access. If the connection has no root, null
                // is returned and creation is retried on the next access.
                if (connection != null && rootObject == null)
                {
                    IHierarchicalDataObject root = connection.Root;
                    if (root == null)
                    {
                        Log.LogInfo(LogEvent.repositoryClientException, LogFormat.ClassName(this)
                      + "Failed to access root for repository: " + client.RepositoryID + ".");
                    }
                    else
                    {
                        rootObject = AddStorableObject(root);
                    }
                }
                return rootObject;
            }
        }

        /// <summary>
        /// Get the key for the root storable object.
        /// </summary>
        public virtual IStorableObjectKey RootKey
        {
            get
            {
                IStorableObjectKey rootKey = null;
                IStorableObject root = RootObject;
                if (root != null)
                {
                    rootKey = root.Key;
                }
                return rootKey;
            }
        }
        /// <summary>
        /// Clear the cache except for the roids and object type levels specified.
        /// This allows keeping some elements in the cache while removing things.
        /// </summary>
        /// <param name="roidsToKeep">roids of items (with their hierarchy) to keep.</param>
        /// <param name="lowestLevelToKeep">level of items to keep.</param>
        public virtual void Clear(Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic.ISet<string> roidsToKeep, ObjectTypeLevel lowestLevelToKeep)
        {
            // UNDEF and THREE_D both mean that every level is kept, so there is nothing to clear.
            if (lowestLevelToKeep == ObjectTypeLevel.UNDEF) // 255
            {
                return; // nothing to delete
            }
            if (lowestLevelToKeep == ObjectTypeLevel.THREE_D) // 7
            {
                return; // nothing to delete
            }
            // The removals are collected first and applied afterwards, because removing entries
            // while enumerating the dictionary would throw.
            var removeList = new List<KeyValuePair<string, CacheObjectLock>>(roidToObject.Count);
            var fakeChildrenDeleteList = new List<CacheObjectLock>(roidToObject.Count);

            lock (roidToObject)
            {
                // The filtered path is taken when anything is locked, a level is given, or roids
                // must be kept. Otherwise every entry except the root is removed.
                if ((lockedObjectsInCache > 0) || (lowestLevelToKeep != 0) ||
                    (roidsToKeep != null && roidsToKeep.Count > 0))
                {
                    // locked objects in cache -OR- filter on whichto keep objects.
                    // 1. this means iteration and retention of whatever should not be removed
                    // so compose the removeList.
                    if (LogEvent.repositoryCache.isOn)
                    {
                        Log.LogWarning(LogEvent.repositoryCache, "Some cache objects are retained as there is a Lock count on cached object or the objects are of an ObjectType that should be kept.");
                    }
                    foreach (KeyValuePair<string, CacheObjectLock> lockedPair in roidToObject)
                    {
                        // Locked entries, and entries in the hierarchy of a kept roid, are never
                        // removed here.
                        if (lockedPair.Value.CanDelete && ! lockedPair.Value.InHierarchyOf(roidsToKeep))
                        {
                            bool deleteRemoveableObject = true;
                            bool isFakeParent = false;
                            if (lowestLevelToKeep != 0)
                            {
                                IStorableObject storableObject = lockedPair.Value.StorableObject;
                                if (storableObject != null)
                                {
                                    ObjectTypeLevel objectTypeLevel = storableObject.ObjectTypeLevel;
                                    // Objects at or below the kept level stay, and SERIES_GROUP
                                    // objects stay whatever the level.
                                    if (objectTypeLevel <= lowestLevelToKeep)
                                    {
                                        deleteRemoveableObject = false;
                                    }
                                    else if (objectTypeLevel == ObjectTypeLevel.SERIES_GROUP)
                                    {
                                        deleteRemoveableObject = false;
                                    }
                                    if (!deleteRemoveableObject)
                                    {
                                        // At THREE_D or above there is no next level, so the
                                        // object cannot be a fake parent.
                                        if (objectTypeLevel < ObjectTypeLevel.THREE_D)
                                        {
                                            // A kept object whose next level down is not kept acts
                                            // as a fake parent. Its child keys are dropped later,
                                            // but the object itself stays. For example, with
                                            // lowestLevelToKeep at level 3, a level 3 object is a
                                            // fake parent because 4 > 3. A level 2 object is not,
                                            // because 3 is not greater than 3.
                                            ObjectTypeLevel fakeParentLevel = objectTypeLevel+1;
                                            isFakeParent = fakeParentLevel > lowestLevelToKeep;
                                        }
                                        else
                                        {
                                            isFakeParent = false;
                                        }
                                    }
                                }
                            }
                            if (deleteRemoveableObject)
                            {
                                removeList.Add(lockedPair);
                            }
                            else if (isFakeParent)
                            {
                                fakeChildrenDeleteList.Add(lockedPair.Value);
                            }
                        }
                    }
                }
                else // no locked items in cache -AND- no filter on whichto keep objects.
                {
                    // 2. this means complete deletion except for the root object, so just add the roidToObject values.
                    foreach (KeyValuePair<string, CacheObjectLock> unconditionalPair in roidToObject)
                    {
                        if (unconditionalPair.Value.StorableObject != rootObject)
                        {
                            removeList.Add(unconditionalPair);
                        }
                    }
                }

                // and
                // 3. do the actual deletion of cache objects by iterating  removeList (or merely the removeable locked cache objects).
                for (int i = 0; i < removeList.Count; i++)
                {
                    KeyValuePair<string, CacheObjectLock> cachedObjectLock = removeList[i];
                    CacheObjectLock cachedLock = cachedObjectLock.Value;
                    // Entries without a storable object are not removed from the dictionary by
                    // this loop.
                    if (cachedLock.StorableObject != null)
                    {
                        try
                        {
                            // A failure while detaching children is only logged, so that one bad
                            // entry does not stop the rest of the clear.
                            cachedLock.StorableObject.RemoveAllChildKeys();
                        }
                        catch (Exception ex)
                        {
                            if (LogEvent.details.IsOn)
                            {
                                Log.LogInfoAlways(LogEvent.details, "Error during Clear", ex);
                            }
                        }
                        // The order is: detach the children, dispose the storable object, drop the
                        // entry, then dispose the lock wrapper.
                        Dispose(cachedLock.StorableObject);

                        roidToObject.Remove(removeList[i].Key); // will only work for the storable object that is the hierarchy root

                        cachedLock.Dispose();
                    }
                }

                // 4. and (special case) remove children from fake roots whose parent has been removed, but whose own children not.
                //    i.e. we want to remove the fake parent, but not the hierarchy below it.
                for (int i = 0; i < fakeChildrenDeleteList.Count; i++)
                {
                    CacheObjectLock cachedLock = fakeChildrenDeleteList[i]; 
                    if (cachedLock.StorableObject != null)
                    {
                        // This drops only the child keys of the fake parent. The child entries
                        // that are kept stay in the dictionary.
                        cachedLock.StorableObject.RemoveAllChildKeys();
                    }
                }
                // hack for cleaning up nonPersistent objects, remove us so we don't cause an error
                if (nonPersistentObjects != null)
                {
                    for (int i = nonPersistentObjects.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            // Only entries that still report alive but yield a null target are
                            // pruned here. Any exception also drops the entry.
                            if (nonPersistentObjects[i].IsAlive)
                            {
                                IStorableObject cachedObject = (IStorableObject)nonPersistentObjects[i].Target;
                                if (cachedObject == null)
                                {
                                    nonPersistentObjects.RemoveAt(i);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            nonPersistentObjects.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the storable object associated with roid from the cache.
        /// </summary>
        /// <param name="roid">object id associated with the stored object.</param>
        /// <returns>the storable object associated with roid.</returns>
        public virtual IStorableObject GetCachedStorableObject(string roid)
        {
            // The roid must not be null, because the dictionary throws on a null key.
            CacheObjectLock cacheObjectLockContainer;
            if (roidToObject.TryGetValue(roid ,out cacheObjectLockContainer))
            {
                return cacheObjectLockContainer.StorableObject;
            }
            return null;
        }
        
        /// <summary>
        /// Put a storable object that is retrieved from a repository
        /// into this cache.
        /// </summary>
        /// <param name="roid">object id of object stored.</param>
        /// <param name="storableObject">cached object.</param>
        public virtual void Put(string roid, IStorableObject storableObject)
        {
            if (roid != null && storableObject != null)
            {
                CacheObjectLock cacheObjectLock = CreateCacheObjectLock(storableObject);
                Put(roid, cacheObjectLock);
            }
        }
        /// <summary>
        /// Put a lockable wrapper retrieved from a repository (its storable object)
        /// into this cache, as value for the key represented by the roid.
        /// </summary>
        /// <param name="roid">object id of object (lockable wrapper) stored.</param>
        /// <param name="lockableWrapper">cached lockable wrapper (with its storable object).</param>
        internal virtual void Put(string roid, CacheObjectLock lockableWrapper)
        {
            lock (roidToObject)
            {
                // The indexer overwrites any existing entry for the roid, with no disposal of the
                // previous wrapper.
                roidToObject[roid] = lockableWrapper;
            }
        }
        protected void Dispose(IStorableObject storableObject)
        {
            if (storableObject == null) return;
            var disposable = storableObject as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Remove the storable object that represents
        /// the data object identified by the given object id from this cache.
        /// </summary>
        /// <param name="roid">obejct id of object to remove.</param>
        /// <returns>removed storable object.</returns>
        public virtual IStorableObject Remove(string roid)
        {
            IStorableObject removedObject = null;
            CacheObjectLock item;
            if (roidToObject.TryGetValue(roid, out item))
            {
                // Locked objects are silently kept, and null is returned as if the roid were
                // absent.
                if (item.CanDelete)
                {
                    removedObject = item.StorableObject;
                    // Only the dictionary mutation is locked. The lookup and the CanDelete check
                    // above run without the lock.
                    lock (roidToObject)
                    {
                        roidToObject.Remove(roid);
                    }
                    item.Dispose();
                }
            }
            return removedObject;
        }

        private string GetROID(IDataObject dataObject)
        {
            string roid = null;
            if (dataObject != null)
            {
                // Persistent objects carry their own roid. Non-persistent ones can only reuse the
                // roid of a wrapper created earlier for the same instance.
                if (dataObject is IPersistentDataObject)
                {
                    roid = ((IPersistentDataObject)dataObject).ROID;
                }
                else
                {
                    IStorableObject cachedObject = GetCachedNonPersistent(dataObject);
                    if (cachedObject != null && cachedObject.Key != null)
                    {
                        roid = cachedObject.Key.ROID;
                    }
                }

                if (roid == null)
                {
                    if (LogEvent.repositoryCache.isOn)
                    {
                        Log.LogStackTrace(LogEvent.repositoryCache, new FailException("Incoming persistent data object do not have ROIDGenerating ROID based on object type"));
                    }
                    // This is a fallback roid built from the type and a process-wide counter. For
                    // example, a type "Image" with a counter that reaches 42 gives "Image_42".
                    // Interlocked keeps the counter unique across threads, but the same object
                    // gets a new roid on every call unless it is found in the non-persistent list
                    // first.
                    roid = string.Format(@"{0}_{1}", dataObject.Type, Interlocked.Increment(ref roidID));
                }
            }
            return roid;
        }

        private IStorableObject CreateStorableObject(IStorableObjectKey fakeParentKey, IDataObject dataObject,
                                                     IStorableObjectKey key, string roid)
        {
            if (key == null)
            {
                key = new StorableObjectKey(client, this, roid);
            }
            IStorableObject cachedStorableObject = CreateStorableObject();
            // The fake parent key is set before Init, so Init sees it.
            cachedStorableObject.ParentKey = fakeParentKey;
            cachedStorableObject.Init(client, this, key, dataObject);
            // When the client supports it, the cheaper full-access flag is applied to wrappers
            // that were not already in full access mode.
            if (!cachedStorableObject.ModeFullAccess)
            {
                ICheapAccess cheapAccess = client as ICheapAccess;
                if (cheapAccess != null)
                {
                    cachedStorableObject.ModeFullAccess = cheapAccess.FullAccessCheap;
                }
            }

            // Wrapped .NET data objects get their lazy content copied up front.
            if (dataObject is IDotnetWrapper)
            {
                cachedStorableObject.ForceCopyLazy();
            }
            Put(roid, cachedStorableObject);
            return cachedStorableObject;
        }

        private IStorableObject GetStorableObject(IStorableObjectKey key, string roid)
        {
            if (roid == null)
            {
                if (key == null)
                {
                    return null;
                }
                roid = key.ROID;
            }
            if (roid == null)
            {
                // This is reached when a key is given but its ROID is null.
                throw new FailException("roid == null");
            }
            IStorableObject storableObject = GetCachedStorableObject(roid);
            if (storableObject == null)
            {
                // Roids starting with "ROOT" are never fetched by roid from the connection. They
                // resolve to the lazily created root instead.
                if (roid.StartsWith("ROOT"))
                {
                    return RootObject;
                }

                // A roid that the connection does not know yields null, and nothing is cached for
                // it.
                IDataObject dataObject = RetrieveDataObject(roid,false);
                if (dataObject != null)
                {
                    storableObject = CreateStorableObject(null, dataObject, key, roid);
                }
            }
            return storableObject;
        }

        private IList GetStorableObjects(IList keys, IList roids)
        {
            if (roids == null)
            {
                if (keys == null)
                {
                    return null;
                }
                roids = KeysToRoids(keys);
            }

            // check whether there is no object in the cache already,
            // then immediately go to the efficient "RetrieveDataObjects" and "AddStorableObjects"
            bool oneFoundInCache = false;
            IEnumerator roidsEnumerator = roids.GetEnumerator();
            // The scan stops at the first cached hit. That is enough to choose between the batch
            // path and the per-roid path.
            while (roidsEnumerator.MoveNext() && oneFoundInCache == false)
            {
                string roid = (string)roidsEnumerator.Current;
                IStorableObject cachedObject = GetCachedStorableObject(roid);
                if (cachedObject != null)
                {
                    oneFoundInCache = true;
                }
            }


            // When nothing is cached, one batch call to the connection fetches every roid. If that
            // call fails, the result is null instead of a list.
            if (!oneFoundInCache)
            {
                // nothing in cache, so just retrieve them
                IList foundInPersistency = RetrieveDataObjects(roids);
                IList storableObjects = AddStorableObjects(foundInPersistency);
                return storableObjects;
            }


            // some objects are already in cache, so do the more technical approach
            IList resultList = new ArrayList();
            IEnumerator roidEnumerator = roids.GetEnumerator();
            IEnumerator keyEnumerator = null;
            if (keys != null)
            {
                keyEnumerator = keys.GetEnumerator();
            }
            while (roidEnumerator.MoveNext())
            {
                string roid = (string) roidEnumerator.Current;
                IStorableObjectKey key = null;
                // Keys and roids are paired by position. Once the keys run out, later roids are
                // looked up without a key.
                if (keyEnumerator != null && keyEnumerator.MoveNext())
                {
                    key = (IStorableObjectKey) keyEnumerator.Current;
                }
                IStorableObject storableObject = GetStorableObject(key, roid);
                // Roids that cannot be resolved are skipped, so the result can be shorter than the
                // input and positions may not line up.
                if (storableObject != null)
                {
                    resultList.Add(storableObject);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Retrieves a persistent data object from the connection.
        /// </summary>
        /// <param name="roid">object id of object retrieve.</param>
        /// <param name="synchronize">flag indicating synchonization is to be done.</param>
        /// <returns>data object retrieved.</returns>
        protected virtual IDataObject RetrieveDataObject(string roid, bool synchronize)
        {
            if (connection == null || roid == null)
            {
                return null;
            }

            IPersistentDataObject retrievedObject;
            try
            {
                retrievedObject = ((IDataAccess)connection).AccessObject(roid);
            }
            catch (NotPresentException nfe)
            {
                retrievedObject = null;
                if (LogEvent.repositoryClientException.isOn)
                {
                    Log.LogInfo(LogEvent.repositoryClientException,
                                LogFormat.ClassName(this) + "Failed to access the given roid : "+ PatientAnonymization.AnonymizePatientInfoForDeployment(roid)+ " for repository: " + client.RepositoryID + ".",
                                nfe);
                }
            }


            return retrievedObject;
        }

        /// <summary>
        /// Retrieves a list of persistent data objects from the connection.
        /// </summary>
        /// <param name="roids">ilist of object ids of objects retrieve.</param>
        /// <returns>ilist of data objects retrieved.</returns>
        protected virtual IList RetrieveDataObjects(IList roids)
        {
            if (connection == null || roids == null)
            {
                return null;
            }

            IList retrievedObjects;
            try
            {
                retrievedObjects = ((IDataAccess)connection).AccessObjects(roids);
            }
            catch (NotPresentException nfe)
            {
                retrievedObjects = null;
                if (LogEvent.repositoryClientException.isOn)
                {
                    Log.LogInfo(LogEvent.repositoryClientException,
                                LogFormat.ClassName(this) + "Failed to access given roid(s) : "+ PatientAnonymization.AnonymizePatientInfoForDeployment(roids),
                                nfe);
                }
            }

            return retrievedObjects;
        }
        protected virtual IStorableObject RemoveStorableObject(string roid, bool removeFromParent)
        {
            IStorableObject cachedStorableObject = GetCachedStorableObject(roid);
            if (cachedStorableObject == null)
            {
                return null;
            }

            // remove first: otherwise the Removal notification for the children (that goes out if remove their parent key)
            // becomes three times (messy) visible in the GUI.. but removes too child keys
            cachedStorableObject.RemoveAllChildKeys();

            if (removeFromParent)
            {
                // The parent loses this child only if the parent is itself cached.
                IStorableObjectKey parentKey = cachedStorableObject.TryGetParentKey;
                IStorableObject cachedStorableParentObject = null;
                if (parentKey != null)
                {
                    string proid = parentKey.ROID;
                    cachedStorableParentObject = GetCachedStorableObject(proid);
                }
                if (cachedStorableParentObject != null)
                {
                    cachedStorableParentObject.RemoveChildKey(cachedStorableObject.Key);
                }
            }

            // The child keys are already gone at this point. If the object is locked, Remove keeps
            // it in the cache anyway.
            Remove(roid);
            return cachedStorableObject;
        }

        private void RemoveStorableObjectList(IList roids, bool removeFromParent)
        {
            if (roids == null)
            {
                return;
            }
            IEnumerator roidEnumerator = roids.GetEnumerator();
            while (roidEnumerator.MoveNext())
            {
                // Null roids reach GetCachedStorableObject, where the dictionary lookup throws on
                // a null key.
                string roid = (string) roidEnumerator.Current;
                RemoveStorableObject(roid, removeFromParent);
            }
        }

        private static IList KeysToRoids(IList keys)
        {
            if (keys == null)
            {
                return null;
            }
            IList roids = new ArrayList();
            IEnumerator keyEnumerator = keys.GetEnumerator();
            while (keyEnumerator.MoveNext())
            {
                IStorableObjectKey key = (IStorableObjectKey) keyEnumerator.Current;
                string roid = key.ROID;
                roids.Add(roid);
            }
            return roids;
        }

        public virtual void ToStringBuffer(StringBuilder buffer)
        {
            if (roidToObject.Count == 0)
            {
                buffer.Append("Repository Cache: [Empty cache]");
                return;
            }
            buffer.Append("Repository Cache:");
            buffer.Append(SystemConstants.eol);
            // Without a root, each entry is rendered on its own. With a root, the cache is
            // rendered as the tree below the root.
            if (rootObject == null)
            {
                ICollection items = roidToObject.Values;
                IEnumerator e = items.GetEnumerator();
                while (e.MoveNext())
                {
                    StringBuilder subBuffer = new StringBuilder(buffer.ToString());
                    CacheObjectLock cacheObject = (CacheObjectLock) e.Current;
                    IStorableObject obj = cacheObject.StorableObject;
                    obj.ToStringBuffer(subBuffer);
                    buffer.Append(SystemConstants.eol);
                }
            }
            else
            {
                rootObject.TreeToStringBuffer(buffer, 0);
            }
            buffer.Append("End-Repository-Cache");
        }

        /// <summary>
        /// lock a cache object so that it cannot be deleted.
        /// </summary>
        /// <param name="roidToLock">ROID referencing an object to lock.</param>
        /// <returns>true when object has been locked.</returns>
        internal virtual bool LockROID(string roidToLock)
        {
            CacheObjectLock cacheObject;
            // A missing roid leaves the lock count unchanged and returns false.
            roidToObject.TryGetValue(roidToLock, out cacheObject);
            if (cacheObject != null)
            {
                // The count rises on every successful lock, even repeated locks of the same roid.
                // Clear only checks whether it is above zero.
                lockedObjectsInCache++;
                cacheObject.LockNode();
                return true;
            }
            return false;
        }

        /// <summary>
        /// unlock a cache object so that it can be deleted.
        /// </summary>
        /// <param name="roidToUnlock">ROID referencing an object to unlock.</param>
        /// <returns>true when object has been unlocked.</returns>
        internal virtual bool UnlockROID(string roidToUnlock)
        {
            CacheObjectLock cacheObject;
            if (roidToObject.TryGetValue(roidToUnlock, out cacheObject))
            {
                // Unlock decrements the count whenever the roid is present, whether or not it was
                // locked.
                lockedObjectsInCache --;
                cacheObject.UnlockNode();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mark a cache object as deleted: not essential for proper deletion of the cache object,
        /// but still intended to let the callers representing-object (storableObject) know that the cache object 
        /// has been deleted.
        /// </summary>
        /// <param name="roid">ROID provided to the cache object to be 'deleted'.</param>
        internal virtual void MarkDeleted(string roid)
        {
            CacheObjectLock cacheObject;
            if (roidToObject.TryGetValue(roid, out cacheObject))
            {
                // This flag alone does not remove the entry.
                cacheObject.Deleted = true;
            }
        }
        
        internal virtual void SetViewModeForHierarchy(IStorableObject current, bool viewMode)
        {
            CacheObjectLock cacheObject;
            // current and its key must be non-null. Only the entry for current itself is updated
            // here.
            string roid = current.Key.ROID;
            if (roidToObject.TryGetValue(roid, out cacheObject))
            {
                cacheObject.SetViewMode(viewMode);
            }
        }

        internal virtual CacheObjectLock CreateCacheObjectLock(IStorableObject storableObject)
        {
            // Overridable so that subclasses can supply their own lock wrapper.
            return new CacheObjectLock(storableObject);
        }

        internal virtual IStorableObject CreateStorableObject()
        {
            // Overridable so that subclasses can supply their own storable object type.
            return new StorableObject();
        }

        /// <summary>
        /// Dispose this repository cache.
        /// </summary>
        public virtual void Dispose()
        {
            // With no locks, Clear(null, 0) removes everything but the root. The root is then
            // removed separately. If it is locked, Remove leaves it in place.
            Clear(null, 0);
            if (rootObject != null)
            {
                // Remove only takes the entry out of the dictionary and disposes its lock wrapper.
                // It does not dispose the root storable object itself.
                Remove(rootObject.Key.ROID);
            }
        }
    }
}

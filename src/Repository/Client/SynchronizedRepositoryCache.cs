/*
 * Wraps the base repository cache so that its public operations run under one lock on the cache
 * instance. For DICOM media style repositories, it also resolves data objects by walking the
 * object hierarchy down from the root instead of retrieving each ROID directly. Many overrides
 * only add MethodImplOptions.Synchronized around the base call, and the access methods also
 * Refresh each returned wrapper. RetrieveDataObject and RetrieveDataObjects route lookups through
 * BrowseForRoid, which uses BuildRoids to split a ROID into one ROID per level and Browse to
 * descend level by level, filling browsedRoidsCache with every child it reads. Remove and a
 * synchronizing RetrieveDataObject drop entries from that cache, and the internal Put links each
 * new lock to its parent's lock.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic;

using EvvaVex = Zentevik.EvvaVex;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	/// <summary>
	/// Thread-safe version of RepositoryCache.
	/// </summary>
	/// <since>0.1</since>
    public sealed class SynchronizedRepositoryCache : RepositoryCache,IRepositoryCache
    {
        /// <summary>
        /// Hierarchy depths used as indexes into the per-level ROID array that BuildRoids fills.
        /// MaxLevel, 7, is the array length, so the slots run from 0 (root) to 6 (frame).
        /// </summary>
        private const int RootLevel = 0;
        private const int PatientLevel = RootLevel + 1;
        private const int StudyLevel = PatientLevel + 1;
        private const int ExamLevel = StudyLevel + 1;
        private const int SeriesLevel = ExamLevel + 1;
        private const int InstanceLevel = SeriesLevel + 1;
        private const int FrameLevel = InstanceLevel + 1;
        private const int MaxLevel = FrameLevel + 1;

        /// <summary>
        /// Set only in the constructor. isDicomMedia switches retrieval to hierarchy browsing, and
        /// isDicomNetwork turns off parent-lock linking in the internal Put.
        /// </summary>
        private bool isDicomMedia;
        private bool isDicomNetwork;
        
        /// <summary>
        /// Maps ROIDs, compared case-insensitively, to data objects already met while browsing. It
        /// exists only when isDicomMedia is true, and it is a plain Dictionary with no lock of its
        /// own.
        /// </summary>
        private Dictionary<string, IPersistentDataObject> browsedRoidsCache;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="theRepositoryClient">The repository client this RepositoryCache is for.</param>
        /// <since>0.1</since>
        public SynchronizedRepositoryCache(IRepositoryClient theRepositoryClient) : 
            base(theRepositoryClient)
        {
            // The repository type picks the mode. Tera, query/retrieve and camera repositories
            // browse only when the connection is an IGetNativeRepositoryConnection and the
            // client's definition is not a memory repository. Network DICOM only sets
            // isDicomNetwork, and every other type leaves both flags false and uses the base
            // retrieval unchanged.
            RepositoryType repositoryType = EvvaVex.Private.Base.Utilities.Repository.RepositoryUtil.GetRepositoryType(theRepositoryClient.RepositoryDefinition);
            switch (repositoryType)
            {
                case RepositoryType.Tera:
                case RepositoryType.QueryRetrieveServiceClass:
                case RepositoryType.CmrCamera:
                    if (theRepositoryClient.RepositoryConnection is IGetNativeRepositoryConnection && !EvvaVex.Private.Base.Utilities.DataAccess.MemoryRepositoryUtil.IsMemoryRepository(client.RepositoryDefinition))
                    {
                        isDicomMedia = true;
                        // Initial capacity chosen to prevent rehashing
                        browsedRoidsCache = new Dictionary<string, IPersistentDataObject>(3071, StringComparer.OrdinalIgnoreCase);
                    }
                    break;
				case RepositoryType.NetworkDicom:
					isDicomNetwork = true;
					break;
            }
        }

        /// <summary>
        /// Synchronized AccessStorableObject.
        /// </summary>
        /// <param name="key">The key a distinguishes which wrapper is to be returned.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObject AccessStorableObject(IStorableObjectKey key)
        {
            // The cast expects every wrapper the base cache returns to be an
            // ISynchronizedStorableObject. A non-null result is refreshed before it is returned,
            // and null passes through unchanged.
            ISynchronizedStorableObject storableObject = (ISynchronizedStorableObject) base.AccessStorableObject(key);

            if (storableObject != null)
            {
                storableObject.Refresh();
            }

            return storableObject;
        }

        /// <summary>
        /// Synchronized AccessStorableObjectForROID.
        /// </summary>
        /// <param name="roid">The ROID uniquely identifying the wrapper to be returned.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObject AccessStorableObjectForROID(string roid)
        {
            // Works like AccessStorableObject but looks up by ROID; a null result is returned as
            // is, without a refresh.
            ISynchronizedStorableObject storableObject = (ISynchronizedStorableObject)base.AccessStorableObjectForROID(roid);

            if (storableObject != null)
            {
                storableObject.Refresh();
            }
            return storableObject;
        }

        /// <summary>
        /// Synchronized AccessStorableObjects.
        /// </summary>
        /// <param name="keys">The list of keys.</param>
        /// <returns>Returns a list of ISynchronizedStorableObjects.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IList AccessStorableObjects(IList keys)
        {
            // Each entry of the returned list is refreshed in turn; null entries stay in the list
            // but are not refreshed.
            IList storableObjects = base.AccessStorableObjects(keys);

            foreach (ISynchronizedStorableObject obj in storableObjects)
            {
                if (obj != null)
                {
                    obj.Refresh();
                }
            }

            return storableObjects;
        }

        /// <summary>
        /// Synchronized AccessStorableObjectsForROIDs.
        /// </summary>
        /// <param name="roids">The list of key.roid.</param>
        /// <returns>Returns a list of ISynchronizedStorableObjects.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IList AccessStorableObjectsForROIDs(IList roids)
        {
            IList storableObjects = base.AccessStorableObjectsForROIDs(roids);

            // Unlike AccessStorableObjects, this tolerates a null list from the base and returns
            // it as null.
            if (storableObjects != null)
            {
                foreach (ISynchronizedStorableObject obj in storableObjects)
                {
                    if (obj != null)
                    {
                        obj.Refresh();
                    }
                }
            }

            return storableObjects;
        }

		protected override IDataObject RetrieveDataObject(string roid, bool synchronize)
        {
            // With no connection or no ROID there is nothing to retrieve, so null is returned
            // before any mode check.
            if (connection == null || roid == null)
            {
                return null;
            }

            if (isDicomMedia)
            {
                // A synchronizing retrieve first drops any browsed copy, so BrowseForRoid, which
                // checks the cache first, cannot later return the old entry. A plain retrieve goes
                // through the browse cache instead.
                if (synchronize)
                {
                    browsedRoidsCache.Remove(roid);
                    return base.RetrieveDataObject(roid, true);
                }

                return BrowseForRoid(roid);
            }

            return base.RetrieveDataObject(roid, synchronize);
        }

        protected override IList RetrieveDataObjects(IList roids)
        {
            if (connection == null || roids == null)
            {
                return null;
            }

            if (isDicomMedia)
            {
                // Each ROID is browsed in order, giving one result entry per input ROID. A ROID
                // the browse cannot resolve throws NotPresentException and aborts the whole list.
                ArrayList dataObjects = new ArrayList(roids.Count);
                foreach (string roid in roids)
                {
                    dataObjects.Add(BrowseForRoid(roid));
                }
                return dataObjects;
            }
            
            return base.RetrieveDataObjects(roids);
        }
        
        private IDataObject BrowseForRoid(string roid)
        {
            IPersistentDataObject cached;
            // A hit returns at once. Entries are dropped only by Remove and by a synchronizing
            // RetrieveDataObject, and they are overwritten when a parent's children are cached
            // again.
            if (browsedRoidsCache.TryGetValue(roid, out cached))
            {
                return cached;
            }

            // A ROID with no '+', or one that starts with '+', has no type prefix to parse, so it
            // is fetched directly without synchronizing.
            int index = roid.IndexOf('+');
            if (index <= 0 )
            {
                return base.RetrieveDataObject(roid, false);
            }

            // parse ROID
            string type = roid.Substring(0, index);
            // The search for "+<PATIENT>" starts at the first '+', and delegatorRoid keeps
            // everything after that '+'. For "X+<PATIENT>a<STUDY>b" the type is "X" and
            // delegatorRoid is "<PATIENT>a<STUDY>b". When the marker is absent, IndexOf gives -1
            // and delegatorRoid becomes the whole ROID.
            index = roid.IndexOf("+<PATIENT>", index);
            string delegatorRoid = roid.Substring(index + 1);

            // The definition is null for a type unknown to the dictionary, and BuildRoids then
            // treats the ROID as instance level.
            IDataObjectTypeDefinition definition = client.Dictionary.GetObjectTypeDefinition(type);

            // build roids at each level
            string[] roids = new string[MaxLevel];
            // requested is the array slot holding the asked-for ROID; slots 1 through requested
            // are all filled, one per level down to it.
            int requested = BuildRoids(type, definition, roid, delegatorRoid, roids);

            // browse till the requested level
            IPersistentDataObject parent = (IPersistentDataObject)RootObject.OriginalDataObject;
            // Browsing starts from the data object behind the root wrapper at slot 0 and descends
            // one slot per call until requested is reached; a null anywhere along the path comes
            // back as null.
            cached = Browse(parent, RootLevel, roids, requested);
            if (cached == null)
            {
                // A failed browse is logged with the current stack trace before
                // NotPresentException reports the ROID.
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogFailed(LogEvent.StoreCreate, "Exception stack while processing data" + Environment.NewLine + " Stack trace: " + Environment.StackTrace);
                throw new NotPresentException(roid);
            }
            return cached;
        }
        
        private int BuildRoids(string typeName, IDataObjectTypeDefinition definition, string roid, string delegatorRoid, string[] roids)
        {
            // Without a type definition the level defaults to InstanceLevel, which later makes the
            // Series definition the type for the level above.
            int level = definition != null ? EvvaVex.Private.Base.Utilities.Repository.IsKindOfCache.HierarchyLevel(typeName) : InstanceLevel;

            int index;
            string childDelegatorRoid;
            // A patient-level type ends the recursion at slot 1. Every other type first builds the
            // slots above it and then takes the next slot.
            if (level == PatientLevel)
            {
                index = PatientLevel;
            }
            else 
            {
                // An exam passes the delegator ROID unchanged to its parent, while study-, series-
                // and instance-level types cut off the last '<' segment: for "<PATIENT>a<STUDY>b"
                // the parent gets "<PATIENT>a". A delegator ROID with no '<' cannot be split and
                // throws FailException.
                if (level == ExamLevel)
                {
                    childDelegatorRoid = delegatorRoid;
                    level = ExamLevel;
                }
                else if (level <= InstanceLevel)
                {
                    int split = delegatorRoid.LastIndexOf('<');
                    if ( split == -1)
                    {
                        throw new EvvaVex.Public.Exceptions.FailException("Unexpected roid format for type '"+typeName+"' "+roid);
                    }
                    childDelegatorRoid = delegatorRoid.Substring(0, split);
                }
                else
                {
                    // check whether the super type should be displayed
                    childDelegatorRoid = delegatorRoid;
                    // Types deeper than instance level, such as frames, keep the delegator ROID.
                    // The loop climbs definition.Parent until the parent's level is InstanceLevel
                    // or less, leaving definition at the last ancestor deeper than instance level;
                    // its Parent is then used as the next type.
                    IDataObjectTypeDefinition parent = definition.Parent;
                    int parentLevel = EvvaVex.Private.Base.Utilities.Repository.IsKindOfCache.HierarchyLevel(parent.Name);
                    while (parentLevel > InstanceLevel)
                    {
                        definition = parent;
                        parent = definition.Parent;
                        parentLevel = EvvaVex.Private.Base.Utilities.Repository.IsKindOfCache.HierarchyLevel(parent.Name);
                    }
                }

                // determine the childs type: try child of the parent
                IDataObjectTypeDefinition child;
                // The type for the level above is definition.Parent, followed along its Super
                // chain to the last type that has no Super; with no definition, the Series type is
                // used.
                if (definition != null)
                {
                    child = definition.Parent;
                    if (child != null)
                    {
                        IDataObjectTypeDefinition parentsChild = child.Super;
                        //find the lowest child
                        while (parentsChild != null)
                        {
                            child = parentsChild;
                            parentsChild = child.Super;
                        }
                    }
                }
                else
                {
                    // proceed with the child of a series
                    child = client.Dictionary.GetObjectTypeDefinition("Series");
                }

               // The parent type's name is upper-cased for the recursive call, and this type's
               // slot is one past the slot the parent chain ends on. With a Patient, Study, Exam,
               // Series, Instance chain, the slots equal the level constants 1 to 5.
               index = BuildRoids(child.Name.ToUpperInvariant(), child, roid, childDelegatorRoid, roids) + 1;
            }
            // A frame-level slot stores the full ROID as given. Higher levels store their type
            // name, a '+' and their delegator ROID, e.g. "STUDY+<PATIENT>a<STUDY>b".
            if (level > InstanceLevel)
            {
                roids[index] = roid;
            }
            else
            {
                roids[index] = typeName + "+" + delegatorRoid;
            }
            return index;
        }

        private IPersistentDataObject Browse(IPersistentDataObject parent, int parentLevel, string[] roids, int requestedLevel)
        {
            // A missing parent ends the descent with null, which BrowseForRoid turns into
            // NotPresentException.
            if (parent == null)
            {
                return null;
            }
            // try to get child by roid, child = parent(from level) + 1(default)
            int level = parentLevel + 1;

            // The lookup relies on BuildRoids having filled this slot; every slot from 1 to the
            // requested one is set.
            string lookup = roids[level];

            IPersistentDataObject child;
            // On a miss, all children of the parent are cached at once, so siblings asked for
            // later are found without reading the parent again.
            if (!browsedRoidsCache.TryGetValue(lookup, out child))
            {
                BuildRoidCacheForChildren(parentLevel, parent);
                browsedRoidsCache.TryGetValue(lookup, out child);
                
                // if still nothing found, retrieve from storage
                if (child == null)
                {
                    // As a last resort the child is retrieved with synchronize true. In browse
                    // mode this goes back through RetrieveDataObject, which drops the cache entry
                    // and asks the base directly, so it does not loop back into BrowseForRoid.
                    child = (IPersistentDataObject) RetrieveDataObject(lookup, true);
                }
            } 
            // Recursion stops when the level just resolved is the requested slot; otherwise the
            // child becomes the parent for the next slot.
            if (requestedLevel == level)
            {
                return child;
            }

            return Browse(child, level, roids, requestedLevel);
        }

        private void BuildRoidCacheForChildren(int parentLevel, IPersistentDataObject parent)
        {            
            // Children of an instance are read only after the instance is switched to full access
            // and loaded.
            if (parentLevel == InstanceLevel)
            {
                ((IViewMode)parent).ModeFullAccess = true;
                parent.Load();
            }

            IList childs = ((IHierarchicalDataObject)parent).Children;
            if (childs != null)
            {
                // Each child is stored under its ROID, replacing any earlier entry whose ROID
                // matches case-insensitively. Under an instance, frame-level children are walked
                // again with the same parentLevel, so each frame is put in full access and loaded,
                // and its own children are cached too.
                foreach (IPersistentDataObject child in childs)
                {
                    // cache the child
                    browsedRoidsCache[child.ROID] = child;
                    // add the nested child objects of the composite child, e.g. nested frames
                    if (parentLevel == InstanceLevel && EvvaVex.Private.Base.Utilities.Repository.IsKindOfCache.DetermineObjectTypeLevel(child) == ObjectTypeLevel.Frame)
                    {
                        BuildRoidCacheForChildren(parentLevel, child);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronized AddStorableObject.
        /// </summary>
        /// <param name="dataObject">The DataObject to be wrapped.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObject AddStorableObject(IDataObject dataObject)
        {
            // The add is handed to the base under the instance lock; unlike the access methods, no
            // refresh is done.
            return base.AddStorableObject(dataObject);
        }

        /// <summary>
        /// Synchronized AddStorableObjects.
        /// </summary>
        /// <param name="dataObjects">The list of DataObjects to be wrapped.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IList AddStorableObjects(IList dataObjects)
        {
            return base.AddStorableObjects(dataObjects);
        }

        /// <summary>
        /// Synchronized Clear.
        /// </summary>
        /// <param name="roidsToKeep">Keep this ISet</param>
        /// <param name="lowestLevelToKeep">The objecttypes level to start clearing from (0-6).</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Clear(EvvaVex.Private.Interfaces.Utilities.Collections.Generic.ISet<string> roidsToKeep, ObjectTypeLevel lowestLevelToKeep)
        {
            base.Clear(roidsToKeep, lowestLevelToKeep);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.GetCachedStorableObject.
        /// </summary>
        /// <param name="roid">The ROID of the StorableObject containing the DataObject.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObject GetCachedStorableObject(string roid)
        {
            // The cached wrapper is refreshed like the access results, and a null result is
            // returned without a refresh.
            ISynchronizedStorableObject storableObject = (ISynchronizedStorableObject)base.GetCachedStorableObject(roid);

            if (storableObject != null)
            {
                storableObject.Refresh();
            }

            return storableObject;
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.GetChildKeys.
        /// </summary>
        /// <param name="dataObject">The parent HierarchicalDataObject.</param>
        /// <returns>Retruns a list of IStorableObjectKeys.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IList GetChildKeys(IHierarchicalDataObject dataObject)
        {
            return base.GetChildKeys(dataObject);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.GetParentKey.
        /// </summary>
        /// <param name="dataObject">The parent HierarchicalDataObject.</param>
        /// <returns>Returns a list of IStorableObject.Keys.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObjectKey GetParentKey(IHierarchicalDataObject dataObject)
        {
            return base.GetParentKey(dataObject);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.Put.
        /// </summary>
        /// <param name="roid">The ROID uniquely identifying the wrapper.</param>
        /// <param name="storableObject">The IStorableObject to cache.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Put(string roid, IStorableObject storableObject)
        {
            base.Put(roid, storableObject);
        }

        internal override void Put(string roid, CacheObjectLock lockableWrapper)
        {
            // This override locks on roidToObject, not on the instance monitor taken by the
            // synchronized methods, so the insertion and the parent-lock lookup happen under one
            // lock.
            lock (roidToObject)
            {
                base.Put(roid, lockableWrapper);

                // update lock status of children to use lock of higher-level object
                if (!isDicomNetwork)
                {
                    // Except for network DICOM repositories, a wrapper whose parent key has a data
                    // object gets the parent's cache lock as its Parent and copies the parent's
                    // full-access mode; the root has no such parent and is skipped. If the
                    // parent's ROID is not in roidToObject, TryGetValue leaves parentLock null and
                    // Parent is set to null.
                    IStorableObject current = lockableWrapper.StorableObject;
                    IStorableObjectKey key = current.ParentKey;
                    if (key != null && key.DataObject != null)// its not the root
                    {
                        // set parent lock
                        CacheObjectLock parentLock; 
                        roidToObject.TryGetValue(key.ROID, out parentLock);
                        lockableWrapper.Parent = parentLock;

                        IViewMode view = (IViewMode) current;
                        view.ModeFullAccess = ((IViewMode) key.StorableObject).ModeFullAccess;
                    }
                }
            }
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.Remove.
        /// </summary>
        /// <param name="roid">The ROID of the wrapper to remove.</param>
        /// <returns>Returns an ISynchronizedStorableObject.</returns>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override IStorableObject Remove(string roid)
        {
            // A wrapper whose lock reports CanDelete as false stays cached and null is returned.
            // ROIDs not in roidToObject go on to the base removal.
            CacheObjectLock storableObject;
            if (roidToObject.TryGetValue(roid, out storableObject))
            {
                if (!storableObject.CanDelete)
                {
                    return null;
                }
            }

            // The ROID is also cleared from the browse cache, so a later browse does not return
            // the removed object.
            if (isDicomMedia)
            {
                browsedRoidsCache.Remove(roid);
            }

            return base.Remove(roid);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RemoveStorableObject.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="removeFromParent">Also remove from parent wrapper's list of children.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void RemoveStorableObject(IStorableObjectKey key, bool removeFromParent)
        {
            base.RemoveStorableObject(key, removeFromParent);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RemoveStorableObjectForROID.
        /// </summary>
        /// <param name="roid">The key.roid.</param>
        /// <param name="removeFromParent">Also remove from parent wrapper's list of children.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void RemoveStorableObjectForROID(string roid, bool removeFromParent)
        {
            base.RemoveStorableObjectForROID(roid, removeFromParent);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RemoveStorableObjects.
        /// </summary>
        /// <param name="keys">List of keys.</param>
        /// <param name="removeFromParent">Also remove from parent wrapper's list of children.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void RemoveStorableObjects(IList keys, bool removeFromParent)
        {
            base.RemoveStorableObjects(keys, removeFromParent);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RemoveStorableObjectsForROIDs.
        /// </summary>
        /// <param name="roids">List of key.roids.</param>
        /// <param name="removeFromParent">Also remove from parent wrapper's list of children.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void RemoveStorableObjectsForROIDs(IList roids, bool removeFromParent)
        {
            base.RemoveStorableObjectsForROIDs(roids, removeFromParent);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RootKey.
        /// </summary>
        /// <since>0.1</since>
        public override IStorableObjectKey RootKey
        {
            // Property getters carry the attribute on the accessor and take the same instance lock
            // as the synchronized methods.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return base.RootKey; }
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.RootObject.
        /// </summary>
        /// <since>0.1</since>
        public override IStorableObject RootObject
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return base.RootObject; }
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.Synchronize.
        /// </summary>
        /// <param name="storableObject">The StorableObject to synchronize.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Synchronize(IStorableObject storableObject)
        {
            base.Synchronize(storableObject);
        }

        /// <summary>
        /// Synchronized WorkingRepositoryCache.ToString.
        /// </summary>
        /// <param name="buffer">The buffer to append to.</param>
        /// <since>0.1</since>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void ToStringBuffer(StringBuilder buffer)
        {
            base.ToStringBuffer(buffer);
        }

        /// <summary>
        /// The internal lock, unlock, delete-marking and view-mode operations take the instance
        /// lock in the same way as the public ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal override bool LockROID(string roidToLock)
        {
            return base.LockROID(roidToLock);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal override bool UnlockROID(string roidToUnlock)
        {
            return base.UnlockROID(roidToUnlock);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal override void MarkDeleted(string roid)
        {
            base.MarkDeleted(roid);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal override void SetViewModeForHierarchy(IStorableObject current, bool viewMode)
        {
            base.SetViewModeForHierarchy(current, viewMode);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override IStorableObject RemoveStorableObject(string roid, bool removeFromParent)
        {
            // Uses the same CanDelete guard as Remove. A removed wrapper is disposed but is still
            // returned to the caller.
            CacheObjectLock storableObject;
            if (roidToObject.TryGetValue(roid, out storableObject))
            {
                if (!storableObject.CanDelete)
                {
                    return null;
                }
            }

            IStorableObject wrapper = base.RemoveStorableObject(roid, removeFromParent);
            Dispose(wrapper);
            return wrapper;
        }

        /// <summary>
        /// The cast needs a wrapper made by CreateStorableObject; after this call the wrapper and
        /// its lock reference each other.
        /// </summary>
        internal override CacheObjectLock CreateCacheObjectLock(IStorableObject storableObject)
        {
            SynchronizedStorableObject wrapper = (SynchronizedStorableObject) storableObject;
            CacheObjectLock lockableWrapper = new CacheObjectLock(storableObject);
            wrapper.CacheObjectLock = lockableWrapper;
            return lockableWrapper;
        }

        /// <summary>
        /// Factory for the wrappers this cache stores, of the SynchronizedStorableObject type that
        /// CreateCacheObjectLock casts to.
        /// </summary>
        internal override IStorableObject CreateStorableObject()
        {
            return new SynchronizedStorableObject();
        }

        /// <summary>
        /// The root wrapper is read before base.Dispose runs and is disposed after it, using the
        /// reference held before the base teardown.
        /// </summary>
        public override void Dispose()
        {
            IStorableObject root = rootObject;
            base.Dispose();
            Dispose(root);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;


namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    /// <summary>The data store holding all the known objects.</summary>
    internal class InMemoryDataStore
    {
        /// <summary>Holds the repository keys per Type inserted into the repository.</summary>
        private readonly Dictionary<string, uint> roidSeed =
            new Dictionary<string, uint>(17, RepositoryUtil.ObjectTypeComparer);

        /// <summary>Holds all the objects with their keys.</summary>
        private readonly Dictionary<string, InMemoryPersistentDataObject> access =
            new Dictionary<string, InMemoryPersistentDataObject>(1171, RepositoryUtil.RoidComparer);

        /// <summary>
        /// Number of open connections sharing this store; changed only through Interlocked.
        /// </summary>
        private int refCount;
        private readonly string repositoryId;
        private readonly DataDictionary dictionary;
        private readonly Checks check;
        private readonly InMemoryPersistentDataObject root;

        /// <summary>
        ///   Creates a InMemoryDataStore store for the given DataDictionary and sets up an internal hierarchical root
        ///   object.
        /// </summary>
        /// <param name="repositoryId">A unique string identifying this specific store.</param>
        /// <param name="dictionary">The InMemoryDataStore store's dictionary.</param>
        /// <param name="check">The checks the store's objects are created with.</param>
        internal InMemoryDataStore(string repositoryId, DataDictionary dictionary, Checks check)
        {
            this.check = check;
            this.repositoryId = repositoryId;
            this.dictionary = dictionary;

            //Automatically add the root object
            root = new InMemoryPersistentDataObject(dictionary, "Root", "Root", check);
            // The root gets its ROID at construction rather than through InternalStore, so the
            // root type's counter is not used for it.
            access[root.ROID] = root;
        }

        /// <summary>Gets the dictionary given at construction.</summary>
        /// <value>The dictionary.</value>
        internal DataDictionary Dictionary
        {
            get { return dictionary; }
        }

        /// <summary>Gets the repositoryId given at construction.</summary>
        /// <value>The store's name.</value>
        internal string RepositoryId
        {
            get { return repositoryId; }
        }

        /// <summary>Gets the root of the store.</summary>
        /// <value>The root.</value>
        internal InMemoryPersistentDataObject Root
        {
            get { return root; }
        }

        /// <summary>Gets the check the repository was opened with.</summary>
        /// <value>The checks.</value>
        internal Checks Check
        {
            get { return check; }
        }

        internal int AddRef()
        {
            int myRefCount = Interlocked.Increment(ref refCount);
            return myRefCount;
        }

        internal int Release()
        {
            int myRefCount = Interlocked.Decrement(ref refCount);
            return myRefCount;
        }

        /// <summary>Retrieve an instance from the store based on its ROID.</summary>
        /// <param name="roid">The object's repository key.</param>
        /// <returns>
        ///   The object instance, or null, if either the string is null or the string is unknown in the store.
        /// </returns>
        internal InMemoryPersistentDataObject Access(string roid)
        {
            InMemoryPersistentDataObject retval;
            lock (this)
            {
                // Every read and write of the dictionaries goes through this lock, as Dictionary
                // is not thread safe.
                retval = InternalAccess(roid);
            }
            return retval;
        }

        private InMemoryPersistentDataObject InternalAccess(string roid)
        {
            InMemoryPersistentDataObject retval;
            // TryGetValue throws on a null key, so null and empty ROIDs are turned into a miss
            // here.
            if (!string.IsNullOrEmpty(roid))
            {
                access.TryGetValue(roid, out retval);
            }
            else
            {
                retval = null;
            }
            return retval;
        }

        /// <summary>Insert an object into the store under a new repository key and update the object's structure.</summary>
        /// <remarks>
        ///   This performs the storage insert of an object. all objects passed in here need to be non-persisted ROID ==
        ///   null.
        /// </remarks>
        /// <param name="myParent">The object's parent, must be persisted, i.e roid != null.</param>
        /// <param name="myChild">The object to insert.</param>
        internal void Store(InMemoryPersistentDataObject myParent, InMemoryPersistentDataObject myChild)
        {
            lock (this)
            {
                InternalStore(myParent, myChild);
            }
        }

        internal void Store(InMemoryPersistentDataObject myParent, List<InMemoryPersistentDataObject> children)
        {
            lock (this)
            {
                foreach (InMemoryPersistentDataObject myChild in children)
                {
                    InternalStore(myParent, myChild);
                }
            }
        }

        private void InternalStore(InMemoryPersistentDataObject myParent,
                                   InMemoryPersistentDataObject myChild)
        {
            // Upper casing keys the counter by type name regardless of casing, so "Patient" and
            // "PATIENT" share one counter.
            string type = myChild.Type.ToUpperInvariant();
            uint key;
            roidSeed.TryGetValue(type, out key);
            // A type not yet seen starts at 0 from TryGetValue, so its first object gets 1.
            ++key;
            roidSeed[type] = key;
            // Example: the third stored image gets "IMAGE_00003"; past 99999 the number simply
            // gets longer.
            type = type + "_" + key.ToString("00000");
            // Counters only increase and deleted ROIDs are never handed out again.
            myChild.ROID = type;
            access[type] = myChild;
            myChild.Parent = myParent;
            myParent.Children.Add(myChild);
        }

        /// <summary>This deletes an in memory object and all its children.</summary>
        /// <param name="roid">A store's key.</param>
        /// <returns>True if the object was present and deleted, otherwise false.</returns>
        internal bool Delete(string roid)
        {
            bool retVal;
            lock (this)
            {
                retVal = InternalDelete(roid) != null;
            }
            return retVal;
        }

        private InMemoryPersistentDataObject InternalDelete(string roid)
        {
            InMemoryPersistentDataObject myObject;
            if (access.TryGetValue(roid, out myObject))
            {
                IList mychildren = myObject.Children;
                // Children are deleted last first, because each deletion removes that child from
                // this same list.
                for (int i = mychildren.Count - 1; i >= 0; --i)
                {
                    InternalDelete(((IPersistentDataObject)mychildren[i]).ROID);
                }
                // The root is checked only after its children are gone, so deleting the root
                // empties the tree before the exception is thrown.
                if (myObject == root)
                {
                    //Not allowed to delete the protected root object.
                    throw new InProtectedException(myObject.ROID);
                }
                IHierarchicalDataObject childsParent = myObject.Parent;
                // The object is removed from its parent's children before leaving the index, so no
                // parent keeps a deleted child.
                childsParent.Children.Remove(myObject);
                access.Remove(roid);
            }
            // Null means the ROID was not found; the boolean Delete and the list Delete both rely
            // on this.
            return myObject;
        }

        internal IList Delete(List<string> roids)
        {
            var retVal = new List<InMemoryPersistentDataObject>(roids.Count);
            lock (this)
            {
                // The whole list is deleted under one lock; an InProtectedException for the root
                // stops the loop after earlier deletions have already taken effect.
                foreach (string roid in roids)
                {
                    InMemoryPersistentDataObject myObject = InternalDelete(roid);
                    if (myObject != null) retVal.Add(myObject);
                }
            }
            return retVal;
        }
    }
}

using System;
using System.Collections;
using System.Diagnostics;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using System.Collections.Generic;



namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    ///<summary>
    /// Class <code>StorableObjectKey</code> Implements the functionality of a caller/consumer type Storable object key
    ///</summary>
    [DebuggerDisplay("Type = {objectType}, ROID = {roid}")]
    public class StorableObjectKey : IStorableObjectKey
    {
        private IRepositoryClient client;
        private IRepositoryCache cache;
        private IRepositoryDictionary dictionary;
        private string roid;
        private string objectType;

        public StorableObjectKey(IRepositoryClient repositoryClient, IRepositoryCache theRepositoryCache, string theROID)
        {
            Init(repositoryClient, theRepositoryCache, theROID);
        }


        /// <summary>
        /// Every constructor path goes through here, so roid is never null afterwards; GetHashCode
        /// and the ROID setter depend on that.
        /// </summary>
        private void Init(IRepositoryClient repositoryClient, IRepositoryCache theRepositoryCache, string theROID)
        {
            if (theROID == null) throw new ArgumentException("roid == null");
            client      = repositoryClient;
            cache       = theRepositoryCache;
            // With no client, dictionary stays null, and GetSuperObjectType, IsLeaf and IsRoot
            // then return null or false instead of throwing.
            if(client != null) dictionary  = client.RepositoryDictionary;
            roid        = theROID;
        }


        /// <summary>
        /// Gets and sets the ROID.  Setting the ROID will 
        /// remove the current StorableObject from the 
        /// cache (if it is there) using the old ROID,
        /// and it will assign it back into the cache using
        /// the new ROID.
        /// </summary>
        public virtual string ROID
        {
            get { return roid; }

            set
            {
                if (roid != null && ! roid.Equals(value))
                {
                    // The cached object is moved from the old ROID to the new one before roid
                    // changes, because Remove must still see the old key. Setting the same ROID
                    // again leaves the cache untouched.
                    if (cache != null)
                    {
                        IStorableObject storableObject =
                                     cache.Remove(roid);
                        if (storableObject != null) cache.Put(value, storableObject);
                    }
                }
                roid = value;
            }
        }


        public override bool Equals(object obj)
        {
            StorableObjectKey key = obj as StorableObjectKey;
            // Two keys are equal only when their ROIDs match ordinally and case-sensitively; the
            // client, cache and type are ignored. This must stay in step with GetHashCode.
            return key != null && String.CompareOrdinal(roid, key.roid) == 0;
        }


        public override int GetHashCode()
        {
            return roid.GetHashCode();
        }


        public virtual IStorableObject StorableObject
        {
            get
            {
                if (cache == null) return null;
                // A null cache yields null here, and DataObject, ParentKey, ChildKeys and
                // Synchronize all treat that as "no object": they return null, do nothing, or
                // report zero children.
                return cache.AccessStorableObject(this);
            }
        }


        public virtual IRepositoryClient RepositoryClient
        {
            get { return client; }
        }


        public virtual IDataObject DataObject
        {
            get
            {
                IStorableObject storableObject = StorableObject;
                if (storableObject == null) return null;
                return storableObject.DataObject;
            }
        }


        public virtual void Synchronize()
        {
            IStorableObject storableObject = StorableObject;
            if (storableObject == null) return;

            storableObject.Synchronize();
        }


        public virtual string ObjectType
        {
            get
            {
                // The type is read from the storable object once and then kept. A null result is
                // not kept, so later calls try the cache again.
                if (objectType != null) return objectType;
                IStorableObject storableObject = StorableObject;
                if (storableObject == null) return null;

                objectType = storableObject.ObjectType;
                return objectType;
            }

            // A type set here takes precedence over the stored object's type, because the getter
            // returns it without loading.
            set { objectType = value; }
        }


        public virtual string GetSuperObjectType(string type)
        {
            if (dictionary == null) return null;

            return dictionary.GetSuperObjectType(type);
        }

        public virtual bool IsKindOfObjectType(string type)
        {
            // It is much faster to just compare the names first
            if (objectType != null &&
                StringComparer.OrdinalIgnoreCase.Compare(objectType, type) == 0)
                return true;

            // The quick check matches only an exact name, ignoring case, and only when the type is
            // already known. Otherwise the check goes to IsKindOfCache, which answers subtypes as
            // well.
            return IsKindOfCache.IsKindOf(type, this);
        }

        public virtual bool IsLeaf
        {
            get
            {
                // we need to get the object type of this object in case we don't have the sso or in the data dictionary
                string tempObjectType = ObjectType; // this is required to load the storable to get the leaf type information.
                // The ObjectType call above fills objectType as a side effect; the field is tested
                // here, not the local. If the object cannot be loaded, the answer is false rather
                // than an error.
                if (objectType == null)
                {
                    return false;
                }
                if (dictionary == null)
                {
                    return false;
                }
                return dictionary.IsLeafObjectType(objectType);
            }
        }


        public virtual bool IsRoot
        {
            get
            {
                // we need to get the object type of this object in case we don't have the sso or in the data dictionary
                var tempObjectType = ObjectType; // this is required to load the storable to get the root type information.
                // The same loading step as in IsLeaf: ObjectType fills the field, and an unknown
                // type answers false.
                if (objectType == null)
                {
                    return false;
                }
                if (dictionary == null)
                {
                    return false;
                }
                return dictionary.IsRootObjectType(objectType);
            }
        }


        public virtual IStorableObjectKey ParentKey
        {
            get
            {
                IStorableObject storableObject = StorableObject;
                if (storableObject == null) return null;

                return storableObject.ParentKey;
            }
        }


        public virtual IList ChildKeys
        {
            get
            {
                IStorableObject storableObject = StorableObject;
                if (storableObject == null) return null;

                return storableObject.ChildKeys;
            }
        }


        public virtual int NumberOfChildKeys
        {
            get
            {
                IStorableObject storableObject = StorableObject;
                if (storableObject == null) return 0;

                return storableObject.NumberOfChildKeys;
            }
        }

        public override string ToString()
        {
            // The ROID is passed through anonymization before printing, so patient details do not
            // appear in log or display text. A type that cannot be loaded prints as empty.
            return ObjectType + " - " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid);
        }
    }
}

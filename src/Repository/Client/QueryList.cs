using System;
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;


namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	/// <summary>
	/// Client wrapper for the return value of ExecuteQuery() part of ICatalog interface. This contains an IList of 
	/// IDataObject references, but it's treated as an IList of IStorableObject references here (wrapping the referenced object
	/// if it's not already an IStorableObject). Any changes on QueryList objects, or on objects obtained by enumerating and indexing
	/// the "list" are persisted upon using the same mechanism as explicit calls to ISynchronizedStorableObject.Refresh() - i.e. checking the
	/// object back in if it's not checked out, leaving any existing check out.
	/// </summary>
	// Internal because client cannot see PersistingCatalog.ExecuteQuery(), so client cannot instantiate a QueryList.
    internal abstract class QueryList : IList
	{
		/// <summary>
		/// The inner "list" - which is often an ArrayList but could have some other implementation. Some IList operations are not allowed.
		/// </summary>
		protected IList innerList;

		/// <summary>
		/// Access synchronization object.
		/// </summary>
		protected object synchObject = new object();

		/// <summary>
		/// This (internal) constructor is only called by derived classes.
		/// </summary>
		/// <param name="innerList"></param>
		protected QueryList(IList innerList)
		{
			this.innerList = innerList;
		}

		/// <summary>
		/// Exposes the inner IList (catalog result) itself
		/// </summary>
		public IList InnerList
		{
			get {return innerList;}
		}

		#region IList implementation

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
		int IList.Add(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
		void IList.Clear()
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Delegated to inner list.
        /// </summary>
        /// <returns></returns>
        bool IList.Contains(object value)
		{
			if (innerList == null)
				return false;

			return innerList.Contains(value);	
		}

        /// <summary>
        /// Delegated to inner list.
        /// </summary>
        int IList.IndexOf(object value)
		{
			if (innerList == null)
				return -1;

			return innerList.IndexOf(value);
		}

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
        void IList.Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns <code>true</code>
		/// </summary>
		bool IList.IsFixedSize
		{
			get
			{
				// Fixed size and read-only because every mutating member throws
				// NotSupportedException.
				return true;
			}
		}

		/// <summary>
		/// Returns <code>true</code>
		/// </summary>
		bool IList.IsReadOnly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
		void IList.Remove(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
		void IList.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported. QueryLists are read-only
		/// </summary>
        object IList.this[ int index ]
		{
			get
			{
                // The base indexer always throws; derived lists re-implement IList to supply
                // reads.
                throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		#endregion // IList implementation

		#region ICollection implementation
		/// <summary>
		/// Unsupported (IList/ICollection wo CopyTo() is yecch) - QueryLists are read-only
		/// </summary>
		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Delegated to the inner list (IList/ICollection implementation).
		/// </summary>
		int ICollection.Count
		{
			get
			{
				if (innerList == null)
					return 0;

				return innerList.Count;
			}
		}

		/// <summary>
		/// Returns <code>false</code>
		/// </summary>
		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Delegated to inner list.
		/// </summary>
		object ICollection.SyncRoot
		{
			get
			{
				if (innerList == null)
					return null;

				return innerList.SyncRoot;
			}
		}
		#endregion ICollection implementation

		#region IEnumerable implementation
        /// <summary>
        /// Returns an enumerator on this query list. This enumerator will return IStorableObject references
        /// when enumerated. 
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
		{
			// The base enumerator is null; derived lists re-implement IEnumerable to supply a
			// working one.
			return null;
		}
		#endregion
    }


    
    internal class QueryResultList : QueryList, IList, ICollection, IEnumerable
    {
		private readonly IStorableObject[] cachedStorableResults;
		private readonly IRepositoryClient repositoryClient;

		#region .ctor
		public QueryResultList(IList queryResults, IRepositoryClient repositoryClient) : base(queryResults)
		{		
			this.repositoryClient			 = repositoryClient;
			// A null result list gives an empty cache, so any index read throws
			// IndexOutOfRangeException before the inner list is touched.
			if (queryResults == null)
				this.cachedStorableResults = new IStorableObject[0];
			else
				this.cachedStorableResults = new IStorableObject[queryResults.Count];
		}
		#endregion

        #region IEnumerable implementation
        /// <summary>
        /// Returns an enumerator over items in this query list that will return IStorableObject references
        /// when enumerated
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // A null inner list yields an enumerator whose MoveNext always returns false, so
            // enumeration is simply empty.
            IEnumerator listEnumerator = innerList != null ? innerList.GetEnumerator() : null;
            // The enumerator shares this list's lock object so its reads of the inner list are
            // serialized with indexer reads.
            return new QueryResultListEnumerator(listEnumerator, repositoryClient, synchObject);
        }
        #endregion // IEnumerable implementation

        #region IList implementation

        /// <summary>
        /// Returns or sets the object at the specified index, wrapping in a storable object
        /// if necessary. Refreshes the object if it's an IStorableObject and synchronizable, and
        /// keeps track of it in the client object cache.
        /// </summary>
        object IList.this [int index] 
        {
			
			get
			{
				// The cache slot is filled only on the first read of an index; later reads return
				// the same storable object, refreshed if it is synchronized, instead of asking the
				// repository cache again.
				IStorableObject storableObject = cachedStorableResults[index];
				if (storableObject != null)
				{
					ISynchronizedStorableObject ssObject = storableObject as ISynchronizedStorableObject;

					// Refresh and return it
					if (ssObject != null)
					{
						ssObject.Refresh();
					}

					return storableObject;
				}

				IDataObject dataObject;
				// Only the read from the inner list is locked; the repository cache is relied on
				// to be thread safe on its own.
				lock (synchObject)
				{
					// The cast throws InvalidCastException if the inner list holds anything that
					// is not an IDataObject.
					dataObject = (IDataObject) innerList[index];
				}

				IRepositoryCache repositoryCache      = repositoryClient.RepositoryCache;
                IStorableObject  newStorableObject    = repositoryCache.AddStorableObject(dataObject);
				// Two threads reading the same empty slot at once may both add the object to the
				// repository cache; whichever writes last wins the slot.
				cachedStorableResults[index] = newStorableObject;

				// Create, keep and return it.
				return newStorableObject;
			}
			
            set
			{
				throw new NotSupportedException();
			}
        }
        #endregion // IList implementation
    }



	/// <summary>
	/// Client wrapper for the return value of ExecuteQuery() part of ICatalog interface. It's an IList of 
	/// IDataObject references (never wrapping the referenced objects as IStorableObject references).
	/// </summary>
	// Internal because client cannot see PersistingCatalog.ExecuteQuery(), so client cannot instantiate a QueryList.
	internal class QueryWrapper : QueryList, IList, ICollection, IEnumerable
	{
		/// <summary>
		/// Wraps the given inner list.
		/// </summary>
		/// <param name="innerList"></param>
		public QueryWrapper(IList innerList) : base(innerList)
		{
		}

		#region IList implementation

		/// <summary>
		/// Returns or replaces the element at the specified index, never returning an IStorableObject (unwrapping
		/// any object that ISN'T returned as an IStorableObject to start with.
		/// </summary>
		object IList.this[ int index ]
		{
			get
			{
				object innerValue;
				lock (synchObject)
				{
					innerValue = innerList[ index ];
				}

				IStorableObject storableInnerValue = innerValue as IStorableObject;

				// Stored objects are unwrapped to their original data object; anything else is
				// returned as is.
				if (storableInnerValue != null)
					return storableInnerValue.OriginalDataObject;
				else
					return innerValue;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		#endregion // IList interface implementation

		#region IEnumerable implementation

        /// <summary>
        /// Returns an enumerator over the items in this query list that never returns
        /// IStorableObject references
        /// </summary>
        /// <returns></returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// When wrapping another query list, enumeration goes straight to that list's raw
			// results, skipping its storable-object enumerator.
			QueryList innerQueryList = innerList as QueryList;
			if (innerQueryList != null)
				return new QueryWrapperEnumerator(innerQueryList.InnerList != null ? innerQueryList.InnerList.GetEnumerator() : null, synchObject);
			
			IEnumerator listEnumerator = innerList != null ? innerList.GetEnumerator() : null;
			return new QueryWrapperEnumerator(listEnumerator, synchObject);
		}
		#endregion // IEnumerable implementation
	}


    /// <summary>
    /// Enumerator returned by both <code>QueryWrapper</code> and by <code>QueryResultList</code>.
    /// </summary>
    /// <remarks>
    /// The inner enumerator (over the "inner catalog result list") is accessed upon <code>Reset()</code>, <code>MoveNext()</code> and
    /// <code>Current</code>. Since the RepositoryCache object already is thread safe, only accessing the "inner list" 
    /// object is synchronized here.
    /// </remarks>
    internal abstract class QueryListEnumerator : IEnumerator
    {
        protected IEnumerator listEnumerator;
        protected object synchObject;

        public QueryListEnumerator(IEnumerator enumerator, object synchObject)
        {
            this.listEnumerator = enumerator;
            // The lock object is required because every inner access locks on it; a null inner
            // enumerator is allowed and means an empty sequence.
            if (synchObject == null)
                throw new ArgumentNullException("synchObject");
            this.synchObject = synchObject;
        }

        /// <summary>
        /// Moves the enumerator to the next object - saving synchronization by not accessing the object otherwise
        /// </summary>
        public bool MoveNext()
        {
            if (listEnumerator == null)
                return false;

            bool retVal;
            lock (synchObject)
            {
                retVal = listEnumerator.MoveNext();
            }

            return retVal;
        }

        /// <summary>
        /// Resets the enumerator back to the start of the collection - saving synchronization by not accessing the object
        /// otherwise.
        /// </summary>
        public void Reset()
        {
            if (listEnumerator == null)
                return;

            lock (synchObject)
            {
                // Checked again inside the lock, though the field is only set in the constructor.
                if (listEnumerator != null)
                    listEnumerator.Reset();
            }
        }

        /// <summary>
        /// Returns the current element in this list enumerator.
        /// </summary>
        public abstract object Current {get;}
    }



    /// <summary>
    /// Overridden version of List Enumerator that will return IStorableObject objects as they're queried
    /// </summary>
	internal class QueryResultListEnumerator : QueryListEnumerator, IEnumerator
    {
		private IRepositoryClient repositoryClient;

		public QueryResultListEnumerator(IEnumerator enumerator, IRepositoryClient repositoryClient, object synchObject) : base(enumerator, synchObject)
        {
			this.repositoryClient = repositoryClient;
        }

		public override object Current 
		{
			get
			{
				// With no inner enumerator Current is null rather than throwing.
				if (this.listEnumerator == null)
					return null;

				IRepositoryCache repositoryCache = this.repositoryClient.RepositoryCache;
				IDataObject dataObject;
				lock (synchObject)
				{
					dataObject = (IDataObject) this.listEnumerator.Current;
				}

				// Unlike the indexer, enumeration caches nothing in this list and never calls
				// Refresh; each Current read goes to the repository cache.
				return repositoryCache.AddStorableObject(dataObject);
			}
		}
    }


    /// <summary>
    /// Overridden version of List Enumerator that will return never return IStorableObject objects - only raw
    /// objects. 
    /// </summary>
	internal class QueryWrapperEnumerator : QueryListEnumerator, IEnumerator
	{
        public QueryWrapperEnumerator(IEnumerator enumerator, object synchObject) : base(enumerator, synchObject)
        {
        }
		public override object Current 
		{
			get
			{
				if (this.listEnumerator == null)
					return null;

				object innerValue;
				lock (synchObject)
				{
					innerValue = this.listEnumerator.Current;
				}

				IStorableObject storableInnerValue = innerValue as IStorableObject;

				if (storableInnerValue != null)
					return storableInnerValue.OriginalDataObject;
				else
					return innerValue;
			}
		}
	}
}

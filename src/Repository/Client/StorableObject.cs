/*
 * Wraps one repository data object as a node in a client-side tree. Each node is identified by an
 * IStorableObjectKey and linked to parent and child keys, which the repository cache resolves to
 * other StorableObject instances. The wrapped object is fetched lazily from the repository
 * connection by ROID and may be replaced by a lazy or shallow in-memory copy. Each capability
 * (read, write, modify, persistence, hierarchy) is obtained by casting that object on first use
 * and cached until the object is copied or released. Child keys are loaded on demand and
 * versioned, and a pull walk hands out each node of the tree once in depth-first order while
 * loading the path to it. Attribute reads and writes pass through to the wrapped object and are
 * reported to a lazily created notifier, while a separate tag-keyed store holds context objects
 * with their own events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;

using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client 
{
	/// <summary>
	/// Implements many data access interfaces at once, so callers can treat a node as a plain data
	/// object while every call is forwarded to the wrapped object. As a MarshalByRefObject it is
	/// passed by reference across application domain boundaries.
	/// </summary>
	[DebuggerDisplay("ObjectType = {Key.ObjectType}, ROID = {Key.ROID}")]
    public class StorableObject : MarshalByRefObject, IStorableObject, ITransientState, IContextAccess, IDataObjectLazyBulk, IPersistentDataObjectInit, 
                                  IPersistentDataObject, IDataObjectDictionaryAccess, IContextEvents, Private.Interfaces.Dicom.Piim.IViewMode,
                                  IHierarchicalDataObjectChildTypes, IHierarchicalDataObject, IDataObjectReadAccess, IDataObjectWriteAccess, IDataObject,
                                  IDataObjectModify, IDataObjectAttributeModify, IActiveDataObjectEvents, IUpdateTransaction, IGetDataDictionary 
    {
		/// <summary>
		/// Fixed byte estimate for one object header. It is the whole estimate for non-image
		/// objects and is added on top of pixel data for images.
		/// </summary>
		private	const	int	HEADER_SIZE	= 4096;
		/// <summary>
		/// One indentation unit for TreeToStringBuffer: a node at level n is prefixed by n copies.
		/// </summary>
		private	const	string	WHITESPACE	= "    ";
		
		// additional dependencies
	
		protected	IRepositoryClient	   client;
		protected	IRepositoryCache	   cache;
		/// <summary>
		/// Repository dictionary taken from the client in Init. It answers type rules such as leaf,
		/// root and super type; the lookups using it return null, or fall back to structural
		/// checks, when it is null.
		/// </summary>
		private     IRepositoryDictionary  dictionary;
		/// <summary>
		/// Key of this node. Type and ROID are copied into it whenever an object supplies them, so
		/// the key can still answer after the objects are released.
		/// </summary>
		private   	IStorableObjectKey	   key;
		
		/// <summary>
		/// The object that every forwarded call goes to. It starts as the object given to Init or
		/// fetched by ROID and can be swapped for a lazy or shallow copy, while originalDataObject
		/// keeps pointing at the repository object.
		/// </summary>
		private		IDataObject            dataObject;
		private		IDataObject            originalDataObject;
		/// <summary>
		/// These fields cache casts of dataObject to each capability interface, filled on first use
		/// by the Ensure and Get helpers. Every place that replaces dataObject resets them to null
		/// so they are recomputed from the new object.
		/// </summary>
		private		IHierarchicalDataObject	hierarchicalDataObject;
		private		IPersistentDataObject	persistentDataObject;
		private		IDataObjectReadAccess	   readAccess;
		private		IDataObjectWriteAccess	   writeAccess;
		private		IDataObjectAttributeModify	attributeModify;
		private		IDataObjectModify		modify;
		
		/// <summary>
		/// Cached parent key. While it stays null, the ParentKey getter asks the cache again on
		/// every read.
		/// </summary>
		protected	IStorableObjectKey parentKey;
		/// <summary>
		/// Child keys, held as an ArrayList. Null means either not fetched yet or no children,
		/// because the ChildKeys getter stores an empty result as null.
		/// </summary>
		protected	IList				childKeys;
        /// <summary>
        /// Own counter, incremented whenever the child list is replaced or reset. ChildrenVersion
        /// combines it with the list's internal mutation counter.
        /// </summary>
        protected   uint                childrenVersion;
        /// <summary>
        /// Storable objects taken from the persistent object's Children by OriginalChildren. They
        /// let ChildKeys build keys without another cache query, and are dropped whenever childKeys
        /// is assigned through the setter.
        /// </summary>
        protected   IList               originalChildren;
		/// <summary>
		/// Index in childKeys of the child the pull walk is currently inside. A value equal to the
		/// child count means every child is done.
		/// </summary>
		private		int					pullChildIndex;
		/// <summary>
		/// Sequence number given when the pull walk handed this node out; zero goes with not
		/// pulled.
		/// </summary>
		private		int					pullSequenceNumber;
		/// <summary>
		/// isPulledVar means this node itself was handed out by the pull walk; isSubTreePulledVar
		/// means it and all its descendants were.
		/// </summary>
		private		bool				isPulledVar;
		private		bool				isSubTreePulledVar;
        /// <summary>
        /// List stored for callers through ImagesPulled; it is only read back by GetPulledStatus.
        /// </summary>
        private     IList               imageSOPInstances;
		
		
		/// <summary>
		/// Set once Load or ForceLoad ran against the persistent object, so Load reaches the
		/// repository only once until Synchronize or ReleaseDataObject clears the flag.
		/// </summary>
		private		bool				isLoadedVar;
		/// <summary>
		/// Stops ForceCopyLazy from preparing a copy twice; cleared by Init and ReleaseDataObject.
		/// </summary>
		private		bool				isCopiedVar;
        /// <summary>
        /// When set, the write, attribute-modify and modify helpers replace a wrapped object
        /// lacking the needed interface by a shallow copy instead of throwing.
        /// </summary>
        private     bool                mustForceWriteAccess;
        
		/// <summary>
		/// Cached level of the object type; Unknown means it has not been computed yet.
		/// </summary>
		private	ObjectTypeLevel objectTypeLevel;
		
		/// <summary>
		/// Optional per-tag cache of attribute values, present only while CacheFindAttributeValue
		/// is true. It also stores null results, so an absent tag is not looked up twice.
		/// </summary>
		private	UIntKeyArrayDictionary<IDataAttributeValue>	valueCache;
        
        /// <summary>
        /// Created on first event subscription, Enter or BeginUpdate. The Notify helpers read this
        /// field directly, so with no notifier they do nothing.
        /// </summary>
        private DataObjectNotifier dataObjectNotifier;
        
        /// <summary>
        /// Configuration switches read once when the type is first used. They steer ForceCopyLazy
        /// between a lazy copy and a deferred shallow copy; see the example there.
        /// </summary>
        private static readonly bool deepCopyNever     = Wall.RootGetBoolean("deepCopyNever", false);
        private static readonly bool deepCopyAlways    = Wall.RootGetBoolean("deepCopyAlways", false);
        private static readonly bool expensiveAlways   = Wall.RootGetBoolean("expensiveAlways", false);
        
        /// <summary>
        /// Type definition cached by the explicit IDataObjectDictionaryAccess.ObjectTypeDefinition.
        /// Once it is non-null, nothing in this class resets it, even when the wrapped object
        /// changes.
        /// </summary>
        private IDataObjectTypeDefinition dataObjectDefinition;
        /// <summary>
        /// Tag-keyed store behind the context indexer; it is created on the first write with room
        /// for 8 entries.
        /// </summary>
        private UIntKeyDictionary<Object> contextObjects;

        /// <summary>
        /// Handlers for the context store events. They are changed only inside the Synchronized add
        /// and remove accessors, which lock this instance.
        /// </summary>
        private ContextObjectEventHandler contextObjectAdded;
        private ContextObjectEventHandler contextObjectRemoved;
        private ContextObjectEventHandler contextObjectChanged;

        /// <summary>
        /// Reading creates the notifier lazily. Assigning null first removes all subscriptions from
        /// the old notifier; the event remove accessors do this once no listener is left.
        /// </summary>
        private DataObjectNotifier DataObjectNotifier
        {
            get
            {
                if ( dataObjectNotifier == null )
                {
                    dataObjectNotifier = new DataObjectNotifier( this, true );
                }
                return dataObjectNotifier;
            }
            set
            {
                // Subscriptions are dropped before the reference is forgotten, so the discarded
                // notifier holds no handlers.
                if ( ( value == null ) && ( dataObjectNotifier != null ) )
                {
                    dataObjectNotifier.RemoveAllSubscriptions();
                }
                dataObjectNotifier = value;
            }
        }
        
        /// <summary>
        /// Maps each key to its StorableObject through the key itself, not through the cache. A
        /// null or empty list gives null rather than an empty list.
        /// </summary>
        private static IList KeysToStorableObjects(IList keys) 
        {
            //=====================================================================
            //  <function name="KeysToStorableObjects">
            //    <description>
            //		 Method to convert a list of keys to stored objects
            //    </description>
            //    <input>
            //		 IList with keys
            //    </input>
            //    <output>
            //		 IList containing the stored objects
            //    </output>
            //  </function>
            //=====================================================================
            
            if ( ( keys == null ) || ( keys.Count == 0 ) ) 
            {
                return null;
            }
            
            IList storableObjects = new ArrayList(keys.Count);
            IEnumerator enumerator = keys.GetEnumerator();
            while ( enumerator.MoveNext() ) 
            {
                IStorableObjectKey key = (IStorableObjectKey) ( enumerator.Current );
                IStorableObject storableObject = key.StorableObject;
                storableObjects.Add(storableObject);
            }
            return storableObjects;
        }
        
        /// <summary>
        /// Rebinds this instance to a client, cache, key and data object, and resets all derived
        /// state: cached interface casts, children, pull flags and the load and copy flags.
        /// childrenVersion is incremented rather than reset, so holders of an old ChildrenVersion
        /// see a change. The parent key, value cache, notifier, context store and force-write flag
        /// are kept. FillParentHierarchy also calls this on ancestors to give them a data object.
        /// </summary>
        public virtual void Init(IRepositoryClient theRepositoryClient, IRepositoryCache theRepositoryCache, IStorableObjectKey theIStorableObjectKey, IDataObject theDataObject) 
        {
            client               = theRepositoryClient;
            cache                = theRepositoryCache;
		    dictionary           = client.RepositoryDictionary;
		    key                  = theIStorableObjectKey;
		    originalDataObject   = theDataObject;
		    
		    // The key takes its type from the data object right away, so it is correct before any
		    // hierarchy lookup uses it.
		    if ((originalDataObject != null) && (key != null))
		    {
		        key.ObjectType       = originalDataObject.Type;
		    }
			
		    dataObject           = theDataObject;			
		    readAccess           = null;
		    writeAccess          = null;
		    attributeModify      = null;
		    modify               = null;
		    hierarchicalDataObject = null;
		    persistentDataObject = null;
		    
		    childKeys            = null;
		    childrenVersion++;		    
		    originalChildren     = null;
		    pullChildIndex       = 0;
		    pullSequenceNumber   = 0;
		    isPulledVar          = false;
		    isSubTreePulledVar    = false;
		    isLoadedVar          = false;
		    isCopiedVar          = false;
        }
        
        public virtual IRepositoryClient RepositoryClient
        {
            //=====================================================================
            //  <property name="RepositoryClient" type="get">
            //    <description>
            //		 Property to get the repository client
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 IRepositoryClient
            //    </output>
            //  </property>
            //=====================================================================
            get { return client; }
        }
        
        public virtual IRepositoryCache RepositoryCache
        {
            //=====================================================================
            //  <property name="RepositoryCache" type="get">
            //    <description>
            //		 Property to get the repository cache
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 IRepositoryCache
            //    </output>
            //  </property>
            //=====================================================================
            get { return cache; }
        }
        
        public virtual IStorableObjectKey Key 
        {
            //=====================================================================
            //  <property name="Key" type="get">
            //    <description>
            //		 Property to get the storable object key
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 IStorableObjectKey
            //    </output>
            //  </property>
            //=====================================================================
            get { return key; }
        }

        /// <summary>
        /// Checks only the field and never fetches, so it tells whether the object is currently
        /// retrieved. FillParentHierarchy uses it to find ancestors still lacking one.
        /// </summary>
        public virtual bool HasDataObject() 
        {
            //=====================================================================
            //  <function name="HasDataObject">
            //    <description>
            //		 Method to indicate if the storable object has a data object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object has a data object, false if not
            //    </output>
            //  </function>
            //=====================================================================
		    return (dataObject != null);
        }

        /// <summary>
        /// Stays the repository object across copies. ParentKey, ChildKeys, NumberOfChildKeys and
        /// the child-removal methods fall back to it or address it directly.
        /// </summary>
        public virtual IDataObject OriginalDataObject 
        {
            //=====================================================================
            //  <property name="OriginalDataObject" type="get">
            //    <description>
            //		 Property to get the original data object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 IDataObject
            //    </output>
            //  </property>
            //=====================================================================
		    get { return originalDataObject; }
        }
        
        public virtual IDataObject DataObject 
        {
            //=====================================================================
            //  <property name="DataObject" type="get">
            //    <description>
            //		 Property to get the data object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 IDataObject
            //    </output>
            //  </property>
            //=====================================================================
		    get { return dataObject; }
        }
        
        /// <summary>
        /// Only sets a flag. The copy happens later, inside EnsureWriteAccess,
        /// EnsureAttributeModify or EnsureModify, the first time the wrapped object lacks the
        /// needed interface.
        /// </summary>
        public virtual void ForceWriteAccess()
        {
            //=====================================================================
            //  <function name="ForceWriteAccess">
            //    <description>
            //		Method to indicate that write access must be granted to the data object even in the case no such interface is exposed by the data object. The encapsulated data object will be copied to a MemoryDataObject (shallow copy).
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
		    mustForceWriteAccess = true;
        }
        
        /// <summary>
        /// Runs ForceCopyLazy before Load, so the lazy copy or the force-write flag is in place
        /// before the persistent object is loaded.
        /// </summary>
        public virtual void ForceCopyNow() 
        {
            //=====================================================================
            //  <function name="ForceCopyNow">
            //    <description>
            //		 Method to force copying the data object right away
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================

		    ForceCopyLazy();
		    Load();
        }
        
        /// <summary>
        /// An object counts as expensive when the expensiveAlways switch is on or the object is an
        /// IDotnetWrapper.
        /// </summary>
        private static bool HasExpensiveAccess( IDataObject dataObject )
        {
			bool expensive = expensiveAlways || (dataObject is IDotnetWrapper);
			return expensive;
        }
        
        /// <summary>
        /// Chooses between making a lazy copy now and deferring a shallow copy until the first
        /// write. It returns at once if a copy was already prepared.
        /// </summary>
        public virtual void ForceCopyLazy() 
        {
            //=====================================================================
            //  <function name="ForceCopyLazy">
            //    <description>
            //		 Method to force copying the data object lazily
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            
            if ( isCopiedVar)
            {
                return;
            }

            bool expensive = HasExpensiveAccess( dataObject );
            // copyLazy is deepCopyAlways OR (expensive AND NOT deepCopyNever). Example: with both
            // switches off, an IDotnetWrapper gets a lazy copy and any other object only gets the
            // force-write flag. With deepCopyNever on and deepCopyAlways off, even a wrapper only
            // gets the flag.
            bool copyLazy = deepCopyAlways || (expensive && !deepCopyNever);

            if ( copyLazy )
            {
                // LazyCopyDataObject sets isCopiedVar itself, and leaves it false when there is no
                // original object, so a later call tries again.
                LazyCopyDataObject();
                return;
            }

            // Is equal to Filling workspace in remote laterality
            ForceWriteAccess();
            // On the force-write path the node is marked as copied at once, even though the copy
            // itself waits for a write.
            isCopiedVar = true;
        }
        
        /// <summary>
        /// Clears pull state on this node and then recursively on every child. Because it reads
        /// ChildKeys, it may fetch child keys from the repository for nodes never expanded. The
        /// sequence number goes back to zero, matching the not-pulled meaning used by
        /// PullSequenceNumber.
        /// </summary>
        public virtual void ResetPull() 
        {
            //=====================================================================
            //  <function name="ResetPull">
            //    <description>
            //		 Method to reset pulling
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
		    pullChildIndex     = 0;
		    pullSequenceNumber = 0;
		    
		    isPulledVar          = false;
		    isSubTreePulledVar    = false;
		    
		    IList keys = ChildKeys;
		    if ( ( keys == null ) || ( keys.Count == 0 )) {
		        return;
		    }
		    
		    IEnumerator enumerator = keys.GetEnumerator();
		    while ( enumerator.MoveNext() )
		    {
		        IStorableObjectKey childKey = (IStorableObjectKey) ( enumerator.Current );
		        IStorableObject childObject = cache.AccessStorableObject(childKey);
		        childObject.ResetPull();
		    }
        }
        
        /// <summary>
        /// Returns the next node not yet pulled in depth-first pre-order under this node, or null
        /// when the subtree is done, loading the path to it on the way. A root (no parent key, or a
        /// root type) is marked pulled first, so it is never returned itself. Example, a root over
        /// leaves A and B: the first call recurses into A, which loads, marks itself pulled and is
        /// returned. The second call finds A's subtree done, moves pullChildIndex to 1 and returns
        /// B. The third moves the index to 2, marks the subtree done and returns null.
        /// </summary>
        public virtual IStorableObject PullStorableObject(int sequenceNumber) 
        {
            //=====================================================================
            //  <function name="PullStorableObject">
            //    <description>
            //		Method to get the next storable object in the tree that was not yet pulled
            //    </description>
            //    <input>
            //        sequenceNumber : sequence number
            //    </input>
            //    <output>
            //        storable object that was not yet pulled
            //    </output>
            //  </function>
            //=====================================================================
		    if ((ParentKey == null) || (IsRoot)) 
		    {
			    isPulledVar = true;
		    }
		    
		    // A finished subtree yields nothing. This check also marks a pulled node finished once
		    // its index has passed its last child.
		    if ( CheckSubTreePulled() ) 
		    {
                return null;
		    }

		    if ( !IsPulled )
		    {
                // Loads, through GetNextPullLeaf, the first unpulled leaf below this node and
                // every unloaded node between it and here, before this node is handed out.
                LoadNextPullPath();
		    
                isPulledVar			= true;
                pullSequenceNumber		= sequenceNumber;
                // Children are walked from the start. The check below marks a childless node's
                // subtree as done right away, so the next call returns null for it.
                pullChildIndex			= 0;
                
                CheckSubTreePulled();
				
                return this;
		    }	
		    
		    // Reads the field rather than ChildKeys. The CheckSubTreePulled call above has already
		    // fetched the keys through ChildKeys for this pulled node, and an exhausted index
		    // would have returned earlier.
		    IStorableObjectKey key			= (IStorableObjectKey) (childKeys[pullChildIndex]);
		    IStorableObject childObject		= cache.AccessStorableObject(key);
		    IStorableObject found			= childObject.PullStorableObject(sequenceNumber);
		    if (found == null) 
		    {
                // The current child's subtree is exhausted, so the walk moves to the next sibling
                // and retries. Recursion depth grows with the number of finished siblings skipped
                // in one call.
                pullChildIndex++;
                
                CheckSubTreePulled();
		        
			    return PullStorableObject(sequenceNumber);
		    }
		    
		    return found;
        }

        public virtual int PullSequenceNumber 
        {
            //=====================================================================
            //  <property name="PullSequenceNumber" type="both">
            //    <description>
            //		 Property to set and get the pull sequence number
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 pull sequence number
            //    </output>
            //  </property>
            //=====================================================================
		    get { return pullSequenceNumber; }
		    set 
		    {
			    // Any nonzero number marks the node pulled and zero clears that flag. Unlike the
			    // IsPulled setter, the subtree flag and the parents are left untouched.
			    isPulledVar = ( value != 0 );
			    pullSequenceNumber = value; 
		    }
        }

        /// <summary>
        /// Zero when there is no parent key or the key yields no object, the same value an unpulled
        /// parent would report.
        /// </summary>
        public virtual int ParentPullSequenceNumber 
        {
            //=====================================================================
            //  <property name="ParentPullSequenceNumber" type="get">
            //    <description>
            //		 Property to get the parent pull sequence number
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 pull sequence number
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
			    IStorableObjectKey parent = ParentKey;
			    if ( parent == null )
			    {
				    return 0;
			    }
			    
			    IStorableObject obj = parent.StorableObject;
			    if ( obj == null )
			    {
                    return 0;
                }
			    
			    return obj.PullSequenceNumber;
            }
        }

        public virtual bool IsPulled
        {
            //=====================================================================
            //  <function name="IsPulled">
            //    <description>
            //		 Property to set and get a value indicating whether the storable object was already pulled
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object was already pulled, false if not
            //    </output>
            //  </property>
            //=====================================================================
		    get { return isPulledVar; }
		    set 
		    {
                // Setting true may also mark the subtree done when no children remain. Setting
                // false clears both flags and then clears IsPulled on the parent, which repeats
                // upward through every ancestor, since no ancestor can count as fully pulled with
                // an unpulled descendant.
                if ( value ) 
                {
			        isPulledVar = true;
			        
                    CheckSubTreePulled();
		        } 
		        else 
		        {
			        isPulledVar = false;
                    isSubTreePulledVar = false;
			        
			        IStorableObjectKey parent = ParentKey;
			        if ( parent != null )
			        {
				        IStorableObject obj = parent.StorableObject;
				        if ( obj != null )
				        {
                            obj.IsPulled = false;
				        }
                    }
		        }
            }
        }

        public virtual bool SubTreePulled
        {
            //=====================================================================
            //  <function name="SubTreePulled">
            //    <description>
            //		 Property to set and get a value indicating whether the storable object decendants was pulled
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object decendants was pulled, false if not
            //    </output>
            //  </property>
            //=====================================================================
		    get { return isSubTreePulledVar; }
            // Whatever value is assigned, the setter calls SetSubTreePulled(true), which marks
            // this node and all known descendants.
            set { SetSubTreePulled (true); } // should never be used
        }
        
        /// <summary>
        /// Plain storage set by callers. GetPulledStatus adds this list as one entry for Series
        /// nodes.
        /// </summary>
        public virtual IList ImagesPulled 
        {
            //=====================================================================
            //  <function name="ImagesPulled">
            //    <description>
            //		 Property to set and get images that where pulled
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 storable object decendants
            //    </output>
            //  </property>
            //=====================================================================
		    get { return imageSOPInstances; }
		    set { imageSOPInstances = value; }
        }

        /// <summary>
        /// Marks this node and its subtree as pulled. With updateChildren true, every descendant
        /// reachable through the childKeys fields is marked too; the upward propagation passes
        /// false so children are not revisited. Returns at once if both flags are already set,
        /// which also stops the propagation. Ends by letting the parent recheck whether all its
        /// children are now done.
        /// </summary>
        public virtual void SetSubTreePulled(bool updateChildren) {
            
            if ( isPulledVar && isSubTreePulledVar )
            {
                return;
            }
            
            isPulledVar = true;
            isSubTreePulledVar = true;
            
            if ( updateChildren )
            {
                // Uses the field, so children that were never fetched are not loaded here.
                IList children = childKeys;
                if ( ( children != null ) && ( children.Count != 0 ) )
                {
                    IEnumerator enumerator = children.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        IStorableObjectKey key = (IStorableObjectKey) ( enumerator.Current );
                        IStorableObject storableObject = key.StorableObject;
                        storableObject.SetSubTreePulled( true );
                    }
                }
            }
            CheckParentsPulled( this );
        }
        
        /// <summary>
        /// Propagates completion upward. The parent's pullChildIndex moves to its first child whose
        /// subtree is not done. If there is none, the index is set to the child count and the
        /// parent is marked done, which recurses to the grandparent through SetSubTreePulled.
        /// Example: children [A done, B not done, C done] set the index to 1 and stop; [A done, B
        /// done] set it to 2 and mark the parent.
        /// </summary>
        private static void CheckParentsPulled( IStorableObject storableObject )
        {
            IStorableObjectKey parentKey = storableObject.ParentKey;
            if ( parentKey != null )
            {
                IStorableObject parent = parentKey.StorableObject;
                // A parent already done, or one whose key yields no object, needs no update.
                if ( ( parent == null ) || parent.SubTreePulled )
                {
                    return;
                }
                
                ICollection children = parent.ChildKeys;
                int pullChildIndex = 0;
                if ( ( children != null ) && ( children.Count != 0 ) )
                {
                    IEnumerator enumerator = children.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        IStorableObjectKey key = (IStorableObjectKey) ( enumerator.Current );
                        IStorableObject child = key.StorableObject;
                        if ( !child.SubTreePulled )
                        {
                            ((StorableObject)parent).pullChildIndex = pullChildIndex;
                            return;
                        }
                        pullChildIndex++;
                    }
                }
                    
                ( (StorableObject) parent ).pullChildIndex = pullChildIndex;
                parent.SetSubTreePulled( false );
            }
        }

        /// <summary>
        /// Marks the subtree done when this node is pulled and has no children, or when its pull
        /// index has reached the child count, then reports the flag. A node that is not pulled is
        /// never marked here.
        /// </summary>
        private bool CheckSubTreePulled() {
		    if ( isSubTreePulledVar) 
		    {
                return true;
		    }
		    
		    if ( IsPulled ) 
		    {
                IList keys = ChildKeys;
                if ( ( keys == null ) || ( pullChildIndex >= keys.Count ) )
                {
			        isSubTreePulledVar = true;
			    }
		    }
		    return isSubTreePulledVar;
        }
        
        /// <summary>
        /// Walks down to the nodes of the given type level and sorts each into pulledObjects or
        /// notPulledObjects by its subtree flag; nodes above that level are never added. For a
        /// Series with an ImagesPulled list, the list itself is added to the same set as one
        /// element, not its entries. Either set may be null to skip that side.
        /// </summary>
        public virtual void GetPulledStatus(string objectTypeLevel, ISet pulledObjects, ISet notPulledObjects) 
        {
            if (IsKindOfObjectType(objectTypeLevel)) 
            {
                if (SubTreePulled) 
                {
                    if (pulledObjects != null) 
                    {
                        pulledObjects.Add(this);
                        
                        if ((ImagesPulled != null) && (IsKindOfObjectType("Series"))) 
                        {
                            pulledObjects.Add( ImagesPulled);
                        }
                    }
                } 
                else if (notPulledObjects != null) {
                    notPulledObjects.Add(this);
                    
                    if ((ImagesPulled != null) && (IsKindOfObjectType("Series"))) 
                    {
                        notPulledObjects.Add(ImagesPulled);
                    }
                }
            } 
            else {
                IList children = ChildKeys;
                if ((children != null) && (children.Count != 0)) 
                {
                    IEnumerator enumerator = children.GetEnumerator();
                    while ( enumerator.MoveNext() ) 
                    {
                        IStorableObjectKey key = (IStorableObjectKey) (enumerator.Current);
                        IStorableObject storableObject = cache.AccessStorableObject(key);
                        storableObject.GetPulledStatus(objectTypeLevel, pulledObjects, notPulledObjects);
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads the leaf the pull walk will reach next and then each ancestor upward, stopping at
        /// the first one already loaded. Does nothing when the wrapped object is not persistent.
        /// </summary>
        public virtual void LoadNextPullPath() 
        {
            //=====================================================================
            //  <function name="LoadNextPullPath">
            //    <description>
            //		 Method to load the next storable object in the pull path
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            // ensure at least that we can access the repository
            GetPersistentDataObject();
            if ( persistentDataObject == null )
            {
			    return;
		    }
            
            // May be null when the subtree is done or the leaf was already pulled; the loop then
            // does nothing.
            IStorableObject nextLeafToLoad = GetNextPullLeaf();

			IStorableObject current = nextLeafToLoad;
			while (current != null) 
			{
				if ( current.IsLoaded )
				{
					return;
				}
								
				try 
				{
					((IPersistentDataObject) current).Load();
				} 
				catch (Zentevik.EvvaVex.Public.Exceptions.VerificationException) 
				{
					// On these failures the leaf is marked done before rethrowing, so the next
					// pull skips it instead of failing on it again.
					nextLeafToLoad.SetSubTreePulled(true);
					throw;
				} 
				catch (Zentevik.EvvaVex.Public.Exceptions.AbsorbedException) 
				{
					nextLeafToLoad.SetSubTreePulled(true);
					throw;
				} 
				catch (Zentevik.EvvaVex.Public.Exceptions.FailException exce) 
				{
					// Only this error code marks the leaf done. Other fail exceptions are rethrown
					// without changing pull state, so the leaf is tried again on the next pull.
					if ( exce.ErrorCode == 4098 ) 
					{
						nextLeafToLoad.SetSubTreePulled(true);
					}
					throw;
				}
				
				IStorableObjectKey parentKey = current.ParentKey;
                if ( parentKey != null ) 
                {
                    current = parentKey.StorableObject;
                } 
                else 
                {
                    current = null;
                }
			}
        }
        
        /// <summary>
        /// Follows pullChildIndex downward from this node to the childless node the pull walk will
        /// reach next. Returns null when the subtree is done, when the index has passed the last
        /// child, or when that childless node was already pulled. It reads ChildKeys, so keys along
        /// the path are fetched.
        /// </summary>
        public virtual IStorableObject GetNextPullLeaf() 
        {
            //=====================================================================
            //  <function name="GetNextPullLeaf">
            //    <description>
            //		 Method to get next leaf to pull
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 storable object
            //    </output>
            //  </function>
            //=====================================================================
		    if ( isSubTreePulledVar )
		    {
			    return null;
		    }
		    
		    IList keys = ChildKeys;
		    if ( ( keys == null ) || ( keys.Count == 0 ) ) 
		    {
			    if ( isPulledVar )
			    {
				    return null;
			    }
			    return this;
		    }	    
		    
		    if ( pullChildIndex >= keys.Count )
		    {
			    return null;
		    }
		    
		    IStorableObjectKey key = (IStorableObjectKey) ( keys[pullChildIndex] );
		    IStorableObject childObject = cache.AccessStorableObject(key);
		    return childObject.GetNextPullLeaf();
        }
    
        /// <summary>
        /// Like LoadNextPullPath but ignores pull state. It always goes to the first-child leaf and
        /// loads from there up to the first loaded ancestor, and load failures propagate without
        /// touching any pull flag.
        /// </summary>
        public virtual void LoadDepthFirstPath() 
        {
            //=====================================================================
            //  <function name="LoadDepthFirstPath">
            //    <description>
            //		 Method to load the depth first storable object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            // ensure at least that we can access the repository
            GetPersistentDataObject();
            if ( persistentDataObject == null )
            {
			    return;
		    }
            
            IStorableObject loadTarget = GetDepthFirstLeaf();
            while (loadTarget != null) 
            {
                if ( loadTarget.IsLoaded ) 
                {
                    return;
                }
                ((IPersistentDataObject) loadTarget).Load();
                IStorableObjectKey parentKey = loadTarget.ParentKey;
                if ( parentKey != null ) 
                {
                    loadTarget = parentKey.StorableObject;
                } 
                else 
                {
                    loadTarget = null;
                }
            }
        }
        
        /// <summary>
        /// Follows the first child at each level; a node without children is its own leaf. Keys
        /// along the path are fetched through ChildKeys.
        /// </summary>
        public virtual IStorableObject GetDepthFirstLeaf() 
        {
            //=====================================================================
            //  <function name="GetDepthFirstLeaf">
            //    <description>
            //		 Method to get the depth first leaf
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
		    
            IList keys = ChildKeys;
		    if ((keys == null) || (keys.Count == 0) ) 
		    {
			    return this;
		    }	    
		    
		    IStorableObjectKey key = (IStorableObjectKey) (keys[0]);
		    IStorableObject childObject = cache.AccessStorableObject(key);
		    return childObject.GetDepthFirstLeaf();
        }

        public virtual bool IsLoaded 
        {
            //=====================================================================
            //  <property name="IsLoaded" type="get">
            //    <description>
            //		 Property to get a value indicating whether the storable object has already been loaded
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object has already been loaded, false otherwise
            //    </output>
            //  </property>
            //=====================================================================
		    get { return isLoadedVar; }
        }
        
        /// <summary>
        /// Lets the cache refresh this object, then forgets the child list and all pull and load
        /// state, so the next ChildKeys read or Load goes back to the repository. The wrapped
        /// object and parent key are kept, and the children version is incremented so holders of
        /// the old list notice.
        /// </summary>
        public virtual void Synchronize() {
            
            //=====================================================================
            //  <function name="Synchronize">
            //    <description>
            //		 Method to synchronize the storable object with the repository
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            
            if (cache != null)
            {
                cache.Synchronize((IStorableObject) this);
            }
            
            childKeys				= null;
            childrenVersion++;
            originalChildren        = null;
            pullChildIndex			= 0;
            pullSequenceNumber		= 0;
            
            isPulledVar				= false;
            isSubTreePulledVar		= false;
            isLoadedVar				= false;
        }

        /// <summary>
        /// Drops the wrapped and original objects, every cached interface view, and the loaded and
        /// copied flags. Key, parent and child keys are kept, so the next access that needs the
        /// object fetches it again by ROID through EnsureDataObject.
        /// </summary>
        public virtual void ReleaseDataObject() {
            //=====================================================================
            //  <function name="ReleaseDataObject">
            //    <description>
            //		 Method to release all dependencies of the data object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            originalDataObject	= null;
            dataObject			= null;
            readAccess			= null;
            writeAccess			= null;
            attributeModify		= null;
            modify				= null;
            hierarchicalDataObject = null;
            persistentDataObject = null;
            isLoadedVar			= false;
            isCopiedVar			= false;
        }
        
        /// <summary>
        /// Releases this node, then recursively every child listed in the childKeys field. Children
        /// that were never fetched are not fetched for this.
        /// </summary>
        public virtual void ReleaseDataObjectTree() {
            //=====================================================================
            //  <function name="ReleaseDataObjectTree">
            //    <description>
            //		 Method to release all dependencies of the whole subtree of data objects
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            ReleaseDataObject();
            
            IList keys = childKeys;
            if ((keys == null) || (keys.Count == 0)) 
            {
                return;
            }
            
            IEnumerator enumerator = keys.GetEnumerator();
            while (enumerator.MoveNext()) 
            {
                IStorableObjectKey childKey = (IStorableObjectKey) (enumerator.Current);
                IStorableObject childObject = cache.AccessStorableObject(childKey);
                childObject.ReleaseDataObjectTree();
            }
        }


        /// <summary>
        /// Resolves the type from the first source that has one: the current object, then the
        /// original object, then the key, and finally a fetch from the repository. Whenever an
        /// object supplies the type, it is copied into the key so the key can answer after the
        /// objects are released.
        /// </summary>
        public virtual string ObjectType
        {
            //=====================================================================
            //  <function name="ObjectType">
            //    <description>
            //		 Property to get the object type
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 object type
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                if ( dataObject != null ) 
                {
                    string dataObjectType = dataObject.Type;
                    if ( dataObjectType != null ) 
                    {
                        if ( key != null ) 
                        {
                            key.ObjectType = dataObjectType;
                        }
                        return dataObjectType;
                    }
                }   
                 
                if ( originalDataObject != null ) 
                {
                    string objectType = originalDataObject.Type;
                    if ( objectType != null ) 
                    {
                        if ( key != null ) 
                        {
                            key.ObjectType = objectType;
                        }
                        return objectType;
                    }
                }   
                 
                // Up to now we have not succeeded yet
                // try the data object key
                if ( key != null ) 
                {
                    string objectType = key.ObjectType;
                    if ( objectType != null ) 
                    {
                        return objectType;
                    }
                }
                    
                // Up to now we have not succeeded yet
                // try the data object factory before giving up
                EnsureDataObject();
                if ( dataObject == null ) 
                {
                    return null;
                }
                return dataObject.Type;
            }
        }

        /// <summary>
        /// Looked up in the repository dictionary by ObjectType on every read, without caching;
        /// null when there is no dictionary. The explicit IDataObjectDictionaryAccess version
        /// further down uses the data object's own dictionary and caches its result.
        /// </summary>
        public virtual IDataObjectTypeDefinition ObjectTypeDefinition
        {
            //=====================================================================
            //  <function name="ObjectTypeDefinition">
            //    <description>
            //		 Property to get the object type definition
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 object type definition
            //    </output>
            //  </property>
            //=====================================================================
            get
            {
                if ( dictionary == null )
                {
                    return null;
                }
                
                string objectType = ObjectType;
                
                return dictionary.GetObjectTypeDefinition(objectType);
            }
        }
        
        /// <summary>
        /// Delegates to the repository dictionary; null when there is none.
        /// </summary>
        public virtual string GetSuperObjectType(string type)
        {
            //=====================================================================
            //  <function name="GetSuperObjectType">
            //    <description>
            //		 Method to get the super object type
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 super object type
            //    </output>
            //  </function>
            //=====================================================================
            if ( dictionary == null )
            {
                return null;
            }
            return dictionary.GetSuperObjectType(type);
        }
        
        /// <summary>
        /// Fetches the object first so the type test has something to inspect, then answers through
        /// IsKindOfCache, which receives this storable object rather than the wrapped one.
        /// </summary>
        public virtual bool IsKindOfObjectType(string type) 
        {
            //=====================================================================
            //  <function name="IsKindOfObjectType">
            //    <description>
            //		 Method to indicate if the storable object is a kind off the given object type
            //    </description>
            //    <input>
            //		 type : object type
            //    </input>
            //    <output>
            //		 true if the storble object is a kind of the given object type, false if not.
            //    </output>
            //  </function>
            //=====================================================================
            EnsureDataObject();
			if ( dataObject == null )
			{
				return false;
			}
			
			return IsKindOfCache.IsKindOf(type, (IStorableObject) this);
        }

        /// <summary>
        /// Uses the dictionary's rule for the type when both type and dictionary are available.
        /// Otherwise it falls back to the structure, where NumberOfChildKeys may ask the repository
        /// for a count. Type fetches the object and throws when it cannot be retrieved.
        /// </summary>
        public virtual bool IsLeaf 
        {
            //=====================================================================
            //  <property name="IsLeaf" type="get">
            //    <description>
            //		 Property to get a value indicating whether the storable object is a leaf
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object is a leaf, false otherwise
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                string type = Type;
                if ( type == null )
                {
                    return ( NumberOfChildKeys == 0 );
                }
                
                if ( dictionary == null )
                {
                    return ( NumberOfChildKeys == 0 );
                }
                
                return dictionary.IsLeafObjectType(type);
            }
        }
        
        /// <summary>
        /// Same pattern as IsLeaf. The structural fallback uses ParentKey, which may ask the cache
        /// to resolve the parent.
        /// </summary>
        public virtual bool IsRoot 
        {
            //=====================================================================
            //  <property name="IsRoot" type="get">
            //    <description>
            //		 Property to get a value indicating whether the storable object is a root
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object is a root, false otherwise
            //    </output>
            //  </property>
            //=====================================================================
            get
            {
                string type = Type;
                if ( type == null )
                {
                    return ( ParentKey == null );
                }
                
                if ( dictionary == null )
                {
                    return ( ParentKey == null );
                }
                
                return dictionary.IsRootObjectType(type);
            }
        }
        
        /// <summary>
        /// Resolved lazily through the cache from the hierarchical view of the current object, then
        /// cached in parentKey. When that gives nothing and the current object is not the
        /// repository object, the repository object is asked instead. A null result is not cached,
        /// so resolution is retried on the next read.
        /// </summary>
        public virtual IStorableObjectKey ParentKey 
        {
            //=====================================================================
            //  <property name="ParentKey" type="both">
            //    <description>
            //		Property to set and get the parent key
            //    </description>
            //    <input>
            //        newParentKey : new parent key
            //    </input>
            //    <output>
            //		parent key
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                if ( parentKey == null ) 
                {                   
                    GetHierarchicalDataObject();
                    if (( cache == null ) || ( hierarchicalDataObject == null ))
                    {
                        return null;
                    }
                    
                    parentKey = cache.GetParentKey(hierarchicalDataObject);
                    if ( parentKey == null)
                    {
                        if ( !ReferenceEquals( hierarchicalDataObject, originalDataObject ))
                        {
                            // this may be a filling workflow, try with original object
                            parentKey = cache.GetParentKey((IHierarchicalDataObject) originalDataObject);
                        }
                    }
                }
                
                return parentKey;
            }
            set 
            {                   
                // Set by parents when children are attached or detached. It changes neither side's
                // child list.
                parentKey				= value;
            }
        }

        /// <summary>
        /// Returns the cached field only and never resolves, so it is null until ParentKey has been
        /// resolved or set.
        /// </summary>
        public virtual IStorableObjectKey TryGetParentKey 
        {
            //=====================================================================
            //  <property name="TryGetParentKey" type="get">
            //    <description>
            //		 Property to get the parent key
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 parent key
            //    </output>
            //  </property>
            //=====================================================================
            get { return parentKey; }
        }
        
        /// <summary>
        /// On the first read, fetches the keys: from originalChildren when OriginalChildren already
        /// listed them, otherwise from the cache for the current object and, if that is empty, for
        /// the original one. An empty list is stored as null, so a childless node asks again on
        /// every read. The result, null included, goes through the setter, which links each child
        /// back to this node and restarts the pull index.
        /// </summary>
        public virtual IList ChildKeys 
        {
            //=====================================================================
            //  <property name="ChildKeys" type="both">
            //    <description>
            //		 Property to set and get the list of child keys
            //    </description>
            //    <input>
            //		ChildKeys: list of child keys
            //    </input>
            //    <output>
            //		ChildKeys: list of child keys
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                if ( childKeys == null ) 
                {
                    GetHierarchicalDataObject();
                    if (( cache == null ) || ( hierarchicalDataObject == null ))
                    {
                        return null;
                    }	    
                    
				    // optimalization: originalChildren are in memory for a reason
					
					if ( originalChildren != null )
					{
				        int size = originalChildren.Count;

						childKeys = new ArrayList( size );
				        for (int i = 0; i < size; i++) 
				        {
				            IStorableObject child = (IStorableObject) originalChildren[i];
				            
				            childKeys.Add( child.Key );
				        }
				        
					}
					else
					{
                        // For a multi-frame image directly under an instance in a synchronized
                        // cache, full access mode is switched on and the object loaded before its
                        // children are requested.
                        ForceLoadFrames();
						childKeys = cache.GetChildKeys(hierarchicalDataObject);
						if ( ( childKeys == null ) || ( childKeys.Count == 0 ) ) 
						{
						    // this may be a filling workflow, try with original object
						    childKeys = cache.GetChildKeys((IHierarchicalDataObject) originalDataObject);
						}
					}
					
					// Normalizes an empty list to null, so null is the only form of no children.
					if ( ( childKeys != null ) && ( childKeys.Count == 0 ) ) 
					{
						childKeys = null;
					}

                    // Assigning through the property rather than the field runs the setter's
                    // linking and resets.
                    ChildKeys = childKeys;

                }
                return childKeys;
            }
            // Replaces the list, increments the version and drops originalChildren. Each child the
            // cache can supply gets this node's key as its parent. The pull walk then restarts at
            // the first child, with the subtree no longer counted as done.
            set 
            { 
                childKeys				= value;
                childrenVersion++;
                originalChildren        = null;

                if ( childKeys != null ) 
                {
                    IEnumerator enumerator			= childKeys.GetEnumerator();
                    while ( enumerator.MoveNext() ) 
                    {
                        IStorableObjectKey childKey		= (IStorableObjectKey)( enumerator.Current );										    

                        IStorableObject childObject = cache.AccessStorableObject(childKey);
                        if ( childObject != null )
                        {
                            childObject.ParentKey	= key;
                            // Every child attached here is prepared for copying, so children of an
                            // expanded node get a lazy copy or the force-write flag, as chosen in
                            // ForceCopyLazy.
                            childObject.ForceCopyLazy();
                        }
                    }
                }
                
                pullChildIndex			= 0;
                isSubTreePulledVar		= false; 

            }
        }

        /// <summary>
        /// Combines the own counter, shifted left by 18 bits, with the ArrayList's private mutation
        /// counter read by reflection, so both replacing the list and adding to or removing from it
        /// change the value. Example: own counter 3 and list counter 5 give 3 × 262144 + 5 =
        /// 786437. The field is read directly, so an unloaded list gives only the shifted counter.
        /// </summary>
        public virtual uint ChildrenVersion 
        {
            //=====================================================================
            //  <property name="ChildrenVersion" type="get">
            //    <description>
            //		 Property to get the children version
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 children version
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                ArrayList keys = (ArrayList) childKeys;
                
                if ( keys != null ) 
                {
                    return ( childrenVersion << 18 ) + (uint) ( int ) childrenVersionField.GetValue( keys );
                }
                
                return childrenVersion << 18;
            }
        }

        /// <summary>
        /// Returns the field only and never fetches; null also means not fetched yet.
        /// </summary>
        public virtual IList TryGetChildKeys 
        {
            //=====================================================================
            //  <property name="TryGetChildKeys" type="get">
            //    <description>
            //		 Property to get the child keys
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 child keys
            //    </output>
            //  </property>
            //=====================================================================
            get { return childKeys; }
        }

        /// <summary>
        /// Looks only at keys already fetched, so a node whose children were never loaded reports
        /// false. NumberOfChildKeys asks the repository instead.
        /// </summary>
        public virtual bool HasChildren 
        {
            //=====================================================================
            //  <property name="HasChildren" type="get">
            //    <description>
            //		 Property to get a value indicating whether the storable object has any children
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the storable object has any children, false otherwise
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                if ( ( childKeys == null ) || ( childKeys.Count == 0 ) ) 
                {
                    return false;                       
                }    
                return true;
            }
        }

        /// <summary>
        /// Adds all descendant keys to the set. Within each node, every direct child is added first
        /// and then each child's own descendants, so children precede grandchildren. Reading
        /// ChildKeys may fetch keys at every level.
        /// </summary>
        public virtual void AddDescendantKeys(ISet descendantKeys) 
        {
            //=====================================================================
            //  <function name="AddDescendantKeys">
            //    <description>
            //		 Method to add the descendants keys to the given collection
            //    </description>
            //    <input>
            //        descendantKeys : decendants key
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            childKeys = ChildKeys;
            if ((childKeys == null) || (childKeys.Count == 0))
            {
                return;
            }

            // first 
            IEnumerator enumerator			= childKeys.GetEnumerator();
            while ( enumerator.MoveNext() ) 
            {
                descendantKeys.Add( enumerator.Current );
            }
            
            // second
            enumerator.Reset();
            // The same enumerator is reset for the second pass. An ArrayList enumerator throws
            // once its list has changed, so the list has to stay unchanged across both passes.
            while ( enumerator.MoveNext() ) 
            {
                IStorableObjectKey childKey		= (IStorableObjectKey) 	( enumerator.Current );
                IStorableObject childObject		= cache.AccessStorableObject(childKey);
                childObject.AddDescendantKeys(descendantKeys);
            }
        }
        
        /// <summary>
        /// Collects the keys of Series nodes at or below this node. The search stops at the first
        /// Series on each path, so nothing below a series is examined.
        /// </summary>
        public virtual void AddRelatedSeriesKeys(ISet seriesKeys) 
        {
            //=====================================================================
            //  <function name="AddRelatedSeriesKeys">
            //    <description>
            //		 Method to add all series keys that are part of the subtree of this storable object
            //    </description>
            //    <input>
            //        seriesKeys : series key
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            if ( IsKindOfObjectType( "Series" ))
            {
                seriesKeys.Add( key );
                return;
            }
            
            childKeys = ChildKeys;
            if ((childKeys == null) || (childKeys.Count == 0))
            {
                return;
            }

            IEnumerator enumerator			= childKeys.GetEnumerator();
            while ( enumerator.MoveNext() ) 
            {
                IStorableObjectKey childKey		= (IStorableObjectKey) 	( enumerator.Current );
                IStorableObject childObject		= cache.AccessStorableObject(childKey);
                childObject.AddRelatedSeriesKeys(seriesKeys);
            }
        }
        
        /// <summary>
        /// Without recursion, adds this node's direct child keys, or this node's own key when it
        /// has none. With recursion, MFImage, EnhancedSpectroscopy and VolumeSet nodes count as
        /// leaves, the walk descends into every other child, and a child whose key says MFImage is
        /// added as it is, without loading it.
        /// </summary>
        public virtual void AddLeafKeys(IList leafKeys, bool recursive)
        {
            if ((recursive) && (IsKindOfObjectType("MFImage") || IsKindOfObjectType("EnhancedSpectroscopy") || IsKindOfObjectType("VolumeSet")))
            {
                leafKeys.Add(key);
                return;
            }
            
			childKeys = ChildKeys;
			if ((childKeys == null) || (childKeys.Count == 0))
			{
				leafKeys.Add(key);
				
				return;
			}
			
			IEnumerator enumerator = childKeys.GetEnumerator();
			
			while (enumerator.MoveNext())
			{
				// Example: a recursive call on a series with children [image, MFImage] recurses
				// into the childless image, which adds its own key, and adds the MFImage key
				// directly.
				if ((recursive) && (!((IStorableObjectKey) (enumerator.Current)).IsKindOfObjectType("MFImage")))
				{
					IStorableObjectKey childKey = (IStorableObjectKey) (enumerator.Current);
					IStorableObject childObject = cache.AccessStorableObject(childKey);
					childObject.AddLeafKeys(leafKeys, true);
				}
				else
				{
					leafKeys.Add((IStorableObjectKey) (enumerator.Current));
				}
			}
        }
        
        /// <summary>
        /// Appends a child key once; a duplicate is ignored. A new child gets this node as its
        /// parent and the subtree is no longer done, while pullChildIndex stays where it is.
        /// childrenVersion is not incremented here, but ChildrenVersion still changes because the
        /// list's own counter moves.
        /// </summary>
        public virtual void AddChildKey(IStorableObjectKey childKey) 
        {
			if (childKeys == null)
			{
				childKeys = new ArrayList();
				originalChildren = null;
			}
			
			// only add unique keys
			if (!childKeys.Contains(childKey))
			{
				//connect new child to parent
				IStorableObject childObject = cache.AccessStorableObject(childKey);
				if ( childObject != null )
				{
					childObject.ParentKey = key;
				}
				
				childKeys.Add(childKey);
				
				isSubTreePulledVar = false; 
            }
        }

        /// <summary>
        /// Removal from outside: it also lets an IDropChild original object drop the child's
        /// original object.
        /// </summary>
        public virtual void RemoveChildKey(IStorableObjectKey Key)
        {
            // Used by adapters, so DropChildReference can be called
            RemoveChildKey(false, Key);
        }

        /// <summary>
        /// Removes one key if present, lets the original object drop that child unless
        /// internalOnly, and removes the child from the cache. pullChildIndex moves down only when
        /// a child before it is removed, so it keeps pointing at the same child. Example: removing
        /// index 1 while the index is 3 gives 2; removing the current index leaves it, and the next
        /// sibling shifts into that place.
        /// </summary>
        private void RemoveChildKey(bool internalOnly, IStorableObjectKey childKey) 
        {
			if ((childKeys == null) || (childKeys.Count == 0)) 
			{
				return;
			}
			
			int index = childKeys.IndexOf(childKey);
			if ( index >= 0 )
			{
				// Only the external path reaches the repository object; internal removal just
				// unlinks the key.
				if ( (!internalOnly)  && (originalDataObject is IDropChild ) )
				{																  
					// allow child object to be removed (DICOM Modify)
					
					// tell the parent in the data object model exactly which
					// child to drop:
					IStorableObject childObject = cache.AccessStorableObject(childKey); // this is expensive during bulk operations, but we need a way to get to the object ...
					if ( childObject != null )
					{
						((IDropChild)originalDataObject).DropChildReference(childObject.OriginalDataObject);
					}
				}
				childKeys.RemoveAt(index);
                cache.RemoveStorableObject(childKey, false);
                if ( pullChildIndex > index )
                {
                    pullChildIndex--;
                }
			}
        }
        
        /// <summary>
        /// True when the dictionary's type definition for the object's type declares the attribute
        /// tested here. It checks the definition, not whether the object holds a value. The size
        /// estimates read that attribute as a list of per-frame data objects.
        /// </summary>
        private bool IsMrMultiFrame(IDataObject obj)
        {
            bool res = false;
            IDataDictionary dictionary = client.RepositoryDictionary.DataDictionary;
            IDataObjectTypeDefinition objTypeDef = dictionary.GetObjectTypeDefinition(obj.Type);
            if (objTypeDef != null)
            {
                if (objTypeDef.HasAttributeDefinition(0x10011011))
                {
                    res = true;
                }
            }
            return res;
		}

		/// <summary>
		/// Points the pull walk at the given child, so the next pull continues from it, and clears
		/// the subtree flag. A key not among the loaded children is ignored; only the field is
		/// used, so nothing is fetched.
		/// </summary>
		public virtual IStorableObjectKey CurrentPullChild 
        {
            //=====================================================================
            //  <property name="CurrentPullChild" type="set">
            //    <description>
            //		 Property to set the current storable object that is pull
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 storable object that is pull
            //    </output>
            //  </property>
            //=====================================================================
            set 
            {
                if ( ( childKeys == null ) || ( childKeys.Count == 0 ) ) 
                {
                    return;
                }
                
                int found = childKeys.IndexOf(value);
                if (found >= 0) 
                {
                    pullChildIndex		= found;
                    isSubTreePulledVar	= false;
                }
            }
        }

        /// <summary>
        /// Detaches every child. Each child still in the cache loses its parent key and is removed
        /// from the cache, and when the original object supports IDropChild it is dropped there
        /// too. The version is incremented in all cases.
        /// </summary>
        public virtual void RemoveAllChildKeys()
        {
            // get rid of all children
            childrenVersion++;
            if ((childKeys == null) || (childKeys.Count == 0))
            {
                childKeys = null;
                originalChildren = null;
                pullChildIndex = 0;
                return;
            }

            // The enumerator is taken before the field is cleared, so the loop walks the old list
            // while the field already reads as no children.
            IEnumerator enumerator = childKeys.GetEnumerator();

            // avoid modifying during enumeration and handling IDropChild
            childKeys = null;
            originalChildren = null;
            pullChildIndex = 0;

            while (enumerator.MoveNext()) 
            {
	            IStorableObjectKey childKey =  (IStorableObjectKey) (enumerator.Current);
	            // Only objects already in the cache are touched; a child that was never created is
	            // not fetched just to be detached.
	            IStorableObject childObject = cache.GetCachedStorableObject(childKey.ROID);
	            
	            if (childObject != null)
	            {
                    childObject.ParentKey = null;
	                // unlink from repository cache, not strictly necessary, but safe for too long tree references
	                cache.RemoveStorableObject(childKey, false);
	                
	                if ( originalDataObject is IDropChild )
	                {
                        // tell the parent in the data object model exactly which
                        // child to drop:
    	                ((IDropChild) originalDataObject).DropChildReference(childObject.OriginalDataObject);
	                }
	            }
            }
        }
        
        /// <summary>
        /// Counts loaded keys when there are any. Otherwise it asks the hierarchical object for a
        /// count without fetching keys, treating NotPresentException as zero.
        /// </summary>
        public virtual int NumberOfChildKeys 
        {
            //=====================================================================
            //  <property name="NumberOfChildKeys" type="get">
            //    <description>
            //		 Property to get the number of child keys
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 number of child keys
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                int numberOfChildren = 0;
                if (childKeys == null) 
                {
                    GetHierarchicalDataObject();
                    if ( hierarchicalDataObject != null )
                    {
                        try
                        {
		                    numberOfChildren = hierarchicalDataObject.NumberOfChildren;
		                }
		                catch (Zentevik.EvvaVex.Public.Exceptions.NotPresentException)
		                {
		                }
		                // Only an MFImage whose current object reported zero children is asked
		                // again, through its original object.
		                if ( (numberOfChildren == 0) && IsKindOfType( "MFImage" ))
		                {
		                    IHierarchicalDataObject hdo = originalDataObject as IHierarchicalDataObject;
		                    if ( hdo != null )
		                    {
                                try
                                {
		                            numberOfChildren = hdo.NumberOfChildren;
		                        }
		                        catch (Zentevik.EvvaVex.Public.Exceptions.NotPresentException)
		                        {
		                        }
		                    }
		                }
	                }
	            }
                else 
                {
                    numberOfChildren = childKeys.Count;
                }
                
                return numberOfChildren;
            }
        }

        /// <summary>
        /// Turning caching on always starts a fresh empty cache with 7 slots, discarding values
        /// gathered before; turning it off discards the cache.
        /// </summary>
        public bool CacheFindAttributeValue
        {
            //=====================================================================
            //  <property name="CacheFindAttributeValue" type="both">
            //    <description>
            //		 Property to set and get if the find attribute values must be cached
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 if the find attribute values must be cached
            //    </output>
            //  </property>
            //=====================================================================
            get
            {
                return ( valueCache != null );
            }
            set
            {
                if ( value )
                {
                    valueCache = new UIntKeyArrayDictionary<IDataAttributeValue>(7);
                }
                else
                {
                    valueCache = null;
                }
            }
        }
        
        /// <summary>
        /// Without the cache, reads straight through DAIUtil. With the cache, the first lookup of a
        /// tag stores its result, null included, and later lookups return that result without
        /// touching the object, until caching is switched off and on again.
        /// </summary>
        public virtual IDataAttributeValue FindAttributeValue(uint tag) 
        {
            //=====================================================================
            //  <function name="FindAttributeValue">
            //    <description>
            //		 Method to find the value of an attribute
            //    </description>
            //    <input>
            //		 tag : a specific attribute tag of the data object attribute dictionary.
            //    </input>
            //    <output>
            //		 attribute
            //    </output>
            //  </function>
            //=====================================================================
            if ( valueCache == null )
            {
                EnsureDataObject();				
                return DAIUtil.GetAttributeValue(dataObject, tag);
            }

            IDataAttributeValue val;
            // TryGetValue tells a cached null apart from an uncached tag, which is what lets null
            // results be cached.
            if ( !valueCache.TryGetValue( tag, out val ))
            {            
                EnsureDataObject();				
                
                val = DAIUtil.GetAttributeValue(dataObject, tag);
                
                valueCache.Add( tag, val );
            }
            
            return val;
        }

        /// <summary>
        /// Chooses the typed getter by the tag's stored representation; the plain and B_ variants
        /// of each type share one getter. A representation not listed gives null.
        /// </summary>
        public virtual Array FindValue(uint tag) {
			           
			// PiimDataObject encapsulates these operations for
			// us, using FindAttributeValue would require expensive
			// downloads ...
			
            EnsureReadAccess();
            
			int dorlelioRepresentation = GetDORLELIORepresentation(tag);

			switch (dorlelioRepresentation)
			{
				case (int) DataAttributeVR.BULK_DATA:
				{
					return readAccess.GetBulkData(tag);
				}
				case (int) DataAttributeVR.BYTE:
				case (int) DataAttributeVR.B_BYTE:
				{
					return readAccess.GetByte(tag);
				}
				case (int) DataAttributeVR.DATA_OBJECT:
				case (int) DataAttributeVR.B_DATA_OBJECT:
				{
					return readAccess.GetDataObject(tag);
				}
				case (int) DataAttributeVR.DATA_ROID:
				case (int) DataAttributeVR.B_DATA_ROID:
				{
					return readAccess.GetDataROID(tag);
				}
				case (int) DataAttributeVR.DOUBLE:
				case (int) DataAttributeVR.B_DOUBLE:
				{
					return readAccess.GetDouble(tag);
				}
				case (int) DataAttributeVR.INT16:
				case (int) DataAttributeVR.B_INT16:
				{
					return readAccess.GetInt16(tag);
				}
				case (int) DataAttributeVR.INT32:
				case (int) DataAttributeVR.B_INT32:
				{
					return readAccess.GetInt32(tag);
				}
				case (int) DataAttributeVR.INT64:
				case (int) DataAttributeVR.B_INT64:
				{
					return readAccess.GetInt64(tag);
				}
				case (int) DataAttributeVR.SINGLE:
				case (int) DataAttributeVR.B_SINGLE:
				{
					return readAccess.GetSingle(tag);
				}
				case (int) DataAttributeVR.STRING:
				case (int) DataAttributeVR.B_STRING:
				{
					return readAccess.GetString(tag);
				}
				case (int) DataAttributeVR.UINT16:
				case (int) DataAttributeVR.B_UINT16:
				{
					return readAccess.GetUInt16(tag);
				}
				case (int) DataAttributeVR.UINT32:
				case (int) DataAttributeVR.B_UINT32:
				{
					return readAccess.GetUInt32(tag);
				}
			}
			return null;
        }
        
        /// <summary>
        /// Reads through DAIUtil on the current object; the value cache is not consulted.
        /// </summary>
        public virtual String FindStringValue(uint tag) 
        {
            //=====================================================================
            //  <function name="FindStringValue">
            //    <description>
            //		 Method to find the string value of an attribute
            //    </description>
            //    <input>
            //		 tag : a specific attribute tag of the data object attribute dictionary.
            //    </input>
            //    <output>
            //		 string value       
            //    </output>
            //  </function>
            //=====================================================================
            EnsureDataObject();
            return DAIUtil.GetStringValue(dataObject,tag);
        }

		/// <summary>
		/// Walks from this node up through its parents and reads the tag from the first node whose
		/// type definition declares it, even when that node holds no value, in which case the
		/// result is what FindAttributeValue returns there. Null when no type on the path declares
		/// the tag. Example: for an image type that does not define a tag its study type defines,
		/// the study's value is returned.
		/// </summary>
		private IDataAttributeValue FindAttributeValueInHierarchyUsingDictionary(uint tag) 
		{
			//=====================================================================
			//  <function name="FindAttributeValueInHierarchyUsingDictionary">
			//    <description>
			//		 Method to find the value of an attribute using a hierarchy
			//    </description>
			//    <input>
			//		 tag : a specific attribute tag of the data object attribute dictionary.
			//    </input>
			//    <output>
			//		the value including a data definition.
			//    </output>
			//  </function>
			//=====================================================================
			IStorableObject current = this;
			while (current != null) 
			{
				IDataObjectTypeDefinition objectDefinition = current.ObjectTypeDefinition;
				if (objectDefinition != null) 
				{
					if (objectDefinition.HasAttributeDefinition(tag)) 
					{
						IDataAttributeValue dav = current.FindAttributeValue(tag);
						return dav;
					}
				} 
				IStorableObjectKey nextKey = current.ParentKey;
				if ( nextKey != null )
				{
					current = nextKey.StorableObject;
				}
				else
				{
					current = null;
				}
			}
			return null;
		}

        /// <summary>
        /// Same walk as the attribute version above, but returns the typed array through FindValue.
        /// </summary>
        private Array FindValueInHierarchyUsingDictionary(uint tag) 
        {
            //=====================================================================
            //  <function name="FindValueInHierarchyUsingDictionary">
            //    <description>
            //		 Method to find the value of an attribute using a hierarchy
            //    </description>
            //    <input>
            //		 tag : a specific attribute tag of the data object attribute dictionary.
            //    </input>
            //    <output>
            //		 value
            //    </output>
            //  </function>
            //=====================================================================
		    IStorableObject current = this;
		    while (current != null) 
		    {
			    IDataObjectTypeDefinition objectDefinition = current.ObjectTypeDefinition;
			    if (objectDefinition != null) 
			    {
				    if (objectDefinition.HasAttributeDefinition(tag)) 
				    {
				        Array value = current.FindValue(tag);
				        return value;
				    }
			    } 
                IStorableObjectKey nextKey = current.ParentKey;
                if ( nextKey != null )
                {
                    current = nextKey.StorableObject;
                }
                else
                {
                    current = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the value cache first, then this object's own attribute, then the parent walk.
        /// Results from the parent walk are stored in the cache, null included; own values are
        /// stored by FindAttributeValue itself while caching is on.
        /// </summary>
        public virtual IDataAttributeValue FindAttributeValueInHierarchy(uint tag) 
        {
            //=====================================================================
            //  <function name="FindAttributeValueInHierarchy">
            //    <description>
            //		 Method to find the value of an attribute using a hierarchy
            //    </description>
            //    <input>
            //		 tag : attribute tag
            //    </input>
            //    <output>
            //		 data attribute value
            //    </output>
            //  </function>
            //=====================================================================
			IDataAttributeValue dav;
            if ( (valueCache == null) || !valueCache.TryGetValue(tag, out dav))
            {
			    //optimalization		     
			    if (HasAttribute(tag)) 
			    {
				    // check own data object first
				    dav = FindAttributeValue(tag);
			    } 
			    else 
			    {
				    dav = FindAttributeValueInHierarchyUsingDictionary(tag);
					    
				    if ((valueCache != null) && (!valueCache.ContainsKey(tag)))
				    {
				        valueCache.Add( tag, dav );
				    }
				}
			}
			return dav;
        }

        /// <summary>
        /// Same order as FindAttributeValueInHierarchy but without the value cache: this object's
        /// own typed value first, otherwise the parent walk.
        /// </summary>
        public virtual Array FindValueInHierarchy(uint tag) 
        {
            //=====================================================================
            //  <function name="FindValueInHierarchy">
            //    <description>
            //		 Method to find the value of an attribute using a hierarchy
            //    </description>
            //    <input>
            //		 tag : a specific attribute tag of the data object attribute dictionary.
            //    </input>
            //    <output>
            //		 data value
            //    </output>
            //  </function>
            //=====================================================================
            if (HasAttribute(tag)) 
			{
				// check own data object first
				return FindValue(tag);
 	    	} 
		    else 
		    {	    
			    return FindValueInHierarchyUsingDictionary(tag);
		    }
 	    }

        /// <summary>
        /// Converts through DAIUtil, so the value cache applies as in
        /// FindAttributeValueInHierarchy.
        /// </summary>
        public virtual String FindStringValueInHierarchy(uint tag) {
            //=====================================================================
            //  <function name="FindStringValueInHierarchy">
            //    <description>
            //		 Method to find the string value of an attribute using a hierarchy
            //    </description>
            //    <input>
            //		 tag : a specific attribute tag of the data object attribute dictionary.
            //    </input>
            //    <output>
            //		 string value 
            //    </output>
            //  </function>
            //=====================================================================
		    IDataAttributeValue dav = FindAttributeValueInHierarchy(tag);
		    return DAIUtil.GetStringRepresentationOfValue(dav);
        }

        /// <summary>
        /// Disposal is read from the cache being null; in this class the cache is assigned only by
        /// Init.
        /// </summary>
        public bool IsDisposed 
        {
            //=====================================================================
            //  <property name="IsDisposed" type="get">
            //    <description>
            //		Property to determine if the current object has been disposed
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 true if the object has been disposed, false otherwise
            //    </output>
            //  </property>
            //=====================================================================
            get { return (cache == null); }
        }
        
        /// <summary>
        /// Returns Type, which fetches the wrapped object and throws when it cannot be retrieved,
        /// so even formatting this node for a log may reach the repository.
        /// </summary>
        public override string ToString() 
        {
            return Type;
        }

        /// <summary>
        /// Estimates the byte size of this object. A non-image object that is not a volume set
        /// counts as one header; images add pixel data to the header. Example: a single 512 × 512
        /// image with 16 bits allocated and one sample gives 512 × 512 × 2 + 4096 = 528384.
        /// </summary>
        public virtual long EstimatedSize 
        {
            //=====================================================================
            //  <property name="EstimatedSize" type="get">
            //    <description>
            //		 Property to get the estimated size
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //		 size
            //    </output>
            //  </property>
            //=====================================================================
            get 
            {
                long sizeAccumulate = 0;

                try
                {
			        // we need estimates
			        if (!IsKindOfObjectType("Image") && !MultiFrameUtils.IsVolumeSet(dataObject.Type, (IDataDictionary) null))
			        {
			            // regular, no images
				        return HEADER_SIZE;
			        }
			        
			        // Multi-frame and enhanced spectroscopy objects scale by the count read into
			        // numberOfFramesValue, and a missing or non-positive count falls back to one
			        // header. Example: 10 frames of 256 × 256 at 2 bytes give 10 × 131072 + 4096 =
			        // 1314816.
			        if ( MultiFrameUtils.IsMultiFrameImage(dataObject) || MultiFrameUtils.IsEnhancedSpectroscopy( dataObject ) )
			        {
                        IDataAttributeValue numberOfFramesValue = FindAttributeValue(0x00280008);
				        if ( numberOfFramesValue == null )
				        {
					        return HEADER_SIZE;
				        }
                        else
                        {
                            int numberOfFrames = ((IInt32) ( numberOfFramesValue )).Value;
                            if ( numberOfFrames < 1 )
                            {
                                return HEADER_SIZE;
                            }
                            
                            if ( MultiFrameUtils.IsEnhancedSpectroscopy( dataObject ))
                            {
                                // Spectroscopy uses voxel count times voxel size instead of frames
                                // times image size; the header is still added afterwards.
                                sizeAccumulate = MultiFrameUtils.GetNrOfVoxels(dataObject) * MultiFrameUtils.GetVoxelSize( dataObject );
                            }
                            else
                            {                           
                                sizeAccumulate		+= numberOfFrames * GetSingleImageSize(dataObject);
                            }

                        }
			        }
			        else if (this.IsKindOfType("VolumeSet"))
			        {
                        // Volume sets and volume definitions take their sizes from the
                        // MultiFrameUtils helpers; the header is added on top.
                        sizeAccumulate = MultiFrameUtils.GetVolumeSetSize(this, true);
                    }
                    else if (this.IsKindOfType("VolumeDefinition"))
                    {
                        sizeAccumulate = MultiFrameUtils.GetVolumeDefinitionSize(this, true);
                    }
			         else if ( IsMrMultiFrame( dataObject ) )
			         {
                         // sequence with attributes that is seen as a frame, 
                         // determine single image size and number of frames
				         IDataAttributeValue dav = FindAttributeValue((uint)268505105);
				         // The attribute read here holds one data object per frame: its element
				         // count is the frame count, and the first element's image size is used
				         // for every frame.
				         if ( dav == null )
				         {
					         return HEADER_SIZE;
				         }
				         int nrOfFrames = dav.NrOfElements;
				         if ( nrOfFrames < 1 )
				         {
					         return HEADER_SIZE;
				         }
				         IDataObject image = ((IDataObjectArray)dav)[0];
				         sizeAccumulate			+= nrOfFrames * GetSingleImageSize(image);
			        }else
			        {
                        sizeAccumulate			+= GetSingleImageSize(dataObject);
			        }
		            sizeAccumulate				+= HEADER_SIZE;
                }
                catch (Zentevik.EvvaVex.Public.Exceptions.VerificationException)
                {
                    // These failures make the estimate zero instead of propagating.
                    sizeAccumulate = 0;
                }
                catch (Zentevik.EvvaVex.Public.Exceptions.AbsorbedException)
                {
                    sizeAccumulate = 0;
                }
                catch (Zentevik.EvvaVex.Public.Exceptions.FailException exce)
                {
					// Any other fail exception is caught as well, and the property returns
					// whatever had been accumulated before it was thrown.
					if ( exce.ErrorCode == 4098 ) 
					{
						sizeAccumulate = 0;
					}
                }
                return sizeAccumulate;
            }
        }

        /// <summary>
        /// Sums estimates over the tree. At the first node of the given type on each path, the
        /// estimate comes from that node's leaves. A childless node on a path without such a node
        /// gives its own EstimatedSize, and any other node adds up its children. A null type sums
        /// the EstimatedSize of every childless node.
        /// </summary>
        public virtual long GetEstimatedTreeSize(string objectType) 
        {
            //=====================================================================
            //  <function name="GetEstimatedTreeSize">
            //    <description>
            //		 Method to get the estimated tree size
            //    </description>
            //    <input>
            //		 type : type of object
            //    </input>
            //    <output>
            //		 size of object
            //    </output>
            //  </function>
            //=====================================================================
            long sizeAccumulate = 0;
            
            if (objectType != null)
            {
                if (IsKindOfObjectType(objectType))
                {
                    // Called with recursion off, so only this node's direct children, or the node
                    // itself when it is childless, count as leaves.
                    return GetEstimatedLeavesSize(false);
                }
            }
            
            IList keys = ChildKeys;
            if ((keys == null) || (keys.Count == 0))
            {
                sizeAccumulate += EstimatedSize;
                return sizeAccumulate;
            }
            
            IEnumerator enumerator = keys.GetEnumerator();
            while ( enumerator.MoveNext() ) 
            {
                IStorableObjectKey key		= (IStorableObjectKey)  (enumerator.Current);
                IStorableObject childObject	= cache.AccessStorableObject(key);
                sizeAccumulate += childObject.GetEstimatedTreeSize(objectType);
            }

            return sizeAccumulate;
        }

        /// <summary>
        /// Counts single-frame images once each at the estimate of the first one met. Multi-frame,
        /// spectroscopy, MR multi-frame and volume-set images add their own estimates, and each
        /// non-image leaf adds one header. Example: three single images whose first estimate is
        /// 528384, plus two non-image leaves, give 3 × 528384 + 2 × 4096 = 1593344.
        /// </summary>
        private long GetEstimatedLeavesSize(bool recursive) 
        {
            IList leafKeys				= new ArrayList();
            AddLeafKeys(leafKeys, recursive);

            int imageCount = 0;
            int otherCount = 0;
            long largestImageSize = 0;
            long otherSize = 0;

            IEnumerator enumerator		= leafKeys.GetEnumerator();
            while ( enumerator.MoveNext() ) 
            {
                IStorableObjectKey leafKey		= (IStorableObjectKey) ( enumerator.Current );
                IStorableObject leafObject		= cache.AccessStorableObject(leafKey);

                if (leafObject.IsKindOfObjectType("Image"))
                {
                    // Take largest single image size or all multi frames and volume sets. Can be improved for true large
                    // data sets.
			        if (MultiFrameUtils.IsMultiFrameImage((IDataObject) leafObject) ||
                        MultiFrameUtils.IsEnhancedSpectroscopy( (IDataObject) leafObject ) ||
				        IsMrMultiFrame(leafObject) ||
                        leafObject.IsKindOfObjectType("VolumeSet") )
                    {
                        otherSize += leafObject.EstimatedSize;
                    }
                    else
                    {
                        imageCount++;
                        // Only the first single-frame image's estimate is taken; later images
                        // reuse it.
                        if ( largestImageSize == 0 )
                        {
                            largestImageSize = leafObject.EstimatedSize;
                        }
                    }
                }
                else
                {
                    otherCount++;
                }
            }


            return imageCount * largestImageSize + otherSize + otherCount * HEADER_SIZE;
        }
        
        /// <summary>
        /// Appends one line per node, indented one WHITESPACE unit per level. It recurses only over
        /// children already fetched, and a child the cache cannot supply is skipped.
        /// </summary>
        public virtual void TreeToStringBuffer(System.Text.StringBuilder buffer, int indentationLevel) 
        {
            AddWhiteSpace(buffer, indentationLevel);
            ToStringBuffer(buffer);
            buffer.Append(SystemConstants.eol);
            
            if ( (childKeys != null) && ( childKeys.Count != 0 ) ) 
            {
                IEnumerator enumerator = childKeys.GetEnumerator();
                while ( enumerator.MoveNext() ) 
                {
                    IStorableObjectKey key		= (IStorableObjectKey) (enumerator.Current);
                    IStorableObject childObject	= cache.AccessStorableObject(key);										
                    if ( childObject != null ) 
                    {
                        childObject.TreeToStringBuffer(buffer, indentationLevel + 1);
                    }
                }
            }
        }

        private void AddWhiteSpace(System.Text.StringBuilder buffer, int index) 
        {
            //=====================================================================
            //  <function name="AddWhiteSpace">
            //    <description>
            //		 Method to add white space to a buffer
            //    </description>
            //    <input>
            //		 buffer : string buffer
            //		 index : length white space
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            for (int count = 0; count < index; count++) 
            {
                buffer.Append(WHITESPACE);
            }
        }
        
        
        /// <summary>
        /// Writes the runtime type and the pull and load state on one line without a line break.
        /// ParentROID may resolve the parent key through the cache.
        /// </summary>
        public virtual void ToStringBuffer(System.Text.StringBuilder buffer) 
        {
            //=====================================================================
            //  <function name="ToStringBuffer">
            //    <description>
            //		 Method to add string representation of the storable object to a buffer
            //    </description>
            //    <input>
            //		 buffer : string buffer
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            buffer.Append("type:");
            buffer.Append(this.GetType());
            
            buffer.Append(" keyRoid:");
		    buffer.Append(ROID);

		    buffer.Append(" parentRoid:");
		    buffer.Append(ParentROID);

    		buffer.Append(" pullSequenceNr:");
    		buffer.Append(pullSequenceNumber);

		    buffer.Append(" nr of children:");
		    if (childKeys == null)
		    {
		        buffer.Append("null");
		    }
		    else
		    {
		        buffer.Append(childKeys.Count);
		    }

		    buffer.Append(" pullChildIndex:");
		    buffer.Append(pullChildIndex);
		   
		    buffer.Append(" isPulled:");
		    buffer.Append(isPulledVar);

		    buffer.Append(" isSubTreePulled:");
		    buffer.Append(isSubTreePulledVar);

		    buffer.Append(" isLoaded:");
		    buffer.Append(isLoadedVar);
        }

        /// <summary>
        /// Initializes the persistent object with the type and ROID and mirrors both into the key,
        /// so key-based lookups agree with the object. Throws FailException when the wrapped object
        /// cannot be initialized.
        /// </summary>
        public virtual void Init(string dataObjectType, string roid)
        {
            IPersistentDataObjectInit initPersistent = EnsureInit();
		    initPersistent.Init(dataObjectType, roid);
		    key.ROID = roid;
		    key.ObjectType = dataObjectType;
        }

        /// <summary>
        /// Same as the two-argument overload, with a data dictionary passed to the object.
        /// </summary>
        public virtual void Init(string dataObjectType, IDataDictionary dataDictionary, string roid)
        {
            IPersistentDataObjectInit initPersistent = EnsureInit();
		    initPersistent.Init(dataObjectType, dataDictionary, roid);
		    key.ROID = roid;
		    key.ObjectType = dataObjectType;
        }

        /// <summary>
        /// Opens a transient scope on the notifier first, creating it if needed, then on every
        /// object held in this object's DATA_OBJECT and B_DATA_OBJECT attributes. Leave closes them
        /// in the opposite order. Each nested read goes through GetDataObject and so reports an
        /// access.
        /// </summary>
        public virtual void Enter()
        {
            DataObjectNotifier notifier = DataObjectNotifier;
            notifier.Enter();
            
            uint[] attributeTags = AttributeTags;
            for ( int index = 0; index < attributeTags.Length; index++)
            {
                int type = GetDORLELIORepresentation( attributeTags[ index ] );
                if (  ( type == (int) DataAttributeVR.DATA_OBJECT ) || ( type == (int) DataAttributeVR.B_DATA_OBJECT ) )
                {
                    IDataObject[] values =  GetDataObject( attributeTags[ index ] );
                    if ( values != null )
                    {
                        for ( int j = 0; j < values.Length; j++ )
                        {
                            if ( values[ j ] != null )
                            {
                                ( ( ITransientState ) values[ j ] ).Enter();
                            }
                        }
                    }
                }   
            } 
        }
        
        /// <summary>
        /// Closes the nested scopes before the notifier's own. It reads the field, so no notifier
        /// is created when none exists.
        /// </summary>
        public virtual void Leave()
        {
            uint[] attributeTags = AttributeTags;
            for ( int index = 0; index < attributeTags.Length; index++)
            {
                int type = GetDORLELIORepresentation( attributeTags[ index ] );
                if (  ( type == (int) DataAttributeVR.DATA_OBJECT ) || ( type == (int) DataAttributeVR.B_DATA_OBJECT ) )
                {
                    IDataObject[] values =  GetDataObject( attributeTags[ index ] );
                    if ( values != null )
                    {
                        for ( int j = 0; j < values.Length; j++ )
                        {
                            if ( values[ j ] != null )
                            {
                                ( ( ITransientState ) values[ j ] ).Leave();
                            }
                        }
                    }
                }   
            }
            
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier != null )
            {
                notifier.Leave();
            }
        }

        /// <summary>
        /// Acts only for a multi-frame image whose parent is at instance level, held in a
        /// SynchronizedRepositoryCache, and for which RepositoryUtil reports special handling is
        /// needed. Then full access mode is switched on and the object loaded before its children
        /// are requested; Load itself does nothing when the object is already loaded.
        /// </summary>
        private void ForceLoadFrames()
        {
            IStorableObject parent = Parent as IStorableObject;
            if ( ( cache != null ) && ( cache is SynchronizedRepositoryCache ) && ( ObjectTypeLevel == ObjectTypeLevel.MultiFrameImage ) && 
                ( parent != null ) && ( parent.ObjectTypeLevel == ObjectTypeLevel.Instance ) &&
                RepositoryUtil.DicomBelowInstanceSpecialNeeded( (IStorableObject) this ) )
            {
                // Forcing low DICOM requests from below an instance will fail unless we enter ModeFullAccess in the
                // storage manager.
                ModeFullAccess = true;
                Load();
            }
        }

        /// <summary>
        /// The notify helpers read the field, so with no subscriber and no open scope they create
        /// nothing and return at once.
        /// </summary>
        private void NotifyAttributeRetreived( uint tag )
        {
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier == null )
            {
                return;
            }
            
            notifier.AttributeAccessed( tag );
        }
        
        private void NotifyAttributesRetreived()
        {
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier == null )
            {
                return;
            }
            
            uint[] tags = AttributeTags;
            
            notifier.AttributesAccessed( tags );
        }
        
        /// <summary>
        /// The new value is read back from the current object after the write.
        /// </summary>
        private void NotifyAttributeChanged( uint tag )
        {
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier == null )
            {
                return;
            }
            
            IDataAttributeValue val = dataObject.GetAttributeValue( tag );
            
            notifier.AttributesChanged( new uint[]{tag}, new IDataAttributeValue[]{val} );
        }

        /// <summary>
        /// Reads the value back through the given source, which is the object that was just
        /// written.
        /// </summary>
        private void NotifyAttributeAdded( IDataObjectWriteAccess source, uint tag )
        {
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier == null )
            {
                return;
            }
            
            IDataAttributeValue val = ((IDataObjectReadAccess) source).GetAttributeValue( tag );
            
            notifier.AttributesAdded( new uint[]{tag}, new IDataAttributeValue[]{val} );
        }
        
        /// <summary>
        /// Receives the value captured before removal, since it can no longer be read from the
        /// object.
        /// </summary>
        private void NotifyAttributeRemoved( IDataAttributeValue attrValue, uint tag )
        {
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier == null )
            {
                return;
            }
            
            notifier.AttributesRemoved( new uint[]{tag}, new IDataAttributeValue[]{attrValue} );
        }
        
        /// <summary>
        /// Multiplies rows, columns, bytes per pixel and samples per pixel read from the object,
        /// with bits allocated rounded up to whole bytes. Example: 512 rows, 512 columns, 12 bits
        /// and one sample give 512 × 512 × 2 × 1 = 524288. The product is computed in int
        /// arithmetic.
        /// </summary>
        private int GetSingleImageSize(IDataObject imageObject) {
            //=====================================================================
            //  <function name="GetSingleImageSize">
            //    <description>
            //	    Method to get the size the single image represented by the given image data object.
            //    </description>
            //    <input>
            //	    image : data object that models a single image
            //    </input>
            //    <output>
            //	    size the single image represented by the given image data object in bytes
            //    </output>
            //  </function>
            //=====================================================================
            int rows		= DAIUtil.GetUInt16Value(imageObject, 0x00280010			    );	// TYPE 1
            int columns		= DAIUtil.GetUInt16Value(imageObject, 0x00280011		    );	// TYPE 1

            int bitsAllocated = DAIUtil.GetUInt16Value( imageObject, 0x00280100 );			// TYPE 1
            // Rounds up: 12 bits give (12 + 7) / 8 = 2 bytes, 8 bits give 1, 16 bits give 2.
            int bytesPerPixel = ( bitsAllocated + 7 ) / 8;

            int samplesPerPixel = DAIUtil.GetUInt16Value(imageObject, 0x00280002);// TYPE 1
            
            int singleImageSize			= rows * columns * bytesPerPixel * samplesPerPixel;
            return singleImageSize; 
        }
        
        /// <summary>
        /// Forwards to the wrapped object when it supports lazy bulk data. The object is fetched
        /// first, which throws when it cannot be retrieved.
        /// </summary>
        public void CloseLazyBulkData() {
            EnsureDataObject();
            if ( dataObject == null )
            {

			    return;
		    }
		    
		    IDataObjectLazyBulk lazyBulk = dataObject as IDataObjectLazyBulk;
			if (lazyBulk != null) 
			{
				lazyBulk.CloseLazyBulkData();
			}
        }

        /// <summary>
        /// Forwards to the wrapped object's Init. Unlike the overloads taking a ROID, it leaves the
        /// key unchanged.
        /// </summary>
        public virtual void Init(string dataObjectType)
        {
            EnsureDataObject();
            dataObject.Init(dataObjectType);
        }

        /// <summary>
        /// Initializes the wrapped object from another object; the parameter hides the field, hence
        /// this.dataObject.
        /// </summary>
        public virtual void InitFrom(IDataObject dataObject)
        {
            EnsureDataObject();
            this.dataObject.InitFrom(dataObject);
        }

        /// <summary>
        /// Unlike IsKindOfObjectType, does not fetch the object first.
        /// </summary>
        public virtual bool IsKindOfType(string anObjectType)
        {
            return IsKindOfCache.IsKindOf(anObjectType, (IStorableObject) this);
        }

        /// <summary>
        /// Computed through IsKindOfCache and kept; an Unknown result is computed again on the next
        /// read.
        /// </summary>
        public virtual ObjectTypeLevel ObjectTypeLevel 
        {
            get 
            {
                if ( objectTypeLevel == ObjectTypeLevel.Unknown )
                {
                    objectTypeLevel = IsKindOfCache.DetermineObjectTypeLevel((IDataObject) this);
                }
                
                return objectTypeLevel;
            }
        }

        public virtual int NumberOfAttributes 
        {
            get 
            {
                EnsureDataObject();
                
                return dataObject.NumberOfAttributes;
            }
        }

        public virtual string Type 
        {
            get 
            {
                EnsureDataObject();
                
                return dataObject.Type;
            }
        }

        /// <summary>
        /// Reports every tag as accessed before the list is returned.
        /// </summary>
        public virtual IList Attributes 
        {
            get 
            {
                EnsureDataObject();
                
                NotifyAttributesRetreived();
                
                return dataObject.Attributes;
            }
        }

        public virtual bool HasAttribute(uint tag) 
        {
            EnsureDataObject();
            
            return dataObject.HasAttribute(tag);
        }

        public virtual uint[] AttributeTags 
        {
            get 
            {
                EnsureDataObject();
                
                return dataObject.AttributeTags;
            }
        }

        /// <summary>
        /// Reports the access after the read, so a read that throws reports nothing.
        /// </summary>
        public virtual IDataAttribute GetAttribute(uint tag) 
        {
            EnsureDataObject();
            
            IDataAttribute result = dataObject.GetAttribute(tag);
            NotifyAttributeRetreived(tag);
            return result;
        }
        
        public virtual IDataAttributeValue GetAttributeValue(uint tag) 
        {
            EnsureDataObject();
            
            IDataAttributeValue result = dataObject.GetAttributeValue(tag);
            NotifyAttributeRetreived(tag);
            return result;
        }

        /// <summary>
        /// Resolves through ParentKey, so it may ask the cache. The result is the parent
        /// StorableObject, not its wrapped object.
        /// </summary>
        public virtual IHierarchicalDataObject Parent 
        {
            get 
            {
                IStorableObjectKey key = ParentKey;
                if ( key != null )
                {
                    IStorableObject result = key.StorableObject;
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Without loaded keys, asks the persistent object for its count instead of loading keys,
        /// with NotPresentException meaning zero. With loaded keys, the list length wins, so added
        /// or removed children are counted.
        /// </summary>
        public virtual int OriginalNumberOfChildren
        {
            get
	        {
                int numberOfChildren = 0;
                if (childKeys == null) 
                {
                    EnsurePersistentDataObject();
                    try
                    {
                        ForceLoadFrames();
                        numberOfChildren = ((IHierarchicalDataObject) persistentDataObject).NumberOfChildren;
                    }
                    catch (Zentevik.EvvaVex.Public.Exceptions.NotPresentException)
                    {
                    }
                }
                else 
                {
                    numberOfChildren = childKeys.Count;
                }
                return numberOfChildren;
            }
        }
        
        /// <summary>
        /// Same as NumberOfChildKeys, which may ask the repository when keys are not loaded.
        /// </summary>
        public virtual int NumberOfChildren 
        {
            get { return NumberOfChildKeys; }
        }
        
        /// <summary>
        /// Per-type version of OriginalNumberOfChildren: it asks the persistent object without
        /// loaded keys, otherwise it counts the loaded keys by type.
        /// </summary>
        public virtual int GetOriginalNumberOfChildrenOfType(string objectType) 
        {
            int numberOfChildren = 0;
            if (childKeys == null) 
            {
                EnsurePersistentDataObject();
                try 
                {
                    ForceLoadFrames();
                    numberOfChildren = ((IHierarchicalDataObject) persistentDataObject).GetNumberOfChildrenOfType(objectType);
                }
                catch (Zentevik.EvvaVex.Public.Exceptions.NotPresentException)
                {			    
                }
            }
            else 
            {
                numberOfChildren = GetNumberOfChildrenOfType(objectType);
            }
            
            return numberOfChildren;
        }
        
        /// <summary>
        /// Counts child keys whose key is of the type, judging by the key without loading the
        /// child; keys are fetched if needed.
        /// </summary>
        public virtual int GetNumberOfChildrenOfType(string dataObjectType) {
            int number = 0;
            IList childKeys		= ChildKeys;
            if (childKeys != null) {
			    for ( int i = 0; i < childKeys.Count; i++ )
			    {
				    IStorableObjectKey key	= (IStorableObjectKey)(childKeys[i]);
				    if ( key.IsKindOfObjectType( dataObjectType ) )
				    {
					    number++;
				    }
                }
            }
            return number;
        }
        
        /// <summary>
        /// Without loaded keys, lists the persistent object's children once as a QueryResultList
        /// and keeps it in originalChildren, so a later ChildKeys read builds keys from it instead
        /// of querying again. With loaded keys, it maps them to storable objects.
        /// NotPresentException gives null.
        /// </summary>
        public virtual IList OriginalChildren
        {
            get
            {
                IList children = null;
                if ( childKeys == null )
                {
                    EnsurePersistentDataObject();
                    try
                    {
                        if ( originalChildren == null )
                        {
                            childrenVersion++;
                            ForceLoadFrames();
                            originalChildren = new QueryResultList( ((IHierarchicalDataObject) persistentDataObject).Children, client );
                        }
                        children = originalChildren;
                    }
                    catch ( Zentevik.EvvaVex.Public.Exceptions.NotPresentException )
                    {
                    }
                }
                else
                {
                    children = KeysToStorableObjects( childKeys );
                }
                return children;
            }
        }

        /// <summary>
        /// Fetches keys if needed and maps them to storable objects; null when there are no
        /// children.
        /// </summary>
        public virtual IList Children 
        {
            get 
            {
                childKeys = ChildKeys;
                if ( childKeys == null )
                {
                    return null;
                }
                
                return KeysToStorableObjects(childKeys);
            }
        }
        
        /// <summary>
        /// Filters by each key's type, so non-matching children are not touched. Returns an empty
        /// list when none match, but null when there are no children at all.
        /// </summary>
        public virtual IList GetChildrenOfType(string dataObjectType) {  
            childKeys = ChildKeys;
            if (childKeys == null) 
            {
                return null;
            }
            IList children = new ArrayList();
            for (int i = 0; i < childKeys.Count; i++) 
            {
                IStorableObjectKey key		= (IStorableObjectKey) (childKeys[i]);
                if ( key.IsKindOfObjectType(dataObjectType) )
                {
                    children.Add(key.StorableObject);
                }
            }
            
            return children;
        }
        
        /// <summary>
        /// The getter reads the key only and maps NotPresentException to null. The setter writes
        /// the ROID into the persistent init interface and into the key, and throws FailException
        /// when the wrapped object cannot be initialized.
        /// </summary>
        public virtual string ROID 
        {
            get 
            {
                try 
                {
                    if (key != null) 
                    {
                        return key.ROID;
                    }
                    return null;
                } 
                catch (Zentevik.EvvaVex.Public.Exceptions.NotPresentException) 
                {
                    return null;
                }
            }
            set 
            {				 
                IPersistentDataObjectInit initPersistent	= EnsureInit();
                initPersistent.ROID		= value;
                key.ROID	= value;
            }
        }

        /// <summary>
        /// Loads through the persistent interface once; isLoadedVar keeps later calls from reaching
        /// the repository until Synchronize or ReleaseDataObject clears it. An object that is not
        /// persistent stays unloaded without error. After loading, the key's type is refreshed from
        /// the object.
        /// </summary>
        public virtual void Load()
		{
		    if ( !isLoadedVar )
		    {
		        GetPersistentDataObject();
		        if ( persistentDataObject != null )
		        {
		            persistentDataObject.Load();
		            isLoadedVar = true;
		            if ( key != null )
		            {
                        EnsureDataObject();
                        string objectType = dataObject.Type;
			            key.ObjectType = objectType;
			        }
		        }
		    }
        }
        /// <summary>
        /// Always calls ForceLoad, even when already loaded, and refreshes the key the same way.
        /// </summary>
        public virtual void ForceLoad()
		{
		    GetPersistentDataObject();
		    if ( persistentDataObject != null )
		    {
                persistentDataObject.ForceLoad();
		        isLoadedVar = true;
                if ( key != null )
                {
                    EnsureDataObject();
                    string objectType = dataObject.Type;
                    key.ObjectType = objectType;
                }
		    }
        }
        /// <summary>
        /// Throws FailException when the object is not persistent, whereas Load does nothing in
        /// that case.
        /// </summary>
        public virtual void Save()
		{
		    EnsurePersistentDataObject();
            persistentDataObject.Save();
        }


        public virtual string ParentROID
		{
            get
            {
				IStorableObjectKey parent = ParentKey;
				if ( parent != null )
				{
					return parent.ROID;
				}
				return null;
			}
        }

        /// <summary>
        /// The typed getters forward to the read-access view after ensuring it exists, and
        /// EnsureReadAccess throws FailException when the object offers none. Only GetDataObject
        /// reports the access to the notifier.
        /// </summary>
        public virtual byte[] GetByte(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetByte(tag);
        }
        public virtual short[] GetInt16(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetInt16(tag);
        }
        public virtual ushort[] GetUInt16(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetUInt16(tag);
        }
        public virtual int[] GetInt32(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetInt32(tag);
        }
        public virtual uint[] GetUInt32(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetUInt32(tag);
        }
        public virtual long[] GetInt64(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetInt64(tag);
        }
        public virtual float[] GetSingle(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetSingle(tag);
        }
        public virtual double[] GetDouble(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetDouble(tag);
        }
        public virtual string[] GetString(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetString(tag);
        }
        public virtual string[] GetDataROID(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetDataROID(tag);
        }
        /// <summary>
        /// The access is reported before the read, unlike GetAttribute.
        /// </summary>
        public virtual IDataObject[] GetDataObject(uint tag)
        {
            EnsureReadAccess();

            NotifyAttributeRetreived(tag);

            return readAccess.GetDataObject(tag);
        }
        public virtual IBulkData[] GetBulkData(uint tag)
        {
            EnsureReadAccess();

            return readAccess.GetBulkData(tag);
        }
        
        /// <summary>
        /// Clearing writes the attribute with no value, so the tag stays present.
        /// </summary>
        private void ClearAttributeValue( uint tag, int dorlelioRepresentation, int dicomRepresentation)
        {
            this.SetAttributeNoValue( tag, dorlelioRepresentation, dicomRepresentation );
        }

        /// <summary>
        /// Every typed setter follows the same steps. Null or empty values go to
        /// SetAttributeNoValue. Otherwise write access is ensured, which may swap in a shallow copy
        /// when write access is forced. Whether the tag existed is recorded before writing, and the
        /// matching added or changed notification follows.
        /// </summary>
        public virtual void SetByte(uint tag, int dorlelioRepresentation, int dicomRepresentation, byte[] values)
        {   
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }
            
            EnsureWriteAccess();

            // Checked before the write, because afterwards the tag always exists.
            bool added = !HasAttribute(tag);

            writeAccess.SetByte(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, short[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetInt16(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetUInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, ushort[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetUInt16(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, int[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetInt32(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetUInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, uint[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetUInt32(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetInt64(uint tag, int dorlelioRepresentation, int dicomRepresentation, long[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetInt64(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetSingle(uint tag, int dorlelioRepresentation, int dicomRepresentation, float[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetSingle(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetDouble(uint tag, int dorlelioRepresentation, int dicomRepresentation, double[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetDouble(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetString(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetString(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetDataROID(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetDataROID(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetDataObject(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataObject[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetDataObject(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        public virtual void SetBulkData(uint tag, int dorlelioRepresentation, int dicomRepresentation, IBulkData[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                ClearAttributeValue(tag,dorlelioRepresentation,dicomRepresentation);
                return;
            }

            EnsureWriteAccess();

            bool added = !HasAttribute(tag);

            writeAccess.SetBulkData(tag, dorlelioRepresentation, dicomRepresentation, values);
            
            if ( added )
            {
                NotifyAttributeAdded( writeAccess, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
        }
        /// <summary>
        /// An absent tag is ignored without error. The old value is read first, so the removal
        /// notice can carry it; that read goes through GetAttributeValue and so also reports an
        /// access.
        /// </summary>
        public virtual void RemoveTag(uint tag)
        {
            EnsureWriteAccess();
            
            if ( HasAttribute( tag ) )
            {
                IDataAttributeValue val = GetAttributeValue( tag );
                
                writeAccess.RemoveTag(tag);
            
                NotifyAttributeRemoved( val, tag );
            }
        }

		//FindRepresentationMgmt

		public virtual void SetAttributeValue( uint tag, int Representation, int dicomRepresentation, IDataAttributeValue val )
		{
            // Uses the attribute-modify view, which a forced write may turn into a shallow copy.
            // The added notification reads the value back from dataObject, which after such a copy
            // is the copy.
            EnsureAttributeModify();
            
            bool added = !HasAttribute( tag );
            
		    attributeModify.SetAttributeValue( tag, Representation, dicomRepresentation, val );
            
            if ( added )
            {
                NotifyAttributeAdded( dataObject, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
		}

		/// <summary>
		/// Writes the tag with no value; every typed setter reaches this for empty input.
		/// </summary>
		public virtual void SetAttributeNoValue( uint tag, int Representation, int dicomRepresentation )
		{
		    EnsureAttributeModify();
		    
            bool added = !HasAttribute( tag );
		    
		    attributeModify.SetAttributeNoValue( tag, Representation, dicomRepresentation );
            
            if ( added )
            {
                NotifyAttributeAdded( dataObject, tag );
            }
            else
            {
                NotifyAttributeChanged( tag );
            }
		}

		/// <summary>
		/// Adds a whole attribute through the modify view and always reports it as added, even when
		/// the tag was already present.
		/// </summary>
		public virtual void AddAttribute(IDataAttribute attribute)
		{
		    EnsureModify();
		    
		    modify.AddAttribute( attribute );
		    
            NotifyAttributeAdded( modify as IDataObject, attribute.Tag );
		}
        
        /// <summary>
        /// Removes only when the tag is present, capturing the old value first for the removal
        /// notice.
        /// </summary>
        public virtual void RemoveAttribute(IDataAttribute attribute)
        {
            EnsureModify();
            
            uint tag = attribute.Tag;
            
            if ( HasAttribute( tag ) )
            {
                IDataAttributeValue val = GetAttributeValue( tag );
                
                modify.RemoveAttribute( attribute );
                
                NotifyAttributeRemoved( val, tag );
            }
        }
		
	//end FindRepresentationMgmt
        
        private void EnsureDataObject() 
        {
            //=====================================================================
            //  <function name="EnsureDataObject">
            //    <description>
            //		 Method to revive the data object if it was released
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            // pre-load data object if required ...
		    if (dataObject != null) 
		    {
			    return;
            }
            
            // RetrieveDataObject logs and swallows failures, so the null check below turns any
            // failure into a FailException for the caller.
            RetrieveDataObject();
            
            if (dataObject == null) 
            {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject is null");
            }
        }
        
        /// <summary>
        /// Fetches the wrapped object from the repository connection: the connection root for a
        /// root key, otherwise the object for the key's ROID, after which ancestors without an
        /// object are filled from its hierarchy. Without client, key, connection or ROID it leaves
        /// the fields untouched. Exceptions are logged, with the ROID passed through anonymization,
        /// and leave both fields null.
        /// </summary>
        private void RetrieveDataObject() 
        {
            //=====================================================================
            //  <function name="RetrieveDataObject">
            //    <description>
            //		 Method to retrieve the data object
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            if ((client == null) || (key == null)) 
            {
                return;
            }
            
            IDataRepositoryConnection repositoryConnection = client.RepositoryConnection;
            if ( repositoryConnection == null ) 
            {
                return;
            }
            
            if (key.IsRoot) 
            {
                try 
                {
                    originalDataObject = repositoryConnection.Root;
                } 
                catch (Exception e) 
                {
                    originalDataObject = null;
                    Log.LogInfo(LogEvent.repositoryClientException, LogFormat.ClassName(this) + "Failed to access root for repository: " + client.RepositoryID + ".", e);
			    }
                dataObject = originalDataObject;
		        return;
            }

            String roid = key.ROID;
            if ( roid == null ) 
            {
                return;
            }
            
            try 
            {
                originalDataObject   = ((IDataAccess) repositoryConnection).AccessObject(roid);
                dataObject           = originalDataObject;
                // Ancestors without an object get one from this object's parent chain, instead of
                // each being fetched by ROID.
                FillParentHierarchy((IHierarchicalDataObject) dataObject);
            } 
            catch (Exception e) 
            {
                originalDataObject = null;
                dataObject = null;
                Log.LogInfo(LogEvent.repositoryClientException, LogFormat.ClassName(this) + "Failed to access the given roid : " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid) + " for repository: " + client.RepositoryID + ".", e);
            }	    
        }
        
        /// <summary>
        /// Walks the storable ancestors upward and, while each has no object, reinitializes it with
        /// the matching ancestor of the given data object. It stops at the first ancestor that
        /// already has one, or when either chain ends. Example: for an image whose series and study
        /// are both empty, the series gets the image object's parent and the study gets that
        /// object's parent. Init also resets each such ancestor's children and pull state.
        /// </summary>
        private void FillParentHierarchy( IHierarchicalDataObject childDataObject )
        {
            if ( childDataObject == null )
            {
                return;
            }
            
            IStorableObjectKey key = ParentKey;
            if ( key == null )
            {
                return;
            }
            
            IStorableObject current = key.StorableObject;
            while ( (current != null) && (!current.HasDataObject()) )
            {
                IHierarchicalDataObject parentDataObject = childDataObject.Parent;
                if ( parentDataObject == null )
                {
                    current = null;
                }
                else
                {
                    current.Init( client, cache, current.Key, (IDataObject) parentDataObject );
                    key = current.ParentKey;
                    if ( key != null )
                    {
                        current = key.StorableObject;
                        childDataObject = parentDataObject;
                    }
                    else
                    {
                        current = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same as GetPersistentDataObject but throws when the object is not persistent.
        /// </summary>
        private void EnsurePersistentDataObject() 
        {
		    GetPersistentDataObject();
		    if (persistentDataObject == null) 
		    {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IPersistentDataObject");
		    }
        }
        
        /// <summary>
        /// Caches the persistent view. A non-persistent object leaves it null and callers check for
        /// that; the object is fetched first, which throws on failure.
        /// </summary>
        private void GetPersistentDataObject() 
        {
            if (persistentDataObject != null) 
            {
                return;
            }
            
            EnsureDataObject();
            
            persistentDataObject = dataObject  as IPersistentDataObject;
        }
        
        /// <summary>
        /// Caches the hierarchical view the same way; it stays null when the object has no
        /// hierarchy, and callers such as ParentKey and ChildKeys then return null.
        /// </summary>
        private void GetHierarchicalDataObject()
        {
            //=====================================================================
            //  <function name="GetHierarchicalDataObject">
            //    <description>
            //		 Method to obtain the hierarchical data object, i.e. the vital hierarchy
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================    
            if (hierarchicalDataObject != null)
            {
                return;
            }
            
            EnsureDataObject();
            
            hierarchicalDataObject = dataObject as IHierarchicalDataObject;
        }
        
        /// <summary>
        /// Read access is never obtained by copying; an object without it fails at once.
        /// </summary>
        private void EnsureReadAccess() 
        {
		    if (readAccess == null) 
		    {
			    EnsureDataObject();
			    
			    readAccess = dataObject  as IDataObjectReadAccess;
			    if (readAccess == null) 
			    {
                    throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IDataObjectReadAccess");
			    }
		    }
        }
    
        /// <summary>
        /// When the object lacks write access and ForceWriteAccess was called, replaces it by a
        /// shallow copy of the original object and takes write access from that copy. Otherwise
        /// throws FailException. The copy resets the cached views, so this field is set only after
        /// ShallowCopyDataObject returns.
        /// </summary>
        private void EnsureWriteAccess() 
        {
		    if (writeAccess == null) 
		    {
			    EnsureDataObject();
			    writeAccess = dataObject  as IDataObjectWriteAccess;
			    if (writeAccess == null) 
			    {                        
			        if ( ( dataObject != null ) && ( mustForceWriteAccess ) )
			        {
			            ShallowCopyDataObject();
			            writeAccess = (IDataObjectWriteAccess) dataObject;
			        }
			        else
			        {			    
                        throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IDataObjectWriteAccess");
                    }
			    }
		    }
        }

        /// <summary>
        /// Same pattern as EnsureWriteAccess, for the attribute-modify view used by
        /// SetAttributeValue and SetAttributeNoValue.
        /// </summary>
        private void EnsureAttributeModify()
        {
			// needs findRepresentation to copy attribute into DICOM standard notation!!
		    if (attributeModify == null) 
		    {
			    EnsureDataObject();
			    attributeModify = dataObject as IDataObjectAttributeModify;
			    if (attributeModify == null) 
			    {                        
			        if ( ( dataObject != null ) && ( mustForceWriteAccess ) )
			        {
			            ShallowCopyDataObject();
			            attributeModify = (IDataObjectAttributeModify) dataObject;
			        }
			        else
			        {			    
                        throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IDataObjectAttributeModify");
                    }
			    }
		    }
        }
        
        /// <summary>
        /// Same pattern again, for the modify view used by AddAttribute and RemoveAttribute.
        /// </summary>
        private void EnsureModify() 
        {
		    if (modify == null) 
		    {
			    EnsureDataObject();
			    modify = dataObject as IDataObjectModify;
			    if (modify == null) 
			    {                        
			        if ( ( dataObject != null ) && ( mustForceWriteAccess ) )
			        {
			            ShallowCopyDataObject();
			            modify = (IDataObjectModify) dataObject;
			        }
			        else
			        {			    
                        throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IDataObjectModify");
                    }
			    }
		    }
        }

        /// <summary>
        /// Not cached: the cast is checked on every call, and FailException is thrown when the
        /// object cannot be initialized.
        /// </summary>
        private IPersistentDataObjectInit EnsureInit() 
        {
            EnsureDataObject();
            IPersistentDataObjectInit initPersistent = dataObject as IPersistentDataObjectInit;
            if (initPersistent == null) 
            {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException("Encapsulated IDataObject does not support IPersistentDataObjectInit");
            }
            return initPersistent;
        }

        /// <summary>
        /// Wraps the original object in a LazyCopyDataObject built with a dictionary that resolves
        /// both repository and PIIM definitions, then resets every cached view. Does nothing when
        /// there is no original object. The parent key is resolved before dataObject is replaced;
        /// once it resolves it is cached, so later ParentKey reads do not depend on the copy's
        /// hierarchy.
        /// </summary>
        private void LazyCopyDataObject()
        {
            //=====================================================================
            //  <function name="LazyCopyDataObject">
            //    <description>
            //	  Method to make a lazy copy of the encapsulated data object. The new
            //    object is a proxy for the original object, it checks each call if
            //    it should be deleted or can be read from memory.
            //    </description>
            //    <input>
            //    </input>
            //    <output>
            //    </output>
            //  </function>
            //=====================================================================
            if ( originalDataObject == null )
            {
                return;
            }
            
            // prefetch parent to see if we need the 3Danonymization dictionary
            IStorableObjectKey parent = ParentKey;
                        
            IMultiDataDictionary copyDictionary;

            IDataDictionary repositoryDictionary = dictionary.DataDictionary;
            // A repository dictionary that already combines several dictionaries is used as it is.
            // Otherwise a new one is built, with the PIIM dictionary as primary and the repository
            // dictionary as secondary.
            if ( repositoryDictionary is IMultiDataDictionary )
            {
                copyDictionary = (IMultiDataDictionary)repositoryDictionary;
            }
            else
            {
                copyDictionary = new MultiDataDictionary();
                copyDictionary.Init( DAIDictionaryUtil.PIIMDictionary );
                copyDictionary.AddSecondaryDataDictionary( repositoryDictionary );
            }

            string objectType;
            string roid;
            
            // Type and ROID come from the key when there is one, which avoids a fetch; otherwise
            // they come from the object.
            if ( key != null )
            {
                roid = key.ROID;
                objectType = key.ObjectType;
            }
            else
            {
                roid = ROID;
                objectType = Type;
            }

            
            // Views cached on the old object no longer apply, hence the resets that follow.
            dataObject = new LazyCopyDataObject(this.originalDataObject, (IDataDictionary) copyDictionary, objectType, roid);

            readAccess	= null;
            writeAccess	= null;
            attributeModify	= null;
            modify			= null;
            hierarchicalDataObject = null;
            persistentDataObject = null;
            
            isCopiedVar = true;
        }

        /// <summary>
        /// Replaces the wrapped object by a shallow copy of the original object and resets every
        /// cached view; nothing happens when there is no original object.
        /// </summary>
        private void ShallowCopyDataObject()
        {
		    // don't copy null object
            if ( originalDataObject == null )
            {
                return;
            }
            
            // prefetch parent by starting initialization at this object
            IStorableObjectKey parent = ParentKey;
            
            // The copy is made on the MTA thread. From any other thread, this method reruns itself
            // there through MtaThreadUtil, using the reflection handle below, and returns; that
            // call makes the copy and resets the views.
            if ( !MtaThreadUtil.InMTAThread() )
            {
                // Always do DO copying in the MTA thread as MCSDataObject(s) may be reused between STA threads,
                // tainting hold tokens.
                
                MtaThreadUtil.PerformCall( this, shallowCopyDataObjectInfo, null );
                return;
            }
            			
            // The copy is taken from originalDataObject, so an earlier lazy copy is replaced
            // rather than copied.
            dataObject			= DataItemsFactoryUtil.ShallowCopyDataObject(originalDataObject, (IDataDictionary) null, (string) null);

            readAccess				= null;
            writeAccess				= null;
            attributeModify			= null;
            modify					= null;
            hierarchicalDataObject	= null;
            persistentDataObject	= null;
        }

		/// <summary>
		/// Reflection handle used to rerun ShallowCopyDataObject on the MTA thread. It is looked up
		/// by name among private instance methods declared in this class, so renaming that method
		/// leaves it null.
		/// </summary>
		private static readonly System.Reflection.MethodInfo shallowCopyDataObjectInfo = typeof( StorableObject ).GetMethod( "ShallowCopyDataObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly );

        /// <summary>
        /// Reflection handle on ArrayList's private _version field, read by ChildrenVersion;
        /// GetField returns null when no field of that name exists.
        /// </summary>
        private static System.Reflection.FieldInfo childrenVersionField = typeof( ArrayList ).GetField( "_version", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
        
        /// <summary>
        /// Each of these three properties builds the full version, issuer and modality triple and
        /// returns one entry. DataObject must implement IGetDataDictionary, otherwise the cast
        /// throws.
        /// </summary>
        public virtual string DataDictionaryIdVersion { get { return DataDictionaryId[ 0 ]; } }
        public virtual string DataDictionaryIdIssuer { get { return DataDictionaryId[ 1 ]; } }
        public virtual string DataDictionaryIdModality { get { return DataDictionaryId[ 2 ]; } }
        
        private string[] DataDictionaryId
        {
            get
            {
				IGetDataDictionary dictionary	= (IGetDataDictionary)DataObject;
				String version					= dictionary.DataDictionaryIdVersion;
				String issuer					= dictionary.DataDictionaryIdIssuer;
				String modality					= dictionary.DataDictionaryIdModality;
				return new String[]{ version, issuer, modality };
            }
        }

        
        //Added for MuscularMappingApplication to get DataDictionary
        
        public virtual IDataDictionary Dictionary 
        {
        	// Fetches the object first; null when the object does not expose a dictionary.
        	get 
        	{
        		EnsureDataObject();
        		IGetDataDictionary dictionaryObject	= DataObject as IGetDataDictionary;
        		if ( dictionaryObject != null ) 
        		{
					return dictionaryObject.Dictionary;
				}
				return null;
    		}
    	}
    	
    	/// <summary>
    	/// Opens an update on the notifier, creating it if needed, then on each object in this
    	/// object's DATA_OBJECT and B_DATA_OBJECT attributes; EndUpdate closes them in reverse
    	/// order. Each nested read reports an access through GetDataObject. A nested object that is
    	/// not an IUpdateTransaction makes the cast throw.
    	/// </summary>
    	public virtual void BeginUpdate()
        {
            DataObjectNotifier notifier = DataObjectNotifier;
            notifier.BeginUpdate();
            
            uint[] attributeTags = AttributeTags;
            for ( int index = 0; index < attributeTags.Length; index++)
            {
                int type = GetDORLELIORepresentation( attributeTags[ index ] );
                if (  ( type == (int) DataAttributeVR.DATA_OBJECT ) || ( type == (int) DataAttributeVR.B_DATA_OBJECT ) )
                {
                    IDataObject[] values =  GetDataObject( attributeTags[ index ] );
                    if ( values != null )
                    {
                        for ( int j = 0; j < values.Length; j++ )
                        {
                            if ( values[ j ] != null )
                            {
                                ( ( IUpdateTransaction ) values[ j ] ).BeginUpdate();
                            }
                        }
                    }
                }   
            }
        }
        
        /// <summary>
        /// Closes the nested updates first and the notifier last. It reads the field, so no
        /// notifier is created here.
        /// </summary>
        public virtual void EndUpdate()
        {
            uint[] attributeTags = AttributeTags;
            for ( int index = 0; index < attributeTags.Length; index++)
            {
                int type = GetDORLELIORepresentation( attributeTags[ index ] );
                if (  ( type == (int) DataAttributeVR.DATA_OBJECT ) || ( type == (int) DataAttributeVR.B_DATA_OBJECT ) )
                {
                    IDataObject[] values =  GetDataObject( attributeTags[ index ] );
                    if ( values != null )
                    {
                        for ( int j = 0; j < values.Length; j++ )
                        {
                            if ( values[ j ] != null )
                            {
                                ( ( IUpdateTransaction ) values[ j ] ).EndUpdate();
                            }
                        }
                    }
                }   
            }
            
            DataObjectNotifier notifier = dataObjectNotifier;
            if ( notifier != null )
            {
                notifier.EndUpdate();
            }
        }
        
        /// <summary>
        /// Each attribute and nested-object event is stored on the notifier. Adding a handler
        /// creates the notifier; removing the last listener drops it, after which the notify
        /// helpers return at once again.
        /// </summary>
        public event DataAttributeEventHandler DataAttributeAdded
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeAdded += value;
            }
            // Removal reads the field, so removing a handler from a node without a notifier does
            // nothing.
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeAdded -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }

        public event DataAttributeEventHandler DataAttributeRemoved
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeRemoved += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeRemoved -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event DataAttributeEventHandler DataAttributeChanged
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeChanged += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeChanged -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event DataAttributeEventHandler DataAttributeTransientAdded
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeTransientAdded += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeTransientAdded -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event DataAttributeEventHandler DataAttributeTransientRemoved
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeTransientRemoved += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeTransientRemoved -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event DataAttributeEventHandler DataAttributeTransientChanged
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.DataAttributeTransientChanged += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.DataAttributeTransientChanged -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }

        /// <summary>
        /// Nested-object events follow the same add and remove pattern as the attribute events
        /// above.
        /// </summary>
        public event NestedDataObjectEventHandler NestedDataObjectAdded
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectAdded += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectAdded -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectRemoved
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectRemoved += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectRemoved -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event NestedDataObjectEventHandler NestedDataObjectChanged
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectChanged += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectChanged -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event NestedDataObjectEventHandler NestedDataObjectTransientAdded
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectTransientAdded += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectTransientAdded -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event NestedDataObjectEventHandler NestedDataObjectTransientRemoved
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectTransientRemoved += value;
            }
            remove
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectTransientRemoved -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }
        
        public event NestedDataObjectEventHandler NestedDataObjectTransientChanged
        {
            add
            {
                DataObjectNotifier notifier = DataObjectNotifier;
                notifier.NestedDataObjectTransientChanged += value;
            }
            remove 
            {
                DataObjectNotifier notifier = dataObjectNotifier;
                if( notifier != null )
                {
                    notifier.NestedDataObjectTransientChanged -= value;
                    if ( !notifier.Listening )
                    {
                        DataObjectNotifier = null;
                    }
                }
            }
        }

        /// <summary>
        /// The Synchronized attribute locks this instance for each add and remove, so handlers can
        /// be attached from several threads. Raising the events in the context indexer does not
        /// take that lock.
        /// </summary>
        public event ContextObjectEventHandler ContextObjectAdded 
        {
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            add 
            {
                contextObjectAdded += value;
            }
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            remove 
            {
                contextObjectAdded -= value;
            }
        }
        
        public event ContextObjectEventHandler ContextObjectRemoved 
        {
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            add 
            {
                contextObjectRemoved += value;
            }
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            remove 
            {
                contextObjectRemoved -= value;
            }
        }
        
        public event ContextObjectEventHandler ContextObjectChanged 
        {
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            add 
            {
                contextObjectChanged += value;
            }
            [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
            remove 
            {
                contextObjectChanged -= value;
            }
        }
        
        /// <summary>
        /// Computed from this object's own dictionary and type, then kept. A null result is looked
        /// up again on the next read. The public ObjectTypeDefinition above uses the repository
        /// dictionary instead.
        /// </summary>
        IDataObjectTypeDefinition IDataObjectDictionaryAccess.ObjectTypeDefinition 
        {
            get 
            {
              if ( dataObjectDefinition == null )
              {
                IGetDataDictionary gdd = (IGetDataDictionary)this;
                IDataObject dataObject = (IDataObject)this;
                IDataDictionary dict = gdd.Dictionary;
                if ( dict != null )
                {
                  dataObjectDefinition = dict.GetObjectTypeDefinition(dataObject.Type);
                }
              }
              return dataObjectDefinition;
            }
        }
        
        /// <summary>
        /// Asks AttributeInfoUtil with the current wrapped object, which is not fetched first.
        /// </summary>
        public virtual IDataAttributeDefinition GetAttributeDefinition(uint tag)
        {
            return AttributeInfoUtil.GetStoredAttributeDefinition(this.DataObject, tag);
        }
        
        // IDataObjectSchemaAccess

        public virtual string GetName(uint tag)
        {
            // Null when the tag has no definition.
            IDataAttributeDefinition attrDef = ( ( IDataObjectDictionaryAccess )this ).GetAttributeDefinition( tag );
            if ( attrDef == null )
            {
                return null;
            }
            return attrDef.Name;
        }
        
        /// <summary>
        /// The representation stored for the tag, as reported by AttributeInfoUtil. FindValue,
        /// Enter, Leave and the update methods dispatch on it.
        /// </summary>
        public virtual int GetDORLELIORepresentation(uint tag)
        {
            EnsureDataObject();
            int dorlelioRepresentation;
            AttributeInfoUtil.GetStoredDorlelioVR(dataObject,tag,out dorlelioRepresentation);
            return dorlelioRepresentation;
        }

        /// <summary>
        /// Same as GetDORLELIORepresentation, for the DICOM representation; the object is fetched
        /// first.
        /// </summary>
        public virtual int GetDICOMRepresentation(uint tag)
        {
            EnsureDataObject();
            int dicomRepresentation;
            AttributeInfoUtil.GetStoredDicomVR(dataObject,tag,out dicomRepresentation);
            return dicomRepresentation;
        }
        
        // IContextAccess

        public virtual object this[uint tag]
        {
            get
            {
                if(contextObjects == null)
                    return null;

                return contextObjects[tag];
            }

            // Stores the object. The changed event is raised when the tag was already present and
            // a changed handler is attached; otherwise, including a present tag with no changed
            // handler, the added event is raised. Handlers receive one-element tag and value
            // arrays.
            set
            {
                if(contextObjects == null)
                    contextObjects = new UIntKeyDictionary<object>(8);

                bool contained = contextObjects.ContainsKey(tag);
                contextObjects[tag] = value;

                if(contained && contextObjectChanged != null)
                {
                    contextObjectChanged(this, new uint[]{tag}, new object[]{value} );
                }
                else
                {
                    if(contextObjectAdded != null)
                        contextObjectAdded(this, new uint[]{tag}, new object[]{value} );
                }
            }
        }

        /// <summary>
        /// Raises the removed event only for a non-null stored value. The value is read before
        /// removal, so the handler still receives it.
        /// </summary>
        public virtual void Remove(uint tag)
        {
            if(contextObjects == null)
                return;
            
            object obj = contextObjects[tag];
            contextObjects.Remove(tag);
            
            if(obj != null && contextObjectRemoved != null)
                contextObjectRemoved(this, new uint[]{tag}, new object[]{ obj} );
        }

        /// <summary>
        /// Empties the store without raising any event.
        /// </summary>
        public virtual void Clear()
        {
            if(contextObjects == null)
                return;

            contextObjects.Clear();
        }

        public virtual int Count
        {
            get
            {
                if(contextObjects == null)
                    return 0;

                return contextObjects.Count;
            }
        }

        /// <summary>
        /// Null rather than an empty array when nothing is stored; the order follows the
        /// dictionary's own key order.
        /// </summary>
        public virtual uint[] Tags
        {
            get
            {
                if(contextObjects == null || contextObjects.Count == 0)
                    return null;

                int count = contextObjects.Count;
                uint[] tags = new uint[count];
                contextObjects.CopyKeysTo(tags, 0);
                return tags;
            }
        }

        /// <summary>
        /// Null rather than an empty array when nothing is stored, as for Tags.
        /// </summary>
        public virtual object[] Objects
        {
            get
            {
                if(contextObjects == null || contextObjects.Count == 0)
                    return null;

                int count = contextObjects.Count;
                object[] objects = new object[count];
                contextObjects.CopyValuesTo(objects, 0);
                return objects;
            }
        }

        public virtual bool ContainsTag(uint tag)
        {
            if(contextObjects == null)
                return false;
            
            return contextObjects.ContainsKey(tag);
        }

        public virtual bool ContainsObject(object theObject)
        {
            if(contextObjects == null)
                return false;

            return contextObjects.ContainsValue(theObject);
        }

        /// <summary>
        /// Reports full access (true) for objects without a view mode, and setting it is ignored
        /// for them. Both the getter and the setter fetch the object first.
        /// </summary>
        public bool ModeFullAccess
        {
            get
            {
                bool full = true;
                EnsureDataObject();
                Private.Interfaces.Dicom.Piim.IViewMode viewModeStorable = ( dataObject ) as Private.Interfaces.Dicom.Piim.IViewMode;
                if ( viewModeStorable != null )
                {
                    full = viewModeStorable.ModeFullAccess;
                }
                return full;
            }
            set
            {
                EnsureDataObject();
                Private.Interfaces.Dicom.Piim.IViewMode viewModeStorable = ( dataObject ) as Private.Interfaces.Dicom.Piim.IViewMode;
                if ( viewModeStorable != null )
                {
                    viewModeStorable.ModeFullAccess = value;
                }
            }
        }
        
        /// <summary>
        /// Uses the wrapped object's own answer when it has one. Otherwise it maps each child type
        /// name through the repository dictionary, skipping names the dictionary does not know.
        /// </summary>
        public IList<IDataObjectTypeDefinition> GetChildObjectTypeDefinitions()
        {
            IHierarchicalDataObjectChildTypes childTypes = dataObject as IHierarchicalDataObjectChildTypes;
            
            if (childTypes != null)
            {
                return childTypes.GetChildObjectTypeDefinitions();
            }
            
            IList<string> childTypeNames = GetChildObjectTypes();
            if (childTypeNames != null)
            {
                List<IDataObjectTypeDefinition> types = new List<IDataObjectTypeDefinition>(childTypeNames.Count);
                
                foreach (string childTypeName in childTypeNames)
                {
                    IDataObjectTypeDefinition typeDef = client.RepositoryDictionary.GetObjectTypeDefinition(childTypeName);
                    
                    if (typeDef != null)
                    {
                        types.Add(typeDef);
                    }
                }
                
                return types;
            }
            
            return null;
        }
        
        /// <summary>
        /// When the wrapped object cannot answer, collects the distinct types of the current child
        /// keys, fetching the keys if needed. It returns an empty list, not null, when there are
        /// none. The field is read without fetching, so a released object takes the key-based path.
        /// </summary>
        public IList<string> GetChildObjectTypes()
        {
            IHierarchicalDataObjectChildTypes childTypes = dataObject as IHierarchicalDataObjectChildTypes;
            
            // if underlying hierarchical data object provides it, take it
            if (childTypes != null)
            {
                return childTypes.GetChildObjectTypes();
            }
            
            // if underlying hierarchical data object provides no childtype info, determine it
            // from the types of the child keys
            GenericSet<string> types = new GenericSet<string>(9);
            
            IList keys = ChildKeys;
            
            if ( keys != null )
            {
                foreach( IStorableObjectKey childKey in keys)
                {
                    types.Add(childKey.ObjectType);
                }
            }
                
            {
                List<string> typeList = new List<string>(types.Count);
                types.CopyTo(typeList, 0);
                return typeList;
            }
        }
        
        /// <summary>
        /// The explicit interface indexer forwards to the public one, so both raise the same
        /// context events.
        /// </summary>
        object IContextAccess.this[uint fieldid]
        {
            get { return ( this[fieldid] ); }
            set { this[fieldid] = value; }
        }
    }
}

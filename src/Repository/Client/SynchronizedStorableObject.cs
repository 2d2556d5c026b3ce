using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	// DO NOT MAKE THIS CLASS PUBLIC
	internal class SynchronizedStorableObject : StorableObject, ISynchronizedStorableObject
	{
		internal static Zentevik.EvvaVex.Private.Base.Utilities.Threading.InvokeOnThread EventThread = SynchronizedRepositoryClient.EventThread;

		volatile bool isDirty;	// StorableObject is not thread safe, use this flag on every public method that reads/writes in a multithreaded environment
		CacheObjectLock cacheObjectLock;
		bool subscribedChildrenEvents;
		bool subscribedAnnotatedEvents;

		/// <summary>
		/// Called when the object is dirty, this method will reload the data from persistency.
		/// In this case Refresh forces load cache.
		/// </summary>
		public void Refresh()
		{
			// A cheap unlocked check first; the flag is volatile so the read sees writes from
			// other threads without taking the cache lock.
			if( isDirty )
			{
				// The field is copied once because Dispose sets cache to null on another thread;
				// locking and null-checking the same local keeps the two in step.
				IRepositoryCache o = cache;
				if( o == null )
					return;

				// Double-checked: another thread may have reloaded while this one waited for the
				// lock, so the flag is tested again inside it.
				lock( o )
				{
					if( isDirty )
					{
						ForceLoad();
						// Cleared only after ForceLoad returns, so a load that throws leaves the
						// object dirty and the next call retries.
						isDirty = false;
					}
				}
			}
		}

		public CacheObjectLock CacheObjectLock { set { cacheObjectLock = value; } }

		SynchronizedStorableObject SynchronizedParent
		{
			get
			{
				CacheObjectLock parentCacheObjectLock = cacheObjectLock.Parent;
				if( parentCacheObjectLock == null )
					return null;
				return parentCacheObjectLock.SynchronizedStorableObject;
			}
		}

		#region StorableObjectHierarchyEvent members
		public event StorableObjectHierarchyEventHandler HierarchyCreated;
		public event StorableObjectHierarchyEventHandler HierarchyUpdated;
		public event StorableObjectHierarchyEventHandler HierarchyDeleted;
		public event StorableObjectHierarchyEventHandler HierarchyAnnotated;
		public event StorableObjectHierarchyEventHandler HierarchyDeannotated;
		#endregion StorableObjectHierarchyEvent members

		#region StorableObject overrides

		/// <summary>
		/// Called once after creation.
		/// It allows to configure the object with all the required information.
		/// The infromation needed would usually be a reference to the Repository, 
		/// the reference to the Client that contains the object cache, the key to use the object
		/// within the cache and the data object that represents the real object.
		/// </summary>
		/// <param name="theRepositoryClient">Reference to the client that contains the object cache</param>
		/// <param name="theRepositoryCache">Reference to the object cache</param>
		/// <param name="theIStorableObjectKey"> the key to use the object within the cache</param>
		/// <param name="theDataObject">data object that represents the real object</param>
		public override void Init( IRepositoryClient theRepositoryClient, IRepositoryCache theRepositoryCache, IStorableObjectKey theIStorableObjectKey, IDataObject theDataObject )
		{
			// Init runs again on reinitialisation, so handlers on the old data object are removed
			// first; otherwise the old object would keep raising events into this one.
			if( subscribedAnnotatedEvents || subscribedChildrenEvents )
				UnsubscribeChildrenEvents();	// when the object is reinitalized, in the case of RefreshAll()

			base.Init( theRepositoryClient, theRepositoryCache, theIStorableObjectKey, theDataObject );

			// Subscribes only when the client supports eventing; otherwise no child notices arrive
			// and the object is never marked dirty by them.
			if( ( (ISynchronizedRepositoryClient) client ).EventingSupported )
				SubscribeChildrenEvents();
		}

		/// <summary>
		/// Gets a reference to the parent
		/// </summary>
		public override IHierarchicalDataObject Parent
		{
			get
			{
				if( cache == null )
					return null;

				ISynchronizedStorableObject parentStorableObject = (ISynchronizedStorableObject) base.Parent;
				if( parentStorableObject != null ) parentStorableObject.Refresh();
				return parentStorableObject;
			}
		}

		/// <summary>
		/// Gets the number of children in the hierarchy
		/// </summary>
		public override int NumberOfChildKeys
		{
			get
			{
				IRepositoryCache o = cache;
				if( o == null )
					return 0;

				int result;
				lock( o )
				{
					result = base.NumberOfChildKeys;
				}
				return result;
			}
		}

		public override IList ChildKeys
		{
			get
			{
				IRepositoryCache o = cache;
				if( o == null )
					return null;

				IList result;
				lock( o )
				{
					result = base.ChildKeys;
				}
				return result;
			}
			set
			{
				IRepositoryCache o = cache;
				if( o == null )
					return;

				lock( o )
				{
					base.ChildKeys = value;
				}
			}
		}

		public override IList Children
		{
			get
			{
				IRepositoryCache o = cache;
				if( o == null )
					return null;

				IList children;
				lock( o )
				{
					children = base.Children;
					if( children != null )
					{
						for ( int i = 0 ; i < children.Count ; i++ )
						{
							ISynchronizedStorableObject child = (ISynchronizedStorableObject) children[ i ];
							child.Refresh();
						}
					}
				}
				return children;
			}
		}

		public override IList GetChildrenOfType( string dataObjectType )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return null;

			IList children;
			lock( o )
			{
				children = base.GetChildrenOfType( dataObjectType );
				if( children != null )
				{
					for ( int i = 0 ; i < children.Count ; i++ )
					{
						ISynchronizedStorableObject child = (ISynchronizedStorableObject) children[ i ];
						child.Refresh();
					}
				}
			}
			return children;
		}

		public override IList OriginalChildren
		{
			get
			{
				IRepositoryCache o = cache;
				if( o == null )
					return null;

				IList result;
				lock( o )
				{
					result = base.OriginalChildren;
				}
				return result;
			}
		}

		public override int GetOriginalNumberOfChildrenOfType( string objectType )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return 0;

			int result;
			lock( o )
			{
				result = base.GetOriginalNumberOfChildrenOfType( objectType );
			}
			return result;
		}

		void SubscribeChildrenEvents()
		{
			// Flags start false so a failed subscription leaves them false and
			// UnsubscribeChildrenEvents will not try to remove handlers that were never added.
			subscribedChildrenEvents = false;
			subscribedAnnotatedEvents = false;
			// Only levels below Observation subscribe to child events.
			if( ObjectTypeLevel < ObjectTypeLevel.Observation )
			{
				IDataChildrenEvents children = OriginalDataObject as IDataChildrenEvents;
				if( children != null )
				{
					try
					{
						children.DataChildrenCreated += OnChildrenCreated;
						children.DataChildrenDeleted += OnChildrenDeleted;
						children.DataChildrenUpdated += OnChildrenUpdated;
						// Set only after all three handlers are attached; if one throws, the flag
						// stays false even though earlier handlers may be attached.
						subscribedChildrenEvents = true;
					}
					catch( System.Exception ex )
					{
						if( LogEvent.details.isOn )
							Log.LogInfoAlways( LogEvent.details, "Subscribing for child events on " + ROID + " failed", ex );
					}
				}

				IDataChildrenAnnotatedEvents annotatedChildren = OriginalDataObject as IDataChildrenAnnotatedEvents;
				if( annotatedChildren != null )
				{
					try
					{
						annotatedChildren.DataChildrenAnnotated += OnChildrenAnnotated;
						annotatedChildren.DataChildrenDeannotated += OnChildrenDeannotated;
						subscribedAnnotatedEvents = true;
					}
					catch( System.Exception ex )
					{
						if( LogEvent.details.isOn )
							Log.LogInfoAlways( LogEvent.details, "Subscribing for child annotated events on " + ROID + " failed", ex );
					}
				}
			}
		}

		void UnsubscribeChildrenEvents()
		{
			if( subscribedChildrenEvents )
			{
				IDataChildrenEvents children = OriginalDataObject as IDataChildrenEvents;
				if( children != null )
				{
					try
					{
						children.DataChildrenCreated -= OnChildrenCreated;
						children.DataChildrenDeleted -= OnChildrenDeleted;
						children.DataChildrenUpdated -= OnChildrenUpdated;
						// Cleared only when removal succeeded, so a failed removal is attempted
						// again on the next call.
						subscribedChildrenEvents = false;
					}
					catch( System.Exception ex )
					{
						if( LogEvent.details.isOn )
							Log.LogInfoAlways( LogEvent.details, "Unsubscribing for child events on " + ROID + " failed", ex );
					}
				}
			}
			if( subscribedAnnotatedEvents )
			{
				IDataChildrenAnnotatedEvents annotatedChildren = OriginalDataObject as IDataChildrenAnnotatedEvents;
				if( annotatedChildren != null )
				{
					try
					{
						annotatedChildren.DataChildrenAnnotated -= OnChildrenAnnotated;
						annotatedChildren.DataChildrenDeannotated -= OnChildrenDeannotated;
						subscribedAnnotatedEvents = false;
					}
					catch( System.Exception ex )
					{
						if( LogEvent.details.isOn )
							Log.LogInfoAlways( LogEvent.details, "Unsubscribing for child annotated events on " + ROID + " failed", ex );
					}
				}
			}
		}

		// Called from DataChildrenDeannotated in DataAccession
		public void OnChildrenDeannotated( string parentroid, string[] childRoidCltn )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return;

			lock( o )
			{
				// Cached children are told first, each with its own ROID, then the whole batch
				// travels up the parents; ROIDs not in the cache are only in the batch notice.
				var children = cacheObjectLock.Children;
				if( children != null )
				{
					for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
					{
						string childRoid = childRoidCltn[ i ];
						if( children.TryGetValue( childRoid, out var childObjectLock ) )
						{

							childObjectLock.SynchronizedStorableObject.RaiseDeannotated( this, childRoid ); // Notify child to update it's cache
						}
					}
				}

				// RaiseDeannotated walks up through SynchronizedParent, so every ancestor raises
				// HierarchyDeannotated with this object as the parent.
				RaiseDeannotated( this, childRoidCltn );
			}
		}

		// Provided for subclasses
		internal void RaiseDeannotated( ISynchronizedStorableObject parent, string childRoid )
		{
			if( HierarchyDeannotated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Deannotated", parent, childRoid );
				// BeginInvoke queues the handler on EventThread and returns, so the lock held by
				// the caller is not held while handlers run.
				EventThread.BeginInvoke( HierarchyDeannotated, this, parent, new string[] { childRoid } );
			}
		}

		internal void RaiseDeannotated( ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			if( HierarchyDeannotated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Deannotated", this, parent, childRoidCltn );
				EventThread.BeginInvoke( HierarchyDeannotated, this, parent, childRoidCltn );
			}

			SynchronizedStorableObject p = SynchronizedParent;
			if( p != null )	// handling null value is unnecessary (because cache is empty), but will protect from future mistakes
				p.RaiseDeannotated( parent, childRoidCltn );
		}

		public void OnChildrenAnnotated( string parentroid, string[] childRoidCltn )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return;

			lock( o )
			{
				if( LogEvent.notification.isOn )
					LogReceived( "Annotated", parentroid, childRoidCltn );

				// Cached children are told first, each with its own ROID, then the whole batch
				// travels up the parents.
				var children = cacheObjectLock.Children;
				if( children != null )
				{
					for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
					{
						string childRoid = childRoidCltn[ i ];
						if (children.TryGetValue( childRoid, out var childObjectLock ) )
						{
							childObjectLock.SynchronizedStorableObject.RaiseAnnotated( this, childRoid ); // Notify child to update it's cache
						}
					}
				}

				RaiseAnnotated( this, childRoidCltn );
			}
		}

		// Provided for subclasses
		internal void RaiseAnnotated( ISynchronizedStorableObject parent, string childRoid )
		{
			if( HierarchyAnnotated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Annotated", parent, childRoid );
				EventThread.BeginInvoke( HierarchyAnnotated, this, parent, new string[] { childRoid } );
			}
		}

		internal void RaiseAnnotated( ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			if( HierarchyAnnotated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Annotated", this, parent, childRoidCltn );
				EventThread.BeginInvoke( HierarchyAnnotated, this, parent, childRoidCltn );
			}

			SynchronizedStorableObject p = SynchronizedParent;
			if( p != null )	// handling null value is unnecessary (because cache is empty), but will protect from future mistakes
				p.RaiseAnnotated( parent, childRoidCltn );
		}

		// Called from DataChildrenUpdated in DataAccession
		public void OnChildrenUpdated( string parentroid, string[] childRoidCltn )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return;

			lock( o )
			{
				var children = cacheObjectLock.Children;
				if( children != null )
				{
					for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
					{
						string childRoid = childRoidCltn[ i ];
						if (children.TryGetValue( childRoid, out var childObjectLock ) )
						{
							childObjectLock.SynchronizedStorableObject.RaiseUpdated( this, childRoid );
						}
					}
				}

				// Ancestors are notified after the children, still inside the cache lock; handlers
				// run later on EventThread, not under the lock.
				RaiseUpdated( this, childRoidCltn );
			}
		}

		// These methods are invoked from the "Hierarchy Event", when a parent has raised the event
		// Provided for subclasses
		internal void RaiseUpdated( ISynchronizedStorableObject parent, string childRoid )
		{
			// The child is marked dirty so the next read through Parent, Children or
			// GetChildrenOfType calls Refresh and reloads it.
			isDirty = true;
			if( HierarchyUpdated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Updated", parent, childRoid );
				EventThread.BeginInvoke( HierarchyUpdated, this, parent, new string[] { childRoid } );
			}
		}

		internal void RaiseUpdated( ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			if( HierarchyUpdated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Updated", this, parent, childRoidCltn );
				EventThread.BeginInvoke( HierarchyUpdated, this, parent, childRoidCltn );
			}

			SynchronizedStorableObject p = SynchronizedParent;
			if( p != null )	// handling null value is unnecessary (because cache is empty), but will protect from future mistakes
				p.RaiseUpdated( parent, childRoidCltn );
		}

		// Called from DataChildrenDeleted in DataAccession
		public void OnChildrenDeleted( string parentroid, string[] childRoidCltn )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return;

			lock( o )
			{
				// Child keys are dropped so the list is rebuilt with the deleted children left
				// out.
				ChildKeys = null;
				RaiseDeleted( this, childRoidCltn );

				var children = cacheObjectLock.Children;
				if( children != null )
				{
					for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
					{
						string childRoid = childRoidCltn[ i ];
						if( children.TryGetValue( childRoid, out var childObjectLock ) )
						{
							( (ISynchronizedRepositoryClient) client ).MarkDeleted( childRoid );
							childObjectLock.SynchronizedStorableObject.RaiseDeleted( this, childRoid ); // Notify child to update it's cache
						}
					}
				}

				// object must be completely cleaned up, otherwise the data will look out of sync
				for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
				{
					string childRoid = childRoidCltn[ i ];
					// Removed from the cache even when no CacheObjectLock entry was found; a ROID
					// that is not cached gives null and is skipped.
					SynchronizedStorableObject child = (SynchronizedStorableObject) cache.Remove( childRoid );
					if( child != null )
					{
						child.RemoveAllChildKeys();
						// Dispose sets cache to null, so any later handler call on the child
						// returns at once.
						child.Dispose();
					}
				}
			}
		}

		// These methods are invoked from the "Hierarchy Event", when a parent has raised the event
		// Provided for subclasses
		internal void RaiseDeleted( ISynchronizedStorableObject parent, string childRoid )
		{
			if( HierarchyDeleted != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Deleted", parent, childRoid );
				EventThread.BeginInvoke( HierarchyDeleted, this, parent, new string[] { childRoid } );
			}

			// Recurses: the deleted child deletes its own cached children, so a whole subtree is
			// removed depth first. This runs on the caller's thread under the lock already held,
			// which the same thread can enter again.
			IDictionary children = cacheObjectLock.Children;
			if( children != null && children.Count > 0 )
			{
				string[] childKeys = new string[children.Count];
				// Keys are copied to an array first because OnChildrenDeleted removes entries from
				// the dictionary being walked.
				children.Keys.CopyTo( childKeys, 0 );
				OnChildrenDeleted( childRoid, childKeys );
			}
		}

		internal void RaiseDeleted( ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			if( HierarchyDeleted != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Deleted", this, parent, childRoidCltn );
				EventThread.BeginInvoke( HierarchyDeleted, this, parent, childRoidCltn );
			}

			SynchronizedStorableObject p = SynchronizedParent;
			if( p != null )	// handling null value is unnecessary (because cache is empty), but will protect from future mistakes
				p.RaiseDeleted( parent, childRoidCltn );
		}

		// Called from DataChildrenCreated in DataAccession
		public void OnChildrenCreated( string parentroid, string[] childRoidCltn )
		{
			IRepositoryCache o = cache;
			if( o == null )
				return;

			lock( o )
			{
				// Child keys are dropped so the next read rebuilds the list and includes the new
				// children.
				ChildKeys = null;
				RaiseCreated( this, childRoidCltn );
			}
		}

		internal void RaiseCreated( ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			if( HierarchyCreated != null )
			{
				if( LogEvent.notification.isOn )
					LogRaised( "Created", this, parent, childRoidCltn );
				EventThread.BeginInvoke( HierarchyCreated, this, parent, childRoidCltn );
			}

			SynchronizedStorableObject p = SynchronizedParent;
			if( p != null )	// handling null value is unnecessary (because cache is empty), but will protect from future mistakes
				p.RaiseCreated( parent, childRoidCltn );
		}
		#endregion StorableObject overrides	

		/// <summary>
		/// ROIDs pass through anonymization before logging because they may hold patient
		/// identifiers.
		/// </summary>
		static void LogRaised( string eventName, ISynchronizedStorableObject parent, string childRoid )
		{
			// ROIDs are potential PatientIds
			Log.LogInfo( LogEvent.notification, eventName + "\nParent: " + PatientAnonymization.AnonymizePatientInfoForDeployment( parent.ROID ) + "\nChild: " + PatientAnonymization.AnonymizePatientInfoForDeployment( childRoid ) );
		}

		static void LogRaised( string eventName, ISynchronizedStorableObject sender, ISynchronizedStorableObject parent, string[] childRoidCltn )
		{
			// ROIDs are potential PatientIds
			System.Text.StringBuilder sb = new System.Text.StringBuilder( childRoidCltn.Length * 50 + 100 );
			sb.AppendLine( eventName );
			sb.Append( "Sender: " );sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( sender.ROID ) );
			sb.Append( "Parent: " );sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( parent.ROID ) );
			sb.Append( "Children: " );
			// A single child is written on the Children line; several are listed one per indented
			// line.
			if( childRoidCltn.Length == 1 ) {
				sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( childRoidCltn[ 0 ] ) );
			}
			else	{
				sb.AppendLine();
				for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
				{
					// ROIDs are potential PatientIds
					string childRoid = childRoidCltn[ i ];
					sb.Append( "    " );sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( childRoid ) );
				}
			}
			Log.LogInfo( LogEvent.notification, sb.ToString() );
		}

		static void LogReceived( string eventName, string parentroid, string[] childRoidCltn )
		{
			// ROIDs are potential PatientIds
			System.Text.StringBuilder sb = new System.Text.StringBuilder( childRoidCltn.Length * 50 + 100 );
			sb.AppendLine( eventName );
			sb.Append( "Parent: " );sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( parentroid ) );
			sb.Append( "Children: " );
			if( childRoidCltn.Length == 1 )
				sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( childRoidCltn[ 0 ] ) );
			else
			{
				sb.AppendLine();
				for ( int i = 0 ; i < childRoidCltn.Length ; i++ )
				{
					string childRoid = childRoidCltn[ i ];
					sb.Append( "    " );sb.AppendLine( PatientAnonymization.AnonymizePatientInfoForDeployment( childRoid ) );
				}
			}
			Log.LogInfo( LogEvent.notification, sb.ToString() );
		}

		#region Dispose

		/// <summary>
		/// Disposes the database object.
		/// </summary>
		public virtual void Dispose()
		{
			// Listeners are told before the fields are cleared, so they can still read the
			// object's state.
			SynchronizedRepositoryClient repositoryClient = client as SynchronizedRepositoryClient;
			if( repositoryClient != null )
				repositoryClient.RaiseObjectDisposing( this );

			UnsubscribeChildrenEvents(); // SynchronizedStorableObject function

			// StorableObject.Dispose()
			parentKey = null;
			childKeys = null;
			// The version is bumped so anything holding an older children list can tell it is out
			// of date.
			childrenVersion++;
			originalChildren = null;
			// Cleared last: every locked method tests cache for null first, so after this they
			// return null, 0 or nothing.
			cache = null;
		}
		#endregion		// Dispose
	}
}

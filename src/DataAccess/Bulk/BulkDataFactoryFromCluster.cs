using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;

using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.Database.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
	/// <summary>
	/// Generic implementation of an IBulkDataFactory which creates bulk data instances
	/// implemented with the help of another implementation of the IClusterFactory interface.
	/// The IContextualClusterFactory and IClusterFactory are two such IClusterFactory interface implementations.
	/// 
	/// Clusters are re-used by BulkDataFactoryFromCluster upon subsequent requests for BulkData
	/// as long as the clusters contain enough space for the incoming new BulkData request.
	/// </summary>
	/// <remarks>
	/// 
	///  - The IBulkDataFactory interface defines what the flow of events is and who may call who.
	///  - The IBulkDataCluster interface defines primitive/raw functionality for providing space on disk
	///                     and obtaining BulkData content objects (cluster class)
	///  - The IClusterFactory interface defines primitive/raw functionality for creating IBulkDataCluster objects.
	/// 
	///  - The IContextualClusterFactory allows for context sensitive and efficient space allocation (optional).
	/// 
	///  - The BulkDataFactoryFromCluster<br />
	///    implements IBulkDataFactory<br />
	///    relies on either a IContextualClusterFactory or a IClusterFactory to obtain a IBulkDataCluster<br />
	///    obtains a IBulkData object from a IBulkDataCluster<br />
	/// 
	/// </remarks>
	public class BulkDataFactoryFromCluster : IBulkDataFactory, IDisposable
	{
		/// <summary>
		/// The allocation and back-off factors below are read once per process from this
		/// configuration section, with defaults if a key is absent.
		/// </summary>
		private static readonly Wall myWall = Wall.RootGetWall("BulkDataFactoryFromCluster");

		private static readonly int defaultInitialAllocFactor = Wall.GetInt(myWall, "defaultInitialAllocFactor", 100);
		private static readonly int defaultExtendAllocFactor = Wall.GetInt(myWall, "defaultExtendAllocFactor", 100);
		private static readonly int defaultBackOffReduceFactor = Wall.GetInt(myWall, "defaultBackOffReduceFactor", 10);
	    /// <summary>
	    /// Percentage of the reported free disk space held back when RetrySetup scales a request
	    /// down to fit the disk.
	    /// </summary>
	    private static readonly int defaultStreamReservePercentage = Wall.GetInt(myWall, "defaultStreamReservePercentage", 2);

        private int initialAllocFactor = defaultInitialAllocFactor;
		private int extendAllocFactor = defaultExtendAllocFactor;
		private IDbBulkAdmin bulkAdmin;

	  	IContextualBulkClusterFactory contextualClusterFactory;
		IBulkClusterFactory clusterFactory;
		string clusterLevelType;
		bool reuseSameGeneralCluster = false;

		/// <summary>
		/// context is based on BulkClusterLevel, one of the entries in the ClusterLevel "catalog";
		/// when not specified clusterFactory will be used and allocated to a default asking-size
		/// the allocation is extended by request as well (extendAllocFactor * size)
		/// </summary>
		OpenCluster baseNoLevelCluster;
		OpenCluster baseLevelCluster;
		ArrayList contextClusters;

		/// <summary>
		/// Initializes a new instance of the <see cref="BulkDataFactoryFromCluster"/> class.
		/// </summary>
		/// <param name="theContextualClusterFactory">The the contextual cluster factory.</param>
		/// <param name="theClusterFactory">The the cluster factory.</param>
		/// <param name="theClusterLevelType">Type of the the cluster level.</param>
		public BulkDataFactoryFromCluster(
			IContextualBulkClusterFactory theContextualClusterFactory, 
			IBulkClusterFactory theClusterFactory,
			string theClusterLevelType)
		{
			contextualClusterFactory = theContextualClusterFactory;
			clusterFactory = theClusterFactory;

			clusterLevelType = theClusterLevelType;
			// "ROOT", matched without regard to case, means no level. All general requests then
			// share one cluster that is never restarted or extended by PrepareFor.
			if (clusterLevelType != null && (string.Compare(clusterLevelType, "ROOT", true, CultureInfo.InvariantCulture) == 0))
			{
				clusterLevelType = null;
				reuseSameGeneralCluster = true;
			}

			if (contextualClusterFactory != null)
			{
				contextClusters = new ArrayList();
			}

			if ((contextualClusterFactory == null) && (clusterFactory == null))
			{
				// Failure logs and throws, so the constructor never finishes without at least one
				// factory.
				Failure("No cluster factory interface was provided");
			}

			// Without a level type, every request goes to the general cluster, which needs
			// clusterFactory.
			if ((clusterLevelType == null) && (clusterFactory == null))
			{
				Failure("Only IContextualBulkClusterFactory interface is provided but no proper BulkClusterLevel is configured");
			}

			// Free-space queries come from whichever factory also implements IDbBulkAdmin, trying
			// the contextual one first.
			bulkAdmin = contextualClusterFactory as IDbBulkAdmin;
			if (bulkAdmin == null)
			{
				bulkAdmin = clusterFactory as IDbBulkAdmin;
			}

			if (LogEvent.bulkDataCluster.isOn)
			{
				Log.LogInfo(LogEvent.bulkDataCluster,
					"Cluster Manager for BulkData installed (contextual: "
					+ (contextualClusterFactory != null ? "yes" : "no") 
                    + ", general: "
					+ (clusterFactory != null ? "yes" : "no")
					+ ", level: '"+clusterLevelType+"')"
                    +(reuseSameGeneralCluster ? " ;re-use same general cluster" : "")
					);
			}
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="BulkDataFactoryFromCluster"/> class.
		/// </summary>
		~BulkDataFactoryFromCluster()
		{
			Dispose(false);
		}

		/// <summary>
		/// Overriding this predecessor stuff is TOTALLY OBSOLETE!
		/// But the interface was not yet cleaned up.
		/// Because this is obsolete, not much is done to support ctx!=null.
		/// Time will be spent after a clean-up.
		/// </summary>
		/// <param name="newInitialAllocFactor">The new initial alloc factor.</param>
		/// <param name="newExtendAllocFactor">The new extend alloc factor.</param>
		[Obsolete("Won't do anything - Same thing can and should be configured from service toolkit with echo file (<add key=\"defaultInitialAllocFactor\" value=\"100\" />, ...)", false)]
		public virtual void OverAllocationStrategy(int newInitialAllocFactor, int newExtendAllocFactor)
		{	
			//
			// Explanation (desired behaviour):
			// contextual -> lots of space for one at a time -> at least consume size but allocate at least times 10 because it is expectation that more of same context will be needed soon
			// general -> space is cheap (no alloc of lots of alike clusters, but re-opening clusters), we can always extend so consider size and also allocate lots
			//
		    
			if (newInitialAllocFactor > 0)
				initialAllocFactor = newInitialAllocFactor;
			if (newExtendAllocFactor > 0)
				extendAllocFactor = newExtendAllocFactor;
		}

		private void Failure(string why)
		{
			string msg = "BulkDataFactoryFromCluster: " + why;
			Log.LogNonRecoverableError(LogEvent.bulkDataCluster, msg);
			throw new FailException(msg);
		}

		/// <summary>
		/// Does the bulk data factory need context to produce Bulk Data.
		/// </summary>
		/// <returns>true is the bulkdatafactory can use context</returns>
		public bool NeedContextHierarchy()
		{
			// A ROOT level type was already turned into null by the constructor, so it reports
			// false.
			return (clusterLevelType != null);
		}
		
        /// <summary>
		///  Allocs the bulk data.
		/// </summary>
		/// <param name="contextHierarchy">The context.</param>
		/// <param name="tag">Tag.<c>If tag is 0, bulkdata has no context </c>.</param>
		/// <param name="size">Size of bulkdata <c>long(64 bits)</c>.</param>
		public IBulkData AllocBulkData(IList contextHierarchy, uint tag, long size)
	    {
	    	if (LogEvent.bulkDataCluster.isOn)
	    	{
	    		Log.LogInfo(LogEvent.bulkDataCluster, "Want " + size + " bulkdata from cluster for " + Tag.ToString(tag));
	    	}
	    	
	    	// This can return null when no usable factory exists for the request's path, for
	    	// example when only the contextual factory is present and the request has no context.
	    	IBulkDataCluster theCluster = GetCluster(contextHierarchy, tag, size);
	    	if (theCluster == null)
	    	{
	    		if (LogEvent.bulkDataCluster.isOn)
	    		{
	    			Log.LogInfo(LogEvent.bulkDataCluster, "Failed to find/allocate bulkDataCluster");
	    		}
	    		return null;
	    	}
	    	
	    	IBulkData bulkData = null;
	    	try
	    	{
	    		bulkData = theCluster.CreateBulkData(size);
	    	}
	    	catch (NotEnoughResourcesException)
	    	{
	    		// One extension by extendAllocFactor times the size, then a single retry. A second
	    		// NotEnoughResourcesException reaches the caller. For example, size 1000 with
	    		// factor 100 extends by 100000.
	    		theCluster.Extend(extendAllocFactor * size);
	    		bulkData = theCluster.CreateBulkData(size);
	    	}
	    	if (LogEvent.bulkDataCluster.isOn)
	    	{
	    		Log.LogInfo(LogEvent.bulkDataCluster, "Got " + size + " bulkdata from cluster");
	    	}
	    	return bulkData;
	    }
	  
		/// <summary>
		/// Truncates this all clusters.
		/// </summary>
		public virtual void Truncate()
		{
			// Each cluster is truncated and its reference dropped, so the next request builds a
			// new one.
			if (baseLevelCluster != null)
			{
				baseLevelCluster.Truncate();
				baseLevelCluster = null;
			}

			if (baseNoLevelCluster != null)
			{
				baseNoLevelCluster.Truncate();
				baseNoLevelCluster = null;
			}

			if (contextClusters != null)
			{
				for (int i = 0; i < contextClusters.Count; i++)
				{
					((OpenCluster) contextClusters[i]).Truncate();
				}
				// A new list replaces the old one, so truncated clusters are not used again.
				contextClusters = new ArrayList();
			}
		}

		/// <summary>
		/// Truncates BulkDataFactoryFromCluster for this roid
		/// </summary>
		/// <param name="clusterRoid">The cluster roid.</param>
		public void Truncate(string clusterRoid)
		{
			OpenCluster cluster = null;

			if ((!string.IsNullOrEmpty(clusterRoid)) && (contextClusters != null))
			{
				ArrayList list = new ArrayList();
				for (int i = 0; i < contextClusters.Count; i++)
				{
					cluster = (OpenCluster) contextClusters[i];

					// Clusters for this roid are truncated and dropped; all others are kept in the
					// new list.
					if (cluster.commonROID.Equals(clusterRoid))
					{
						cluster.Truncate();
					}
					else
					{
						list.Add(cluster);
					}
				}
				contextClusters = list;
			}
		}

		/// <summary>
		/// Gets the cluster.
		/// </summary>
		/// <param name="contextHierarchy">The context hierarchy.</param>
		/// <param name="tag">The tag.</param>
		/// <param name="size">The size.</param>
		private IBulkDataCluster GetCluster(IList contextHierarchy, uint tag, long size)
		{
			IBulkDataCluster cluster = null;
			OpenCluster openCluster = null;
			string rootID = null;

			if (clusterLevelType != null)
			{
				// Finds roid of first level (entry in BulkClusterLevel)
				for (int i = 0; i < contextHierarchy.Count && rootID == null; i++)
				{
					IDataObject dobj = (IDataObject) contextHierarchy[i];

					if (dobj.IsKindOfType(clusterLevelType))
					{
						try
						{
							rootID = ((IPersistentDataObject) dobj).ROID;
						}
						catch (InvalidCastException e)
						{
							if (LogEvent.bulkDataCluster.isOn)
							{
								Log.LogInfo(LogEvent.bulkDataCluster, "Transferred object is not persistent and has no roid", e);
							}
						}

						if (rootID == null || rootID.Equals(""))
						{
							if (LogEvent.bulkDataCluster.isOn)
							{
								Log.LogInfo(LogEvent.bulkDataCluster, "Persistent object has no roid, faking one...");
							}
							// The substitute roid depends on GetHashCode, so it stays stable only
							// while the same object is passed.
							rootID = "FakeRoid-" + clusterLevelType + "-" + dobj.GetHashCode();
						}
					}
				}
			}
			
			if (rootID == null && clusterLevelType != null)
			{
				// This should not happen.
				Log.LogWarning(LogEvent.bulkDataCluster, "clusterLevelType '" + clusterLevelType + "' not in hierarchy");
			}

			// See if not done, but we also wish to support old non-contextual access. 
			// In such case 'contextualClusterFactory' is null and new contextual functionality is turned off.
			if (tag != 0 && rootID != null && contextClusters != null)
			{
				bool found = false;
				OpenCluster useCluster = null;

				for (int i = 0; i < contextClusters.Count && !found; i++)
				{
					useCluster = (OpenCluster) contextClusters[i];
					found = useCluster.tag == tag;
				}
				if (!found)
				{
					useCluster = new OpenCluster(this, tag, size, rootID);
					contextClusters.Add(useCluster);
				}
				openCluster = useCluster;
			}
			else if (rootID != null)
			{
				// A new cluster is created only on first use; later requests reuse it, and
				// PrepareFor handles roid changes and growth.
				if (baseLevelCluster == null && clusterFactory != null)
				{
					baseLevelCluster = new OpenCluster(this, 0, size, rootID);
				}
				openCluster = baseLevelCluster;
			}
			else
			{
				if (baseNoLevelCluster == null && clusterFactory != null) // in case contextualClusterFactory != null the clusterFactory won't be initialized
				{
					baseNoLevelCluster = new OpenCluster(this, 0, size, null);
				}
				openCluster = baseNoLevelCluster;
			}

			if (openCluster != null)
			{
				// Must run before the cluster is taken, because it may truncate and replace the
				// cluster.
				openCluster.PrepareFor(size, rootID);
				cluster = openCluster.cluster;
			}

			return cluster;
		}

		/// <summary>
		/// Retrieve the type of tag.
		/// Deprecated; use AllocBulkData(IList contextHierarchy, uint tag, long size).
		/// </summary>
		/// <param name="objectBeingFilled">Object being filled. <c>(optional parameter)</c>.</param>
		/// <param name="tag">Tag.<c>If tag is 0, bulkdata has no context </c>.</param>
		/// <param name="size">Size of bulkdata <c>long(64 bits)</c>.</param>
		/// <returns>IBulkData which allocated out of pre-allocated cluster</returns>
		public virtual IBulkData AllocBulkData(IDataObject objectBeingFilled, uint tag, long size)
		{
			if (clusterLevelType != null)
			{
				// The legacy overload has no context hierarchy to give, so a configured level type
				// is refused.
				Failure("This IBulkDataFactory implementation can't handle context: specify 'null' or 'ROOT' for clusterLevelType");
			}
			return AllocBulkData((IList) null, tag, size);
		}

		#region dispose stuff
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Locks on the instance itself; only explicit disposal truncates, and the finalizer
			// does nothing.
			lock (this)
			{
				if (disposing)
				{
					Truncate();
				}
			}
		}
		#endregion

		private class OpenCluster
		{
			private BulkDataFactoryFromCluster outer;

			/// <summary>
			/// allocated and leftover count bytes requested through this object. When dbCluster is
			/// set, its LeftOverSize takes the place of leftover in PrepareFor.
			/// </summary>
			internal long allocated = 0;
			internal long leftover = 0;
			internal uint tag = 0;
			internal string commonROID = null;

			internal IBulkDataCluster cluster = null;
			internal IDbBulkCluster dbCluster;

			public BulkDataFactoryFromCluster Outer
			{
				get { return outer; }
				set { outer = value; }
			}

			internal OpenCluster(BulkDataFactoryFromCluster outer, uint theTag, long size, string roid)
			{
				Outer = outer;
				tag = theTag;
				commonROID = roid;
				allocated = 0;
				leftover = 0;
				long alloc;

				// A roid means contextual requests, so it reserves initialAllocFactor times the
				// first size. For example, with factor 100, 1000 bytes reserves 100000.
				if (commonROID != null) // expect contextual requests
				{
					// -> lots of space for one at a time -> at least consume size but
					// allocate at least times 10 because it is expectation that more of same context will be needed soon
					alloc = Outer.initialAllocFactor * size;
				}
				else if (Outer.reuseSameGeneralCluster) // allocate on first access
				{
					// A zero size means the shared general cluster is created with no reserved
					// space up front.
					alloc = 0;
				}
				else // as space is cheap (no alloc of lots of alike clusters, but re-opening clusters),
				{
					// we can always extend so consider size and also allocate lots
					alloc = size;
				}

				if (tag != 0)
				{
					if (LogEvent.bulkDataCluster.isOn)
					{
						Log.LogInfo(LogEvent.bulkDataCluster, "Setup new contextual cluster for " + Tag.ToString(tag) + "; " + commonROID);
					}
					AllocClusterOrExtend(true, true, alloc, size);
				}
				else
				{
					if (LogEvent.bulkDataCluster.isOn)
					{
						Log.LogInfo(LogEvent.bulkDataCluster, "Setup new general cluster for " + commonROID);
					}
					AllocClusterOrExtend(true, false, alloc, size);
				}
			}

			/// <summary>
			/// Prepare cluster for new allocation request
			/// </summary>
			/// <param name="size"></param>
			/// <param name="roid"></param>
			protected internal virtual void PrepareFor(long size, string roid)
			{
				// Consider all available place in cluster
				// ADJUST commonROID in case of general allocation 
				// TRUNCATE in case current cluster is insufficient

				// Logging not controlled by always if ... because call rarely causes something (only if cluster must be re-allocated)
				
				long ownLeftOvers = leftover;
				if (dbCluster != null)
				{
					// The database cluster's own count of remaining space takes precedence over
					// the local estimate.
					ownLeftOvers = dbCluster.LeftOverSize;
				}

				// Cluster mismatch due to changed context
				if ((tag != 0) && (roid != null) && !commonROID.Equals(roid))
				{
					if (LogEvent.bulkDataCluster.isOn)
					{
						Log.LogInfo(LogEvent.bulkDataCluster, "Restarting contextual cluster for " + Tag.ToString(tag) + "; " + roid);
					}
					// A new roid under the same tag discards the old cluster's contents and
					// reserves space again at the initial factor.
					cluster.Truncate();
					commonROID = roid;
					allocated = 0;
					leftover = 0;
					// -> lots of space for one at a time -> at least consume size but
					// allocate at least times 10 because it is expectation that more of same context will be needed soon
					AllocClusterOrExtend(true, true, Outer.initialAllocFactor * size, size);
				}
				else if ((roid != null) && !commonROID.Equals(roid))
				{
					if (LogEvent.bulkDataCluster.isOn)
					{
						Log.LogInfo(LogEvent.bulkDataCluster, "Restarting general level-aware cluster for " + roid);
					}
					cluster.Truncate();
					commonROID = roid;
					allocated = 0;
					leftover = 0;
					// -> lots of space for one at a time -> at least consume size but
					// allocate at least times 10 because it is expectation that more of same context will be needed soon
					AllocClusterOrExtend(true, false, Outer.initialAllocFactor * size, size);
				}
				else if (commonROID == null && !Outer.reuseSameGeneralCluster && ownLeftOvers < size)
				{
					if (LogEvent.bulkDataCluster.isOn)
					{
						Log.LogInfo(LogEvent.bulkDataCluster, "Restarting general NoLevel cluster");
					}
					cluster.Truncate();
					allocated = 0;
					leftover = 0;
					AllocClusterOrExtend(true, false, size, size);
				}
				
				// This uses the remaining space measured before any restart above, so it can also
				// extend a cluster that was just reallocated.
				if (!Outer.reuseSameGeneralCluster && size > ownLeftOvers)
				{
					try
					{
						// -> space is cheap (no alloc of lots of alike clusters, but re-opening clusters),
						// we can always extend so consider size and also allocate lots
						long extendSize = Outer.extendAllocFactor * size;
						if (LogEvent.bulkDataCluster.isOn)
						{
							Log.LogInfo(LogEvent.bulkDataCluster, "Extending cluster with " + extendSize);
						}
						AllocClusterOrExtend(false, false, extendSize, size);
					}
					catch (NotEnoughResourcesException)
					{
						// less could still be enough but then operation should have succeeded
						// we are here most probably due to more then the basic chance on fragmentation
					}
				}
				if (!Outer.reuseSameGeneralCluster)
				{
					// Reserves the requested size in the local estimate; the value can go
					// negative, and that triggers the extension check next time.
					leftover -= size;
				}
			}

			/// <summary>
			/// Truncates this instance.
			/// </summary>
			internal virtual void Truncate()
			{
				if (LogEvent.bulkDataCluster.isOn)
				{
					Log.LogInfo(LogEvent.bulkDataCluster, "Truncating cluster for " + Tag.ToString(tag) + "; " + commonROID);
				}
				cluster.Truncate();
				cluster = null;
				dbCluster = null;
			}

			//
			// Helpers...
			//
			
			private void AllocClusterOrExtend(bool alloc, bool contextual, long trySize, long basicSize)
			{
				bool doRetry = true;
				// Each failure shrinks the request using RetrySetup. The loop stops on success or
				// when no smaller size is offered, and then the exception is rethrown.
				while (doRetry)
				{
					doRetry = false;
					try
					{
						if (alloc)
						{
							if (contextual)
							{
								cluster = Outer.contextualClusterFactory.AllocContextualBulkCluster(trySize, commonROID, tag);
							}
							else
							{
								cluster = Outer.clusterFactory.AllocBulkCluster(trySize);
							}
							dbCluster = cluster as IDbBulkCluster;
							// Counted only after the factory or Extend call succeeds, so failed
							// attempts leave the totals unchanged.
							allocated += trySize;
							leftover += trySize;
						}
						else
						{
							cluster.Extend(trySize);
							allocated += trySize;
							leftover += trySize;
						}
					}
					catch (NotEnoughResourcesException)
					{
						long nextTrySize;
						doRetry = RetrySetup(alloc, trySize, basicSize, out nextTrySize);
						if (doRetry)
						{
							trySize = nextTrySize;
							continue;
						}
						throw;
					}
				}
			}
			
			/// <summary>
			/// Retries the setup when not enough resources.
			/// </summary>
			/// <param name="alloc">if set to <c>true</c> [alloc].</param>
			/// <param name="triedSize">Size of the tried.</param>
			/// <param name="basicSize">Size of the basic.</param>
			/// <param name="nextTrySize">Next size of the try.</param>
			private bool RetrySetup(bool alloc, long triedSize, long basicSize, out long nextTrySize)
			{
				// A request already at the basic size is not retried, since nextTrySize becomes 0.
				if (triedSize > basicSize)
				{
					IDbBulkAdmin bulkAdmin = Outer.bulkAdmin;
					if (bulkAdmin != null)
					{	
						long freeOnDisk = bulkAdmin.UsableFreeSpace;

						// The question should be asked why there is 2% aspect here at all and if this is the most sensible place...
						freeOnDisk = ((100 - defaultStreamReservePercentage) * freeOnDisk) / 100;
						
						long reduceFactor = freeOnDisk / basicSize;
						// Rounds down to a whole multiple of the basic size that fits on disk. For
						// example, 980000 free with a basic size of 3000 gives 978000. If that is
						// larger than the failed size, only the basic size is tried.
						nextTrySize = basicSize * reduceFactor;
						if (nextTrySize > triedSize)
						{
							nextTrySize = basicSize;
						}
					}
					else
					{
						// Just try the simple way...
						// First we backoff 'semi exponentially'
						// But never go as less as caller asked initially
						long numOfBasicSizes = triedSize / basicSize;
						// Without free-space information the retry size shrinks by the back-off
						// factor. For example, 100 basic sizes become 10, and fewer than 10 fall
						// back to a single basic size.
						numOfBasicSizes = numOfBasicSizes / defaultBackOffReduceFactor;
						if (numOfBasicSizes > 0)
						{
							nextTrySize = basicSize * numOfBasicSizes;
						}
						else
						{
							nextTrySize = basicSize;
						}
					}
				}
				else
				{
					nextTrySize = 0;
				}

				// Retries only when the size actually gets smaller, so the loop always ends.
				bool doRetry = nextTrySize > 0 && nextTrySize < triedSize;
				if (doRetry && LogEvent.bulkDataCluster.isOn)
				{
					Log.LogInfo(LogEvent.bulkDataCluster, "Retry " + (alloc ? "alloc" : "extend") + " by reducing " + triedSize + " to " + nextTrySize);
				}
				return doRetry;
			}
		}
	}
}

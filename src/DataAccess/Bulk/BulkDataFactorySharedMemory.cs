using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk 
{
	/// <summary> 
	/// A simple bulk data factory. Implements allocasteBulkWith, getBulkWith (the most simple
	/// implementations). The bulkData are created using System Shared Memory.  
	/// </summary>
	public class BulkDataFactorySharedMemory : IBulkDataFactorySharedMemory 
	{
		/// <summary>
		/// Null until set; filled lazily from the broker on first need.
		/// </summary>
		private ISharedMemoryFactory memoryFactory;

		/// <summary> Default constructor </summary>
		public BulkDataFactorySharedMemory () {}

		/// <summary> Constructor </summary>
		/// <param name="factory"> The ISharedMemoryFactory to derive shared memory from </param>
		public BulkDataFactorySharedMemory (ISharedMemoryFactory factory)
		{
			memoryFactory = factory;
		}

		/// <summary> Initialize the instance variables </summary>
		/// <param name="factory"> The ISharedMemoryFactory to derive shared memory from </param>
		public virtual void Init (ISharedMemoryFactory factory)
		{
			SharedMemoryFactory = factory;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(byte[])">
		/// </seealso>
		public virtual IBulkData AllocBulkWith (byte[] bulkBytes) 
		{
			// Copies the whole array; a null array throws before allocation.
			return this.AllocBulkWith (bulkBytes, 0, bulkBytes.Length);
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(byte[],long,long)">
		/// </seealso>
		public virtual IBulkData AllocBulkWith (byte[] bulkBytes, long offset, long length) 
		{
			IBulkData newBulk = this.AllocBulkData (length);
			// The bulk produced here is a shared-memory bulk, so the unsafe put interface gives a
			// raw pointer into the shared region.
			IBulkDataSystemSharedPutUnsafe newBulkPut = (IBulkDataSystemSharedPutUnsafe) newBulk;
			System.IntPtr newBytes = newBulkPut.SystemSharedUnsafeBulkPutRef;

			// Copies straight into shared memory; offset and length are narrowed to int, so ranges
			// past int limits are truncated.
			System.Runtime.InteropServices.Marshal.Copy (bulkBytes, (int) offset, newBytes, (int) length);

			// Seal first, then drop the pointer reference taken by the put getter, leaving the
			// returned bulk readable with no outstanding share.
			newBulkPut.FixSystemSharedUnsafe ();
			((IBulkDataSystemSharedAccessUnsafe) newBulk).ReleaseSystemSharedUnsafeBulkRef ();
			return newBulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkData)">
		/// </seealso>
		public virtual IBulkData AllocBulkWith (IBulkData bulk) 
		{
			// The copy is allocated with the source's current Size, not its original capacity.
			IBulkData newBulk = this.AllocBulkData(bulk.Size);
			BulkDataUtil.BulkDataCopyTo (bulk, newBulk);
			return newBulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.GetBulkWith(Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager.ISharedMemory)">
		/// </seealso>
		public virtual IBulkData GetBulkWith (ISharedMemory bulkSharedBytes) 
		{
			// Wraps the given shared memory without copying its contents.
			BulkDataSharedMemory bulk = new BulkDataSharedMemory ();
			bulk.Init (bulkSharedBytes);
			return bulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkCluster(long)">
		/// </seealso>
		public virtual IBulkDataCluster AllocBulkCluster (long size) 
		{
			// For now a shared memory cluster is exactly the factory itself.
			// However, a use of a Factory is equal to that of a cluster as obtained from IBulkDataFactory.
			// We simply return the factory itself again. This is also allowed by the contract of the callers.
			// Please take care to not Destroy it when you need a cluster.
			return this;
		}

		// IBulkDataCluster
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataCluster.createBulkData(long)">
		/// </seealso>
		public virtual IBulkData CreateBulkData (long size) 
		{
			// Cluster creation and factory allocation share one path, so behavior is identical
			// whichever interface callers use.
			return this.AllocBulkData(size);
		}

		// IBulkDataCluster: 
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataCluster.extend(long)">
		/// </seealso>
		public virtual void Extend (long size) 
		{
			// no op
		}

		// IBulkDataCluster: 
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataCluster.truncate()">
		/// </seealso>
		public virtual void Truncate () 
		{
			// no op
		}

		/// <seealso cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkData(Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject,uint,long)">
		/// </seealso>
		public virtual IBulkData AllocBulkData (IDataObject objectBeingFilled, uint tag, long size) 
		{
			// The data object and tag do not influence the allocation.
			return this.CreateBulkData(size);
		}

		/// <seealso cref="IConfigSharedMemoryFactory.SharedMemoryFactory">
		/// </seealso>
		public ISharedMemoryFactory SharedMemoryFactory 
		{
			get 
			{
				if (memoryFactory == null)
				{
					// The first read of this property may contact the broker and label the default
					// factory.
					SetupDefaultMemoryFactory ();
				}
				return memoryFactory;
			}
		
			set 
			{
				memoryFactory = value;
			}
		}
		
		/// <summary> Create a bulk from a System Shared Memory array </summary>
		/// <returns> a bulk
		/// </returns>
		private IBulkData AllocBulkData (long size) 
		{
			// Lazily obtains the default shared-memory factory when none was supplied.
			if (memoryFactory == null) 
			{
				SetupDefaultMemoryFactory ();
			}
			BulkDataSharedMemory bulk = new BulkDataSharedMemory ();
			bulk.Init(memoryFactory, size);
			return bulk;
		}

		/// <summary> Setup ISharedMemoryFactory via Broker</summary>
		private void SetupDefaultMemoryFactory () 
		{
			// get an id-based factory using the broker if we do not already have a factory
			memoryFactory = (ISharedMemoryFactory) Broker.CreateInstance ("ISharedMemoryFactory", "EVDB");
			((IMemoryManager) memoryFactory).LabelPrefix = "DefaultSharedBulk_";
		}
	}
}

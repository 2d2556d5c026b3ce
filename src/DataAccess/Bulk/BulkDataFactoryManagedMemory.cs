using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk 
{
	/// <summary> 
	/// A simple bulk data factory. Implements allocasteBulkWith, getBulkWith (the most simple
	/// implementations). The bulkData are created using a PrimitiveArray archtitecture.  
	/// </summary>
	public class BulkDataFactoryManagedMemory : IBulkDataFactoryManagedMemory 
	{
		/// <summary>
		/// Null until set by a constructor, Init or a property setter; every path that needs it
		/// fills it from the broker on first use.
		/// </summary>
		private IPrimitiveArrayFactory memoryFactory;

		/// <summary> Default constructor </summary>
		public BulkDataFactoryManagedMemory () {}

		/// <summary> Constructor </summary>
		/// <param name="factory"> The IPrimitiveArrayFactory to derive PrimitiveArrays from </param>
		public BulkDataFactoryManagedMemory (IPrimitiveArrayFactory factory)
		{
			memoryFactory = factory;
		}

		/// <summary> Initialize the instance variables </summary>
		/// <param name="factory"> The IPrimitiveArrayFactory to derive PrimitiveArrays from </param>
		public virtual void Init (IPrimitiveArrayFactory factory)
		{
			PrimitiveArrayFactory = factory;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(byte[])">
		/// </seealso>
		public virtual IBulkData AllocBulkWith (byte[] bulkBytes) 
		{
			// Copies the whole array; a null array throws here before any bulk is allocated.
			return this.AllocBulkWith (bulkBytes, 0, bulkBytes.Length);
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(byte[],long,long)">
		/// </seealso>
		public virtual IBulkData AllocBulkWith (byte[] bulkBytes, long offset, long length) 
		{
			// The new bulk is sized to exactly length bytes, so the copy below fills it
			// completely.
			IBulkData newBulk = this.AllocBulkData (length);
			IBulkDataProcessSharedPut newBulkPut = (IBulkDataProcessSharedPut) newBulk;
			// Taking the put reference raises the bulk's array share count, which the release
			// below must balance.
			byte[] newBytes = newBulkPut.ProcessSharedBulkPutRef;

			// Offset and length are narrowed to int, so a caller passing values beyond int range
			// gets truncated positions rather than an error.
			System.Buffer.BlockCopy (bulkBytes, (int ) offset, newBytes, 0, (int) length);

			// Seals the bulk before the share is released, so the returned bulk is already
			// readable and no longer writable.
			newBulkPut.FixProcessShared ();
			((IBulkDataProcessSharedAccess) newBulk).ReleaseProcessSharedBulkRef ();
			return newBulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkWith(Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkData)">
		/// </seealso>
		public virtual IBulkData AllocBulkWith ( IBulkData bulk ) 
		{
			// The copy gets the source's current Size, which after sealing may be smaller than its
			// original allocation.
			IBulkData newBulk = this.AllocBulkData(bulk.Size);
			BulkDataUtil.BulkDataCopyTo (bulk, newBulk);
			return newBulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.GetBulkWith(Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager.IPrimitiveArray)">
		/// </seealso>
		public virtual IBulkData GetBulkWith (IPrimitiveArray bulkManagedBytes) 
		{
			// Wraps the given array without copying it; fixed state and size are taken from the
			// array itself.
			BulkDataManagedMemory bulk = new BulkDataManagedMemory ();
			bulk.Init (bulkManagedBytes);
			return bulk;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataFactory.AllocBulkCluster(long)">
		/// </seealso>
		public virtual IBulkDataCluster AllocBulkCluster (long size) 
		{
			// For now a managed memory cluster is exactly the factory itself since
			// allocation is from Process Private memory and Gb files are not supported.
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
			// Every allocation path, cluster or factory, ends in the same private AllocBulkData.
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
			// The data object and tag are ignored; only the size decides the allocation.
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
					// Lazy setup means reading this property can trigger a broker lookup.
					SetupDefaultMemoryFactory ();
				}
				// Yields null when the held factory does not also implement ISharedMemoryFactory.
				return memoryFactory as ISharedMemoryFactory;
			}
		
			set 
			{
				// A value that is not an IPrimitiveArrayFactory clears the field, so the next use
				// falls back to the broker default.
				memoryFactory = value as IPrimitiveArrayFactory;
			}
		}
		
		/// <seealso cref="IConfigPrimitiveArrayFactory.PrimitiveArrayFactory">
		/// </seealso>
		public IPrimitiveArrayFactory PrimitiveArrayFactory 
		{
			get 
			{
				if (memoryFactory == null)
				{
					SetupDefaultMemoryFactory ();
				}
				return memoryFactory;
			}
		
			set 
			{
				memoryFactory = value;
			}
		}
		
		/// <summary> Create a bulk from a primitive array </summary>
		/// <returns> a bulk
		/// </returns>
		private IBulkData AllocBulkData (long size) 
		{
			// Ensures a factory exists even when the default constructor was used and nothing was
			// configured.
			if (memoryFactory == null) 
			{
				SetupDefaultMemoryFactory ();
			}
			BulkDataManagedMemory bulk = new BulkDataManagedMemory ();
			bulk.Init(memoryFactory, size);
			return bulk;
		}

		/// <summary> Setup IPrimitiveArrayFactory via Broker</summary>
		private void SetupDefaultMemoryFactory () 
		{
			// get an id-based factory using the broker if we do not already have a factory
			memoryFactory = (IPrimitiveArrayFactory) Broker.CreateInstance ("MemoryManager", "DEFAULT");
		}
	}
}

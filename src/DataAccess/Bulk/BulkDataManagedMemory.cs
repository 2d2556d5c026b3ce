using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;

using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk 
{
	/// <summary> 
	/// Implementation of IBulkData supporting all methods IN MEMORY (using PrimitiveArrays). Instances of this
	/// class are created by the default BulkDataFactoryManagedMemory.
	/// </summary> 
	public class BulkDataManagedMemory : IBulkDataManagedMemory 
	{
		/// <summary>
		/// Null means not initialized, or already aborted or disposed; every check below relies on
		/// this.
		/// </summary>
		private IPrimitiveArray bulk;

		/// <summary>
		/// Independent cursors: reading and stream-writing advance separately.
		/// </summary>
		private long streamReadPosition;
		private long streamWritePosition;

		private readonly object lockObject = new object ();
		/// <summary>
		/// Outstanding array references handed out; the array is released to the factory only when
		/// this returns to zero.
		/// </summary>
		private int shareCountArray;
		/// <summary>
		/// Outstanding pointer references; the first pins the array, the last unpins it and drops
		/// one array reference.
		/// </summary>
		private int shareCountPtr;
		private GCHandle pinnedBuffer;

		// For speed in Size, IsFixed...
		private bool bulkIsFixed;
		/// <summary>
		/// Cached so Size needs no call into the array; after sealing it can be smaller than the
		/// allocation.
		/// </summary>
		private long bulkSize;

		/// <summary> Default Constructor </summary>
		public BulkDataManagedMemory () {}

		~BulkDataManagedMemory () 
		{
			// From the finalizer only the same release logic runs; it can warn or throw if shares
			// are still held.
			Dispose (false);
		}

		/// <summary> Initialize the instance variables </summary>
		/// <param name="factory"> The IPrimitiveArrayFactory to derive a PrimitiveArray from </param>
		/// <param name="size"> The size in bytes of the bulk </param>
		public virtual void Init (IPrimitiveArrayFactory factory, long size) 
		{
			if (bulk != null) 
			{
				this.FatalAlreadyInitialized ();
			}
			// Size is narrowed to int, so allocations of 2 GB or more cannot be represented.
			bulk = factory.CreatePrimitiveArray (null, typeof(byte), (int) size);
			if (bulk == null) 
			{
				this.Fatal ("Failed to allocate PrimitiveArray Memory for " + size + " bytes");
			}
			// A freshly allocated bulk starts writable and unreadable until sealed.
			this.bulkIsFixed = false;
			this.bulkSize = size;
		}

		/// <summary> Initialize the instance variables </summary>
		/// <param name="theBulk">The IPrimitiveArray the PrimitiveArray
		/// </param>
		public virtual void Init (IPrimitiveArray theBulk) 
		{
			if (bulk != null) 
			{
				this.FatalAlreadyInitialized ();
			}
			// Through the setter, so fixed state and size are derived from the supplied array.
			this.UnderlyingBulkMemory = theBulk;
		}

		/// <seealso cref="IBulkDataManagedMemory.UnderlyingBulkMemory">
		/// </seealso>
		public IPrimitiveArray UnderlyingBulkMemory 
		{
			get 
			{
				return bulk;
			}
		
			set 
			{
				bulk = value;
				if (bulk != null) 
				{
					// An array already in external-use status counts as sealed and can be read at
					// once.
					this.bulkIsFixed = (bulk.MemoryStatus == MemoryStatus.ACCESS_NEW_EXT_USE);
					this.bulkSize = bulk.Size;
				}
				else 
				{
					// Clearing the array leaves bulkIsFixed unchanged; only the size is reset.
					this.bulkSize = 0;
				}
			}
		}
		
		/// <summary> Copy a portion of the underlying bulk into a byte[] buffer</summary> 
		/// <param name="buffer">The byte[] buffer (to be filled) </param>
		/// <param name="offset">The offset in the underlying bulk </param>
		/// <param name="targetOffset">The offset in the byte[] buffer</param>
		/// <param name="size">The number of bytes to put </param>
		private void CopyInto (byte[] buffer, long offset, long targetOffset, long size) 
		{
			// Each copy obtains and releases the array in a pair, so it leaves share counts
			// untouched.
			byte[] ba = (byte[]) bulk.ObtainArray ();
			try 
			{
				System.Buffer.BlockCopy (ba, (int) offset, buffer, (int) targetOffset, (int) size);
			}
			finally 
			{
				bulk.ReleaseArray ();
			}
		}

		/// <summary> Copy a portion of the underlying bulk into a byte* buffer</summary> 
		/// <param name="buffer">The byte* buffer (to be filled) </param>
		/// <param name="offset">The offset in the underlying bulk </param>
		/// <param name="targetOffset">The offset in the byte* buffer</param>
		/// <param name="size">The number of bytes to put </param>
		private void CopyInto (IntPtr buffer, long offset, long targetOffset, long size) 
		{
			byte[] ba = (byte[]) bulk.ObtainArray ();
			try 
			{
				// Zero target offset avoids the pointer arithmetic; for example, an offset of 16
				// writes starting 16 bytes past buffer.
				if (targetOffset == 0)
				{
					System.Runtime.InteropServices.Marshal.Copy (ba, (int) offset, buffer, (int) size);
				}
				else
				{
					unsafe
					{
						System.Runtime.InteropServices.Marshal.Copy (ba, (int) offset, (IntPtr)((byte*) buffer + targetOffset), (int) size);
					}	
				}

			}
			finally 
			{
				bulk.ReleaseArray ();
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue.compare(Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue)">
		/// </seealso>
		public CompareResult Compare (IDataAttributeValue compareValue) 
		{
			// Compares by copying into a plain BulkData, which costs a full copy of the payload
			// for each comparison.
			BulkData bulkData = new BulkData ();
			bulkData.Init(this.Size);
			byte[] bytes = bulkData.BulkDataByReference;
			this.GetBulk(this.Size, ref bytes);
			return bulkData.Compare (compareValue);
		}

		/// <summary> Not supported. This class does not implement IDataAttributeValue (only by export to write it in DataObjectTagValue)
		/// </summary>
		public void InitFrom (IDataAttributeValue dataAttributeValue) 
		{
			this.Fatal ("Not implemented");
		}
		
		/// <summary> Copy this BulkData
		/// </summary>
		/// <returns> the new BulkData
		/// </returns>
		public virtual IDataAttributeValue Copy () 
		{
			// Copying demands a sealed bulk, the same rule as reading.
			this.CheckForRead (0, 0);
			IDataAttributeValue copy = DataItemsFactoryUtil.CopyHelper<BulkDataManagedMemory>(this.GetType ());
			copy.InitFrom (this);
			return copy;
		}
		
		// IPkgDataAttributeValue:
		/// <seealso cref="IPkgDataAttributeValue.Size">
		/// </seealso>	
		int IPkgDataAttributeValue.Size
		{
			// Truncates Size to int; sizes are already bounded by the int allocation.
			get { return (int )this.Size; }
		}

		/// <seealso cref="IDataAttributeValue.NrOfElements">
		/// </seealso>
		public virtual int NrOfElements 
		{
			get 
			{			
				if (bulk == null) 
				{
					this.FatalNotInitialized ();
				}
				return 1;
			}
		}
		
		/// <seealso cref="IBulkData.Size">
		/// </seealso>
		public virtual long Size 
		{
			get 
			{
				return bulkSize;
			}
		}
		
		/// <seealso cref="IBulkData.IsFixed">
		/// </seealso>
		public virtual bool IsFixed{
			get 
			{
				return bulkIsFixed;
			}
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataAccess.GetBulk(long,byte[])">
		/// </seealso>
		public virtual long GetBulk (long max, ref byte[] buffer) 
		{
			CheckForRead (0, max);
			// The whole sealed content is copied, and max only has to be at least Size; clamping
			// here would return a partial bulk silently.
			long actualMax = Size; // DON'T CHANGE THIS TO ActualReadMax!
			if (max < actualMax) 
			{
				this.Fatal ("buffer too small");
			}
			this.CopyInto (buffer, 0, 0, actualMax);
			return actualMax;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataAccessUnsafe.GetBulkUnsafe(long,IntPtr)">
		/// </seealso>
		public virtual long GetBulkUnsafe (long max, IntPtr buffer) 
		{
			CheckForRead (0, max);
			long actualMax = Size; // DON'T CHANGE THIS TO ActualReadMax!
			if (max < actualMax) 
			{
				this.Fatal ("buffer too small");
			}
			this.CopyInto (buffer, 0, 0, actualMax);
			return actualMax;
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamAccess.ReadNext(long,long,byte[],long,bool)">
		/// </seealso>
		public virtual long ReadNext (long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd) 
		{
			// Only the minimum is validated; a bulk shorter than the minimum still returns fewer
			// bytes without error.
			this.CheckForRead (0, numToReadMinimum);
			if (numToReadMinimum > numToReadMaximum) 
			{
				this.Fatal ("Illegal argument (min > max)");
			}

			// Clamps to what remains: with Size 100, position 90 and max 20, only 10 bytes are
			// copied.
			long actualMax = ActualReadMax (streamReadPosition, numToReadMaximum);

			if (actualMax > 0) 
			{
				this.CopyInto (buffer, streamReadPosition, offsetInBuffer, actualMax);
				streamReadPosition += actualMax;
			}

			// atEnd is also true when the bulk is empty or the position was already at the end.
			atEnd = (streamReadPosition >= this.Size);
			return actualMax;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamAccess.SkipNext(long,bool)">
		/// </seealso>
		public virtual long SkipNext (long length, out bool atEnd) 
		{
			this.CheckForRead (0, length);
			// Skipping past the end is clamped, so the position never passes Size.
			long actualMax = ActualReadMax (streamReadPosition, length);
			
			streamReadPosition += actualMax;
			
			atEnd = (streamReadPosition >= this.Size);
			return actualMax;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamAccess.NrOfBytesRead">
		/// </seealso>
		public virtual long NrOfBytesRead 
		{
			get 
			{
				return streamReadPosition;
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamAccessUnsafe.ReadNextUnsafe(long,long,IntPtr,long,bool)">
		/// </seealso>
		public virtual long ReadNextUnsafe (long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offsetInBuffer, out bool atEnd) 
		{
			this.CheckForRead (0, numToReadMinimum);
			if (numToReadMinimum > numToReadMaximum)
			{
				this.Fatal ("Illegal argument (min > max)");
			}
			
			long actualMax = ActualReadMax (streamReadPosition, numToReadMaximum);

			if (actualMax > 0)
			{
				this.CopyInto (buffer, streamReadPosition, offsetInBuffer, actualMax);
				streamReadPosition += actualMax;
			}
			
			atEnd = (streamReadPosition >= this.Size);
			return actualMax;
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataRandomAccess.GetBulkSegment(long,long,byte[],long)">
		/// </seealso>
		public virtual long GetBulkSegment (long offset, long length, ref byte[] bulk, long offsetInBulk) 
		{
			this.CheckForRead (offset, length);
			// An offset past Size yields zero and copies nothing rather than failing.
			long actualMax = ActualReadMax (offset, length);

			if (actualMax > 0) 
			{
				this.CopyInto (bulk, offset, offsetInBulk, actualMax);
			}

			return actualMax;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataRandomAccessUnsafe.GetBulkSegmentUnsafe(long,long,IntPtr,long)">
		/// </seealso>
		public virtual long GetBulkSegmentUnsafe (long offset, long length, IntPtr buffer, long offsetInBuffer) 
		{
			this.CheckForRead (offset, length);
			long actualMax = ActualReadMax (offset, length);

			if (actualMax > 0) 
			{
				this.CopyInto (buffer, offset, offsetInBuffer, actualMax);
			}

			return actualMax;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccess.ProcessSharedBulkRef">
		/// </seealso>
		public virtual byte[] ProcessSharedBulkRef
		{
			get
			{
				// The count must rise before the array is handed out so a concurrent release
				// cannot hand it back in between; only the first reference keeps the array
				// obtained, which is handed back when the count drops back to 0.
				lock(lockObject)
				{
					shareCountArray++;
					byte[] array = (byte[]) bulk.ObtainArray ();
					if (shareCountArray > 1)
					{
						bulk.ReleaseArray ();
					}
					return array;
				}
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccess.AddProcessSharedBulkRef()">
		/// </seealso>
		public virtual void AddProcessSharedBulkRef ()
		{
			lock (lockObject)
			{
				shareCountArray ++;
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccess.ReleaseProcessSharedBulkRef()">
		/// </seealso>
		public virtual void ReleaseProcessSharedBulkRef ()
		{
			lock (lockObject)
			{
				// Extra releases at zero are ignored rather than driving the count negative.
				if (shareCountArray > 0)
				{
					shareCountArray --;
					if (shareCountArray == 0)
					{
						bulk.ReleaseArray ();
					}
				}
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccessUnsafe.ProcessSharedUnsafeBulkRef">
		/// </seealso>
		public virtual IntPtr ProcessSharedUnsafeBulkRef 
		{
			get 
			{
				byte[] ba;
				IntPtr result;

				lock(lockObject)
				{
					shareCountPtr++;
					// Only the first pointer reference pins; later callers receive the same pinned
					// address.
					if (shareCountPtr == 1)
					{
						// Pinning holds an array reference too, balanced when the last pointer
						// reference is released.
						ba = ProcessSharedBulkRef;
						pinnedBuffer = GCHandle.Alloc (ba, GCHandleType.Pinned);
					}
					result = pinnedBuffer.AddrOfPinnedObject ();
				}
				return result;
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccessUnsafe.AddProcessSharedUnsafeBulkRef()">
		/// </seealso>
		public virtual void AddProcessSharedUnsafeBulkRef ()
		{
			lock (lockObject)
			{
				shareCountPtr ++;
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedAccessUnsafe.ReleaseProcessSharedUnsafeBulkRef()">
		/// </seealso>
		public virtual void ReleaseProcessSharedUnsafeBulkRef ()
		{
			lock (lockObject)
			{
				if (shareCountPtr > 0)
				{
					shareCountPtr --;
					if (shareCountPtr == 0)
					{
						// Unpin before dropping the array reference, so the array is never
						// returned while still pinned.
						pinnedBuffer.Free ();
						ReleaseProcessSharedBulkRef ();
					}
				}
			}
		}
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPut.ProcessSharedBulkPutRef">
		/// </seealso>
		public virtual byte[] ProcessSharedBulkPutRef 
		{
			get 
			{
				// Write references are only handed out before sealing; afterwards this throws.
				CheckForWrite (0);
				return ProcessSharedBulkRef;
			}
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPut.ActualSizeProcessShared">
		/// </seealso>

		public virtual long ActualSizeProcessShared 
		{
			set 
			{
				CheckForWrite (0);
				// The size may only shrink, within 0 to the allocated size; for example 0 to 100
				// for a 100-byte bulk.
				if (value < 0 || value > Size) 
				{
					this.Fatal ("ActualSizeProcessShared " + value + " is out-of-bounds 0-" + Size);
				}
				bulkSize = value;
			}
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPut.FixProcessShared()">
		/// </seealso>
		public virtual void FixProcessShared () 
		{
			CheckForWrite (0);
			FixWrite ();
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPut.AbortProcessShared()">
		/// </seealso>
		public virtual void AbortProcessShared () 
		{
			CheckForWrite (0);
			AbortWrite ();
		}
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPutUnsafe.ProcessSharedUnsafeBulkPutRef">
		/// </seealso>
		public virtual IntPtr ProcessSharedUnsafeBulkPutRef 
		{
			get 
			{
				CheckForWrite (0);
				return ProcessSharedUnsafeBulkRef;
			}
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPutUnsafe.ActualSizeProcessSharedUnsafe">
		/// </seealso>

		public virtual long ActualSizeProcessSharedUnsafe 
		{
			set 
			{
				CheckForWrite (0);
				if (value < 0 || value > Size) 
				{
					this.Fatal ("ActualSizeProcessSharedUnsafe " + value + " is out-of-bounds 0-" + Size);
				}
				bulkSize = value;
			}
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPutUnsafe.FixProcessSharedUnsafe()">
		/// </seealso>
		public virtual void FixProcessSharedUnsafe () 
		{
			CheckForWrite (0);
			FixWrite ();
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataProcessSharedPutUnsafe.AbortProcessSharedUnsafe()">
		/// </seealso>
		public virtual void AbortProcessSharedUnsafe () 
		{
			CheckForWrite (0);
			AbortWrite ();
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamPut.PutBulk(long,byte[])">
		/// </seealso>
		public virtual void PutBulk (long size, byte[] buffer)
		{
			// Checked against the current write position, so successive puts may fill the bulk in
			// chunks up to Size.
			CheckForWrite (size); // Use more relaxed checks as we are in fact streaming

			byte[] ba = (byte[]) bulk.ObtainArray ();
			try
			{
				System.Buffer.BlockCopy (buffer, 0, ba, (int) streamWritePosition, (int) size);
			}
			finally 
			{
				bulk.ReleaseArray ();
			}

			// Advanced only after a successful copy, so a failed copy leaves the position
			// unchanged.
			streamWritePosition += size;
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamPut.NrOfBytesPut">
		/// </seealso>
		public virtual long NrOfBytesPut 
		{
			get 
			{
				return streamWritePosition;
			}
		}
		
		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamPut.FixStream()">
		/// </seealso>
		public virtual void FixStream () 
		{
			CheckForWrite (0);
			FixWrite ();
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamPut.AbortStream()">
		/// </seealso>
		public virtual void AbortStream () 
		{
			CheckForWrite (0);
			AbortWrite ();
		}

		/// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk.IBulkDataStreamPutUnsafe.PutBulkUnsafe(long,IntPtr)">
		/// </seealso>
		public virtual void PutBulkUnsafe (long size, IntPtr buffer)
		{
			CheckForWrite (size); // Use more relaxed checks as we are in fact streaming

			byte[] ba = (byte[]) bulk.ObtainArray ();
			try
			{
				System.Runtime.InteropServices.Marshal.Copy (buffer, ba, (int) streamWritePosition, (int) size);
			}
			finally 
			{
				bulk.ReleaseArray ();
			}

			streamWritePosition += size;
		}

		/// <seealso cref="System.IDisposable.Dispose">
		/// </seealso>
		public void Dispose()
		{
		  // Finalization is suppressed before disposing, so a throw in strict modes does not leave
		  // the finalizer to repeat it.
		  System.GC.SuppressFinalize(this);
		  Dispose(true);
		}

		/// <summary> Release the underlying memory </summary>
		protected virtual void Dispose (bool disposing)
		{
			FailException fex;
			lock (lockObject)
			{
				// The memory is destroyed only when no array or pointer shares remain outstanding.
				if ((bulk != null) && (shareCountArray <= 0) && (shareCountPtr <= 0)) 
				{
					bulk.Destroy ();
					bulk = null;
				}
				// Still-held memory is reported; the reference is dropped below regardless, and
				// the throw happens only in vigilant or test mode.
				if ((bulk != null) || (pinnedBuffer.IsAllocated))
				{
					fex = new FailException ("Cannot dispose, memory is still in use!!!" + SystemConstants.eol + "Check usage of ProcessShared related methods");
					Log.LogWarning (LogEvent.bulkDataSharedMem, fex.Message);
					if (SystemConstants.VigilantMode || SystemConstants.TestMode)
					{
						throw fex;
					}
				}
				bulk = null;
			}
		}

		private void FixWrite ()
		{
			lock (lockObject)
			{
				// A partial stream write shrinks the size to what was written: 60 of 100 bytes
				// puts leaves Size 60; zero writes keep the full size.
				if ((streamWritePosition > 0) && (streamWritePosition < bulkSize)) 
				{
					bulkSize = streamWritePosition;
				}
				this.bulkIsFixed = true;
				// Marks the array for external use, which the property setter reads as sealed when
				// it wraps the array again.
				bulk.MemoryStatus = MemoryStatus.ACCESS_NEW_EXT_USE;
			}
		}

		private void AbortWrite ()
		{
			lock (lockObject)
			{
				// Aborting discards the content; the bulk then counts as uninitialized for every
				// later call.
				if (bulk != null)
				{
					bulk.Destroy ();
				}
				bulk = null;
				this.bulkSize = 0;
			}
		}

		/// <summary> check the validity of following Get/Read operations:
		/// <ul>
		/// <li> Initialized
		/// <li> isFixed </li>
		/// </ul> 
		/// Validity of offset, length also checked
		/// </summary>
		/// <param name="offset"> </param>
		/// <param name="length"> 
		/// </param>
		private void CheckForRead (long offset, long length) 
		{
			if (bulk == null) 
			{
				this.FatalNotInitialized ();
			}
			if (!this.bulkIsFixed) 
			{
				this.FatalNotFixed ();
			}
			if (offset < 0 || length < 0) 
			{
				this.Fatal ("Illegal argument (negative size)");
			}
		}

		/// <summary> compenstate for offset and max, to conform to external size
		/// </summary>
		/// <param name="offset"> </param>
		/// <param name="max"> actual size
		/// </param>
		private long ActualReadMax (long offset, long max) 
		{
			// Compenstate for a too large, size
			long bulkSize = Size;
			// Subtracting avoids overflow from offset + max when max is very large.
			if ((bulkSize - offset) < max) 
			{
				long actualMax = bulkSize - offset;
				if (actualMax < 0) 
				{
					actualMax = 0;
				}
				return actualMax;
			}

			// Deserialisation will compenstate for a too small size
			else 
			{
				return max;
			}
		}

		/// <summary> check the validity of following Put operations:
		/// <ul>
		/// <li> Initialized
		/// <li> Not isFixed </li>
		/// </ul> 
		/// Validity of length also checked
		/// </summary>
		/// <param name="length"> </param>
		private void CheckForWrite (long length) 
		{
			if (bulk == null) 
			{
				this.FatalNotInitialized ();
			}
			if (bulkIsFixed) 
			{
				this.FatalAlreadyFixed ();
			}
			if (length < 0) 
			{
				this.Fatal ("Illegal argument (negative size)");
			}
			// A zero length skips the bound test, so the plain write checks pass even after the
			// stream has filled the bulk.
			if (length > 0 && (length + streamWritePosition) > this.Size) 
			{
				this.Fatal ("Putting bulk beyond allocated size");
			}
		}

		private void FatalNotInitialized () 
		{
			throw new FailException ("BulkDataManagedMemory not initialized");
		}

		private void FatalAlreadyInitialized () 
		{
			throw new FailException ("BulkDataManagedMemory already initialized");
		}

		private void FatalNotFixed () 
		{
			throw new FailException ("BulkDataManagedMemory not 'IsFixed': read not (yet) supported");
		}

		private void FatalAlreadyFixed () 
		{
			throw new FailException ("BulkDataManagedMemory already 'IsFixed': cannot put anymore");
		}

		private void Fatal (string problem) 
		{
			throw new FailException ("BulkDataManagedMemory: " + problem);
		}	
	}
}

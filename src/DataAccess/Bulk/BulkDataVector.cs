/*
 * Presents an ordered list of IBulkData elements as one contiguous byte sequence that can be read
 * whole, by offset and length, or as a forward stream, into managed arrays or unmanaged memory.
 * Init records each element's size and whether all sizes match. Every read then goes through
 * GetSegment, which first lets AdjustCurrentAndOffset map the global offset to an element index
 * and an offset inside that element. It then copies element by element through FromBase, stepping
 * to the next element whenever one is used up. The fields current, vectorIndex, currentOffset,
 * leftover and offsetInBigBulk together describe a single position and are kept in step, while the
 * stream methods keep their own position and pass it to GetSegment on every call.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections;  
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
	using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

	/// <summary>
	/// Bulk data vector implementation
	/// </summary>
	public class BulkDataVector : IBulkDataVector, IPkgDataAttributeValue,
		IBulkDataAccessUnsafe, IBulkDataStreamAccessUnsafe, IBulkDataRandomAccessUnsafe
	{
		// the ArrayList of IBulkData instances
		private ArrayList                     bulkArray;

		/// <summary>
		/// Sum of all element sizes, fixed by Init; it marks the end of the vector for every read.
		/// </summary>
		private long                          bulkSize        = 0;  // bulk size
		/// <summary>
		/// The indexer sets this to the element's full size and AdjustCurrentAndOffset sets it to
		/// size minus currentOffset; when it reaches zero, GetSegment moves on to the next element.
		/// </summary>
		private long                          leftover        = 0;  // number of yet-to-be-read bytes in current bulk

		/// <summary>
		/// Element at vectorIndex as returned by the indexer, so it may be the window that the
		/// indexer put in place of the original element.
		/// </summary>
		private IBulkData                     current         = null; // the current (common) IBulkData

		// Indicates which of the elements in the bulkArray is the
		// current one.
		private int                           vectorIndex     = 0;

		// Read position of the stream-based access, counted from vector start.
		private long                          streamReadPosition = 0;

		// this is set to false if at least one BulkType element in bulkArray has a different size
		private bool                          bulkSizesAreSame = true;

		// reading windows from inside a fake bulkdatavector without being positioned at the right index in the array
		// keep track of bulksize of each element

		private long[]                        bulkSizeArray;

		// to avoid searching through the whole array, we also keep track of the offset of the array (computing the offsetInBigBulk is not that hard)
		private long                          currentOffset;
		/// <summary>
		/// Global position that current, currentOffset and leftover correspond to; advanced with
		/// every copied byte so a read that continues exactly where the last one stopped skips the
		/// lookup.
		/// </summary>
		private long						  offsetInBigBulk;

		#region Private Methods..............................................

		/// <summary>
		/// Get a segment of the BulkDataVector. This method has no input and
		/// output format negotiation and uses offset-based access.
		/// </summary>
		/// <param name="offset">Start read postion in vector</param>
		/// <param name="length">Number of bytes to get</param>
		/// <param name="buffer">Buffer to copy results to if valid</param>
		/// <param name="xbuffer">Unsafe buffer to copy results to if buffer == null</param>
		/// <param name="offsetInBuffer">Offset of data in buffer</param>
		/// <returns>The number of bytes that are copied to the buffer</returns>
		private long GetSegment(long offset, long length,
			byte[] buffer, IntPtr xbuffer, long offsetInBuffer)
		{		
			// Running total returned to the caller; added to offsetInBuffer, it is also the next
			// write position in the destination.
			long nrOfBytesCopiedToBuffer = 0;
			long nrOfBytes = 0;
			long toDo = 0;
		
			// Init has not run, or it was given null.
			if (bulkArray == null)
			{
				throw new System.SystemException("BulkDataVector not initialized");
			}

			// Negative arguments are rejected before AdjustCurrentAndOffset changes any position
			// state.
			if (offset < 0 || length < 0)
			{
				throw new FailException("Illegal argument (negative size)");
			}
			
			// we first determine which current is appropriate. If the new vectorIndex is
			// different from the already existing one, current will be retrieved from the
			// bulk vector and checks are made to see if the current need be a BulkDataWindow.

			AdjustCurrentAndOffset(offset);

			// Here, current is suitable and the proper currentOffset is calculated; also the
			// correct number of bytes still to be read from current (leftover) is calculated.
			while (nrOfBytesCopiedToBuffer < length && current != null)
			{		
				if (leftover < (length-nrOfBytesCopiedToBuffer))
				{
					toDo = leftover;
				}
				else
				{
					toDo = length-nrOfBytesCopiedToBuffer;
				}
				
				// The managed array takes precedence; the pointer is used only when no array is
				// given.
				if (buffer != null)
				{
					nrOfBytes = FromBase(currentOffset, toDo, buffer,
						offsetInBuffer + nrOfBytesCopiedToBuffer);
				}
				else if (xbuffer != IntPtr.Zero)
				{
					nrOfBytes = FromBase(currentOffset, toDo, xbuffer,
						offsetInBuffer + nrOfBytesCopiedToBuffer);
				}
				else
				{
					throw new System.SystemException("internal inconsistency bug");
				}
				// A zero count would leave every counter unchanged and loop forever, so it is
				// turned into an error.
				if (nrOfBytes == 0)
				{
					throw new FailException("Undelying BulkData does not supply expected bytes: expected " +
					  leftover +" but got 0 instead");
				}
				// The destination position, the bytes left in the element and the position inside
				// it all advance by the same amount.
				nrOfBytesCopiedToBuffer += nrOfBytes;
				leftover -= nrOfBytes;
				currentOffset += nrOfBytes;
				
				// Keeping the global position in step lets a later call that starts here take the
				// early return in AdjustCurrentAndOffset.
				offsetInBigBulk += nrOfBytes;

				// Element used up; the indexer call below also reloads leftover with the next
				// element's full size.
				if (leftover == 0)
				{
					// look up next element
					if (vectorIndex < (bulkArray.Count - 1))
					{
						vectorIndex++;
						current = this[vectorIndex];
						currentOffset = 0;
					}
					else
					// end of line
					{
						// No element follows, so shrinking length to the bytes already copied ends
						// the loop and the caller gets a short count.
						length = nrOfBytesCopiedToBuffer;
					}
				}
			}

			return nrOfBytesCopiedToBuffer;
		}

		/* Adjust current, vectorIndex, currentOffset and leftover based on the global offset that is asked. this method is called from GetSegment.
		Earlier, we only searched in the bulkArray from the last element above the more recent offsetInBigBulk. When a user would do a second GetWindow
		with a lower offset than a former window, no window would be returned.
		*/
		private void AdjustCurrentAndOffset(long offset)
		{
			if (offsetInBigBulk == offset) return; //optimization when no jump is made

			// Record the new position first; both branches below then set the element,
			// currentOffset and leftover to match it.
			offsetInBigBulk = offset;

			long j = offset;
			int k = 0;
			long bulkSizeN = 0;

			// Equal sizes allow direct division: with elements of 100 bytes, offset 250 gives
			// element 2, currentOffset 50 and leftover 50.
			if (bulkSizesAreSame)
			{
				bulkSizeN = bulkSizeArray[0];
				k = checked((int)(offset/bulkSizeN));
				// The indexer is called only when the element changes, because it may wrap the
				// element and it resets leftover, which is recomputed just below anyway.
				if (vectorIndex != k)
				{
					vectorIndex = k;
					current = this[vectorIndex];
				}
				currentOffset = offset%bulkSizeN;
				leftover = bulkSizeN - currentOffset;

				return;

			}

			long temp = 0;

			// Sum sizes until the total passes the offset; using <= makes an offset exactly on a
			// boundary land at the start of the next element. With sizes 100, 40, 60 and offset
			// 120, the loop stops at total 140 with k equal to 2.
			while (temp <= j)
			{
				bulkSizeN = bulkSizeArray[k];
				temp += bulkSizeN;
				k++;
			}
			// Undo the last step: in the example, temp becomes 100, the start of the found
			// element, and k becomes 1, so currentOffset is 20 and leftover is 20.
			temp -= bulkSizeN;
			k--;

			if (vectorIndex != k)
			{
				vectorIndex = k;
				current = this[vectorIndex];
			}

			currentOffset = j - temp;
			leftover = bulkSizeN - currentOffset;
		
		}


		/// <summary>
		/// Get (and retrieve) the vector element at the specified index.
		/// The returned IBulkData element will be either the actual element
		/// from the bulk vector or a new instance of IBulkDataWindow.
		/// </summary>
		/// <param name="vectorIndex">Index in the vector</param>
		/// <returns>The IBulkData element, or a window onto it</returns>
		private IBulkData this[int vectorIndex]
		{
			get
			{	
				// An element without IBulkDataRandomAccess can't be read at arbitrary offsets, so
				// it is wrapped below.
				IBulkData imageBulk = bulkArray[vectorIndex] as IBulkData;
				// if this bulk is not random access, it is very hard,
				// if not impossible, to do random access on the vector as a whole.
				// We resolve this by wrapping the individual bulk in a window.

				if (! (imageBulk as IBulkDataRandomAccess != null))
				{
					// The broker creates the window by interface name, and Init makes it span the
					// whole element, from 0 to its size.
					IBulkDataWindow win = (IBulkDataWindow)Broker.CreateInstance("IBulkDataWindow","DEFAULT");
					
					// init the window onto the actual imagebulk
					// Bulk window is a window onto the image bulk
					win.Init(0, imageBulk.Size, imageBulk);
					
					imageBulk = win as IBulkData;

					// Storing the window back into the list means each element is wrapped at most
					// once, and later lookups as well as BulkObjects return the window.
					bulkArray[vectorIndex] = imageBulk;
				}

				// update the leftover field...
				leftover = bulkSizeArray[vectorIndex];
						
				// leftover was just reset to the element's full size, which is correct when a read
				// starts at the element's first byte; AdjustCurrentAndOffset overwrites it for any
				// other offset.
				return imageBulk;
			}
		}

		/// <summary>
		/// Copy bytes from a bulk object (lower level) into the given buffer
		/// in a bulk-dependent order
		/// </summary>
		/// <param name="offset">Start position (in bulk reference frame)</param>
		/// <param name="length">Number of bytes to copy</param>
		/// <param name="buffer">Destination byte array</param>
		/// <returns></returns>
		private int FromBase(long offset, long length, byte[] buffer)
		{
			int nrOfBytes = 0;
			if (current as IBulkDataRandomAccess != null)
			{
				// Delegates with destination offset 0 and narrows the long count to int; returns 0
				// when current lacks random access.
				nrOfBytes = (int)(
					FromBase(offset, length, buffer, 0));
			}
			return nrOfBytes;
		}

		/// <summary>
		/// Copy bytes from a bulk object (lower level) into the given buffer
		/// in a bulk-dependent order
		/// </summary>
		/// <param name="offset">Start position (in bulk reference frame)</param>
		/// <param name="length">Number of bytes to copy</param>
		/// <param name="buffer">Destination byte array</param>
		/// <param name="offsetInBulk">Offset of bulk data in buffer</param>
		/// <returns></returns>
		private long FromBase(long offset, long length, byte[] buffer, long offsetInBulk)
		{
			long nrOfBytes = 0;
			// Elements without IBulkDataRandomAccess yield 0, which GetSegment reports as an
			// error.
			if (current as IBulkDataRandomAccess != null)
			{
				// The last argument is the position in the destination array, as passed from
				// GetSegment, not an offset inside the element.
				nrOfBytes = ((IBulkDataRandomAccess)current).GetBulkSegment(offset, length, ref buffer, offsetInBulk);
			}
			return nrOfBytes;
		}

		/// <summary>
		/// Copy bytes from a bulk object (lower level) into the given (unsafe) buffer
		/// in a bulk-dependent order
		/// </summary>
		/// <param name="offset">Start position (in bulk reference frame)</param>
		/// <param name="length">Number of bytes to copy</param>
		/// <param name="buffer">Destination byte array</param>
		/// <param name="offsetInBulk">Offset of bulk data in buffer</param>
		/// <returns></returns>
		private long FromBase(long offset, long length, IntPtr buffer, long offsetInBulk)
		{
			long nrOfBytes = 0;

			// The unsafe interface is preferred because it writes straight through the pointer.
			if (current as IBulkDataRandomAccessUnsafe != null)
			{
				nrOfBytes = ((IBulkDataRandomAccessUnsafe)current).GetBulkSegmentUnsafe(offset, length, buffer, offsetInBulk);
			}
			else if (current as IBulkDataRandomAccess != null)
			{
				//fallback on mechanism for non-Unsafe IBulkDataRandomAccess 
				byte[] tempBuffer = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)length));

				// Read into a pooled array of at least length bytes; the checked cast before this
				// throws OverflowException when length exceeds the int range.
				nrOfBytes = FromBase(offset, length, tempBuffer, 0);

				// copy data from 'tempBuffer' to 'buffer', starting at the
				// offset 'alignedOffset'.
				// We do this by iteration over all bytes in 'tempBuffer':
				int nrOfBytesToWrite = checked((int)nrOfBytes);
				int alignedOffset = checked((int)offsetInBulk);

				// Each byte is written individually at offsetInBulk plus i from the pointer.
				for (int i = 0 ; i < nrOfBytesToWrite; i++)
				{
					Marshal.WriteByte(buffer, alignedOffset+i, tempBuffer[i]);
				}
				
				// The array goes back to the cache only after the copy and must not be used
				// afterwards.
				ByteArrayCacheLargeEnough.Cache.Free(ref tempBuffer);

			}
			// Zero when current offers neither interface.
			return nrOfBytes;
		}
		#endregion

		#region Public Methods...............................................

		/// <summary>
		/// Creates and installs an array of IBulkData instances
		/// </summary>
		/// <param name="myBulkArray"></param>
		public virtual void Init(ArrayList myBulkArray)
		{
			// Validation.
			if (bulkArray != null)
			{
				// A second Init is refused, so the element list and sizes are set only once.
				throw new SystemException("BulkData already initialized");
			}
			// Set instance parameters.

			if (myBulkArray != null)
			{
				// The list is kept, not copied, so elements that the indexer wraps are replaced in
				// the caller's list too.
				bulkArray = myBulkArray;
				
				bulkSizeArray = new long[bulkArray.Count];
				
				long previousBulkSize = 0;
				long currentBulkSize = 0;
				
				for (int i = 0; i < bulkArray.Count; i++)
				{
					previousBulkSize = currentBulkSize;
					
					currentBulkSize = ((IBulkData)bulkArray[i]).Size;
					bulkSize += currentBulkSize;
					
					// Each size is compared only with its predecessor; a single mismatch, for
					// example sizes 64, 64, 32, clears the flag for good.
					if (i != 0)
					{
						//do we have same bulk size
						if (previousBulkSize != currentBulkSize) bulkSizesAreSame = false;
					}

					bulkSizeArray[i] = currentBulkSize;
				}

				// Positions the vector on element 0 with leftover equal to its size, matching
				// offsetInBigBulk and currentOffset, which both start at 0.
				current = this[vectorIndex];
			}
		}

		#region IBulkDataVector........................................
		/// <summary>
		/// Returns the underlying bulk data instances in an ArrayList.
		/// </summary>
		public ArrayList BulkObjects
		{
			get
			{
				return bulkArray;
			}
		}
		#endregion

		#region IDataAttributeValue ..................................

		/// <summary>
		/// Comparison is not supported; always returns NotComparable.
		/// </summary>
		public CompareResult Compare(IDataAttributeValue compareValue)
		{
			return CompareResult.NotComparable;
		}

		/// <summary>
		/// This method has not been implemented
		/// </summary>
		public void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			throw new FailException("Not Implemented");

		}

		/// <summary>
		/// </summary>
		/// <returns>
		/// 1</returns>
		/// <exception cref="FailException">
		/// The bulk array has not been initialized.
		/// </exception>
		public virtual int NrOfElements
        {
			get
			{
				// validation...
				if (bulkArray == null) 
				{
					throw new FailException("bulkArray not initialized");
				}
				
				// The whole vector counts as one value however many elements it holds.
				return 1;
			}
		}

		/// <summary>
		/// This method has not been implemented
		/// </summary>
		public virtual IDataAttributeValue Copy()
		{
			throw new FailException("Not Implemented");
		}
		#endregion

		#region IPkgDataAttributeValue ................................

		int IPkgDataAttributeValue.Size
		{
			get
			{
				// Narrows the 64-bit total with an unchecked cast.
				return (int)this.Size;
			}
		}
		#endregion

		#region IBulkData to 'impose' .................................

		/// <summary>
		/// Returns the complete size of the vector content.
		/// </summary>
		public virtual long Size
		{		
			get
			{
				return bulkSize;
			}
		}


		/// <summary>
		/// Always fixed.
		/// </summary>
		public virtual bool IsFixed
		{		
			get
			{
				return true;
			}
		}


		#endregion

		#region IBulkDataAccess.........................................
		public virtual long GetBulk(long max, ref byte[] buffer)
		{
			// can't do preferred endianness, because it may differ among the
			// component bulk data elements.

			long wholeBulkSize = Size;

			// The caller's capacity must cover the entire vector; this method offers no partial
			// reads.
			if (max < wholeBulkSize)
				throw new FailException("buffer too small");

			// Reads from offset 0 into the start of the array.
			return GetSegment(0, wholeBulkSize, buffer, IntPtr.Zero, 0);
		}

		public virtual long GetBulkUnsafe(long max, IntPtr buffer)
		{
			// can't do preferred endianness, because it may differ among the
			// component bulk data elements.

			long wholeBulkSize = Size;

			// Same capacity rule as GetBulk.
			if (max < wholeBulkSize)
				throw new FailException("buffer too small");

			// Same whole-vector read as GetBulk, but written through the pointer.
			return GetSegment(0, wholeBulkSize, null, buffer, 0);
		}

		#endregion

		#region IBulkDataRandomAccess...................................



		/// <summary>
		/// Copies a segment of the vector content into the given buffer.
		/// </summary>
		/// <param name="offset">The offset in the vector to start reading bulk bytes</param>
		/// <param name="length"> The number of bytes to read at the given offset</param>
		/// <param name="buffer">Destination buffer for the bulk data bytes</param>
		/// <param name="offsetInBuffer">Offset in the buffer where the bytes are written</param>
		/// <returns>The number of bytes copied</returns>
		public virtual long GetBulkSegment(Int64 offset, Int64 length, ref byte[] buffer, Int64 offsetInBuffer)
		{
			// can't do preferred endianness, because it may differ among the
			// component bulk data elements.
			
			return GetSegment(offset, length, buffer, IntPtr.Zero, offsetInBuffer);
		}

		public virtual long GetBulkSegmentUnsafe(Int64 offset, Int64 length, IntPtr buffer, Int64 offsetInBuffer)
		{
			// can't do preferred endianness, because it may differ among the
			// component bulk data elements.
			
			return GetSegment(offset, length, null, buffer, offsetInBuffer);
		}
		#endregion

		#region IBulkDataStreamAccess...................................

		/// <summary>
		/// Reads at most 'numToReadMaximum' bytes from the current stream position
		/// into the given buffer and advances the stream position.
		/// </summary>
		/// <param name="numToReadMinimum">
		/// Minimum amount of bytes to read; only validated against the maximum
		/// </param>
		/// <param name="numToReadMaximum">
		/// Maximum amount of bytes that this method may read 
		/// </param>
		/// <param name="buffer">
		/// Destination buffer for the read bytes
		/// </param>
		/// <param name="offsetInBuffer">
		/// Start of used data in the destination buffer
		/// </param>
		/// <param name="atEnd">
		/// Set when the stream position has reached the end of the vector
		/// </param>
		/// <returns>
		/// Number of bytes read.
		/// </returns>
		public virtual long ReadNext(Int64 numToReadMinimum, Int64 numToReadMaximum, ref byte[] buffer, Int64 offsetInBuffer,
			out bool atEnd)
		{
			// numToReadMinimum is only checked here and is never used to force a longer read.
			if (numToReadMinimum < 0 || numToReadMaximum < 0 || numToReadMaximum < numToReadMinimum)
			{
				throw new FailException("Illegal argument (negative size)");
			}

			long balanceOfStream = Size;
			// Clamp to what remains: with Size 1000, position 900 and maximum 256, the read is 100
			// bytes.
			long readResult = Math.Min(balanceOfStream - streamReadPosition, numToReadMaximum);

			if (readResult > 0)
			{
				// The stream position is passed explicitly, so random-access reads in between
				// don't disturb it; GetSegment relocates from whatever offset it served last.
				readResult = GetSegment(streamReadPosition, readResult,
					buffer, IntPtr.Zero, offsetInBuffer);
				streamReadPosition += readResult;
			}

			// In the example above, the position becomes 1000 and atEnd is true; a call at the end
			// reads nothing and reports true again.
			atEnd = streamReadPosition >= balanceOfStream;

			return readResult;
		}

		/// <summary>
		/// Skips data, NOT storing it, by advancing the stream position.
		/// </summary>
		/// <param name="length">
		/// Number of bytes to skip
		/// </param>
		/// <param name="atEnd">
		/// Set when the stream position has reached the end of the vector
		/// </param>
		/// <returns>
		/// The number of skipped bytes; less than 'length' when the end is reached.
		/// </returns>
		public virtual long SkipNext(Int64 length, out bool atEnd)
		{
			if (length < 0)
			{
				throw new FailException("Illegal argument (negative size)");
			}

			long balanceOfStream = Size;
			// Only the counter moves and no element is touched; the next read relocates through
			// AdjustCurrentAndOffset.
			long skipped = Math.Min(balanceOfStream - streamReadPosition, length);

			streamReadPosition += skipped;
			atEnd = streamReadPosition >= balanceOfStream;

			return skipped;
		}

		/// <summary>
		/// Property: the bytes read or skipped so far.
		/// </summary>
		/// <returns>NrOfBytesRead</returns>
		public virtual Int64 NrOfBytesRead
		{
			get      
			{ 
				return streamReadPosition;
			}
		}
		#endregion

		#region IBulkDataStreamAccessUnsafe.............................

		/// <summary>
		/// </summary>
		/// <param name="numToReadMinimum"></param>
		/// <param name="numToReadMaximum"></param>
		/// <param name="buffer"></param>
		/// <param name="offsetInBuffer"></param>
		/// <param name="atEnd"></param>
		/// <returns></returns>
		public virtual long ReadNextUnsafe(Int64 numToReadMinimum, Int64 numToReadMaximum, IntPtr buffer, Int64 offsetInBuffer,
			out bool atEnd)
		{
			if (numToReadMinimum < 0 || numToReadMaximum < 0 || numToReadMaximum < numToReadMinimum)
			{
				throw new FailException("Illegal argument (negative size)");
			}

			long thisReadResult = 0;


			long balanceOfStream = Size;
			// Same clamping as ReadNext, written as an if/else.
			if (balanceOfStream - streamReadPosition < numToReadMaximum)
			{
				thisReadResult = balanceOfStream - streamReadPosition;
			}
			else
			{
				thisReadResult = numToReadMaximum;
			}

			if (thisReadResult > 0) 
			{
				// Writes through the pointer, starting offsetInBuffer bytes in.
				thisReadResult = GetSegment(streamReadPosition, thisReadResult,
					null,buffer, offsetInBuffer);
				streamReadPosition += thisReadResult;
			}

			atEnd = streamReadPosition >= balanceOfStream;

			return thisReadResult;
		}
		#endregion
		#endregion
	}
}

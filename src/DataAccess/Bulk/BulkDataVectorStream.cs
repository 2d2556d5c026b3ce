namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{

	using System;
	using System.Collections;  

	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
	using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

	/// <summary>
	/// This class implements the 'vector-stream' - a conglomerate
	/// of many stream resources that can be read/written in one pass.
	/// </summary>
	public class BulkDataVectorStream : IBulkDataVectorStream, IIOControl, IPkgDataAttributeValue,
		IBulkDataFormatNegotiate, IDisposable
	{
		// indicates how many bytes have not been read/written from/to
		// the current bulk
		private long                          leftover = 0;
		// bytes read or skipped so far, counted from the vector start
		private long                          streamReadPosition = 0;

		// flag: this explicitly requests the stream to Close after all bytes have been
		// read/written.
		private bool                          explicitClose = false;
		// result flag of the Close method
		private bool                          isClosed = false;

		// the array of IBulkData-conformant bulk implementations
		private ArrayList                     bulkVector;

		// the current conformant streaming bulk
		private Object                        currentBulk;

		// the current as an IBulkDataStreamAccess interface
		private IBulkDataStreamAccess         currentBulkStream;

		// indicates which of the conformant bulks in 'bulkVector' is currently
		// being accessed. Until the end of the 'bulkVector' has been reached
		// there is one bulk available for reading or writing ('current').
		// As soon as the last bulk has been read or written, 'current' is 'null'.
		private int                           vectorIndex;
		// flag that can be used to fake that the GetSize method of this vector stream cannot give the correct size
		// for instance, if the image is serialized from the gateway to external service layer, we do not know the final
		// length of the image in advance - each GetSize call will return -1.
		private bool						  fakeGetSize;

		#region Creation and Destruction.....................................

		/// <summary>
		/// Finalizer; delegates to Dispose(false).
		/// </summary>
		~BulkDataVectorStream()
		{
			this.Dispose(false);
		}
		#endregion

		/// <summary>
		/// Sets the current bulk and its stream.
		/// This can be for example if we start with a new bulk in the bulkVector.
		/// 
		/// </summary>
		/// <param name="newCurrent">
		/// The new current bulk.
		/// 
		/// </param>
		private void SetCurrentBulk (Object newCurrent)
		{
			currentBulk = newCurrent;
			currentBulkStream = currentBulk as IBulkDataStreamAccess;
		}

		#region IDisposable methods

		/// <summary>
		/// Disposing the object.
		/// </summary>
		public void Dispose()
		{
			// the actual resource cleanup it done in the actual object
			// as invoked from the method Dispose(bool disposing) below.

            GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Disposing the object and optionally walking the remaining
		/// bulk elements.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose call walks the remaining bulk elements,
			// closing or skipping them as requested; a call from the finalizer
			// does nothing.
			
			// transform for granularity of locking
			BulkDataVectorStream theOuterClass = this;

			lock (theOuterClass)
			{
				if (disposing)
				{
					if (isClosed) return;
					isClosed = true;

					if (currentBulk == null) return;

					while (vectorIndex < bulkVector.Count)
					{
						if (explicitClose && currentBulk is IIOControl)
						{
							leftover = 0;
							((IIOControl)currentBulk).Close();
							vectorIndex++;
						}
						else
						{
							//If a current bulk is not compeltely read although requested,
							//then one has to skip the number of read bytes if not explixit closing
							if (explicitClose && leftover > 0)
							{							
								try
								{
									bool tmp;
									if (currentBulkStream != null)
									{
										currentBulkStream.SkipNext(leftover, out tmp);
									}
									
									vectorIndex++;
								}
								finally
								{
									leftover = 0;
								}
							}
							else
							{
								//bulk is completely read

								leftover = 0; // might be read ahead - e.g. using SkipNext
								vectorIndex++;
							}
						}
						SetCurrentBulk(vectorIndex < bulkVector.Count ? this[vectorIndex] : null);
					}
				}
			} // lock (..
		} // end of Dispose(bool)

		#endregion
						
		#region Public Methods...............................................

		///<summary>
		/// Init overload to create and install an array of IMockBulkDataStream instances.
		/// Accepts the fakeGetSize setting to decide whether GetSize must indeed generate a correct number or must return -1. 
		/// Should only be false if WriteImage is not used. 
		///</summary>
		public virtual void Init(ArrayList myBulkArray, bool mustClose, bool doFakeGetSize)
		{
			// Validation.
			if (bulkVector != null)
			{ 
				throw new SystemException("BulkData already initialized");
			}
			// Set instance parameters.
			bulkVector = myBulkArray;

			SetCurrentBulk(this[vectorIndex]);

			explicitClose = mustClose;

			fakeGetSize = doFakeGetSize;
		}

		/// <summary>
		/// Creates and installs an array of IMockBulkDataStream instances
		/// </summary>
		/// <param name="myBulkArray"></param>
		/// <param name="mustClose">flag that forces explicit closing after reading/writing</param>
		public virtual void Init(ArrayList myBulkArray, bool mustClose)
		{
			// Validation.
			if (bulkVector != null)
			{
				throw new SystemException("BulkData already initialized");
			}
			// Set instance parameters.
			bulkVector = myBulkArray;

			SetCurrentBulk(this[vectorIndex]);

			explicitClose = mustClose;
		}

		public virtual bool GetWindow(
			System.Int64 offset, 
			System.Int64 size, 
			IBulkDataWindow bulkWindow)
		{
			// check if the window is in range
			// we cannot have a window on a subrange element of the bulkVector
			
			// first look up the element in the bulkVector that is likely to be the one
			// corresponding to the requested window - in the same pass also check if we're still
			// in range.
			int index = 0;
			
			IBulkData currentBulk = null;
			
			long currentBulkSize = 0;
			long curMaxOffset = 0;
			
			if (offset > Size) return false;
			
			while (curMaxOffset < offset)
			{
				currentBulk = (IBulkData)bulkVector[index];
				currentBulkSize = currentBulk.Size;
				curMaxOffset += currentBulkSize;
				index++;
			}
			
			// at this point, we have arrived at the index which is the likely candidate for the
			// window
			currentBulk = (IBulkData)bulkVector[index];
			
			// window can only succeed if it is on the right index (must be past current index or on the current itself) and
			// if there's a 'direct match' between the window offset and the BulkData instance at 'index'
			if (index < vectorIndex || (curMaxOffset != offset) || (currentBulk.Size != size)) return false;
			
			// One more check, if the current bulk is a BulkDataWindowStream, the size of the window
			// must be the same as the OffsetEnd of the window.
			if ((currentBulk as IBulkDataWindowStream != null) && (((IBulkDataWindowStream)currentBulk).OffsetEnd != size))
			{
				return false;
			}
			
			bulkWindow.Init(0, size, currentBulk);
			bulkVector[index] = bulkWindow;
			if (index == vectorIndex)
			{
				SetCurrentBulk(bulkWindow);
			}
			return true;
		}

		#region IBulkDataVectorStream........................................
		/// <summary>
		/// Returns a copy of the list BulkObjects
		/// </summary>
		public ArrayList BulkObjects
		{
			get
			{
				if (bulkVector != null)
				{
					ArrayList returnList = new ArrayList(bulkVector.Count);
					for (int i = 0; i < bulkVector.Count; i++)
					{
						returnList.Add(bulkVector[i]);
					}
					return returnList;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Set value of explicitClose
		/// </summary>
		public bool ExplicitClose
		{
			set
			{
				explicitClose = value;
			}
		}

		#endregion

		#region IIOControl...................................................

		/// <summary>
		/// Does nothing; there is nothing to flush.
		/// </summary>
		public virtual void Flush()
		{
		}

		/// <summary>
		/// Closes the stream by disposing it.
		/// </summary>
		public virtual void Close()
		{
			Dispose();
		}
		#endregion

		#region IDataAttributeValue .........................................
		/// <summary>
		/// Comparison is not supported; always returns NotComparable.
		/// </summary>
		public CompareResult Compare(IDataAttributeValue compareValue)
		{
			return CompareResult.NotComparable;
		}

		/// <summary>
		/// </summary>
		/// <exception cref="FailException">
		/// No implementation has been completed.
		/// </exception>
		public void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			throw new FailException("Not Implemented");

		}

		/// <summary>
		/// </summary>
		/// <returns>
		/// 1</returns>
		/// <exception cref="FailException">
		/// The bulk vector has not been initialized.
		/// </exception>
		public virtual int NrOfElements
		{
			get
			{
				// validation...
				if (bulkVector == null) 
                {
					throw new FailException("bulkVector not initialized");
				}
				
				return 1;
			}
		}

		/// <summary>
		/// </summary>
		/// <exception cref="FailException">
		/// No implementation has been completed.
		/// </exception>
		public virtual IDataAttributeValue Copy()
		{
			throw new FailException("Not Implemented");
		}
		#endregion
		
		#region IPkgDataAttributeValue ......................................

		int IPkgDataAttributeValue.Size
		{
			get
			{
				return (int)this.Size;
			}
		}
		#endregion

		
		#region IBulkData to impose .........................................

		/// <summary>
		/// Get the indexed bulk vector component value
		/// </summary>
		private IBulkDataStreamAccess this[int vectorIndex]
		{
			get
			{
                IBulkData imageBulk =
							(IBulkData)bulkVector[vectorIndex];
				// If this bulk is not streamable, wrap it in a window.
				if (! (imageBulk is IBulkDataStreamAccess))
				{

					IBulkDataWindow win = (IBulkDataWindow)Broker.CreateInstance("IBulkDataWindow","DEFAULT");
					
					// init the window onto the actual IBulkData instance
					// Bulk window is a window onto the image bulk
					win.Init(0, imageBulk.Size, imageBulk);
					
					imageBulk = (IBulkData)win;
				}
				// Keep track of the retrieved size, cached in one place only.
				leftover = imageBulk.Size;
						
				return (IBulkDataStreamAccess)imageBulk;
			}
		}

		private long bulkSize = -1;

		/// <summary>
		/// Get the complete size of the vector content.
		/// </summary>
		public virtual long Size
		{		
			get
			{
				if (fakeGetSize) return -1;

				if (bulkSize < 0)
				{
					long transitBulkSize = 0;
					for (int i = 0; i < bulkVector.Count; i++)
					{
						transitBulkSize += ((IBulkData)bulkVector[i]).Size;
					}
					bulkSize = transitBulkSize;
				}

				return bulkSize;
			}
		}

		/// <summary>
		/// Determines if the bulkvalue has a fixed size.
		/// </summary>
		public virtual bool IsFixed
		{		
			get
			{
				return true;
			}
		}

		#endregion
			
		#region IBulkDataStreamAccess........................................

		/// <summary>
		/// Read a number of bytes that is at least 'numToReadMinimum' and at most
		/// 'numToReadMaximum'. Reading continues over the underlying bulk elements
		/// until 'numToReadMaximum' bytes have been read or the last element has
		/// been exhausted.
		/// 
		/// This method sets 'atEOF' after it has supplied all content. Note that this may happen
		/// at the same time when last bytes are returned! If 'atEOF' is false after a read
		/// has been completed, more can be read by doing another call.
		/// 
		/// If this method causes the end of stream to occur and explicit closing is
		/// requested, it will close itself.
		/// </summary>
		/// <param name="numToReadMinimum">
		/// Minimum amount of bytes that this method must return at end of stream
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
		/// This method sets 'atEOF' after it has supplied all content. Note that this may happen
		/// at the same time when last bytes are returned! If 'atEOF' is false after a read
		/// has been completed, more can be read by doing another call.
		/// </param>
		/// <returns>
		/// Number of bytes read.
		/// </returns>
		public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer,
			out bool atEnd)
		{
			return ReadNextOrSkip(numToReadMinimum,numToReadMaximum,
				                buffer, offsetInBuffer, out atEnd);
		}

		/// <summary>
		/// Skip data, NOT storing it. Otherwise the same as ReadNext.
		/// When this method causes an end-of-file and explicit closing is
		/// requested, it will close itself.
		/// </summary>
		/// <param name="length">
		/// Number of bytes to skip
		/// </param>
		/// <param name="atEnd">
		/// Set after all content has been passed.
		/// </param>
		/// <returns>
		/// The number of skipped bytes.
		/// </returns>
		public virtual long SkipNext(long length, out bool atEnd)
		{
			return ReadNextOrSkip(length, length, null, 0,
				                       out atEnd);
		}

		/// <summary>
		/// Property: the bytes read or skipped so far.
		/// </summary>
		/// <returns>NrOfBytesRead</returns>
		public virtual long NrOfBytesRead
		{
			get      
			{ 
				return streamReadPosition;
			}
		}
		#endregion
				
		#region Private Methods..............................................

		/// <summary>
		/// Reads an amount of bytes up to 'numToReadMaximum', but at least
		/// 'numToReadMinimum' bytes. When buffer is NOT specified (=null) the
		/// bytes are only skipped.
		/// 
		/// 
		/// This method sets 'atEOF' after it has supplied all content. Note that this may happen
		/// at the same time when last bytes are returned! If 'atEOF' is false after a read
		/// has been completed, more can be read by doing another call.
		/// 
		/// If this method causes the end of stream to occur and explicit closing is
		/// requested, it will close itself.
		/// 
		/// This method is specifically needed to prevent code duplication between
		/// ReadNext and SkipNext. Throughout this implementation, both methods delegate
		/// the major workload to this method.
		/// </summary>
		/// <param name="numToReadMinimum">
		/// Minimum amount of bytes that this method must return at end of stream
		/// </param>
		/// <param name="numToReadMaximum">
		/// Maximum amount of bytes that this method may read 
		/// </param>
		/// <param name="ubuffer">
		/// The optional destination buffer for the read bytes. When not set, the
		/// incoming stream is ONLY skipped, but NOT stored anywhere.
		/// </param>
		/// <param name="offsetInBuffer">
		/// Start of used data in the destination buffer
		/// </param>
		/// <param name="atEnd">
		/// This method sets 'atEOF' after it has supplied all content. Note that this may happen
		/// at the same time when last bytes are returned! If 'atEOF' is false after a read
		/// has been completed, more can be read by doing another call.
		/// </param>
		/// <returns>
		/// Number of bytes read.
		/// </returns>
		private long ReadNextOrSkip(long numToReadMinimum, long numToReadMaximum,
			byte[] ubuffer, long offsetInBuffer, out bool atEnd)
		{
			long nrOfBytes = 0;
			long totalBytesRead = 0;

			long intermediateBulkSize = 0;

			if (bulkVector == null)
			{
				throw new FailException("BulkDataVectorStream not initialized");
			}

			if (numToReadMinimum < 0 || numToReadMaximum < 0 ||
				numToReadMaximum < numToReadMinimum)
			{
				throw new FailException("Illegal argument (negative size)");
			}

			atEnd = (leftover == 0 && currentBulk == null);

			while (totalBytesRead < numToReadMaximum)
			{
				intermediateBulkSize = numToReadMaximum-totalBytesRead;
				if (leftover < intermediateBulkSize)
				{
					intermediateBulkSize = leftover;
				}

				nrOfBytes = 0;
				if (currentBulk != null)
				{
					if(ubuffer != null)
					{
						nrOfBytes = FromBase(intermediateBulkSize, ubuffer, offsetInBuffer+totalBytesRead);
					}
					else
					{
						if (currentBulkStream != null)
						{
							nrOfBytes = currentBulkStream.SkipNext(intermediateBulkSize, out atEnd);
						}
					}
					if(nrOfBytes == 0)
					{
						throw new FailException("Underlying bulkStream is closed, expected bulk bytes couldn't be read ");
					}
				}
				if (nrOfBytes == 0)
				{
					throw new FailException("Undelying BulkDataStream does not supply expected bytes: expected " +
					  leftover +" but got 0 instead");
				}
				totalBytesRead += nrOfBytes;
				leftover -= nrOfBytes;
				streamReadPosition += nrOfBytes;

				// detect next vector index
				if (leftover == 0)
				{
					if (vectorIndex < (bulkVector.Count - 1))
					{
						vectorIndex++;
						SetCurrentBulk(this[vectorIndex]);
					}
					else
					// end of line
					{
						numToReadMaximum = totalBytesRead;
						SetCurrentBulk(null);
					}
				}

				atEnd = (leftover==0 && currentBulk == null);
				if (leftover==0 && currentBulk == null && explicitClose)
				{
					try
					{
						Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			return totalBytesRead;
		} // end of ReadNextOrSkip
				
		/// <summary>
		/// Copies a number of bytes into the given buffer at the buffer offset given.
		/// </summary>
		/// <param name="wanted">Number of bytes to copy</param>
		/// <param name="buffer">Destination byte buffer</param>
		/// <param name="offset">Offset within the byte buffer to copy to</param>
		/// <returns>Number of bytes copied</returns>
		private long FromBase(long wanted, byte[] buffer, long offset)
		{
			bool atEnd;
			
			long length = 0;
			if (currentBulkStream != null)
			{
				length = currentBulkStream.ReadNext(wanted, wanted, ref buffer, offset, out atEnd);
			}
			return length;
		}
		#endregion


        #region Implementation of IBulkDataFormatNegotiate............

        /// <summary>
        /// Provides capability to negotiate a format conversion: only the
        /// current format is supported for reading.
        /// </summary>		
        public int IsBulkDataFormatSupportedForRead(string formatString)
        {
            if (CurrentBulkFormat == formatString)
            {
                return 3;
            }
            return 0;
        }

        public int IsBulkDataFormatSupportedForWrite(string formatString)
        {
            return 0;
        }

        public IBulkData GiveBulkInFormat(string formatString)
        {
            if (CurrentBulkFormat == formatString)
            {
                return this;
            }
            throw new FailException("BulkDataVectorStream doesn't support negotiation to other formats than current format: " + CurrentBulkFormat +
                ". Requested format: " + formatString + ".");
        }

        public IBulkData WriteBulkInFormat(string formatString)
        {
            throw new FailException("WriteBulkInFormat not supported.");
        }

        /// <summary>
        /// Provides read-only access to the current bulk data format.
        /// </summary>		
        public string CurrentBulkFormat
        {
            get
            {
                string format = "1.2.840.10008.1.2";

                // BulkDataVectorStream consists of a number of other IBulkData-ish
                // instances. We just inspect the first element of the vector, and get the format
                // of that first element as the format of the whole vectorStream.

                if ((bulkVector != null) && (bulkVector.Count > 0))
                {
                    IBulkData imageBulk = (bulkVector[0] as IBulkData);

                    if (imageBulk as IBulkDataFormatNegotiate != null)
                    {
                        format = ((IBulkDataFormatNegotiate)imageBulk).CurrentBulkFormat;
                    }
                }

                return format;
            }
        }

        public byte ByteFiller
        {
            get
            {
                if ((bulkVector != null) && (bulkVector.Count > 0))
                {
                    IBulkData imageBulk = (IBulkData)bulkVector[0];

                    if (imageBulk as IBulkDataFormatNegotiate != null)
                    {
                        return ((IBulkDataFormatNegotiate)imageBulk).ByteFiller;
                    }
                }
                return (byte)0;
            }
        }

        #endregion
        #endregion
    }
}

using System;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary>
    /// Implementation of IBulkData with the underlying memory allocated by the shared memory manager.
    /// This implementation uses blocking type access. Locking is used to protect the internal states only.
    /// Remarks on context safety <br/>
    /// - This implementation is context safe, as safety is designated in the respective interface docs.<br/>
    /// - Instance safety can be established by the application when different instances do not access the same memory,
    /// or when all usages are serialized by application code itself.<br/>
    /// </summary>
    public class BulkDataSharedMemory
        :
        IBulkDataSharedMemory,
        IPkgDataAttributeValue,
        IBulkDataAccessUnsafe
    {
        /// <summary>
        /// Construct new instance.
        /// </summary>
        public BulkDataSharedMemory()
        {
        }

        /// <summary>
        /// destructs the instance
        /// </summary>
        ~BulkDataSharedMemory()
        {		// Finalizer.
            // Only the finalizer path reaches here with false, but Dispose(bool) ignores the flag,
            // so the block is destroyed here too unless a shared address reference is still
            // counted.
            Dispose(false);
        }

        /// <summary>
        /// Usable if the size is known beforehand.
        /// </summary>
        /// <param name="factory">For allocation.</param>
        /// <param name="size">Bytecount</param>
        public virtual void Init(ISharedMemoryFactory factory, long size)
        {
            // A second Init would drop the first block without destroying it, so any earlier
            // block, from either Init overload, makes this throw.
            if (bulk != null)
            {
                FatalAlreadyInitialized();
            }

            // The block starts writable: bulkIsFixed is cleared and bulkSize is the capacity,
            // which FixWrite may later shrink to the bytes actually put.
            bulk = factory.CreateSharedMemoryWithShortLabel(null, size, null);
            if (bulk == null)
            {
                Fatal("Failed to allocate SharedMemory for " + size + " bytes");
            }
            bulkIsFixed = false;
            bulkSize = size;
        }

        /// <summary>
        /// Usable to wrap other bulk data sources
        /// </summary>
        public virtual void Init(ISharedMemory theBulk)
        {
            if (bulk != null)
            {
                FatalAlreadyInitialized();
            }

            // Goes through the setter so that the fixed state and the size are taken from the
            // wrapped block's own status.
            UnderlyingBulkMemory = theBulk;
        }

        /// <summary>
        /// gets a reference to the underlying implementation memory
        /// </summary>
        public ISharedMemory UnderlyingBulkMemory
        {
            get { return bulk; }
            set
            {
                bulk = value;
                if (bulk != null)
                {
                    // A block that is already released counts as sealed, so it can be read at once
                    // but never written; any other status leaves it open for puts.
                    bulkIsFixed = (bulk.MemoryStatus == IMemoryStatus.StatusReleased);
                    bulkSize = bulk.Size;
                }
                else
                {
                    // Clearing the block leaves bulkIsFixed as it was; only the size is reset.
                    bulkSize = 0;
                }
            }
        }

        private unsafe void CopyInto(byte[] buffer, long offset, long targetOffset, long size)
        {
            IntPtr address = bulk.ObtainAddress();
            try
            {
                if (offset == 0)
                {
                    // The checked casts throw OverflowException once an offset or size passes
                    // int.MaxValue, so copies here are limited to about 2 GB even though the API
                    // uses long.
                    System.Runtime.InteropServices.Marshal.Copy(address, buffer, checked((int) targetOffset), checked((int) size));
                }
                else
                {
                    // With a nonzero offset the source pointer is moved forward by offset bytes,
                    // e.g. offset 100 copies starting at the 101st byte of the block.
                    System.Runtime.InteropServices.Marshal.Copy(
                        new IntPtr((byte*) address.ToPointer() + checked((int) offset)),
                        buffer,
                        checked((int) targetOffset),
                        checked((int) size));
                }
            }
            finally
            {
                // Every ObtainAddress is matched by a ReleaseAddress, even when the copy throws,
                // so the block's address count stays balanced.
                bulk.ReleaseAddress();
            }
        }

        private void CopyInto(IntPtr buffer, long offset, long targetOffset, long size)
        {
            IntPtr address = bulk.ObtainAddress();
            try
            {
                for (long index = 0; index < size; index++)
                {
                    // A zero target pointer skips the write but still moves both positions, so a
                    // null buffer acts as a skip of size bytes.
                    if (buffer != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.WriteByte(
                            buffer,
                            checked((int) targetOffset),
                            System.Runtime.InteropServices.Marshal.ReadByte(address, checked((int) offset)));
                    }

                    targetOffset++;
                    offset++;
                }

            }
            finally
            {
                bulk.ReleaseAddress();
            }
        }
        #region IPkgDataAttributeValue

        /// <summary>
        /// The implementation allocates an internal copy upon Compare when current compare size is
        /// unequal to compareValue size.
        /// </summary>
        /// <param name="compareValue">Candidate data to compare against.</param>
        public CompareResult Compare(IDataAttributeValue compareValue)
        {
            // Compares by copying the whole block into a temporary BulkData of the same size, so
            // each call costs one full copy of the data.
            BulkData bd = new BulkData();
            bd.Init(Size);
            byte[] tmp = bd.BulkDataByReference;
            // GetBulk checks that the block is fixed, so Compare throws on a block that has not
            // been sealed yet.
            GetBulk(Size, ref tmp);
            return ((IDataAttributeValue) bd).Compare(compareValue);
        }

        public void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            Fatal("Not implemented");
        }
        #endregion

        #region IDataAttributeValue
        /// <summary>
        /// @see IDataAttributeValue#NrOfElements
        /// </summary>
        public virtual int NrOfElements
        {
            get
            {
                if (bulk == null)
                {
                    FatalNotInitialized();
                }

                // Bulk data always counts as a single element.
                return 1;
            }
        }

        /// <summary>
        /// @see IDataAttributeValue#Copy
        /// </summary>
        public virtual IDataAttributeValue Copy()
        {
            // Length 0 only checks that the block exists and is fixed; Copy is refused before
            // sealing.
            CheckForRead(0, 0);
            IDataAttributeValue objCopy =
                DataItemsFactoryUtil.CopyHelper<BulkDataSharedMemory>(GetType());
            objCopy.InitFrom(this);
            return objCopy;
        }
        #endregion

        #region IPkgDataAttributeValue
        int IPkgDataAttributeValue.Size
        {
            // The narrowing cast is unchecked, so a size above int.MaxValue wraps to a wrong value
            // here.
            get { return (int)Size; }
        }
        #endregion

        #region IBulkDataAccess
        /// <summary>
        /// Gets the actual size of the buffered bulk data.
        /// </summary>
        public virtual long Size
        {
            get { return bulkSize; }
        }

        /// <summary>
        /// Return whether read ops are allowed.
        /// </summary>
        public virtual bool IsFixed
        {
            get { return bulkIsFixed; }
        }

        /// <summary>
        /// Read all bulk.
        /// </summary>
        /// <param name="max">Max number of bytes to read.</param>
        /// <param name="buffer">Reference to buffer to read into.</param>
        /// <returns>Number of bytes read (can be <c>0)</c>.</returns>
        /// <remarks>This operation allow 'skipping' (readCount=0).</remarks>
        /// @see IBulkDataAccess#getBulk
        public virtual long GetBulk(long max, ref byte[] buffer)
        {
            CheckForRead(0, max);
            long length = Size;
            // This is all or nothing: max must cover the whole size, e.g. 100 bytes with max 64
            // throws rather than returning 64.
            if (max < length)
            {
                Fatal("buffer too small");
            }

            CopyInto(buffer, 0, 0, length);
            return length;
        }

        /// <summary>
        /// Buffer can be 'null'-pointer; same as 'skipping' on buffer.
        /// </summary>
        /// <param name="max">Length of underlying buffer in bytes.</param>
        /// <param name="buffer">Reference to buffer to read into; can be <c>null</c>.
        /// Supported native pointer type: <c>depends on underlying implementation</c>.</param>
        /// <returns>Number of bytes read.</returns>
        public virtual long GetBulkUnsafe(long max, IntPtr buffer)
        {
            CheckForRead(0, max);
            long length = Size;
            if (max < length)
            {
                Fatal("buffer too small");
            }

            CopyInto(buffer, 0, 0, length);
            return length;
        }
        #endregion

        #region IBulkDataStreamRead
        /// <summary>
        /// Read next numToReadMinimum <= <c>x</c> <= numToReadMaximum bytes of bulk.
        /// </summary>
        /// <param name="numToReadMinimum">Minimal number of bytes that must be read.</param>
        /// <param name="numToReadMaximum">Maximum number of bytes that will be read (promised to caller).</param>
        /// <param name="buffer">Reference to buffer to read into.</param>
        /// <param name="offsetInBuffer">Offset in buffer.</param>
        /// <param name="atEnd">Set by implementation: 'true' indicates completely done with this bulk input stream (eof).</param>
        /// <returns>Actual number of bytes read (<c>0</c> means eof).</returns>
        public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
        {
            // Only numToReadMinimum is checked for being negative; a negative maximum passes
            // through, and ActualReadMax returns it unchanged when data remains.
            CheckForRead(0, numToReadMinimum);
            if (numToReadMinimum > numToReadMaximum)
            {
                Fatal("Illegal argument (min > max)");
            }

            // The count is clamped to the bytes left, e.g. size 100, position 90, max 32 gives 10;
            // numToReadMinimum is never enforced, so fewer bytes than the minimum can come back.
            long nrOfBytesToRead = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (nrOfBytesToRead > 0)
            {
                CopyInto(buffer, streamReadPosition, offsetInBuffer, nrOfBytesToRead);
                streamReadPosition += nrOfBytesToRead;
            }

            // atEnd becomes true on the call that reads the last byte, not only on a later call
            // that reads 0.
            atEnd = (streamReadPosition >= Size);

            // Done
            return nrOfBytesToRead;
        }

        /// <summary>
        /// Skip the next 'length' bytes.
        /// <para/>
        /// Can throw BulkDataException when bulk data access error occurs.
        /// </summary>
        /// <param name="length">Number of bytes to skip.</param>
        /// <param name="atEnd"> Set by implementation: 'true' indicates completely done with this bulk input stream (eof).</param>
        /// <returns>[0..length]</returns>
        public virtual long SkipNext(long length, out bool atEnd)
        {
            CheckForRead(0, length);
            // Skipping only moves the read position; no bytes are copied.
            long nrOfBytesToRead = ActualReadMax(streamReadPosition, length);
            streamReadPosition += nrOfBytesToRead;
            atEnd = (streamReadPosition >= Size);
            return nrOfBytesToRead;
        }

        /// <summary>
        /// Gets the number of bytes already read.
        /// </summary>
        public virtual long NrOfBytesRead
        {
            get { return streamReadPosition; }
        }



        /// <summary>
        /// See ReadNext.<br/>
        /// Buffer can be 'null'-pointer; same as 'skipping' on underlying buffer.
        /// <para/>
        /// Can throw BulkDataException when bulk data access error occurs.
        /// </summary>
        /// <param name="buffer">Depends on underlying implementation.</param>
        /// <returns>[0..length]</returns>
        public virtual long ReadNextUnsafe(long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offsetInBuffer, out bool atEnd)
        {
            CheckForRead(0, numToReadMinimum);
            if (numToReadMinimum > numToReadMaximum)
            {
                Fatal("Illegal argument (min > max)");
            }

            long nrOfBytesToRead = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (nrOfBytesToRead > 0)
            {
                CopyInto(buffer, streamReadPosition, offsetInBuffer, nrOfBytesToRead);
                streamReadPosition += nrOfBytesToRead;
            }

            atEnd = (streamReadPosition >= Size);
            return nrOfBytesToRead;
        }
        #endregion

        #region Random access API
        /// <summary>
        /// Random access does not use or change the stream read position, so it can be mixed with
        /// ReadNext.
        /// </summary>
        public virtual long GetBulkSegment(
                long offset,
                long length,
                ref byte[] bulk,
                long offsetInBulk)
        {
            CheckForRead(offset, length);
            // An offset at or past the end gives 0 bytes rather than an error.
            long nrOfBytesToRead = ActualReadMax(offset, length);
            if (nrOfBytesToRead > 0)
            {
                CopyInto(bulk, offset, offsetInBulk, nrOfBytesToRead);
            }

            // Done
            return nrOfBytesToRead;
        }

        public virtual long GetBulkSegmentUnsafe(
            long offset,
            long length,
            IntPtr buffer,
            long offsetInBuffer)
        {
            CheckForRead(offset, length);
            long nrOfBytesToRead = ActualReadMax(offset, length);
            if (nrOfBytesToRead > 0)
            {
                CopyInto(buffer, offset, offsetInBuffer, nrOfBytesToRead);
            }

            return nrOfBytesToRead;
        }
        #endregion
        #region IBulkDataSharedMemory
        /// <summary>
        /// Using this keeps the underlying implementation's buffer address fixed, thus allowing communication
        /// to a system DLL such as in P2XM. Every call to this property increases a counter.
        /// See also AddSystemSharedUnsafeBulkRef and ReleaseSystemSharedUnsafeBulkRef.
        /// </summary>
        /// <remarks>TorelateExceptions: <c>BulkDataException</c> when bulk data can not be shared as suitable memory ref.</remarks>
        /// @see IBulkDataSharedMemory#SystemSharedUnsafeBulkRef
        public virtual IntPtr SystemSharedUnsafeBulkRef
        {
            get
            {
                lock (lockObject)
                {
                    // Each getter call raises the count; only the first reference keeps an address
                    // taken from the block, which is handed back when the count drops back to 0.
                    IntPtr address = bulk.ObtainAddress();
                    if (shareCount > 0)
                    {
                        bulk.ReleaseAddress();
                    }
                    ++shareCount;
                    return address;
                }
            }
        }

        /// <summary>
        /// @see IBulkDataSharedMemory#AddSystemSharedUnsafeBulkRef
        /// </summary>
        public virtual void AddSystemSharedUnsafeBulkRef()
        {
            // Raises the count without taking a new address; it must be balanced by
            // ReleaseSystemSharedUnsafeBulkRef.
            lock (lockObject)
            {
                ++shareCount;
            }
        }

        /// <summary>
        /// @see IBulkDataSharedMemory#ReleaseSystemSharedUnsafeBulkRef
        /// </summary>
        public virtual void ReleaseSystemSharedUnsafeBulkRef()
        {
            lock (lockObject)
            {
                // Extra releases past zero are ignored, so the count never goes negative.
                if (shareCount > 0)
                {
                    --shareCount;
                    if (shareCount == 0)
                    {
                        // This runs once, when the last reference goes, and gives back the single
                        // address kept for all references.
                        ISharedMemory shared = detachedBulk ?? bulk;
                        shared.ReleaseAddress();
                        if (detachedBulk != null)
                        {
                            detachedBulk.Destroy();
                            detachedBulk = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as SystemSharedUnsafeBulkRef but only to be used between FixSystemSharedUnsafe and AbortSystemSharedUnsafe.
        /// </summary>
        public virtual IntPtr SystemSharedUnsafeBulkPutRef
        {
            get
            {
                // Only allowed while the block is still writable; after Fix or Abort this throws.
                CheckForWrite(0);
                return SystemSharedUnsafeBulkRef;
            }
        }
        #endregion

        #region IBulkDataSystemSharedPutUnsafe
        /// <summary>
        /// Set size actually used in Buffer.
        /// <para/>
        /// The FixSystemSharedUnsafe must follow this setter.
        /// </summary>
        public virtual long ActualSizeSystemSharedUnsafe
        {
            set
            {
                CheckForWrite(0);
                // Only shrinking within the allocated capacity is allowed, e.g. capacity 1000
                // accepts 0..1000.
                if ((value < 0) || (value > Size))
                {
                    Fatal("ActualSizeSystemSharedUnsafe " + value + " is out-of-bounds 0-" + Size);
                }
                // This setter does not move streamWritePosition, so if bytes were also put through
                // the stream API, FixWrite can still shrink bulkSize to the write position.
                bulkSize = value;
            }
        }

        /// <summary>
        /// Initialize all necessary states in the attribute value, after it has been supplied with the
        /// references to its system-shared memory buffer.<br/>
        /// This is done after supplying inserting all information and is intended for DataItemList attributes.
        /// </summary>
        public virtual void FixSystemSharedUnsafe()
        {
            CheckForWrite(0);
            // Seals the block: after this, reads are allowed and writes throw.
            FixWrite();
        }

        /// <summary>
        /// Initialize all necessary states after called by the system DLL.<br/>
        /// This operation may NOT be called after calling FixSystemSharedUnsafe. In this case use Destroy instead.
        /// </summary>
        public virtual void AbortSystemSharedUnsafe()
        {
            CheckForWrite(0);
            // Destroys the block, so any later read or write fails as not initialized.
            AbortWrite();
        }
        #endregion

        #region IBulkDataStreamPut
        /// <summary>
        /// Put size bytes from buffer into the data item's underlying memory buffer.
        /// </summary>
        /// <remarks>
        /// This operation may not be called after calling FixStream. In this case use AbortStream instead.
        /// </remarks>
        /// <param name="size">Size in bytes of buffer to be put.</param>
        /// <param name="buffer">With data.</param>
        public virtual unsafe void PutBulk(long size, byte[] buffer)
        {
            // CheckForWrite rejects writes past the allocated size, e.g. capacity 100, 90 bytes
            // put, and 20 more throws.
            CheckForWrite(size);
            IntPtr address = bulk.ObtainAddress();
            try
            {
                // The write position is counted from the start of the block, so repeated puts fill
                // it one after another.
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0,
                    new IntPtr((byte*) address.ToPointer() + checked((int) streamWritePosition)),
                    checked((int) size));
            }
            finally
            {
                bulk.ReleaseAddress();
            }
            // The position moves only after a successful copy, so a failed put does not advance
            // it.
            streamWritePosition += size;
        }

        /// <summary>
        /// Gets the number of bytes put already.
        /// </summary>
        public virtual long NrOfBytesPut
        {
            get { return streamWritePosition; }
        }

        /// <summary>
        /// Initialize some internal state, indicating the end of the put of the data.
        /// </summary>
        /// <remarks>This operation may not be called after calling AbortStream.</remarks>
        public virtual void FixStream()
        {
            CheckForWrite(0);
            FixWrite();
        }

        /// <summary>
        /// Discard the bulk data item.<br/>
        /// This operation may NOT be called after calling FixStream. In this case use Destroy instead.
        /// </summary>
        public virtual void AbortStream()
        {
            CheckForWrite(0);
            AbortWrite();
        }
        #endregion

        #region IBulkDataStreamPutUnsafe
        /// <summary>
        /// Pointer to native buffer.<br/>
        /// The PutBulkUnsafe must be bracketed by Fix or Abort calls.
        /// Supported structure type: <c>depends on underlying implementation.</c>
        /// </summary>
        /// <param name="size">Size in bytes of buffer to be put.</param>
        /// <param name="buffer">Interpreted as byte array.</param>
        public virtual void PutBulkUnsafe(long size, IntPtr buffer)
        {
            CheckForWrite(size);

            IntPtr address = bulk.ObtainAddress();
            try
            {
                int length = checked((int) streamWritePosition);
                int upper = checked((int) size);
                // Bytes are copied one at a time from the native source, and the target index
                // starts at the current write position.
                for (int i = 0; i < upper; i++)
                {
                    System.Runtime.InteropServices.Marshal.WriteByte(
                        address,
                        length,
                        System.Runtime.InteropServices.Marshal.ReadByte(buffer, i));

                    ++length;
                }
            }
            finally
            {
                bulk.ReleaseAddress();
            }

            streamWritePosition += size;
        }
        #endregion

        #region IBulkDataIdent
        /// <summary>
        /// The BulkDataSharedMemory bulkIdent is built from the type name and the label of the allocated bulk block.
        /// </summary>
        public string Ident
        {
            get
            {
                // Fast return
                if (bulkdataIdent != null)
                {
                    return bulkdataIdent;
                }

                lock (lockObject)
                {
                    if (bulkdataIdent == null)
                    {
                        // Lazily built under double-checked locking, so concurrent first calls
                        // build it only once; it needs the block, so it throws after disposal.
                        bulkdataIdent = BulkDataUtil.ConstructIdentFromLabel(
                            "BulkDataSharedMemory",
                            bulk.Label);
                    }

                    return bulkdataIdent;
                }
            }
        }
        #endregion
        #region IDisposable

        /// <summary>
        /// Disposal of bulk data, releasing underlying instance.
        /// </summary>
        public void Dispose()
        {
            // Suppressing first still leaves the object unfinalized if Dispose(true) throws.
            GC.SuppressFinalize(this);	// Don't finalize; already done.
            Dispose(true);
        }

        /// <summary>
        /// Standard disposal function, disabling all but the underlying one.
        /// </summary>
        /// <param name="disposing">Disposing standard</param>
        protected virtual void Dispose(bool disposing)
        {
            lock (lockObject)
            {
                // While native code holds a shared address the block is not destroyed, only
                // detached and destroyed when the last shared reference is released.
                if (bulk != null)
                {
                    if (shareCount <= 0)
                    {
                        bulk.Destroy();
                    }
                    else
                    {
                        detachedBulk = bulk;
                    }
                }

                bulk = null;
            }
        }
        #endregion

        private void FixWrite()
        {
            lock (lockObject)
            {
                // A partial put shrinks the visible size to the bytes written, e.g. capacity 100
                // with 40 put gives size 40; if nothing was put, the size stays at its value,
                // which may have been set through ActualSizeSystemSharedUnsafe.
                if (streamWritePosition > 0 && streamWritePosition < bulkSize)
                {
                    bulkSize = streamWritePosition;
                }

                bulkIsFixed = true;
                // Marking the block released also makes a later wrapper built on it start out
                // fixed.
                bulk.MemoryStatus = IMemoryStatus.StatusReleased;
            }
        }

        private void AbortWrite()
        {
            lock (lockObject)
            {
                if (bulk != null)
                {
                    bulk.Destroy();
                }

                bulk = null;
                bulkSize = 0;
            }
        }

        private void CheckForRead(long offset, long length)
        {
            if (bulk == null)
            {
                FatalNotInitialized();
            }

            if (!bulkIsFixed)
            {
                FatalNotFixed();
            }

            if (offset < 0 || length < 0)
            {
                Fatal("Illegal argument (negative size)");
            }
        }

        private long ActualReadMax(long offset, long max)
        {
            long size = Size;
            // Clamps a read to the bytes between offset and size, and never returns less than 0,
            // even when offset is past the end.
            if ((size - offset) < max)
            {
                long result = size - offset;
                if (result < 0)
                {
                    result = 0;
                }

                return result;
            }
            return max;
        }

        private void CheckForWrite(long length)
        {
            if (bulk == null)
            {
                FatalNotInitialized();
            }

            if (bulkIsFixed)
            {
                FatalAlreadyFixed();
            }

            if (length < 0)
            {
                Fatal("Illegal argument (negative size)");
            }

            // A zero length skips the bounds check, so Fix and Abort still work on a block that is
            // completely full.
            if ((length > 0) && ((length + streamWritePosition) > Size))
            {
                Fatal("Putting bulk beyond allocated size");
            }
        }

        private void FatalNotInitialized()
        {
            throw new FailException("BulkDataSharedMemory not initialized");
        }

        private void FatalAlreadyInitialized()
        {
            throw new FailException("BulkDataSharedMemory already initialized");
        }

        private void FatalNotFixed()
        {
            throw new FailException("BulkDataSharedMemory not 'IsFixed': read not (yet) supported");
        }

        private void FatalAlreadyFixed()
        {
            throw new FailException("BulkDataSharedMemory already 'IsFixed': cannot put anymore");
        }

        private void Fatal(String problem)
        {
            throw new FailException("BulkDataSharedMemory: " + problem);
        }

        private ISharedMemory bulk;
        // the allocated memory block
        private ISharedMemory detachedBulk;
        // block detached by Dispose while shared references are outstanding
        private long streamReadPosition;
        // index of next unread byte in Buffer
        private long streamWritePosition;
        // index of next free byte in Buffer
        private int shareCount;
        /// <summary>
        /// Reads require true and writes require false; once set it is only reset by wrapping a
        /// different block.
        /// </summary>
        private bool bulkIsFixed;
        // finalized flag
        private long bulkSize;
        // actual size of bulk data in the memory block
        private string bulkdataIdent;
        // The ident of the bulk data to be used for bulk reference passing to clients.
        private object lockObject = new object();	// For full context safety.
    }
}

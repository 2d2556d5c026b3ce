using System;
using System.IO;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary>
    /// Implementation of IBulkData with an underlying ByteInputStream activated upon reading.
    /// <para/>
    /// Thread safe : ThreadSafety#CONTEXT
    /// </summary>
    public class BulkDataStream
        :
        IIOControl,
        IPkgDataAttributeValue,
        IBulkDataStreamAccessUnsafe
    {
        /// <summary>
        /// Construct new instance.
        /// </summary>
        public BulkDataStream()
        {
        }

        /// <summary>
        /// destructs the instance
        /// </summary>
        ~BulkDataStream()
        {		// Finalizer.
            // Dispose(false) does nothing, so a finalized instance never closes or drains its
            // stream.
            Dispose(false);
        }

        /// <summary>
        /// Init bulk stream.
        /// </summary>
        /// <param name="inputStream">Reference to input stream to use.</param>
        /// <param name="maxBytes">Max reading range in the stream.</param>
        public virtual void Init(IByteInputStream inputStream, long maxBytes, bool mustClose)
        {
            if (stream != null)
            {
                // Only a missing stream counts as uninitialized; closing does not null the stream,
                // so Init cannot be called again afterwards.
                throw new SystemException("BulkData already initialized");
            }

            stream = inputStream;
            bulkSize = maxBytes;
            // leftover counts down from maxBytes and caps every read, so no more than maxBytes are
            // ever taken from the shared stream.
            leftover = maxBytes;
            explicitClose = mustClose;
        }
        #region IIOControl
        /// <summary>
        /// Has no effect.
        /// </summary>
        public virtual void Flush()
        {
            // No effect
        }

        /// <summary>
        /// Closes the bulk data stream for reading; bulk underlying stream must be closed
        /// by its writing client.
        /// </summary>
        public virtual void Close()
        {
            // Close and Dispose are the same, and the isClosed flag makes repeated calls do
            // nothing.
            Dispose();
        }
        #endregion

        #region IPkgDataAttributeValue

        /// <summary>
        /// Not supported.<br/>
        /// Always reports the values as not equal.
        /// </summary>
        /// <param name="compareValue">Candidate data to compare against.</param>
        public CompareResult Compare(IDataAttributeValue compareValue)
        {
            // A stream can be read only once, so comparing its contents is not possible and the
            // values always compare as not equal.
            return CompareResult.CompareResultNotEqual;
        }

        public void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            throw new FailException("Not implemented");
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
                if (stream == null)
                {
                    throw new FailException("Array is not yet initialized");
                }

                return 1;
            }
        }

        /// <summary>
        /// @see IDataAttributeValue#Copy
        /// </summary>
        public virtual IDataAttributeValue Copy()
        {
            throw new FailException("Copy not possible");
        }
        #endregion

        #region IPkgDataAttributeValue
        int IPkgDataAttributeValue.Size
        {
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
            // The data comes straight from the stream, so reads are always allowed.
            get { return true; }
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
        public virtual long ReadNext(
            long numToReadMinimum,
            long numToReadMaximum,
            ref byte[] buffer,
            long offsetInBuffer,
            out bool atEnd)
        {
            if (stream == null)
            {
                throw new FailException("BulkData not initialized");
            }

            if (numToReadMaximum < 0)
            {
                throw new FailException("Illegal argument (negative size)");
            }

            // numToReadMinimum is ignored; the read is limited only by the maximum and the bytes
            // left.
            long numToRead = numToReadMaximum;
            if (leftover < numToRead)
            {
                numToRead = leftover;
            }

            long nbr;
            try
            {
                // The casts happen before checked applies, so counts or offsets above int.MaxValue
                // are not detected here.
                nbr = checked(stream.ReadBytesExact((int) numToRead, (int) offsetInBuffer, buffer));
            }
            catch (IOException x)
            {
                throw new FailException("Error in readNext", x);
            }

            leftover -= nbr;
            // A short read is treated as the end of the stream; leftover is set to 0 so the next
            // call returns 0 at once.
            if (nbr < numToRead)
            { // signal to stop trying
                leftover = 0;
            }

            atEnd = (leftover == 0);
            // Closing as soon as the stream is drained lets the underlying stream be freed without
            // waiting for Dispose.
            if ((leftover == 0) && explicitClose)
            {
                try
                {
                    Close();
                }
                catch (IOException)
                {
                }
            }

            return nbr;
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
            if (stream == null)
            {
                throw new SystemException("BulkData not initialized");
            }

            if (length < 0)
            {
                throw new FailException("Illegal argument (negative size)");
            }

            const int cMaxReadLength = 32 * 1024; // Tempory buffer max size
            byte[] buffer = ByteArrayCacheLargeEnough.Cache.Alloc(cMaxReadLength);
            long total = 0; // # bytes read
            long nbr = 0; // # bytes read in recent invocation of readNext()
            long nrToRead = length; // Bytes left to be read
            atEnd = false;
            // Large skips are read in 32 KB pieces through a pooled scratch buffer; the rest, up
            // to 32 KB, is read by the single call below, e.g. skipping 70000 with plenty left
            // reads 32768, 32768, then 4464.
            while (nrToRead > cMaxReadLength && leftover > cMaxReadLength && !atEnd)
            {
                nbr = ReadNext(cMaxReadLength, cMaxReadLength, ref buffer, 0, out atEnd);
                total += nbr;
                nrToRead -= nbr;
            }

            // The final read is capped by leftover, so skipping past the end returns fewer bytes
            // than asked.
            total += ReadNext(nrToRead, nrToRead, ref buffer, 0, out atEnd);
            ByteArrayCacheLargeEnough.Cache.Free(ref buffer);
            return total;
        }

        /// <summary>
        /// Gets the number of bytes already read.
        /// </summary>
        public virtual long NrOfBytesRead
        {
            // Derived from the count left; after a short read or Close it reports the full size
            // even if fewer bytes were actually read.
            get { return bulkSize - leftover; }
        }



        /// <summary>
        /// See ReadNext.<br/>
        /// Buffer can be 'null'-pointer; same as 'skipping' on underlying buffer.
        /// <para/>
        /// Can throw BulkDataException when bulk data access error occurs.
        /// </summary>
        /// <param name="MinToRead">Minimal number of bytes that must be read.</param>
        /// <param name="MaxToRead">Maximum number of bytes that will be read (promised to caller).</param>
        /// <param name="buffer">Depends on underlying implementation.</param>
        /// <param name="offset">Offset in buffer.</param>
        /// <param name="atEnd">Set by implementation: 'true' indicates completely done with this bulk input stream (eof).</param>
        /// <returns>Actual number of bytes read (<c>0</c> means eof).</returns>
        public virtual long ReadNextUnsafe(long MinToRead, long MaxToRead, IntPtr buffer, long offset, out bool atEnd)
        {
            // The native pointer is filled through a managed scratch buffer, from buffer + offset on.
            byte[] fallBackBuffer = ByteArrayCacheLargeEnough.Cache.Alloc((int) MaxToRead);
            long result = ReadNext(MaxToRead, MaxToRead, ref fallBackBuffer, 0, out atEnd);
            for (int i = 0; i < result; i++)
            {
                System.Runtime.InteropServices.Marshal.WriteByte(buffer, checked((int) offset) + i, fallBackBuffer[i]);
            }

            ByteArrayCacheLargeEnough.Cache.Free(ref fallBackBuffer);
            return result;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposal of bulk data, releasing underlying instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);	// Don't finalize; already done.
            Dispose(true);
        }

        /// <summary>
        /// Standard disposal function, disabling all but the underlying one.
        /// </summary>
        /// <param name="disposing">Disposing standard</param>
        protected virtual void Dispose(bool disposing)
        {
            // Closing is guarded by locking on the instance itself.
            lock (this)
            {
                if (disposing)
                {
                    if (isClosed)
                    {
                        return;
                    }

                    // Marked closed before the stream is touched, so the Close call inside
                    // ReadNext during draining does not run this again.
                    isClosed = true;
                    //temp stream, must be closed
                    if (explicitClose && (stream is IIOControl))
                    {
                        //by closing the stream,
                        //input stream should also be closed                        
                        leftover = 0;
                        (stream as IIOControl).Close();
                    }
                    else if (explicitClose && (leftover > 0) && explicitFinalizeCloseRead)
                    {
                        try
                        {
                            /* skipNext will also read stream until atEnd
                             * which will allow underlying stream to call close if necessary.
                             */
                            ++leftover;

                            // The extra leftover byte makes the drain ask for more than remains,
                            // so it reads through to the real end of the stream.
                            bool atEnd;
                            SkipNext(leftover, out atEnd);
                        }
                        finally
                        {
                            leftover = 0;
                        }
                    }
                    else
                    {
                        leftover = 0;
                    }
                }
            }
        }
        #endregion

        private IByteInputStream stream;
        // const reference to byte stream
        private long bulkSize; // size in bytes
        private long leftover;
        // # bytes left in stream
        private bool explicitClose; // Auto close when stream end?
        /// <summary>
        /// Nothing here ever sets this, so the draining branch in Dispose is never taken.
        /// </summary>
        private bool explicitFinalizeCloseRead; // On explicit close remaining bytes read first - if in finalize then close before reading?
        private bool isClosed; // Context safety
    }
}

/*
 * Gives random and stream access to a forward-only stream bulk by reading the stream in order into
 * fixed-size chunks kept in an array, so data already read can be served again from its chunk.
 * Init sets the chunk layout. Every read goes through CopyInto, which calls ReadUpTo to pull in
 * chunks up to the end of the request and then PositionFor to split the request at chunk
 * boundaries. Chunks live either in managed memory from a factory shared by all instances or in
 * plain BulkData objects, and EnsureSetup picks between them lazily. For compressed DICOM files,
 * FallbackFileDicomCompressed can use a basic offset table to set up one file-backed chunk per
 * frame, so the stream is never read.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using Zentevik.EvvaVex.Public.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary> Provides a BulkData with Random access 
    ///           based on an underlying bulk only providing
    ///           StreamAccess. </summary>
    public class BulkDataRandomOnStream : IBulkDataRandomOnStream, IConfigSharedMemoryFactory
    {
        #region fields

        /// <summary>
        /// Becomes the memory manager's default budget ID and also serves as the lock for lazy
        /// budget setup; as a string literal it is interned, so every instance locks the same
        /// object.
        /// </summary>
        private const string                  defaultBudgetID = "RandomOnStream";

        /// <summary>
        /// Set once by Init, where a second Init fails. Null means not initialized to CheckForRead
        /// and NrOfElements.
        /// </summary>
        private IBulkDataStreamAccess         underlyingBulk;
        /// <summary>
        /// Stream position for ReadNext, ReadNextUnsafe and SkipNext; it is separate from how far
        /// the underlying stream has been buffered into chunks.
        /// </summary>
        private long                          streamReadPosition;

        /// <summary>
        /// Copied from the underlying Size in Init and always positive after Init succeeds.
        /// </summary>
        private long                          bulkSize;

        /// <summary>
        /// One slot per chunk, filled in order by ReadUpTo or all at once by the offset-table path;
        /// slots at or after bufferedReadChunkIndexPosition stay null.
        /// </summary>
        private IBulkData[]                   bulkChunks;
        /// <summary>
        /// Every chunk except the last has this size; PositionFor uses it to map an offset to a
        /// slot.
        /// </summary>
        private long                          chunkSize;
        /// <summary>
        /// Size of the final chunk; equals chunkSize when bulkSize divides evenly.
        /// </summary>
        private long                          lastChunkSize;

        /// <summary>
        /// Number of underlying bytes already stored in chunks; it only grows, because the stream
        /// cannot go back.
        /// </summary>
        private long                          bufferedReadBytePosition;
        /// <summary>
        /// Next slot ReadUpTo fills; it advances together with bufferedReadBytePosition.
        /// </summary>
        private long                          bufferedReadChunkIndexPosition;

        /// <summary>
        /// True only when the underlying bulk is a compressed stream and
        /// preferReDecompressOverKeepManaged is on; chunks then become frame objects tied to the
        /// file.
        /// </summary>
        private bool                          underlyingCompressedRandom;
        /// <summary>
        /// File details set by FallbackFileDicomCompressed and passed to each BulkDataRandom frame;
        /// fileName also feeds Ident.
        /// </summary>
        private string                        fileName;
        private string                        format;
        private int                           numberOfColorComponents;
        private ushort                        bitsAllocated;
        private string                        colorInterpretation;
        private short                         planarConfiguration;

        /// <summary>
        /// Absolute file offset of each compressed frame; stays null unless the offset table
        /// matched the chunk layout.
        /// </summary>
        private long[]                        compressedFrameOffsetInFile;
        /// <summary>
        /// Compressed byte length per frame, filled alongside compressedFrameOffsetInFile.
        /// </summary>
        private long[]                        compressedFrameLength;

        /// <summary>
        /// Cached result of Ident, computed on first use.
        /// </summary>
        private string                        bulkdataIdent;

        #endregion

        #region private fields

        /// <summary>
        /// The settings below are read once per process and shared by all instances.
        /// </summary>
        private static Wall                         myWall = Wall.RootGetWall("BulkDataRandomOnStream");

        /// <summary>
        /// Defaults to the useSharedMemory setting, which defaults to true. EnsureSetup may switch
        /// it off for every instance.
        /// </summary>
        private static bool                         useManagedMemory         = Wall.GetBoolean(myWall, "useManagedMemory",         Wall.GetBoolean(myWall, "useSharedMemory", true));
        /// <summary>
        /// Together with a compressed underlying stream, this turns on re-decompression from the
        /// file instead of keeping decoded frames in managed memory.
        /// </summary>
        private static bool                         preferReDecompressOverKeepManaged = Wall.GetBoolean(myWall, "preferReDecompressOverKeepManaged", true);
        /// <summary>
        /// Lets FallbackFileDicomCompressed try the basic offset table at all.
        /// </summary>
        private static bool                         useBasicOffsetTable      = Wall.GetBoolean(myWall, "useBasicOffsetTable",      true);
        /// <summary>
        /// Single factory shared by all instances for managed chunk memory and the shared memory
        /// factory.
        /// </summary>
        private static BulkDataFactoryManagedMemory bulkFactory              = new BulkDataFactoryManagedMemory();
        /// <summary>
        /// Stays true until the default budget has been set up or a factory is assigned through the
        /// setter.
        /// </summary>
        private static bool                         mustSetupDefault         = true;

        #endregion

        #region lifecycle administration

        /// <summary> constructor </summary>
        public BulkDataRandomOnStream()
        {
        }

        /// <summary>
        /// The finalizer path still closes the underlying bulk and disposes chunks, because
        /// Dispose(bool) ignores its argument.
        /// </summary>
        ~BulkDataRandomOnStream()
        {
            Dispose(false);
        }

        /// <summary> Initialize the random access bulk by defining the underlying
        ///           bulk from which BulkDataJoints are retrieved.
        ///           BulkDataJoints are stored in an array and used for random access                
        ///</summary>
        public virtual void Init(IBulkDataStreamAccess streamBulk, long bufferChunkSize)
        {
            // Init may run once per object; a second call throws instead of replacing the source.
            if (underlyingBulk != null)
            {
                FatalAlreadyInitialized();
            }
            if (streamBulk == null)
            {
                Fatal("No stream bulk provided");
            }
            underlyingBulk = streamBulk;
            // Size is read once here; later growth of the underlying bulk is not seen.
            bulkSize = streamBulk.Size;
            if (bulkSize <= 0)
            {
                Fatal("Cannot handle underlying bulkSize " + bulkSize);
            }
            // A non-positive or oversized request becomes a single chunk of the whole bulk; e.g.
            // with bulkSize 1000, both 0 and 2000 give one 1000-byte chunk.
            chunkSize = bufferChunkSize;
            if (chunkSize <= 0 || chunkSize > bulkSize)
            {
                chunkSize = bulkSize;
            }
            // Example: bulkSize 1000, chunkSize 300 gives 3 full chunks plus a 100-byte last
            // chunk, 4 in all; with chunkSize 250 the remainder is 0, so 4 chunks and
            // lastChunkSize becomes 250.
            long chunks = bulkSize / chunkSize;
            lastChunkSize = bulkSize % chunkSize;
            if (lastChunkSize > 0)
            {
                ++chunks;
            }
            else
            {
                lastChunkSize = chunkSize;
            }
            // Slots start null and are filled lazily by ReadUpTo.
            bulkChunks = new IBulkData[chunks];
        }

        /// <summary> Provides the file details for cases where file is compressed and no further processing should occur. </summary>
        public virtual void FallbackFileDicomCompressed(string theFileName, string theFormat, int theNumberOfColorComponents, ushort theBitsAllocated,
                                                       string theColorInterpretation, short thePlanarConfiguration)
                                                       
        {
            // cbulk is null when the underlying bulk is not a compressed stream; then neither the
            // re-decompress mode nor the offset table is used.
            IBulkDataCompressedStream cbulk = underlyingBulk as IBulkDataCompressedStream;
            underlyingCompressedRandom      = preferReDecompressOverKeepManaged && cbulk != null;
            fileName                        = theFileName;
            numberOfColorComponents         = theNumberOfColorComponents;
            format                          = theFormat;
            bitsAllocated                   = theBitsAllocated;
            colorInterpretation             = theColorInterpretation;
            planarConfiguration             = thePlanarConfiguration;
            // Runs the budget check first, so the later choice between
            // bulkFactory.PrimitiveArrayFactory and null reflects the final useManagedMemory
            // value.
            EnsureSetup();
            if (useBasicOffsetTable && cbulk != null)
            {
                long bodoffset;
                long bodlength;
                // The returned offsets are relative; bodoffset and bodlength come back as out
                // values and are applied below.
                compressedFrameOffsetInFile = cbulk.BasicOffsetTable(out bodoffset, out bodlength);
                if (compressedFrameOffsetInFile != null)
                {
                    // The table is kept only when it has exactly one entry per full chunk, meaning
                    // chunkSize is the frame size. Example: 4 entries with chunkSize 250 and
                    // bulkSize 1000 pass; 3 entries drop the table and leave the sequential path.
                    if (compressedFrameOffsetInFile.Length * chunkSize != bulkSize)
                    {
                        compressedFrameOffsetInFile = null;
                    }
                }
                if (compressedFrameOffsetInFile != null)
                {
                    int frames = (int)(bulkSize / chunkSize);  // == compressedFrameOffsetInFile.Length
                    compressedFrameLength = new long[frames];
                    // Each length is taken from two still-relative neighbouring offsets before the
                    // current entry is shifted by bodoffset, so this step order matters.
                    for (int frame = 0; frame < frames - 1; frame++)
                    {
                        compressedFrameLength[frame]        = compressedFrameOffsetInFile[frame + 1] - compressedFrameOffsetInFile[frame];
                        compressedFrameOffsetInFile[frame] += bodoffset;
                    }
                    // The last frame is shifted first, and its length is then computed from that
                    // shifted offset and bodlength.
                    compressedFrameOffsetInFile[frames - 1] += bodoffset;
                    compressedFrameLength[frames - 1]        = bodlength - compressedFrameOffsetInFile[frames - 1];
                    // Each slot gets a BulkDataRandom that reads its frame from the file at the
                    // given offset, so the stream itself is never consumed.
                    for (int frame = 0; frame < frames; frame++)
                    {
                        BulkDataRandom bdr = new BulkDataRandom();
                        bdr.Init(0, chunkSize, null, fileName);
                        bdr.FallbackFileDicomCompressed(fileName, compressedFrameOffsetInFile[frame],
                                                        format, numberOfColorComponents, bitsAllocated,
                                                        colorInterpretation, planarConfiguration, compressedFrameLength[frame],
                                                        true, useManagedMemory ? bulkFactory.PrimitiveArrayFactory : null);
                        bulkChunks[frame] = bdr;
                    }
                    // Marking every byte and slot as read makes ReadUpTo a no-op. The log below
                    // uses the same test to report which path was taken.
                    bufferedReadBytePosition       = bulkSize;
                    bufferedReadChunkIndexPosition = frames;
                }
            }
            if (LogEvent.bulkDataRandomOnStream.IsOn)
            {
                Log.LogInfo(LogEvent.bulkDataRandomOnStream, "Setup for fallback to compressed dicomfile, " +
                                                                (bufferedReadBytePosition == bulkSize
                                                                        ? "exploiting BasicOffsetTable via individual random access"
                                                                        : "no BasicOffsetTable usage"));
            }
        }

        /// <summary> Creates a new window over the bulk.
        ///           If data is not available, it will try to load the data.
        ///</summary>
        public virtual IBulkData MakeBulkDataWindow(long offset, long length)
        {
            EnsureSetup();
            // The per-frame path needs a whole aligned frame. Example: with chunkSize 250, offset
            // 500 and length 250 give frame 2, while offset 510 or length 200 fall back to a
            // window.
            bool compressedFrame = underlyingCompressedRandom && compressedFrameOffsetInFile != null
                                                              && length == chunkSize && offset % chunkSize == 0;
            if (compressedFrame)
            {
                int frame             = (int)(offset / chunkSize);
                // A new frame object is built for the caller instead of returning the cached
                // chunk, so the caller's object is separate from bulkChunks.
                BulkDataRandom result = new BulkDataRandom();
                result.Init(0, chunkSize, null, fileName);
                result.FallbackFileDicomCompressed(fileName, compressedFrameOffsetInFile[frame],
                                                   format, numberOfColorComponents, bitsAllocated,
                                                   colorInterpretation, planarConfiguration, compressedFrameLength[frame],
                                                   true, useManagedMemory ? bulkFactory.PrimitiveArrayFactory : null);
                return result;
            }
            // Any other request gets a window object initialized with this instance and the
            // requested offset and length.
            IBulkDataWindow bdw = new BulkDataWindow();
            bdw.Init(offset, length, this);
            return (IBulkData)bdw;
        }

        /// <summary>
        /// True when frames are individually reachable through the offset table.
        /// </summary>
        public bool RandomIsTrueRandom
        {
            get { return underlyingCompressedRandom && compressedFrameOffsetInFile != null; }
        }

        /// <summary>
        /// The first get also names the default budget; later gets just return the factory.
        /// </summary>
        public ISharedMemoryFactory SharedMemoryFactory
        {
            get
            {
                // use its shared memory factory
                ISharedMemoryFactory result = bulkFactory.SharedMemoryFactory;
                // but make sure the budget is setup properly
                if (mustSetupDefault)
                {
                    lock (defaultBudgetID)
                    {
                        if (mustSetupDefault)
                        {
                            // The flag is cleared before the property is read again on the next
                            // line, so that nested get skips this block and returns the factory;
                            // the lock is re-entrant for the same thread.
                            mustSetupDefault           = false;
                            IMemoryManager im = (IMemoryManager)SharedMemoryFactory;
                            im.DefaultBudgetID = defaultBudgetID;
                        }
                    }
                }
                return result;
            }
            set
            {
                // Assigning a factory counts as setup done, so no default budget ID is set on it
                // and EnsureSetup skips its budget check.
                mustSetupDefault           = false;
                bulkFactory.SharedMemoryFactory = value;
            }
        }

        // ensure the budget is setup properly
        // (can only be done lazy, as the shared memory may only be set
        // after construction but before first invocation of other methods)
        private void EnsureSetup()
        {
            // The check matters only while managed memory is on.
            if (useManagedMemory)
            {
                if (mustSetupDefault)
                {
                    lock (defaultBudgetID)
                    {
                        if (mustSetupDefault)
                        {
                            try
                            {
                                // Reading the property here also sets the default budget ID and
                                // clears mustSetupDefault, so this check runs at most once per
                                // process.
                                IMemoryManager im = (IMemoryManager)SharedMemoryFactory;
                                // A zero default budget is treated like any other setup failure.
                                if (im.AvailableDefaultBudget == 0)
                                {
                                    throw new FailException("No budget configured");
                                }
                            }
                            catch (Exception e)
                            {
                                // The flag is static, so after any failure here every instance
                                // builds plain BulkData chunks.
                                useManagedMemory = false;
                                Log.LogInfo(LogEvent.bulkDataManagedMem,
                                            "BulkDataRandomOnStream cannot setup ManagedMemory usage with BudgetID 'RandomOnStream'" +
                                            " so fallback to straightforward in-memory bulk",
                                            e);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region private methods

        // completely read up to but not including offset (reads at least 1 byte if possible)
        private void ReadUpTo(long offset)
        {
            // Fills slots in order until the buffered position reaches offset. Example: chunkSize
            // 250, bulkSize 1000, position 0, offset 600 reads chunks 0, 1 and 2 and stops at 750.
            while (bufferedReadBytePosition < offset) // StreamAccess cannot go back
            {
                // Only the final slot uses lastChunkSize.
                long thischunksize = bufferedReadChunkIndexPosition < bulkChunks.Length - 1 ? chunkSize : lastChunkSize;
                EnsureSetup();
                IBulkData newChunk;
                long actual;
                if (useManagedMemory)
                {
                    // The checked cast throws OverflowException for a chunk larger than
                    // int.MaxValue.
                    IPrimitiveArray pa = bulkFactory.PrimitiveArrayFactory.CreatePrimitiveArray(null, typeof(byte), checked((int)thischunksize));
                    byte[]          b  = null;
                    if (pa != null)
                    {
                        b = (byte[])pa.ObtainArray();
                    }
                    if (b == null)
                    {
                        Fatal("Failed to allocate PrimitiveArray Memory for " + thischunksize + " bytes");
                    }
                    bool atEnd;
                    try
                    {
                        // Minimum and maximum are both the chunk size, so the chunk must be filled
                        // completely.
                        actual = underlyingBulk.ReadNext(thischunksize, thischunksize, ref b, 0, out atEnd);
                    }
                    catch (Exception e)
                    {
                        // A failed read is logged and treated as a full chunk, so the size check
                        // below passes and the chunk is stored with whatever the buffer then
                        // holds.
                        if (LogEvent.bulkDataRandomProblem.IsOn)
                        {
                            Log.LogWarning(LogEvent.bulkDataRandomProblem, "Decode/Decompress failed", e);
                        }
                        actual = thischunksize;
                    }
                    // Memory status is set and the array released before the array is wrapped into
                    // a chunk.
                    pa.MemoryStatus = MemoryStatus.Limited; // sharedmemory will be informed about this
                    pa.ReleaseArray();
                    // In re-decompress mode the chunk becomes a file-backed frame at the offset
                    // the stream reports for its latest frame, with a throw-away reuse policy and
                    // length -1.
                    if (underlyingCompressedRandom)
                    {
                        pa.Policy = ((IMemoryManagerEx)bulkFactory.PrimitiveArrayFactory).ReusePolicyThrowAway;
                        long frameOffsetInFile = ((IBulkDataCompressedStream)underlyingBulk).LatestFrameOffset;
                        BulkDataRandom bdr     = new BulkDataRandom();
                        bdr.Init(0, thischunksize, pa);
                        bdr.FallbackFileDicomCompressed(fileName, frameOffsetInFile, format, numberOfColorComponents, bitsAllocated,
                                                        colorInterpretation, planarConfiguration, -1, true, bulkFactory.PrimitiveArrayFactory);
                        newChunk = bdr;
                    }
                    else
                    {
                        newChunk = bulkFactory.GetBulkWith(pa);
                    }
                }
                else
                {
                    // On this path, exceptions from ReadNext propagate instead of being logged.
                    BulkData bd = new BulkData();
                    bd.Init(checked((int)thischunksize));
                    byte[] b = bd.BulkDataByReference;
                    bool   atEnd;
                    actual   = underlyingBulk.ReadNext(thischunksize, thischunksize, ref b, 0, out atEnd);
                    newChunk = bd;
                }
                // A short read stops everything, because the chunk layout assumes every slot is
                // full.
                if (actual != thischunksize)
                {
                    Fatal("Underlying BulkData did not provide bytes according to its length");
                }
                // Storing the chunk and advancing both counters together keeps slot index and byte
                // position consistent.
                bulkChunks[bufferedReadChunkIndexPosition++] = newChunk;
                bufferedReadBytePosition += thischunksize;
            }
        }

        // based on offset and size calculate the chunk and the position in the chunk
        // the size to read in the current chunk may be changed (trimmer returned true)
        private bool PositionFor(long offset, long size, out IBulkData currentChunk, out long chunkOffset, out long trimmedSize)
        {
            // Example with chunkSize 250: offset 600 and size 300 give slot 2, chunkOffset 100 and
            // trimmedSize 150 (returns true); the caller continues at 750 with size 150, which
            // fits slot 3 (returns false).
            long realChunkIndex = offset / chunkSize;
            currentChunk        = bulkChunks[realChunkIndex];
            trimmedSize         = size;
            long minRealOffset  = realChunkIndex * chunkSize;        // normally rounded down on chunksize
            long maxRealOffset  = minRealOffset + chunkSize;
            chunkOffset         = offset - minRealOffset;
            if (offset + size > maxRealOffset)
            {
                trimmedSize = maxRealOffset - offset;
                // Cannot happen while offset lies inside its chunk, so it is reported as an
                // internal error.
                if (trimmedSize <= 0)
                {
                    Fatal("Internal consistency bug: trimmer gets " + trimmedSize);
                }
                return true;
            }
            return false;
        }

        // read and copy from underlying to bulk in chunksized pieces
        private void CopyInto(byte[] buffer, long offset, long targetOffset, long size)
        {
            // Loads every chunk that covers the range first, then copies one piece per chunk. The
            // local chunkSize hides the field and holds each piece's trimmed length.
            ReadUpTo(offset + size);
            IBulkData currentChunk;
            long      chunkOffset;
            long      chunkSize;
            bool      moreSegments = true;
            while (moreSegments)
            {
                // The offset, remaining size and target position advance by each piece until
                // PositionFor reports that the rest fits.
                moreSegments = PositionFor(offset, size, out currentChunk, out chunkOffset, out chunkSize);
                ((IBulkDataRandomAccess)currentChunk).GetBulkSegment(chunkOffset, chunkSize, ref buffer, targetOffset);
                if (moreSegments)
                {
                    offset += chunkSize;
                    size   -= chunkSize;
                    targetOffset += chunkSize;
                }
            }
        }

        // read and copy from underlying to bulk in chunksized pieces (unsafe version)
        private void CopyInto(IntPtr buffer, long offset, long targetOffset, long size)
        {
            // Same splitting as the array version, but each chunk must support
            // IBulkDataRandomAccessUnsafe.
            ReadUpTo(offset + size);
            IBulkData currentChunk;
            long      chunkOffset;
            long      chunkSize;
            bool      moreSegments = true;
            while (moreSegments)
            {
                moreSegments = PositionFor(offset, size, out currentChunk, out chunkOffset, out chunkSize);
                ((IBulkDataRandomAccessUnsafe)currentChunk).GetBulkSegmentUnsafe(chunkOffset, chunkSize, buffer, targetOffset);
                
                if (moreSegments)
                {
                    offset += chunkSize;
                    size   -= chunkSize;
                    targetOffset += chunkSize;
                }
            }
        }

        #endregion

        #region DataObject

        public CompareResult Compare(IDataAttributeValue compareValue)
        {
            // Copies the whole bulk into a plain BulkData and lets it compare, so every chunk gets
            // read.
            BulkData bulk = new BulkData();
            bulk.Init(Size);
            byte[] data = bulk.BulkDataByReference;
            GetBulk(Size, ref data);
            return ((IDataAttributeValue)bulk).Compare(compareValue);
        }

        public void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            // Always throws.
            Fatal("Not implemented");
        }

        public virtual int NrOfElements
        {
            get
            {
                if (underlyingBulk == null) { FatalNotInitialized(); }
                // The bulk always counts as one element once initialized.
                return 1;
            }
        }

        public virtual IDataAttributeValue Copy()
        {
            // With offset and length 0 this only checks that Init has run.
            CheckForRead(0, 0);
            IDataAttributeValue result = DataItemsFactoryUtil.CopyHelper<BulkDataRandomOnStream>(GetType());
            result.InitFrom(this);
            return result;
        }

        #endregion

        #region PkgDataAttributeValue properties

        int IPkgDataAttributeValue.Size
        {
            // Narrows the long Size to int for the package interface.
            get { return (int) Size; }
        }

        /// <summary> Gets the size (length) of the bulk </summary>
        public virtual long Size
        {
            get
            {
                return bulkSize;
            }
        }
        
        public virtual bool IsFixed
        {
            // Always reports a fixed size.
            get { return true; }
        }
        #endregion

        #region IBulkDataAccess methods

        public virtual long GetBulk(long max, ref byte[] buffer)
        {
            // Always copies the whole bulk from offset 0; max must be at least Size, and the
            // stream position is not moved.
            CheckForRead(0, max);
            long actualMax = Size;
            if (max < actualMax) { Fatal("buffer too small"); }
            CopyInto(buffer, 0, 0, actualMax);
            return actualMax;
        }

        public virtual long GetBulkUnsafe(long max, IntPtr buffer)
        {
            CheckForRead(0, max);
            long actualMax = Size; 
            if (max < actualMax) { Fatal("buffer too small"); }
            CopyInto(buffer, 0, 0, actualMax);
            return actualMax;
        }
        #endregion

        #region IBulkDataStreamAccess methods

        public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
        {
            // Only the minimum is checked for sign; it is not enforced, so fewer bytes come back
            // near the end. Example: Size 1000, position 900, max 300 returns 100 with atEnd true;
            // at the end it returns 0.
            CheckForRead(0, numToReadMinimum);
            if (numToReadMinimum > numToReadMaximum) { Fatal("Illegal argument (min > max)"); }
            long realMax = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (realMax > 0)
            {
                CopyInto(buffer, streamReadPosition, offsetInBuffer, realMax);
                streamReadPosition += realMax;
            }
            atEnd = streamReadPosition >= Size;
            return realMax;
        }

        public virtual long NrOfBytesRead
        {
            // Counts both read and skipped bytes.
            get { return streamReadPosition; }
        }

        public virtual long ReadNextUnsafe(long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offsetInBuffer, out bool atEnd)
        {
            // Same rules as ReadNext, copying into unmanaged memory.
            CheckForRead(0, numToReadMinimum);
            if (numToReadMinimum > numToReadMaximum) { Fatal("Illegal argument (min > max)"); }
            long realMax = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (realMax > 0)
            {
                CopyInto(buffer, streamReadPosition, offsetInBuffer, realMax);
                streamReadPosition += realMax;
            }
            atEnd = streamReadPosition >= Size;
            return realMax;
        }

        public virtual long SkipNext(long length, out bool atEnd)
        {
            // Moves the position without buffering; a later read still calls ReadUpTo, which reads
            // the skipped bytes into chunks.
            CheckForRead(0, length);
            long realMax = ActualReadMax(streamReadPosition, length);
            streamReadPosition += realMax;
            atEnd = streamReadPosition >= Size;
            return realMax;
        }

        #endregion

        #region IBulkDataRandomAccess methods

        public virtual long GetBulkSegment(long offset, long length, ref byte[] bulk, long offsetInBulk)
        {
            // Random reads ignore the stream position. Example: Size 1000, offset 950, length 100
            // returns 50, and an offset past the end returns 0.
            CheckForRead(offset, length);
            long realMax = ActualReadMax(offset, length);
            if (realMax > 0)
            {
                CopyInto(bulk, offset, offsetInBulk, realMax);
            }
            return realMax;
        }

        public virtual long GetBulkSegmentUnsafe(long offset, long length, IntPtr buffer, long offsetInBuffer)
        {
            // Same rules as GetBulkSegment, copying into unmanaged memory.
            CheckForRead(offset, length);
            long realMax = ActualReadMax(offset, length);
            if (realMax > 0)
            {
                CopyInto(buffer, offset, offsetInBuffer, realMax);
            }
            return realMax;
        }
        #endregion

        #region IBulkDataIdent

        /// <summary>
        /// Gets a string that is supposed to uniquely identify the bulk data object to the user.
        /// </summary>
        public string Ident
        {
            get
            {
                // Double-checked caching: once set, the value is returned without locking.
                if (bulkdataIdent != null) return bulkdataIdent;
                lock (this)
                {
                    // Calculating the 'ident' may be (very) costly under some circumstances, so if 'ident'
                    // is not used we do not calculate it. However once it was calculated, the
                    // result is never changed. 
                    if (bulkdataIdent == null)
                    {
                        bulkdataIdent = BulkDataUtil.ConstructIdentFromFile("BulkDataRandomOnStream",
                                                                            fileName,
                                                                            0 /*startindex and length do not exist*/);
                    }
                    return bulkdataIdent;
                }
            }
        }

        #endregion

        #region IIOControl methods

        /// <summary>
        /// Flush any unwritten data.
        /// </summary>
        public virtual void Flush()
        {}

        /// <summary>
        /// Flush and close the stream input.
        /// </summary>
        public virtual void Close()
        {
            // Close fully disposes, so the object cannot be read afterwards.
            Dispose();
        }
        #endregion

        #region IDisposable methods

        /// <summary>
        /// Dispose of this bulk data object and release all resources.
        /// </summary>
        public void Dispose()
        {
            // Suppresses finalization before disposing, so the finalizer does not run this a
            // second time.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary> Fully dispose, calls underlying BulkData </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The underlying bulk is closed and cleared only when it implements IIOControl;
            // otherwise the reference stays set.
            lock (this)
            {
                if (underlyingBulk != null && underlyingBulk is IIOControl)
                {
                    ((IIOControl)underlyingBulk).Close();
                    underlyingBulk = null;
                }
                if (bulkChunks != null && bulkChunks.Length > 0)
                {
                    // Null slots and chunks that are not IDisposable are skipped by the as cast.
                    foreach (IBulkData ibd in bulkChunks)
                    {
                        IDisposable id = ibd as IDisposable;
                        if (id != null) { id.Dispose(); }
                    }
                    bulkChunks = null;
                }
            }
        }


        #endregion

        #region helpers

        // check general arguments and required setting before doing read
        private void CheckForRead(long offset, long length)
        {
            // All public reads pass through here, so use before Init or after an IIOControl source
            // is closed throws.
            if (underlyingBulk == null) { FatalNotInitialized(); }
            if (offset < 0 || length < 0) { Fatal("Illegal argument (negative size)"); }
        }

        //valid maximum equals minimum of available or requested
        private long ActualReadMax(long offset, long max)
        {
            // Clips a request to the bytes left after offset and never returns less than 0.
            // Example: Size 1000, offset 1200, max 10 returns 0.
            long size = Size;
            if (size - offset < max)
            {
                long valid = size - offset;
                if (valid < 0)
                {
                    valid = 0;
                }
                return valid;
            }
            return max;
        }

        private void FatalNotInitialized()
        {
            // These helpers always throw, so callers stop right after a failed check.
            throw new FailException("BulkDataRandomOnStream not initialized");
        }

        private void FatalAlreadyInitialized()
        {
            throw new FailException("BulkDataRandomOnStream already initialized");
        }

        private void Fatal(string problem)
        {
            // Prefixes every problem message with the class name.
            throw new FailException("BulkDataRandomOnStream: " + problem);
        }
        #endregion
    }
}

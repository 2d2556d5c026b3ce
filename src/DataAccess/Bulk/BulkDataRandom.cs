using System;
using System.Threading;
using System.Runtime.InteropServices;

using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Access;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading ;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{

    /// <summary>
    /// A DirectBinary bulk data wrapper for random read only access.
    /// 
    /// Useful to hold a DICOM DirectBinary image in compressed form.
    /// 
    /// The stream is however only created when needed (i.e. when this class is asked for some bytes).
    /// </summary>
    public class BulkDataRandom : IIOControl, IPkgDataAttributeValue, IBulkDataRandom, IDisposable
    {
        /// <summary>
        /// Read once per process from configuration, with true by default. It seeds
        /// autoRealignZeroOffset for every instance.
        /// </summary>
        private static bool defaultAutoRealignZeroOffset = Wall.RootGetBoolean("BulkDataRandom", "autoRealignZeroOffset", true);
        private IRandomAccessByteInputStream stream;

        // real storage is from this offset till this offset + this.length 
        // if stored on file
        private long bulkOffset;

        // length of bulk byte buffer in 'visible' storage (i.e. just use these bytes in the Zentevik.EvvaVex.components/applications) 
        private long length;

        // real position in the bulk store of the stream:
        // - read position in case of stream
        // - read position in case of file
        // - write position in case of file
        private long realPosition;
        /// <summary>
        /// Position of the sequential reader (ReadNext, SkipNext), relative to the bulk start. It
        /// is separate from realPosition, which is absolute in the stream.
        /// </summary>
        private long streamReadPosition;
        private bool isClosed = true;
        private string fileName;

        private string bulkdataIdent ;
        private IPrimitiveArray managedMemoryBulk;
        private Array plainMemoryBulk;
        private bool plainMemoryBulkBackToArrayCache;

        // alignment offset for fastLoad (if memory is used rather than directly from file)
        private int alignmentOffset;

        // for fastLoad (when alignment offset fails for direct file access) 
        private bool autoReleaseInMemoryAfterRead;
        private bool autoRealignZeroOffset = defaultAutoRealignZeroOffset;
        private bool fastLoadInProgress;
        private IAsyncResult fastLoadAsyncTask;
        private FastFileLoader fastloader;
        private FastLoadCallBack fastLoadUserCallback;
        private object fastLoadUserCallbackUserState;
        private bool fastLoadUserCallbackViaThreadPool;

        // if the data stream is in compressed form (i.e. reading on-the-fly must 
        // be decompressed to get uncompressed data
        private string format;
        private ushort bitsAllocated;
        private string colorInterpretation;
        private short planarConfiguration;
        private int numberOfColorComponents = 1;
        private IDICOMTransferSyntax dicomTransferSyntax;
        private long compressedLength;
        private bool dicomSyntaxCompressed;
        private bool oneCompressedFrameInAMultiFrame;

        private IPrimitiveArrayFactory randomOnStreamMemoryFactory;

        private readonly object lockObject = new object();

        #region creational

        /// <summary>
        /// Factory instance, must be called first
        /// </summary>
        public BulkDataRandom()   {    }
        /// <summary>
        /// Factory instance, must be called first
        /// </summary>
        public BulkDataRandom(string theFileName)
        {
            fileName = theFileName;
        }

        /// <summary>
        /// Dispose is not mandatory for this class, although using() will work too
        /// </summary> 
        ~BulkDataRandom()   
        {
            // The finalizer only returns a cached plain buffer. It never touches other managed
            // objects.
            Dispose(false);
        }

        /// <summary>
        /// Initialize with a stream (the stream does not need to be positioned at offset, the Offset is set though)
        /// </summary>
        /// <param name="theOffset">Offset to bulk data</param>
        /// <param name="theLength">length of bulk data</param>
        /// <param name="theStream">stream at bulk data</param>
        public virtual void Init(long theOffset, long theLength, IRandomAccessByteInputStream theStream)
        {
            Init(theOffset, theLength, theStream, null);
        }

        /// <summary>
        ///  Initialize with a stream (the stream does not need to be positioned at offset, the Offset is set though) and a filename (for indent and ReadInPlainMemory support)
        /// 
        /// </summary>
        /// <param name="theOffset">Offset to bulk data</param>
        /// <param name="theLength">length of bulk data</param>
        /// <param name="theStream">Stream at bulk data</param>
        /// <param name="theFileName">Filename for indent and to reOpen the stream after close</param>
        public virtual void Init(long theOffset, long theLength, IRandomAccessByteInputStream theStream, string theFileName)
        {
            CheckForInit(theOffset, theLength);

            bulkOffset = theOffset;
            length = theLength;
            stream = theStream;
            fileName = theFileName;
            realPosition = -1;
            isClosed = false;
        }

        /// <summary>
        /// Initialize with a stream to the random stream for which theOffset is the id and may be invalid for the stream
        /// </summary>
        /// <param name="theOffset">Identifies the existing offset in the random stream (to use as a bulkOffset)</param>
        /// <param name="theStream">stream at the beginning of a compressed stream</param>
        /// <param name="theFileName">Filename for indent and to reOpen the stream after close</param>
        /// <param name="theFormat">Transfer Syntax</param>
        /// <param name="theBitsAllocated">BitsAllocated</param>
        /// <param name="theColorInterpretation">ColorInterpretation</param>
        /// <param name="thePlanarConfiguration">PlanarConfiguration</param>
        /// <param name="theCompressedLength">CompressedLength: remaining length of the stream</param>
        /// <param name="theDecompressedLength">length of the bulkdata to support the Size call</param>
        public virtual void Init(long theOffset, IRandomAccessByteInputStream theStream, string theFileName, string theFormat, ushort theBitsAllocated, string theColorInterpretation, short thePlanarConfiguration, long theCompressedLength, long theDecompressedLength)            
        {
            CheckForInit(theOffset, theDecompressedLength);

            bulkOffset = theOffset;
            stream = theStream;
            realPosition = -1;
            isClosed = false;
            fileName = theFileName;
            length = theDecompressedLength;
            compressedLength = theCompressedLength;
            format = theFormat;
            bitsAllocated = theBitsAllocated;
            colorInterpretation = theColorInterpretation;
            planarConfiguration = thePlanarConfiguration;

            // A transfer-syntax object makes IsCompressed depend on format. Uncompressed syntaxes
            // keep reading raw bytes.
            dicomTransferSyntax = Broker.CreateInstance("IDICOMTransferSyntax", "DICOM") as IDICOMTransferSyntax;
            dicomTransferSyntax.InitFromUID(format);

        }


        /// <summary>
        /// Initialize with a memory buffer
        /// </summary>
        /// <param name="theOffset">Offset to bulk data</param>
        /// <param name="theLength">length of bulk data</param>
        /// <param name="theManagedMemoryBulk">MemoryObject with an InMemory Array </param>
        public virtual void Init(long theOffset, long theLength, IPrimitiveArray theManagedMemoryBulk)
        {

            CheckForInit(theOffset, theLength);

            managedMemoryBulk = theManagedMemoryBulk;
            // Memory bulk: theOffset is where the bulk starts in the array. checked means an
            // offset of 2 GB or more throws.
            alignmentOffset = checked((int) theOffset);        // can be overruled if it can get aligned more efficiently for the NativeFastloader
            length = theLength;
            stream = null;
            fileName = null;
            realPosition = -1;
            // There is no stream, so every read copies from memory.
            isClosed = true;     // nobody has an open stream to this bulk
        }

        /// <summary>
        /// Initialize with a plain memory buffer
        /// </summary>
        /// <param name="theOffset">Offset to bulk data</param>
        /// <param name="theLength">Length of bulk data</param>
        /// <param name="thePlainMemoryBulk">plain memory of any T[] array type</param>
        public virtual void Init(long theOffset, long theLength, Array thePlainMemoryBulk)
        {

            CheckForInit(theOffset, theLength);

            plainMemoryBulk = thePlainMemoryBulk;
            alignmentOffset = checked((int) theOffset);
            length = theLength;
            stream = null;
            fileName = null;
            realPosition = -1;
            isClosed = true;     // nobody has an open stream to this bulk
        }

        /// <summary>
        /// Initialize with fallback to a file, in which case, streams are opened on the file
        /// </summary>
        /// <param name="filename">File containing the bulk</param>
        /// <param name="fileOffset">Offset of Bulk in file</param>
        public virtual void FallbackFile(string filename, long fileOffset)
        {
            CheckForFallback(fileOffset);

            bulkOffset = fileOffset;
            fileName = filename;
            realPosition = -1;
            // No stream is opened here. The first read opens the file through CheckForRead.
            isClosed = true;     // stream(s) not open
        }

        /// <summary>
        /// Initialize with fallback to a DICOM encapsulated file.
        /// 
        /// Note: this class cannot handle the parsing itself because it does not know about the Tags
        /// So this method uses Utility.ReadNextDicomFrag
        /// </summary>
        /// <param name="theFileName"> ... for fallBack opening streams on the file</param>
        /// <param name="theOffset">offset to start of the compressed fragment:
        /// this class calls Utility.ReadDicomFrag once to skip the Tag and then starts reading
        /// if nothing else matters (number of Planes, length of Planes 
        /// 
        /// 
        /// </param>
        /// <param name="theFormat"></param>
        /// <param name="theNumberOfColorComponents"></param>
        /// <param name="theBitsAllocated"></param>
        /// <param name="theColorInterpretation"></param>
        /// <param name="thePlanarConfiguration"></param>
        /// <param name="theCompressedLength"></param>
        /// <param name="theOneFrameInAMultiFrame">One frame (not plane) in a multiframe image</param>
        /// <param name="memoryFactory">For automatic inMemory decompressed image retrieval</param>
        public virtual void FallbackFileDicomCompressed(string theFileName, long theOffset, string theFormat, int theNumberOfColorComponents, ushort theBitsAllocated, string theColorInterpretation, short thePlanarConfiguration, long theCompressedLength, bool theOneFrameInAMultiFrame, IPrimitiveArrayFactory memoryFactory)
        {
            CheckForFallback(theOffset);
            // Marks the bytes as encapsulated fragments, so both decompression paths strip or
            // parse item tags.
            dicomSyntaxCompressed = true;

            bulkOffset = theOffset;
            fileName = theFileName;
            realPosition = -1;
            isClosed = true;     // no stream available

            // ReadTag in the DICOM sense should not be needed here: the offset is assumed to point to the bytes
            compressedLength = theCompressedLength;
            numberOfColorComponents = theNumberOfColorComponents;
            format = theFormat;
            bitsAllocated = theBitsAllocated;
            colorInterpretation = theColorInterpretation;
            planarConfiguration = thePlanarConfiguration;
            oneCompressedFrameInAMultiFrame = theOneFrameInAMultiFrame;

            randomOnStreamMemoryFactory = memoryFactory;
            
            dicomTransferSyntax = Broker.CreateInstance("IDICOMTransferSyntax", "DICOM") as IDICOMTransferSyntax;
            dicomTransferSyntax.InitFromUID(format);
        }

        #endregion
        #region Tele (mostly fastLoad)

        /// <summary>
        /// Tele: read from stream into byte[] and keep it in memory.
        /// 
        ///  Generalises SwichToByteBufferDecompressEager
        /// </summary>
        /// <param name="releaseAfterRead"> release the InMemory after the next read</param>
        /// <returns>true if the read succeeded, false if it did not</returns>
        /// 
        public virtual bool ReadInPlainMemory(bool releaseAfterRead)
        { 
            if (plainMemoryBulk != null)
            {
                Fatal("this BulkDataRandom already has something in memory");
                return false;       // never reached
            }
            else
            {
                // The whole bulk must fit in one byte[], so length must stay below 2 GB.
                byte[] byteBulk = ByteArrayCacheExactSize.Cache.Alloc((int)length);

                // GetBulk goes through CopyInto, so the bytes come from the stream, or are
                // decompressed, before plainMemoryBulk is set.
                long numRead = GetBulk(length, ref byteBulk);

                if (numRead == length)
                {
                    // Marks the buffer as owned by the exact-size cache. Close, Dispose and
                    // DropInMemory return it there.
                    plainMemoryBulkBackToArrayCache = true;
                    autoReleaseInMemoryAfterRead = releaseAfterRead;
                    plainMemoryBulk = byteBulk;
                    return true;
                }
                else
                {
                    // A short read leaves no memory attached. The caller keeps reading from the
                    // stream.
                    ByteArrayCacheExactSize.Cache.Free(ref byteBulk);
                    return false;
                }
            }
        }

        /// <summary>
        /// Tele: Setup Fastload (as early as possible, does not get data itself, an explicit read becomes available when ready
        /// 
        /// Notes 
        ///  - use this after the Init[...] but before the first copyInto or GetBulk
        ///  - this method is only valid in combination with a fileName
        ///  - a preloaded bulk does not seem useful (the SetMaxReadLenght seems too drastic because it applies to
        ///    the whole file, so the assumption must be that the file remains open)
        ///  - if you do use preloading within 'this' BulkDataRandom, then discard 'this' instance (you cannot extend the 
        ///    preload afterwards (other than rereading the file)
        ///  - do not use the file independently after this method call
        ///  
        ///  This method is more or less equivalent to the previously used init.[...]Random.FallBack(filename, offset,
        ///  memoryId, ,...) 
        /// </summary>
        /// <param name="memoryFactory">activates inMemory retrieval (via the MemoryManager supplied by the memoryFactory)</param>
        /// <param name="primitiveTypeForArray">For primitive type array allocation </param>
        /// <param name="fastFileLoaderInstance">FastFileLoader instance as supplied by the context</param>
        /// <param name="callback">for callback type notification after fastLoad completion</param>
        /// <param name="callbackUserState">Null is OK if the callback method is overkill</param>
        /// <param name="callbackViaThreadPool">True allows the callback to be returned earlier by the FastLoad</param>
        /// <returns>true if the SetupFastLoad worked. 
        /// 
        /// When the method returns true, the caller may access the data 
        /// at any time, although it may block for some time
        /// (use polling or asyncFileLoader.AsyncTask.IsCompleted if blocking is not desired,  and 
        /// use asyncFileLoader.AsyncTask.AsyncWaitHandle.WaitOne(timeOutMilliSec) if blocking with timeout is desired.
        /// 
        /// from the callback method to detect when the FastLoad is ready.
        /// </returns>
        public virtual bool SetupFastLoad(IPrimitiveArrayFactory memoryFactory, Type primitiveTypeForArray, IFastFileLoader fastFileLoaderInstance, FastLoadCallBack callback, object callbackUserState, bool callbackViaThreadPool)
        {
            // The whole setup runs under the lock. This keeps FromMemory and other readers from
            // seeing fastLoad fields half set.
            lock (lockObject)
            {

                // Data already in memory makes a fastLoad pointless. The ObtainArray done inside
                // FromMemory is balanced right away.
                Array memoryBulk = FromMemory();       // if available, do not use
                if (memoryBulk != null)
                {
                    if (managedMemoryBulk != null)
                    {
                        managedMemoryBulk.ReleaseArray();
                    }
                    return false;
                }
                else
                if (fileName == null)
                {
                    return false;
                }
                else
                {

                    // The cast requires the concrete FastFileLoader. Any other IFastFileLoader
                    // throws InvalidCastException.
                    fastloader = (FastFileLoader)fastFileLoaderInstance;

                    // checked: a bulk at or beyond 2 GB in the file throws OverflowException
                    // instead of wrapping.
                    int originalOffset = checked((int)bulkOffset);      // from 64-bits to 32-bits
                    int alignedOffsetInFile;
                    int alignedLength;

                    // to optimize memory use (and possible efficient GC cleanup) make sure the bytes are not 'cut' from the
                    // internal array in the PrimitiveArray but rather from the end by increasing the length by MemoryAlignment

                    FastFileLoader.AlignParameters(originalOffset, checked((int)length), out alignedOffsetInFile, out alignedLength);

                    // The distance from the aligned read start to the real bulk start. For
                    // example, if AlignParameters moved offset 5000 to 4096, then alignmentOffset
                    // is 904.
                    alignmentOffset = originalOffset - alignedOffsetInFile;

                    // Start the sync or Async read via FastLoad (into memory or not, as specified, via the calling context
                    int tempLength = alignedLength + FastFileLoader.MemoryAlignment;

                    if (IsCompressed)
                    {
                        // For compressed bulk, the file read covers compressedLength instead of
                        // the decompressed length.
                        FastFileLoader.AlignParameters(originalOffset, checked((int)compressedLength), out alignedOffsetInFile, out alignedLength);
                    }

                    Exception firstExceptionDragged = null;

                    if (memoryFactory != null)
                    {
                        try
                        {
                            if (primitiveTypeForArray == null)
                            {
                                managedMemoryBulk
                                    = memoryFactory.CreatePrimitiveArray(null, typeof(byte), tempLength);
                            }
                            else
                            {
                                if (!primitiveTypeForArray.IsPrimitive)
                                {
                                    Fatal("No primitive type was provided for the fastload array");
                                }

                                // Integer division. For example, 4100 bytes of int gives 1025
                                // items, and any leftover bytes below one element are dropped.
                                int numOfInternalArrayItems
                                    = tempLength / Marshal.SizeOf(primitiveTypeForArray);

                                managedMemoryBulk
                                    = memoryFactory.CreatePrimitiveArray(null, primitiveTypeForArray, numOfInternalArrayItems);
                            }
                        }
                        catch (Exception e)
                        {
                            firstExceptionDragged = e;
                        }

                        // Allocation failure or an exception both end up here. The method returns
                        // false with no state changed.
                        if (managedMemoryBulk == null)
                        {
                            if (LogEvent.bulkDataRandomProblem.IsOn)
                            {
                                Log.LogWarning(LogEvent.bulkDataRandomProblem, "Failed to allocate PrimitiveArray Memory for " + tempLength + " bytes", firstExceptionDragged);
                            }
                            return false;
                        }
                    }

                    // close 'my' stream (if any): fastLoad always reads from file
                    // assumes that any client will be able to reopen the file as necessary

                    if (!isClosed)
                    {
                        try
                        {
                            ((IIOControl)stream).Close();
                        }
                        catch { }
                        isClosed = true;
                        realPosition = -1;
                    }

                    if (LogEvent.bulkDataRandomDetails.IsOn)
                    {
                        Log.LogInfo(LogEvent.bulkDataRandomDetails, "Setup FastLoad on file " + fileName +
                            ((managedMemoryBulk == null) ? " without using" : " via") + " memoryManager");
                    }

                    fastLoadInProgress = true;
                    try
                    {

                        Array memoryBulkDestination = null;
                        if (managedMemoryBulk != null)
                        {
                            memoryBulkDestination = managedMemoryBulk.ObtainArray();
                        }
                        fastLoadUserCallback  = callback;
                        fastLoadUserCallbackUserState = callbackUserState;
                        fastLoadUserCallbackViaThreadPool = callbackViaThreadPool;

                        // PreloadCallback runs on completion and fills plainMemoryBulk or
                        // managedMemoryBulk. Until then, FromMemory blocks readers on
                        // fastLoadAsyncTask.
                        fastLoadAsyncTask
                            = fastloader.SetupRequest(fileName, memoryBulkDestination, alignedOffsetInFile, alignedLength, PreloadCallback, null);

                        return true;
                    }
                    catch (Exception e)    // this may not be enough
                    {
                        // Rolls back the in-progress state so readers do not wait on a task that
                        // never started.
                        fastLoadInProgress = false;
                        fastLoadAsyncTask = null;
                        if (managedMemoryBulk != null)
                        {
                            managedMemoryBulk.ReleaseArray();
                        }
                        DropInMemory();
                        Log.LogWarning(LogEvent.bulkDataRandomProblem, "Failed to setup FastLoad", e);
                        return false;
                    }
                }
            }          // end lock lockObject

        }

        /// <summary>
        /// Tele: make a copy as an object.... caveat, although 'this' does not hold the header anymore, the
        /// returned object contains a reference to the primitiveArray: there is no copy there
        /// </summary>
        /// <param name="offset">offset into this bulk</param>
        /// <param name="length">length of the section</param>
        /// <param name="ignoreMemoryEfficiency">When the caller absolutely wants a new BulkDataRandom on the file</param>
        /// <returns>a new object (either a BulkDataRandom on file without a primitiveArray or a BulkDataWindow in all other cases</returns>
        public virtual IBulkData MakeBulkDataWindow(long offset, long length, bool ignoreMemoryEfficiency)
        {
            // Compressed data cannot be windowed on the file, because the offsets refer to
            // decompressed bytes.
            bool useFile = fileName != null && !IsCompressed;
            if (useFile && !ignoreMemoryEfficiency)
            {
                // If the data is in memory or being loaded, a window over this instance reuses
                // that memory instead of reopening the file.
                useFile = (plainMemoryBulk == null) && (managedMemoryBulk == null) && !fastLoadInProgress;
            }

            if (useFile)
            {
                BulkDataRandom bdr = new BulkDataRandom();
                // The new instance opens the file lazily on first read, because the stream passed
                // is null.
                bdr.Init(bulkOffset + offset, length, null, fileName);
                return bdr;
            }
            else
            {
                IBulkDataWindow window = new BulkDataWindow();
                // The window keeps a reference to this instance and its memory, with no copy. This
                // instance must outlive the window.
                window.Init(offset, length, (IBulkData)this);
                return (IBulkData)window;
            }
        }
        #endregion


        #region Teleological attributes
        /// <summary>
        /// If this class is asked to provide an inMemory copy of the bulkdata, the class knows who allocated 
        /// that inMemory copy (namely the caller). If the caller does not take any precautions (other than asking for it) 
        /// memory might accumulate fast; it is convenient for the caller if this class can release the inMemory based on predefined rules.
        /// Normally, it will release the inMemory copy, as soon as the last byte of the remaining bytes to read from the original read request
        /// has been copied from memory to the caller.
        /// A similar, but different situation exists if the caller has requested the inMemory byte buffer: here too, the bulkdata class can
        /// release the memory buffer
        /// These situations cannot be handled simultaneously, so a caller must specify at which time a bulkdata is allowed to release the
        /// memory buffer. If both conditions are on, the memory buffer will be released as soon as possible (but not before).
        /// </summary>
        public virtual bool AutoReleaseInMemoryAfterRead
        {
            get
            {
                return autoReleaseInMemoryAfterRead;
            }

            set
            {
                autoReleaseInMemoryAfterRead = value;
            }
        }

        public virtual bool AutoRealignZeroOffset
        {
            set
            {
                autoRealignZeroOffset = value;
                // Realignment moves the bytes in place, length bytes from alignmentOffset down to
                // 0. It only applies if data is in memory now. Otherwise PreloadCallback does it
                // later.
                if (autoRealignZeroOffset && alignmentOffset > 0)
                {
                    Array inMemory = FromMemory();
                    if (inMemory != null)
                    {
                        // move the content to the start of the buffer
                        Buffer.BlockCopy(inMemory, alignmentOffset, inMemory, 0, (int)length);
                        if (managedMemoryBulk != null)
                        {
                            managedMemoryBulk.ReleaseArray();
                        }
                        alignmentOffset = 0;
                    }
                }
            }
            get
            {
                return autoRealignZeroOffset;
            }
        }

        /// <summary>
        /// Releases the inMemory bytes (if they are inMemory in the first place, no energy is lost)
        /// or if the fallback is not available.
        /// </summary>
        /// <param name="dropAlways">If true, drop always, if false drop only when the stream is open</param>
        public virtual void ReleaseInMemory(bool dropAlways)
        {
            // With dropAlways false, memory is only dropped when a stream or file can supply the
            // bytes again.
            if (dropAlways || (stream != null) || (fileName != null))
            {
                DropInMemory();
            }
        }

        /// <summary>
        /// Tele: granted that this primitive array is used, this method makes it possible
        /// to shortcut grandchild -> child
        /// </summary>
        /// <param name="theOffset"></param>
        /// <param name="theLength"></param>
        /// <returns></returns>
        public virtual IPrimitiveArray GetManagedMemoryBulk(out long theOffset, out long theLength)
        {
            // Called only to wait for a pending fastLoad. The array obtained is released
            // immediately.
            Array inMemory = FromMemory();
            if (inMemory != null)
            {
                if (managedMemoryBulk != null)
                {
                    managedMemoryBulk.ReleaseArray();
                }
            }

            // The caller must index the returned array from theOffset, not from 0.
            theOffset = alignmentOffset;
            theLength = length;

            return managedMemoryBulk;
        }

        /// <summary>
        /// Tele: granted that this plain memory bulk is used, this method
        /// should save time.
        /// </summary>
        /// <param name="theOffset"> Offset (normally 0)</param>
        /// <param name="theLength">realLength normally Size</param>
        /// <returns>the plainMemoryBulk for this BulkData</returns>
        public virtual Array GetPlainMemoryBulk(out long theOffset, out long theLength)
        {
            // For plain memory, the offset is usually 0 after realignment but can be non-zero if
            // AutoRealignZeroOffset is off.
            theOffset = alignmentOffset;
            theLength = length;

            return plainMemoryBulk;
        }

        /// <summary>
        /// Tele (actually Admin or Teleo)
        /// 
        /// Returns 'false' if the resource is not in memory yet (file not yet loaded into memory, unknown when
        /// using a stream...) So a caller might opt to use the stream for the first access (instead of 
        /// loading into memory just to be able to examine headers). In a multi-thread setup, it makes sense
        /// to prioritize the jobs which will block the least first... so based on this query different threads
        /// can execute different parts of the decision tree.
        /// </summary>
        /// <returns>true only if all bytes are available</returns>
        public virtual bool AccessIsBlocking()
        {
            return AccessIsBlocking(-1);
        }


        public virtual bool AccessIsBlocking(int timeoutMilliSec)
        {
            bool timedOut;
            // Waits up to the timeout for a pending fastLoad. The return value only reports
            // whether that wait timed out.
            Array inMemory = FromMemory(timeoutMilliSec, out timedOut);
            if (inMemory != null)
            {
                if (managedMemoryBulk != null)
                {
                    managedMemoryBulk.ReleaseArray();
                }
            }
            return !timedOut;
        }
        #endregion


        #region Private copy into helpers

        public bool IsCompressed
        {
            get
            {
                // Only syntaxes set through a transfer-syntax Init or FallbackFileDicomCompressed
                // count as compressed.
                return (dicomTransferSyntax != null) && dicomTransferSyntax.IsCompressed ;  
            }
        }
        

        private void CopyInto(byte[] buffer, long offset, long size, long offsetInBuffer)
        {
            // Order matters: memory first (waiting for any fastLoad), then decompression into
            // memory, then raw stream reads.
            Array inMemory = FromMemory();

            // decompress if needed
            if ((inMemory == null) && IsCompressed)
            {
                // Decompression fills memory with the whole image once. Later reads copy from
                // memory.
                inMemory = DecompressFromStreamToMemory();
                if (inMemory == null)
                {
                    Fatal("Unable to decompress the compressed stream");
                }
            }


            if (inMemory != null)
            {
                CopyIntoFromMemory(buffer, offset, size, offsetInBuffer, inMemory);
            }
            else
            {
                CopyIntoFromStream(buffer, offset, size, offsetInBuffer);
            }
        }

        private void CopyInto(IntPtr buffer, long offset, long size, long offsetInBuffer)
        {

            Array inMemory = FromMemory();

            // decompress if needed
            if ((inMemory == null) && IsCompressed)
            {
                inMemory = DecompressFromStreamToMemory();
                if (inMemory == null)
                {
                    Fatal("Unable to decompress the compressed stream");
                }
            }

            if (inMemory != null)
            {
                CopyIntoFromMemory(buffer, offset, size, offsetInBuffer, inMemory);
            }
            else
            {
                CopyIntoFromStream(buffer, offset, size, offsetInBuffer);
            }
        }


        private void CopyIntoFromMemory(byte[] buffer, long offset, long size, long offsetInBuffer, Array bulkArray)
        {
            try
            {
                // Source index = offset in bulk + alignmentOffset. For example, offset 10 with
                // alignmentOffset 904 reads array index 914.
                Buffer.BlockCopy(bulkArray, checked((int)offset) + alignmentOffset, buffer, checked((int)offsetInBuffer), checked((int)size));
            }
            finally
            {
                // Balances the ObtainArray done in FromMemory, even when the copy throws.
                if (managedMemoryBulk != null)
                {
                    managedMemoryBulk.ReleaseArray();
                }
            }

            // Releases after a read that reaches the end of the bulk. A purely sequential reader
            // therefore frees memory after its last chunk.
            if (autoReleaseInMemoryAfterRead && ((offset + size) >= this.length))
            {
                ReleaseInMemory(false);
            }
        }

        private void CopyIntoFromMemory(IntPtr buffer, long offset, long size, long offsetInBuffer, Array bulkArray)
        {
            try
            {
                BulkDataUtil.CopyHelper(bulkArray, offset + alignmentOffset, buffer, offsetInBuffer, size);
            }
            finally
            {
                if (managedMemoryBulk != null)
                {
                    managedMemoryBulk.ReleaseArray();
                }
            }

            if (autoReleaseInMemoryAfterRead && ((offset + size) >= this.length))
            {
                ReleaseInMemory(false);
            }
        }

        private void CopyIntoFromStream(byte[] buffer, long offset, long size, long offsetInBuffer)
        {
            int returnedSize;
            
            lock (lockObject)
            {
                try
                {
                    // only skip when relevant (in preparation for 'well formed' read access)
                    if (realPosition != bulkOffset + offset)
                    {
                        realPosition = bulkOffset + offset;
                        stream.Offset = realPosition;
                        // Setting Offset is taken to reopen a closed stream, which is why the
                        // stream is marked open here.
                        isClosed = false;
                    }

                    returnedSize = checked(stream.ReadBytesExact((int)size, (int)offsetInBuffer, buffer));

                    if (returnedSize != size)
                    {
                        // The position is invalidated before failing so the next read seeks again.
                        realPosition = -1;    // do not return as valid position
                        Fatal("Random stream does not give me all the bulk (at " + offset + " asked " + size + " but got " + returnedSize + ")");
                    }
                    realPosition += size;

                    // close at actual end
                    if (realPosition >= bulkOffset + length)
                    {
                        ((IIOControl)stream).Close();
                    }
                }
                catch (System.IO.IOException exc)
                {
                    // After an IO error the position is unknown. The error is rethrown as
                    // FailException.
                    realPosition = -1;
                    throw new FailException("Error in copyInto", exc);
                }
                // the outer memory copy is explicit
            }
        }


        private unsafe void CopyIntoFromStream(IntPtr buffer, long offset, long size, long offsetInBuffer)
        {

            // Only native streams can read straight into unmanaged memory. Other streams go
            // through a managed temporary buffer.
            if (stream is INativeInputStream)
            {
                lock (lockObject)
                {
                    try
                    {
                        // only skip when relevant (in preparation for 'well formed' read access)
                        if (realPosition != bulkOffset + offset)
                        {
                            realPosition = bulkOffset + offset;
                            stream.Offset = realPosition;
                            isClosed = false;
                        }

                        int returnedSize = checked(((INativeInputStream)stream).ReadBytesExact((int)size, (int)offsetInBuffer, buffer));


                        if (returnedSize != size)
                        {
                            realPosition = -1;    // do not return as valid position
                            Fatal("Random stream does not give me all the bulk (at " + offset + " asked " + size + " but got " + returnedSize + ")");
                        }
                        realPosition += size;

                        // close at actual end
                        if (realPosition >= bulkOffset + length)
                        {
                            ((IIOControl)stream).Close();
                        }
                    }
                    catch (System.IO.IOException exc)
                    {
                        realPosition = -1;
                        throw new FailException("copyInto", exc);
                    }
                    // the outer memory copy is explicit
                }
            }
            else                   // if an infrastructure for reading directly from files has been created ...
            // do it via a memory route because you probably want to decompress
            {
                int lengthInt = checked((int)size);
                int offsetInBufferInt = checked((int)offsetInBuffer);

                // The cached array may be larger than requested. Only lengthInt bytes are copied
                // out.
                byte[] temp = ByteArrayCacheLargeEnough.Cache.Alloc(lengthInt);

                // Goes through CopyInto again, so memory or decompression is preferred if it
                // became available meanwhile.
                CopyInto(temp, offset, size, 0);

                if (offsetInBufferInt == 0)
                {
                    Marshal.Copy(temp, 0, buffer, lengthInt);
                }
                else
                {
                    Marshal.Copy(temp, 0, new IntPtr(((byte*)(void*)buffer) + offsetInBufferInt), lengthInt);
                }

                ByteArrayCacheLargeEnough.Cache.Free(ref temp);
            }
        }
        #endregion
        #region Bulk read abstract methods (virtual for overloading in subclasses, even though this class seems almost final)

        public virtual void Flush()
        {

        }


        public virtual void Close()
        {
            // Plain memory from the array cache is returned even when no stream is open.
            if (plainMemoryBulkBackToArrayCache)
            {
                PutBackInArrayCache();
            }

            if (isClosed)
                return;
            isClosed = true;
            if ((stream != null) && (stream is IIOControl))
            {
                try
                {
                    ((IIOControl)stream).Close();
                }
                catch (System.IO.IOException)
                {
                }
            }
            // Size + 1 makes every later ReadNext or SkipNext report atEnd with 0 bytes read.
            streamReadPosition = Size + 1;  // just signal that we are done with this stream, i.e. always give the 'at end' signal
            realPosition = -1;
        }


        public CompareResult Compare(IDataAttributeValue compareValue)
        {
            if (!(compareValue is IBulkData))
            {
                Fatal("Unequal compare types");
            }


            // Any two bulk values compare as equal. Contents are not compared.
            return CompareResult.Equal;
        }


        public void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            Fatal("Not implemented");
        }


        public virtual int NrOfElements
        {
            get
            {
                return 1;
            }

        }


        public virtual IDataAttributeValue Copy()
        {
            // Forces lazy file opening before copying.
            CheckForRead(0, 0, 0);

            IDataAttributeValue returnValue = DataItemsFactoryUtil.CopyHelper<BulkDataRandom>(this.GetType());
            returnValue.InitFrom(this);

            return returnValue;
        }


        int IPkgDataAttributeValue.Size
        {
            get
            {
                return (int)Size;
            }
        }


        public virtual long Size
        {
            get
            {
                return length;
            }

        }


        public virtual bool IsFixed
        {
            get
            {
                return true;
            }

        }


        public virtual long GetBulk(long max, ref byte[] bulk)
        {
            CheckForRead(0, max, 0);

            // the actual return value is not max but the number of reached bytes.
            // the caller should check for more bytes if this is less than max

            long size = Size;
            // The buffer must hold the whole bulk. The whole Size is always copied, regardless of
            // max.
            if (max < size)
            {
                Fatal("buffer too small");
            }

            CopyInto(bulk, 0, size, 0);
            return size;
        }

        public virtual long GetBulkUnsafe(long max, IntPtr buffer)
        {
            CheckForRead(0, max, 0);

            // the actual return value is not max but the number of reached bytes.
            // the caller should check for more bytes if this is less than max

            long size = Size;
            if (max < size)
            {
                Fatal("buffer too small");
            }

            CopyInto(buffer, 0, size, 0);
            return size;
        }

        public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
        {
            CheckForRead(0, numToReadMinimum, offsetInBuffer);

            if (numToReadMinimum > numToReadMaximum)
            {
                Fatal("Illegal argument (min > max)");
            }

            // Reads are clipped to what remains. numToReadMinimum is only checked against the
            // maximum, not enforced.
            long numRead = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (numRead > 0)
            {
                CopyInto(buffer, streamReadPosition, numRead, offsetInBuffer);
                streamReadPosition += numRead;
            }
            atEnd = (streamReadPosition >= Size);

            return numRead;

        }

        public virtual long SkipNext(long length, out bool atEnd)
        {
            CheckForRead(0, length, 0);

            // Skipping only moves the logical position. realPosition is untouched, so the next
            // read seeks.
            long numRead = ActualReadMax(streamReadPosition, length);

            streamReadPosition += numRead;

            atEnd = (streamReadPosition >= Size);

            // Closes the stream early once the skip reaches the end of the bulk.
            if (atEnd && !isClosed)
            {
                ((IIOControl)stream).Close();
                isClosed = true;
                realPosition = -1;
            }
            return numRead;
        }


        public virtual long NrOfBytesRead
        {
            get
            {
                return streamReadPosition;
            }
        }



        public virtual long ReadNextUnsafe(long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offset, out bool atEnd)
        {
            CheckForRead(0, numToReadMinimum, offset);

            if (numToReadMinimum > numToReadMaximum)
            {
                Fatal("Illegal argument (min > max)");
            }
            long numRead = ActualReadMax(streamReadPosition, numToReadMaximum);
            if (numRead > 0)
            {
                CopyInto(buffer, streamReadPosition, numRead, offset);
                streamReadPosition += numRead;
            }
            atEnd = (streamReadPosition >= Size);
            return numRead;
        }


        public virtual long GetBulkSegment(long offset, long length, ref byte[] bulk, long offsetInBulk)
        {
            CheckForRead(offset, length, offsetInBulk);

            long numRead = ActualReadMax(offset, length);

            if (numRead > 0)
            {
                CopyInto(bulk, offset, numRead, offsetInBulk);
            }
            return numRead;
        }


        public virtual long GetBulkSegmentUnsafe(long offset, long length, IntPtr buffer, long offsetInBuffer)
        {
            CheckForRead(offset, length, offsetInBuffer);

            long numRead = ActualReadMax(offset, length);

            if (numRead > 0)
            {
                CopyInto(buffer, offset, numRead, offsetInBuffer);
            }
            return numRead;
        }
        #endregion

        #region Bulk read implemented methods


        public string Ident
        {
            get
            {
                // Double-checked lazy init. The unlocked read is only a shortcut, and the value is
                // built once under the lock.
                if (bulkdataIdent != null)
                {
                    return bulkdataIdent;
                }

                lock (lockObject)
                {
                    if (bulkdataIdent == null)
                    {
                        bulkdataIdent = BulkDataUtil.ConstructIdentFromFile("BulkDataRandom", fileName, bulkOffset);
                    }

                    return bulkdataIdent;
                }
            }
        }


        public void Dispose()
        {
            // Suppressing finalization first means Dispose(false) never runs after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (lockObject)
            {
                // Only on explicit Dispose are other objects (the memory manager and the stream)
                // touched. The finalizer path below only returns a cached plain buffer.
                if (disposing)
                {
                    DropInMemory();
                    if (!isClosed)
                    {
                        isClosed = true;
                        if ((stream != null) && (stream is IIOControl))
                        {
                            try
                            {
                                ((IIOControl)stream).Close();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                    }
                }
                else
                {
                    if (plainMemoryBulkBackToArrayCache)
                    {
                        PutBackInArrayCache();
                    }
                }

                // Dropping the reference means CheckForRead would reopen the file by name on a
                // later read.
                stream = null;       // so that it can be garbage collected
            }
        }
        #endregion

        #region Private helpers

        private Array FromMemory()
        {
            bool timedOut;
            return FromMemory(-1, out timedOut);
        }

        /// <summary>
        /// Waits for a pending fastLoad, then returns the in-memory array, or null if the bytes
        /// must come from the stream. A non-null result from managedMemoryBulk comes from
        /// ObtainArray, so every caller must call managedMemoryBulk.ReleaseArray once it is done
        /// with it.
        /// </summary>
        private Array FromMemory(int timeoutMilliSec, out bool timedOut)
        {
            WaitHandle waitHandle = null;
            IAsyncResult loadAsyncTask = null;
            // Only the wait handle is taken under the lock. The wait itself happens outside the
            // lock so other threads can still use this object while the load runs.
            lock (lockObject)
            {
                if (fastLoadInProgress)
                {
                    loadAsyncTask = fastLoadAsyncTask;
                    if ((loadAsyncTask != null) && !(loadAsyncTask.IsCompleted))
                    {
                        waitHandle = loadAsyncTask.AsyncWaitHandle;
                    }
                }
            }

            if (waitHandle != null)
            {
                // A negative timeout means wait without limit. The loader's priority is raised
                // first because this thread is now blocked on it.
                if (timeoutMilliSec < 0)      // wait infinitely long
                {
                    fastloader.BoostPriority(loadAsyncTask);       // because the thread will block now
                    waitHandle.WaitOne();
                }
                else                          // wait till the indicated timeout
                {
                    // On timeout it returns null with timedOut set. Callers cannot tell this null
                    // from "not in memory" unless they check timedOut.
                    bool timelyLoaded = waitHandle.WaitOne(timeoutMilliSec, false);
                    if (!timelyLoaded)
                    {
                        timedOut = true;
                        return null;
                    }
                }
            }

            timedOut = false;
            lock (lockObject)
            {
                if (plainMemoryBulk != null)
                {
                    return plainMemoryBulk;
                }
                else if (managedMemoryBulk == null)
                {
                    return null;
                }
                else
                {
                    Array returnValue = managedMemoryBulk.ObtainArray();
                    // ObtainArray returned null. The managed copy is forgotten, and the file
                    // stream is reopened lazily so the caller's fallback to stream reading works.
                    if (returnValue == null)
                    {
                        if (LogEvent.bulkDataRandomProblem.IsOn)
                        {
                            Log.LogInfo(LogEvent.bulkDataRandomProblem, "MemoryManager has dropped the InMemory for " + fileName);
                        }
                        managedMemoryBulk = null;

                        // if the stream still exists: use it; otherwise: reinitiate infrastructure explicitly 
                        if ((stream == null) && (fileName != null))
                        {
                            // A length of 0 here would make CheckForRead use the whole file
                            // length.
                            CheckForRead(0, length, 0);      // open everything on file as if this were the first access
                        }
                    }
                    // Null in this branch makes the caller read from the stream instead.
                    return returnValue;
                }
            }       // end lock lockObject
        }


        private void DropInMemory()
        {
            // Managed memory is destroyed, not merely released. Plain memory goes back to the
            // cache only if this instance took it from there.
            if (managedMemoryBulk != null)
            {
                managedMemoryBulk.Destroy();
                managedMemoryBulk = null;
            }
            else if (plainMemoryBulk != null)
            {
                if (plainMemoryBulkBackToArrayCache)
                {
                    PutBackInArrayCache();
                }
                plainMemoryBulk = null;
            }
        }

        private void PutBackInArrayCache()
        {
            // Only byte[] buffers came from the byte-array cache. Any other plain array is just
            // dropped.
            byte[] byteBulk = plainMemoryBulk as byte[];   // no casting?
            plainMemoryBulk = null;

            if (byteBulk != null)
            {
                ByteArrayCacheExactSize.Cache.Free(ref byteBulk);
            }
        }

        /// <summary>
        /// Example callback for fastLoads. Setus the preLoadJob to completed when the file has been read into memory
        /// </summary>
        /// <param name="asyncTask"></param>
        private void PreloadCallback(IAsyncResult asyncTask)
        {

            // Runs on the fast loader's completion, probably on another thread. Every failure is
            // caught here so the in-progress flag is always cleared.
            try
            {
                Array memoryBulkSource = null;
                int plainOffset = -1;
                int internalCompleted = -1;
                long lengthCheck = -1;

                // plainOffset is added to the offset already computed in SetupFastLoad, because
                // the loader can place data further into the array than requested.
                FastFileLoader.GetResult(asyncTask, ref memoryBulkSource, ref plainOffset, ref internalCompleted);

                if (!IsCompressed)
                {
                    // Must be at least the bytes needed from the array start. For example, with
                    // length 1000 and alignmentOffset 24, at least 1024 bytes must be loaded.
                    lengthCheck = length + alignmentOffset;
                }
                else
                {
                    lengthCheck = compressedLength + alignmentOffset;
                }

                if (internalCompleted < lengthCheck)
                {
                    Fatal("FastLoad BulkResult incomplete (" + internalCompleted + " i.s.o. " + lengthCheck + ")");
                }

                // From here on, alignmentOffset is the index of the first bulk byte in the loaded
                // array.
                alignmentOffset += plainOffset;

                if (!IsCompressed)
                {
                    if (managedMemoryBulk == null)
                    {
                        // Without a memory manager, the loader's own array becomes the plain
                        // in-memory copy.
                        plainMemoryBulk = memoryBulkSource;
                    }
                    // else is already in the right managedMemoryBulk (stored by the fastLoad callback)

                    // test case for alignmentOffset
                    if (autoRealignZeroOffset && (alignmentOffset != 0))
                    {
                        // move the content to the start of the buffer
                        Buffer.BlockCopy(memoryBulkSource, alignmentOffset, memoryBulkSource, 0, (int)length);
                        // After the shift, reads index the array from 0. Leaving the array
                        // unshifted and the offset non-zero is equally valid for
                        // CopyIntoFromMemory.
                        alignmentOffset = 0;
                    }
                }

                // un-compress asynchronously if this shortcut or teleological.... is active
                else
                {
                    IDecompressEngine decompressEngine = Broker.CreateInstance("IDecompressEngine", "DEFAULT") as IDecompressEngine;
                    try
                    {
                        decompressEngine.InitDecompressorEngine(format, bitsAllocated, colorInterpretation, planarConfiguration, checked((int)length));

                        // Holds the stripped, contiguous compressed bytes. It is sized from
                        // compressedLength because stripping only ever shrinks the data.
                        byte[] tempBytes = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)compressedLength));
                        // Updated by StripDicomSyntax to the stripped size, which is what the
                        // decompressor must be told.
                        int compressedLengthInt = checked((int)compressedLength);

                        if (dicomSyntaxCompressed)
                        {
                            StripDicomSyntax((byte[])memoryBulkSource, tempBytes, alignmentOffset, ref compressedLengthInt);
                        }
                        else
                        {
                            Buffer.BlockCopy(memoryBulkSource, alignmentOffset, tempBytes, 0, compressedLengthInt);
                        }

                        // is it efficient to ignore the new allocated inMemoryBulk if already exists in memory???
                        byte[] decompressedMemoryBulk = null;
                        if (managedMemoryBulk == null)
                        {
                            decompressedMemoryBulk = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)length));
                        }
                        else if (memoryBulkSource is byte[])
                        {
                            // Decompresses into the same managed array that held the compressed
                            // data. This works because the compressed bytes were already copied
                            // out to tempBytes.
                            decompressedMemoryBulk = (byte[])memoryBulkSource;
                        }
                        else
                        {
                            Fatal("Managed memory internal array is not of type byte");
                        }

                        int actualLength = decompressEngine.Decompress(tempBytes, compressedLengthInt, ref decompressedMemoryBulk, 0);
                        ByteArrayCacheLargeEnough.Cache.Free(ref tempBytes);

                        tempBytes = null;  // no need to test for dispose, 100% certainly not managed here

                        // A size mismatch only drops the memory and logs. Later reads then fall
                        // back to the file.
                        if (actualLength != length)
                        {
                            DropInMemory();
                            Log.LogWarning(LogEvent.bulkDataRandomProblem, "In Callback, Failure during decompression");
                        }
                        else if (managedMemoryBulk == null)
                        {
                            plainMemoryBulk = decompressedMemoryBulk;
                        }
                        // else it is in the managedMemoryBulk already

                        alignmentOffset = 0;        // set up for future reads (other than the initial fastLoad one)

                    }
                    catch (Exception e)
                    {
                        DropInMemory();
                        Log.LogWarning(LogEvent.bulkDataRandomProblem, "In Callback, Failure during decompression " + e.Message, e);
                    }
                }

                if (LogEvent.bulkDataRandomDetails.IsOn)
                {
                    Log.LogInfo(LogEvent.bulkDataRandomDetails, "Callback completed for FastLoad on file " + fileName +
                        ((managedMemoryBulk == null) ? " without using" : " via") + " memoryManager");
                }

            }
            catch (Exception e)
            {
                DropInMemory();
                Log.LogWarning(LogEvent.bulkDataRandomProblem, "In Callback, Failure during FastLoad", e);
            }
            finally
            {
                // Cleared before the user callback runs, so the callback can read this bulk
                // without blocking in FromMemory.
                fastLoadInProgress = false;
                fastLoadAsyncTask = null;

                if (managedMemoryBulk != null)
                {
                    // Balances the ObtainArray in SetupFastLoad, which handed the array to the
                    // loader.
                    managedMemoryBulk.ReleaseArray();
                }
            }

            // The user callback is raised even after a failure. It should check AccessIsBlocking
            // or read and expect the file fallback.
            if (fastLoadUserCallback != null)
            {
                if (fastLoadUserCallbackViaThreadPool)
                {
                    // Via the thread pool, the loader thread is freed at once. IndirectCallback
                    // exists only to match the WaitCallback signature.
                    ThreadUtil.StartInThreadPool(this.IndirectCallback, fastLoadUserCallbackUserState);
                }
                else
                {
                    fastLoadUserCallback(this, fastLoadUserCallbackUserState);
                    fastLoadUserCallbackUserState = null;
                }
            }
        }

        /// <summary>
        /// This method wrapper is used for when a startInThreadPool call is used for the callback
        /// Unfortunately, that method insists on comparing WaitCallback types: it does not allow
        /// base class TypeEquals like all other LangLib routines. anyway...
        /// </summary>
        /// <param name="fastLoadUserCallbackUserState"></param>
        private void IndirectCallback(object fastLoadUserCallbackUserState)
        {
            fastLoadUserCallback(this, fastLoadUserCallbackUserState);
            // This clears the parameter, not the field. The field keeps its state after a
            // thread-pool callback.
            fastLoadUserCallbackUserState = null;
        }


        /// <summary>
        /// Method (for now) only used in PreloadCallback.
        /// 
        /// Takes a DICO encapsulated Planes compressed stream (offset, 1, length) with stream and strips the
        /// Tags and lengths to return a continuous compressed byte stream
        /// 
        /// </summary>
        /// <param name="source">The encapsulated compressed byte stream</param>
        /// <param name="target">The continuous compressed byte stream</param>
        /// <param name="offset">Position of the first bytes (known to be in a tag)</param>
        /// <param name="length">length of the source to skip from</param>
        private void StripDicomSyntax(byte[] source, byte[] target, int offset, ref int length)
        {
            // Strips DICOM encapsulation: each fragment starts with an 8-byte item header, the tag
            // (FFFE,E000) as little-endian bytes fe ff 00 e0 and then a 32-bit little-endian
            // length. The payloads are concatenated into target. On return, length holds the
            // number of bytes written to target.
            int remainLength = length;

            // Fewer than 8 bytes cannot hold an item header, so the loop is skipped and all bytes
            // are copied as they are below.
            bool done = remainLength < 8;
            int sourceOffset = offset;
            int targetOffset = 0;

            while (!done)
            {
                int tagLength;
                if (source[sourceOffset] == 0xfe &&
                    source[sourceOffset + 1] == 0xff &&
                    source[sourceOffset + 2] == 0 &&
                    source[sourceOffset + 3] == 0xe0)
                {
                    // Little-endian length. For example, bytes 0c 00 00 00 give a fragment of 12
                    // bytes, so 8 + 12 = 20 source bytes are consumed and 12 bytes are written.
                    tagLength = source[sourceOffset + 4] +
                        (source[sourceOffset + 5] << 8) +
                        (source[sourceOffset + 6] << 16) +
                        (source[sourceOffset + 7] << 24);
                    sourceOffset += 8;
                    remainLength -= 8;

                    // Clamped so a header that claims more than is left never reads beyond the
                    // compressed length.
                    if (tagLength > remainLength)
                    {
                        tagLength = remainLength;
                    }
                    Buffer.BlockCopy(source, sourceOffset, target, targetOffset, tagLength);
                    sourceOffset += tagLength;
                    targetOffset += tagLength;
                    remainLength -= tagLength;
                    if (remainLength < 8)
                    {
                        done = true;
                    }
                }
                else
                {
                    // Anything that does not start with an item tag ends the scan. The remainder
                    // is copied unchanged below.
                    done = true;
                }
            }

            // if something failed... take the rest anyway
            if (remainLength > 0)
            {
                // Bytes left after the last whole header, or after a non-item tag, are appended
                // verbatim. Target must therefore be at least as large as the input length.
                Buffer.BlockCopy(source, sourceOffset, target, targetOffset, remainLength);
                targetOffset += remainLength;
            }
            length = targetOffset;
        }


        private void CheckForInit(long offset, long length)
        {
            // Init may run only once on an instance. FallbackFile may follow a memory Init,
            // because CheckForFallback only rejects an existing stream.
            if ((stream != null) || (plainMemoryBulk != null) || (managedMemoryBulk != null))
            {
                FatalAlreadyInitialized();
            }
            if ((offset < 0) || (length < 0))
            {
                Fatal("Illegal negative Init values");
            }
        }

        private void CheckForFallback(long offset)
        {
            if (stream != null)
            {
                FatalAlreadyInitialized();
            }
            if (offset < 0)
            {
                Fatal("Illegal negative offset value");
            }
        }


        private void CheckForRead(long offset, long length, long offsetInTarget)
        {
            // if in lazy mode, first read on a file or stream which must be prepared
            // maybe: lazy fall back a possibly new stream...
            if ((plainMemoryBulk == null) && (managedMemoryBulk == null) && (stream == null))
            {
                if (fileName == null)
                {
                    FatalNotInitialized();
                }
                else
                {
                    try
                    {
                        // stream positioned at the start => into the 'wrong' (first) fragment
                        IRandomAccessByteInputStream realStream
                            = new RandomAccessFileByteInputStream(fileName) ;

                        // make sure we only read our bulk data, even if there are other items following
                        Init(bulkOffset, (this.length > 0) ? this.length : realStream.Length, realStream, fileName);
                    }
                    catch (System.IO.IOException exc)
                    {
                        throw new FailException("Illegal fileName for BulkDataRandom", exc);
                    }
                }
            }
            // sanity check
            if ((offset < 0) || (length < 0) || (offsetInTarget < 0))
            {
                Fatal("Illegal argument (negative size)");
            }
            return;
        }


        /// <summary>
        /// Returns the number of bytes which can be read by a read operation,
        /// starting at offset into the bulk, with a maximum of max.
        /// </summary>
        /// <param name="offset">Offset at which to read</param>
        /// <param name="max">Maximum number to read from offset</param>
        /// <returns>Actual max availble for reading</returns>
        private long ActualReadMax(long offset, long max)
        {
            // Clamps a read to the bulk. For example, with Size 100, offset 90 and max 20 the
            // result is 10, and with offset 120 it is 0.
            long bulkSize = Size;
            if (bulkSize - offset < max)
            {
                long persistLength = bulkSize - offset ;
                if (persistLength < 0)
                {
                    persistLength = 0;
                }
                return persistLength ;
            }
            else
            {
                return max;
            }
        }


        /// <summary>
        /// Fail due to not being initialized
        /// </summary>
        private void FatalNotInitialized()
        {
            throw new FailException("BulkDataRandom not initialized");
        }


        /// <summary>
        /// Fail due to being initialized more than once.
        /// </summary>
        private void FatalAlreadyInitialized()
        {
            throw new FailException("BulkDataRandom already initialized");
        }


        /// <summary>
        /// Fail with a String
        /// </summary>
        /// <param name="problem">String with problem</param>
        private void Fatal(string problem)
        {
            throw new FailException("BulkDataRandom: " + problem);
        }
        #endregion

        #region private decompress engine user

        private Array DecompressFromStreamToMemory()
        {
            if (dicomSyntaxCompressed)
            {
                return DecompressFromDicomStreamToMemory();
            }
            else
            {
                return DecompressFromCompressedStreamToMemory();
            }

        }

        private Array DecompressFromCompressedStreamToMemory()
        {
            // get all the compressed bytes
            byte[] compressedStream = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)compressedLength));
            // All compressed bytes are read in one go. compressedLength must therefore fit in an
            // int and in the bytes after bulkOffset.
            CopyIntoFromStream(compressedStream, 0, compressedLength, 0);

            IDecompressEngine decompressor = Broker.CreateInstance("IDecompressEngine", "DEFAULT") as IDecompressEngine;
            decompressor.InitDecompressorEngine(format, bitsAllocated, colorInterpretation, planarConfiguration, checked((int)length));

            byte[] decompressedStream = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)length));

            int numDecompressed
                = decompressor.Decompress(compressedStream, checked((int)compressedLength), ref decompressedStream, 0);

            // A short decompression is fatal, as in the DICOM path.
            if (numDecompressed != length)
            {
                Fatal("In DecompressFromStreamToBuffer, Failure during decompression");
            }

            ByteArrayCacheLargeEnough.Cache.Free(ref compressedStream);

            compressedStream = null;  // no need to test for dispose, 100% certainly not managed here

            if (!isClosed)
            {
                try
                {
                    ((IIOControl)stream).Close();
                }
                catch (System.IO.IOException)
                {
                }
                isClosed = true;
                realPosition = -1;
            }


            // The decompressed image is released after the read that reaches the end, because
            // auto-release is switched on.
            plainMemoryBulk = decompressedStream;
            autoReleaseInMemoryAfterRead = true;
            return plainMemoryBulk;
        }

        private Array DecompressFromDicomStreamToMemory()
        {
            IBulkDataCompressedStream bulkCompressedStream
                = Broker.CreateInstance("IBulkDataCompressedStream", "DEFAULT") as IBulkDataCompressedStream;

            // Positions the stream at the first fragment tag. The compressed-stream reader parses
            // fragments itself from there.
            stream.Offset = bulkOffset;
            isClosed = false;
            if (oneCompressedFrameInAMultiFrame)
            {
                bulkCompressedStream.InitForOneFrameInMultiFrame(stream, dicomTransferSyntax.TransferSyntaxUID,
                               numberOfColorComponents,
                               bitsAllocated, colorInterpretation,
                               planarConfiguration, checked((int)length),
                               false); // we do not know how much data is in the stream. We only know the length of the decompressed data 
            }
            else
            {
                bulkCompressedStream.Init(stream, dicomTransferSyntax.TransferSyntaxUID,
                                         numberOfColorComponents,
                                         1,       // planesPerFrame: only one in a multiframe one-plane at a time grayscale
                                         bitsAllocated, colorInterpretation, planarConfiguration,
                                         checked((int)length),
                                         false); // we do not know how much data is in the stream. We only know the length of the decompressed data

            }

            byte[] memBulk = null;
            IPrimitiveArray pArrayBulk = null;

            // This local shadows the field. It only decides below whether the result is stored as
            // plain or managed memory.
            bool plainMemoryBulkBackToArrayCache = false;

            if (randomOnStreamMemoryFactory != null)
            {
                pArrayBulk = randomOnStreamMemoryFactory.CreatePrimitiveArray(null, typeof(byte), checked((int)length));
                if (pArrayBulk != null)
                {
                    memBulk = (byte[])pArrayBulk.ObtainArray();
                    // The memory manager may throw this buffer away. FromMemory then sees a null
                    // array and falls back to the file.
                    pArrayBulk.Policy = ((IMemoryManagerEx)randomOnStreamMemoryFactory).ReusePolicyThrowAway;
                    pArrayBulk.MemoryStatus = MemoryObject.InMemory;
                }
            }

            if (memBulk == null)
            {
                plainMemoryBulkBackToArrayCache = true;
                memBulk = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)length));
            }

            bool atEnd;
            // Decompressed bytes are pulled in one call. Anything short of length is fatal.
            long sizeRead = bulkCompressedStream.ReadNext(length, length, ref memBulk, 0, out atEnd);

            if (sizeRead != length)
            {
                Fatal("BulkData did not compress: expected " + length + " but got " + sizeRead + " bytes");
            }

            if (!isClosed)
            {
                try
                {
                    ((IIOControl)stream).Close();
                }
                catch (System.IO.IOException)
                {
                }
                isClosed = true;
                realPosition = -1;
            }

            if (plainMemoryBulkBackToArrayCache)
            {
                plainMemoryBulk = memBulk;
                autoReleaseInMemoryAfterRead = true;
            }
            else
            {
                managedMemoryBulk = pArrayBulk;
                // Managed memory is kept under the memory manager's policy instead of being
                // auto-released after a read.
                autoReleaseInMemoryAfterRead = false;
            }
            return memBulk;

        }
        #endregion

    }
}

/*
 * BulkDataWindow exposes a fixed sub-range of a base bulk, starting at windowOffset and running
 * windowLength bytes, as a bulk of its own with whole, random-segment and sequential stream reads.
 * Init checks the range and resolves a random-access source through GetBulkData: the base itself
 * if it already supports random access, otherwise a full in-memory copy of it. Every read passes
 * through one of the two FromBase overloads, which turn window-relative offsets into base offsets
 * by adding windowOffset. Stream reads share the streamReadPosition cursor, while format, filler
 * and native queries are forwarded to the base bulk when it supports them.
 */
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;

/// <summary>
/// This is a class offering a window of bulkdata currently inside
/// some larger bulk. It implements IBulkData so it can also be used outside of
/// IO objects.
/// </summary>
public class BulkDataWindow : IIOControl, INativeBulkData, IBulkDataWindow, IPkgDataAttributeValue,
    IBulkDataAccessUnsafe, IBulkDataAccess, IBulkDataFormatNegotiate, IBulkDataStreamAccessUnsafe,
    IBulkDataStreamAccess, IBulkDataRandomAccessUnsafe, IBulkDataRandomAccess, IBulkDataIdent,
    IBulkData, IDataAttributeValue
{
    /// <summary>
    /// Read methods test this field to decide whether Init has run, and the finalizer clears it.
    /// </summary>
    private IBulkData baseBulk; // is set to null when baseBulk is no longer used, also used for initialization check.
    /// <summary>
    /// Start of the window in base-bulk coordinates; Init guarantees that windowOffset plus
    /// windowLength does not exceed the base size.
    /// </summary>
    private long windowOffset;
    private long windowLength;
    /// <summary>
    /// Resolved read source, which is either baseBulk itself or a full copy of it; Init tests this
    /// field, not baseBulk, to reject a second initialization.
    /// </summary>
    private IBulkData bulk;

    /// <summary>
    /// Cursor shared by ReadNext, ReadNextUnsafe and SkipNext, relative to the window start and
    /// kept between 0 and windowLength; random-segment reads neither use nor move it.
    /// </summary>
    private long streamReadPosition;

    private string bulkdataIdent; // ident is only calculated on demand, can be null when still uninitialized.


    /// <summary>
    /// Init the BulkDataWindow, with the 'window' started at the offset and thebase bulk given inside the 
    /// length.
    /// ThisBaseBulk is used in the constructed object and must NOT be used by anyone else.
    /// </summary>
    /// <param name="offset">WindowOffset</param>
    /// <param name="length">WindowLengthe</param>
    /// <param name="thisBaseBulk">The underlying (original) bulk, including it\'s own size.</param>
    public virtual void Init(long offset, long length, IBulkData thisBaseBulk)
    {
        if (bulk != null)
        {
            throw new SystemException("BulkData already initialized");
        }
        if (offset < 0)
        {
            throw new FailException("Offset < 0 for BulkDataWindow");
        }
        if (length < 0)
        {
            throw new FailException("Illegal length for BulkDataWindow");
        }
        // Example: with a base size of 100, offset 90 and length 20 throw because 110 is over 100,
        // while offset 90 and length 10 are accepted and the window ends exactly at the base end.
        if (offset + length > thisBaseBulk.Size)
        {
            throw new FailException("Offset + length of BulkDataWindow bigger than base bulk size.");
        }
        windowOffset = offset;
        windowLength = length;
        baseBulk = thisBaseBulk;
        // The source is resolved eagerly, so a base without random access is copied in full during
        // Init, and a NotEnoughResourcesException during that copy reaches the caller as a
        // FailException.
        bulk = GetBulkData();
    }


    /// <summary>
    /// Only a base implementing IBulkDataRandomOnStream can report false; any other base counts as
    /// true random access.
    /// </summary>
    public bool RandomAccessIsTrueRandom
    {
        get
        {
            bool result = true;
            IBulkDataRandomOnStream b = baseBulk as IBulkDataRandomOnStream;
            if (b != null)
            {
                result = b.RandomIsTrueRandom;
            }
            return result;
        }
    }


    /// <summary>
    /// Returns not-equal for every argument, including this same instance.
    /// </summary>
    public CompareResult Compare(IDataAttributeValue compareValue)
    {
        return CompareResult.CompareNotEqual;
    }


    public void InitFrom(IDataAttributeValue dataAttributeValue)
    {
        throw new FailException("Not implemented");
    }


    /// <summary>
    /// Once initialized, the whole window counts as a single element.
    /// </summary>
    public virtual int NrOfElements
    {
        get
        {
            if (baseBulk == null)
            {
                throw new FailException("This object is not yet initialized");
            }
            return 1;
        }
    }


    public virtual void Flush()
    {
        if (baseBulk is IIOControl)
        {
            ((IIOControl) baseBulk).Flush();
        }
    }

    public virtual void Close()
    {
        // The base is closed only when this window reaches its end. Example: with a base of 100
        // bytes, a window at offset 60 with size 40 closes it, but one at offset 0 with size 40
        // leaves it open, so among adjacent windows only the last one closes the base.
        if (baseBulk is IIOControl && windowOffset + Size == baseBulk.Size)
        { // close the bulk when our window is at the end of the bulkdata
            ((IIOControl) baseBulk).Close();
        }
    }


    public virtual IDataAttributeValue Copy()
    {
        if (baseBulk == null)
        {
            throw new FailException("This object is not yet initialized");
        }
        // The copy is created from the runtime type, so a subclass instance yields a subclass
        // copy, and it is then filled through InitFrom.
        IDataAttributeValue result = (DataItemsFactoryUtil.CopyHelper<BulkDataWindow>(GetType()));
        result.InitFrom(this); 
        return result;
    }

    int IPkgDataAttributeValue.Size
    {
        get
        {
            return (int)Size;
        }
    }

    /// <summary>
    /// The finalizer only drops the references to the base and the resolved bulk; it does not flush
    /// or close anything.
    /// </summary>
    ~BulkDataWindow()
    {
        baseBulk = null;
        bulk = null;
    }


    public virtual long Size => windowLength;

    public virtual bool IsFixed => true;

    public virtual long GetBulk(long max, ref byte[] buffer)
    {
        if (baseBulk == null)
        {
            throw new FailException("BulkData not initialized");
        }
        // The whole window must fit into the buffer. Example: a 50-byte window with max 40 throws,
        // while max 64 reads 50 bytes to buffer index 0.
        long size = Size;
        if (max < size)
        {
            throw new FailException("buffer too small");
        }
        return FromBase(0, size, buffer, 0);
    }


    public virtual long GetBulkUnsafe(long max, IntPtr buffer)
    {
        if (baseBulk == null)
        {
            throw new SystemException("BulkData not initialized");
        }
        long size = Size;
        if (max < size)
        {
            throw new FailException("buffer too small");
        }
        return FromBase(0, size, buffer, 0);
    }


    public virtual long GetBulkSegment(long offset, long length, ref byte[] buffer, long offsetInBulk)
    {
        if (baseBulk == null)
        {
            throw new FailException("BulkData not initialized");
        }
        if (offset < 0 || length < 0)
        {
            throw new FailException("Illegal argument (negative size)");
        }

        long tr;
        long max = Size;
        // Clamps the request to the bytes left in the window. Example: with Size 100, offset 90
        // and length 20 read 10 bytes, and offset 120 gives -20, which becomes 0 so the base is
        // never called.
        if (max - offset < length)
        {
            tr = max - offset;
            if (tr < 0)
            {
                tr = 0;
            }
        }
        else
        {
            tr = length;
        }
        if (tr > 0)
        {
            // The count comes from the base read and can be lower than requested; offsetInBulk is
            // the start position in the destination buffer.
            tr = FromBase(offset, tr, buffer, offsetInBulk);
        }
        return tr;
    }


    public virtual long GetBulkSegmentUnsafe(long offset, long length, IntPtr buffer, long offsetInBuffer)
    {
        if (baseBulk == null)
        {
            throw new SystemException("BulkData not initialized");
        }
        if (offset < 0 || length < 0)
        {
            throw new FailException("Illegal argument (negative size)");
        }

        long tr;
        long max = Size;
        // Same clamping as GetBulkSegment, writing through a pointer instead of an array.
        if (max - offset < length)
        {
            tr = max - offset;
            if (tr < 0)
            {
                tr = 0;
            }
        }
        else
        {
            tr = length;
        }
        if (tr > 0)
        {
            tr = FromBase(offset, tr, buffer, offsetInBuffer);
        }
        return tr;
    }

    public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
    {
        if (baseBulk == null)
        {
            throw new FailException("BulkData not initialized");
        }
        // numToReadMinimum is only validated here; the read itself is driven by numToReadMaximum
        // and the bytes left in the window.
        if (numToReadMinimum < 0 || numToReadMaximum < 0 || numToReadMaximum < numToReadMinimum)
        {
            throw new FailException("Illegal argument (negative size)");
        }
        long max = Size;
        long tr;

        // Example: with Size 100, position 70 and maximum 50, tr becomes 30, the cursor moves to
        // 100 and atEnd is true.
        if (max - streamReadPosition >= numToReadMaximum)
        { 
            tr = numToReadMaximum;
        }
        else
        { 
            tr = max - streamReadPosition;
        }
        if (tr > 0)
        {
            tr = FromBase(streamReadPosition, tr, buffer, offsetInBuffer);
            // The cursor moves by what the base actually returned, not by the requested count.
            streamReadPosition += tr;
        }
        // An empty window, or one already read to the end, reports atEnd at once and returns 0.
        atEnd = (streamReadPosition >= max);
        return tr;
    }


    /// <summary>
    /// Moves the cursor without touching the base bulk. Example: with Size 100, position 95 and
    /// length 20, it skips 5 and sets atEnd.
    /// </summary>
    public virtual long SkipNext(long length, out bool atEnd)
    {
        if (baseBulk == null)
        {
            throw new FailException("BulkData not initialized");
        }
        if (length < 0)
        {
            throw new FailException("Illegal argument (negative size)");
        }
        long max = Size;
        long skipped;
        if (max - streamReadPosition >= length)
        {
            skipped = length;
        }
        else
        {
            skipped = max - streamReadPosition;
        }
        streamReadPosition += skipped;
        atEnd = (streamReadPosition >= max);
        return skipped;
    }


    /// <summary>
    /// Counts both read and skipped bytes, since both advance the cursor.
    /// </summary>
    public virtual long NrOfBytesRead => streamReadPosition;


    /// <summary>
    /// Same cursor logic as ReadNext, but it reads through the pointer-based FromBase overload.
    /// </summary>
    public virtual long ReadNextUnsafe(long numToReadMinimum, long numToReadMaximum, IntPtr buffer, long offsetInBuffer, out bool atEnd)
    {
        if (baseBulk == null)
        {
            throw new SystemException("BulkData not initialized");
        }
        if (numToReadMinimum < 0 || numToReadMaximum < 0 || numToReadMaximum < numToReadMinimum)
        {
            throw new FailException("Illegal argument (negative size)");
        }

        long max = Size;
        long tr;
        if (max - streamReadPosition >= numToReadMaximum)
        { 
            tr = numToReadMaximum;
        }
        else
        { 
            tr = max - streamReadPosition;
        }
        if (tr > 0)
        {
            tr = FromBase(streamReadPosition, tr, buffer, offsetInBuffer);
            streamReadPosition += tr;
        }
        atEnd = (streamReadPosition >= max);
        return tr;
    }


    public string Ident
    {
        get
        {
            // Double-checked lazy initialization: the lock on this instance keeps concurrent first
            // callers from building the ident twice.
            if (bulkdataIdent != null)
            {
                return bulkdataIdent;
            }
            string result;
            lock (this)
            {
                if (bulkdataIdent == null)
                {
                    // The ident is built from the base's ident, or from null when the base lacks
                    // IBulkDataIdent, and from windowOffset; windowLength is not part of it.
                    bulkdataIdent = BulkDataUtil.ConstructIdentForWindow("BulkdataWindow", baseBulk as IBulkDataIdent, windowOffset);
                }
                result = bulkdataIdent;
            }
            return result;
        }
    }

    public int IsBulkDataFormatSupportedForRead(string formatString)
    {
        // Only the exact current format can be read, and only as a strict pass-through; no
        // conversion is offered.
        if (CurrentBulkFormat == formatString)
        {
            return (int) BulkDataInteroperabilityLevel.CanPassThroughStrict;
        }
        else
        {
            return (int) BulkDataInteroperabilityLevel.Inoperable;
        }
    }


    public int IsBulkDataFormatSupportedForWrite(string formatString)
    {
        return (int) BulkDataInteroperabilityLevel.Inoperable;
    }

    public IBulkData GiveBulkInFormat(string formatString)
    {
        // Negotiation succeeds only for the current format, returning this window unchanged.
        if (CurrentBulkFormat == formatString)
        {
            return this;
        }
        else
        {
            throw new FailException("BulkDataWindow doesn't support negotiation to other formats than current format: " + CurrentBulkFormat + ". Requested format: " + formatString + ".");
        }
    }


    public IBulkData WriteBulkInFormat(string formatString)
    {
        throw new FailException("WriteBulkInFormat not supported.");
    }

    public string CurrentBulkFormat
    {
        get
        {
            // The format comes from the base bulk, not from the resolved copy, and a fixed
            // fallback string is used when the base cannot negotiate.
            if (baseBulk is IBulkDataFormatNegotiate)
            {
                return ((IBulkDataFormatNegotiate) baseBulk).CurrentBulkFormat;
            }
            else
            { 
                return "1.2.840.10008.1.2"; // fallback value for backwards compatible applications.
            }
        }
    }


    public byte ByteFiller
    {
        get
        {
            if (baseBulk is IBulkDataFormatNegotiate)
            {
                return ((IBulkDataFormatNegotiate) baseBulk).ByteFiller;
            }
            else
            { 
                return 0x00; // fallback value for backwards compatible applications.
            }
        }
    }

    public string NativeBulkFormat
    {
        get
        {
            // A base without INativeBulkData is taken as already native, so the current format is
            // reported.
            if (baseBulk is INativeBulkData)
            {
                return ((INativeBulkData) baseBulk).NativeBulkFormat;
            }
            else
            {
                return CurrentBulkFormat; // baseBulk is assumed native
            }
        }
    }

    public long NativeBulkSize
    {
        get
        {
            if (baseBulk is INativeBulkData)
            {
                // When the base implements INativeBulkData, this returns the base's own native
                // size rather than the window length.
                return ((INativeBulkData) baseBulk).NativeBulkSize;
            }
            else
            {
                return Size; // baseBulk is assumed native
            }
        }
    }

    /// <summary>
    /// The first call decides the source and caches it in bulk; later calls return the cached one.
    /// </summary>
    private IBulkData GetBulkData()
    {
        if (bulk == null)
        { // no bulkcopy, create a bulk myself
            if (baseBulk is IBulkDataRandomAccess)
            {
                bulk = baseBulk;
            }
            else
            {
                // The copy holds the entire base, not just the window, so windowOffset still
                // applies unchanged to reads from it.
                BulkData newbulk = new BulkData();
                newbulk.Init(baseBulk.Size);
                try
                {
                    BulkDataUtil.BulkDataCopyTo(baseBulk, newbulk);
                }
                catch (NotEnoughResourcesException e)
                {
                    throw new FailException("Bulk copy fails: " + e, e);
                }
                bulk = newbulk;
            }
        }
        return bulk;
    }


    private long FromBase(long offset, long length, byte[] buffer, long offsetInBulk)
    {
        IBulkData b1 = GetBulkData();
        if (b1 is IBulkDataRandomAccess)
        {
            // Window-relative offsets become base offsets here. Example: with windowOffset 1000, a
            // request at offset 10 reads base position 1010.
            return ((IBulkDataRandomAccess) b1).GetBulkSegment(windowOffset + offset, length, ref buffer, offsetInBulk);
        }
        return 0; // should never happen
    }

    private long FromBase(long offset, long length, IntPtr buffer, long offsetInBuffer)
    {
        IBulkData b1 = GetBulkData();
        // A base with native unsafe segment reads is used directly; otherwise the data is staged
        // through a managed array.
        if (b1 is IBulkDataRandomAccessUnsafe)
        {
            return ((IBulkDataRandomAccessUnsafe) b1).GetBulkSegmentUnsafe(windowOffset + offset, length, buffer, offsetInBuffer);
        }
        if (b1 is IBulkDataRandomAccess)
        {
            // The pooled array is at least length bytes long; the checked casts raise
            // OverflowException for lengths or offsets above int.MaxValue.
            byte[] tmpbuffer = ByteArrayCacheLargeEnough.Cache.Alloc(checked((int) length));
            long tr = FromBase(offset, length, tmpbuffer, 0);
            // BulkData must return all bytes it claims to return.
            int tr_ = checked((int) tr);
            int offsetInBuffer_ = checked((int) offsetInBuffer);
            // Copies only the bytes actually read, one at a time, starting at offsetInBuffer in
            // the native buffer.
            for (int i = 0; i < tr_; i++)
            {
                Marshal.WriteByte(buffer, offsetInBuffer_ + i, tmpbuffer[i]);
            }
            ByteArrayCacheLargeEnough.Cache.Free(ref tmpbuffer);
            return tr;
        }
        return 0; // should never happen
    }
}

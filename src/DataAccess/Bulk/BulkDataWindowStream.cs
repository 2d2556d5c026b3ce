using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using System;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;

/// <summary>
/// This is a class offering a window of bulkdata currently inside
/// some larger bulk. It implements IBulkData so it can also be used outside of
/// IO objects.
/// </summary>
public class BulkDataWindowStream : IBulkDataWindowStream, IIOControl, IPkgDataAttributeValue, INativeBulkData,
    IBulkDataStreamAccess, IBulkData, IDataAttributeValue, IBulkDataFormatNegotiate, IDisposable
{
    /// <summary>
    /// Windows chained by predecessor and successor share one underlying stream, and only the
    /// active window may read from it. leftover counts the bytes this window has not yet consumed.
    /// </summary>
    private IBulkDataStreamAccess currentStream; // is set to null when not yet initialized.
    private long windowOffset; // offset of the window
    private long windowLength; // length of the window
    private long leftover; // length of the part yet to be read
    private bool explicitClose; // indicates the bulkdata must be closed when there's no newsegment
    private bool isClosed;
    private IBulkDataWindowStream predecessor;
    private IBulkDataWindowStream successor;
    private bool active; // indicates when the predecessor has passed responsability on to me
    private bool isCompressed; //whether the stream uses a compession
    private System.Collections.Hashtable negotiatedBulks = null;

    ~BulkDataWindowStream()
    {
        Dispose(false);
    }


    ///<summary>
	/// Init the BulkDataWindow, with the 'window' started at the offset and thebase bulk given inside the 
	/// length.
	/// ThisBaseBulk is used in the constructed object and must NOT be used by anyone else.
	///</summary>
	///<param name="offset">WindowOffset. Must be left to null if iscompressed==true.</param>
	///<param name="length">WindowLength. Must be left to null if iscompressed==true.</param>
	///<param name="inputStream">The underlying (original) bulk, including it\'s own size.</param>
	///<param name="theIsCompressed">True when the input is compressed (using a proprietary compression).
    ///For dicom encapsulated compressed (i.e. JPEG) the window actually represents a piexdata-fragment.
    ///</param>
	///<param name="thePredecessor">When defining a sequence of windows the predecessoe windows is specifyed.
	///The predecessor will turn inactive when the length is read and the window is set to active when the
	///predecessor is read completely. In the latter case at offset windowoffset + windowlength + 1 in the
	///underlying bulk.
	///WARNING: A bulk inside a sequence MUST NOT call close on himself, but MUST always call close
	///on his successor windowBulk.
	///</param>
	///<param name="theSuccessor">When defining a sequence of windows the successor windows is specifyed.
	///The successor will turn active when the length is read and the window is set to avtive when the
	///predecessor is read completely.</param>
	///<param name="mustClose">The given underlyingBulk is assumed to live outside of this sequence, so to
	///close it, the sequence must do this explicitly.</param>
	///<exception cref="FailException">Exception when the parameters define a window outside
	///the underlying bulk boundaries</exception>
    public virtual void Init(long offset, long length, IBulkDataStreamAccess inputStream, bool theIsCompressed, IBulkDataWindowStream thePredecessor, IBulkDataWindowStream theSuccessor, bool mustClose)
    {
        if (currentStream != null)
        {
            throw new SystemException("BulkData already initialized");
        }
        currentStream = inputStream;
        if (currentStream == null)
        {
            throw new FailException("Illegal Init for BulkDataWindowStream (no access)");
        }
        isCompressed = theIsCompressed;
        leftover = length;
        explicitClose = mustClose;
        predecessor = thePredecessor;
        successor = theSuccessor;
        windowOffset = offset;
        windowLength = length;
        // The first window in a chain becomes active at once. Uncompressed, it must start at
        // stream offset 0, since the stream is read from its start.
        if (predecessor == null)
		{
			if (!isCompressed && offset != 0)
        	{
            	throw new FailException("The offset of the first window must be 0.");
            }
            //else every file may start with a window at his own position, and that's 
            // allowed (used by dicommultiplewindowfile)
            SetActive();
        }
        else {
            // Uncompressed windows must be contiguous: each starts exactly at the previous
            // window's OffsetEnd, so windows of lengths 10 and 20 sit at 0 and 10.
            if (!isCompressed && offset != predecessor.OffsetEnd)
            {
                throw new FailException("The current window begining does not matchthe end of the previous window.");
            }
        } 
		
		// Compressed windows skip the bounds check because offset and length are -1 there until
		// Size reads the frame size.
		if (!isCompressed)
        {
            long max = 0;
            if (currentStream != null)
            {
                max = ((IBulkData)currentStream).Size;
            }
            if (offset < 0 || length < 0 || offset + length > max)
            {
                throw new FailException("Illegal Init values for BulkDataWindowStream");
            }
        }
    }


    public virtual void SetActive()
    {
        active = true;
        if (isCompressed)
        {
            // Reading Size has a side effect here. For a compressed window it loads windowLength
            // and leftover from the stream's current frame when this window becomes active.
            long s = this.Size; // to ensure the active bulk is read for the length.
        }
    }


    ///<summary>
    /// retrieves the end offset of this window. 
    ///</summary>
    ///<exception cref="FailException">Where current window not initialized with start and length,
    ///you should not call this method (hence not initialize the bulkdata as such).
    ///</exception>
    public long OffsetEnd
    {
        get
        {
            if (isCompressed)
            {
                throw new FailException("Offset of end of window not known for compressed stream.");
            }
            return windowOffset + windowLength;
        }
    }


    ///<summary>
    /// passes the responsability to me, must be called when your previous
    /// window finished reading.
    ///</summary>
    ///<exception cref="FailException">Exception when the predecessor is not initialized
    ///</exception>
    ///<exception cref="System.IO.IOException">When Underlying stream throws another problem.
    ///</exception>
    public virtual void PassOnActive()
    {
        // PassOnActive runs when a successor wants to read. It skips whatever this window left
        // unread so the shared stream lands at the successor's start; activating first, through
        // EnsureActive, does the same up the chain.
        EnsureActive();
        if (leftover > 0)
        { // read the remaining part from base bulk
            SkipNext(leftover, out _);
        }
    }


    ///<summary>
    /// initalize a new uninitialized bulk in the specified format.
    ///</summary>
    public virtual IBulkData GiveUninitializedBulkInFormat(string formatString)
    {
        object current = null;
        if (currentStream != null)
        {
            current = currentStream;
        }
        if (current is IBulkDataFormatNegotiate)
        {
            if (((IBulkDataFormatNegotiate) current).IsBulkDataFormatSupportedForRead(formatString) != (int) BulkDataInteroperabilityLevel.Inoperable)
            {
                if (negotiatedBulks == null)
                {
                    negotiatedBulks = new System.Collections.Hashtable(1);
                }
                // One negotiated bulk per format is cached and returned uninitialized;
                // GiveBulkInFormat later initializes it.
                IBulkData tr = (IBulkData) negotiatedBulks[formatString];
                if (tr != null)
                {
                    return tr;
                }
                //Else:
                tr = new BulkDataWindowStream();
                negotiatedBulks[formatString] = tr;
                return tr;
            }
            else
            {
                throw new FailException("Internal bulk doesn't support format " + formatString);
            }
        }
        else
        {
            throw new FailException("Internal bulk doesn't bulk format negotiation.");
        }
    }


    ///<summary>Return whether initialized.
    ///</summary>
    public bool IsInitialized()
    {
        return (currentStream != null);
    }


    ///<summary>Close and open should not be called explicitly, but it is possible that
    /// a member reads more then it should read form the stream
    /// do a flush to clear the extra bufer if any with a flush!</summary>
    public virtual void Flush()
    {
        //nothing to do!
    }


    public virtual void Close()
    {
        Dispose();
    }


    ///<summary>
    /// Compare two DataAttributeValue, returns CompareResult.CompareEqual if they
    /// are absolutely equal, in all attributes of the object.
    ///</summary>
    public CompareResult Compare(IDataAttributeValue compareValue)
    {
        return CompareResult.CompareNotEqual;
    }


    public void InitFrom(IDataAttributeValue dataAttributeValue)
    {
        throw new FailException("Not implemented");
    }


    public virtual int NrOfElements
    {
        get
        {
            if (currentStream == null)
            {
                throw new FailException("Array is not yet initialized");
            }
            return 1;
        }
    }


    public virtual IDataAttributeValue Copy()
    {
        throw new FailException("Not Implemented");
    }


    int IPkgDataAttributeValue.Size
    {
        get
        {
            return (int) Size;
        }
    }


    //==============================initalizers end here. ==============
    // the following code defines the full bulk bussiness, also used by the dataattributevalues given above.

    ///<summary>
    /// ensures we are in an active state.
    ///<exception cref="FailException">Underlying bulkdata not initialized</exception>
    ///<exception cref="System.IO.IOException">Exception while reading from underlying bulk</exception>
    ///<exception cref="PkgException">Exception while reading from underlying bulk</exception> 
    ///</summary>
    private void EnsureActive()
    {
        // Activating walks back through predecessors recursively, each draining its remainder, so
        // reading a later window first skips all earlier unread data. Compressed windows never
        // trigger this.
        if (!active && (predecessor != null) && !isCompressed)
        { // see if we can become active (also for uninitialized ones)
            predecessor.PassOnActive();
        }
    }


    ///<summary>
    /// read the rest of the window without passing on the data. Just passes on the internal variables.
    /// to the underlying bulk.
    /// As we read, we calculate the smallest needed buffer
    /// or error if we are unable to place all our bytes in one buffer.
    /// <param name="numToReadMinimum">Minimum read action. i.e. don't stop until at least this amount is read.
    /// <param name="numToReadMaximum">Maximum read action. i.e. stop as soon as at least this amount is read.
    /// </summary>
    /// <summary>readNextOrSkip</summary>
    private long ReadNextOrSkip(long numToReadMinimum, long numToReadMaximum, byte[] ubuffer, long offsetInBuffer, out bool atEnd)
    {
        if (currentStream == null)
        {
            throw new FailException("BulkData not initialized");
        }
        if (numToReadMinimum < 0 || numToReadMaximum < 0 || numToReadMaximum < numToReadMinimum)
        {
            throw new FailException("Illegal argument (negative size)");
        }
        //make ourselves we get the read action
        long tr = 0;
        EnsureActive();
        // The read is clipped to what remains in the window, and the minimum is lowered to match,
        // e.g. leftover 5 with minimum 8 and maximum 10 becomes 5 and 5.
        if (leftover < numToReadMaximum)
        { //we need only read the remaining part, make sure our tr is consistent!
            numToReadMaximum = leftover;
            if (numToReadMinimum > numToReadMaximum)
            {
                numToReadMinimum = numToReadMaximum;
            }
        }
        if (leftover > 0)
        { 
            if (ubuffer != null)
            {
                tr = FromBase(numToReadMinimum, numToReadMaximum, ubuffer, offsetInBuffer);
            }
            else
            {
                if (currentStream != null)
                {
                    // A null buffer means skip; the base stream skips forward without copying
                    // data.
                    tr = currentStream.SkipNext(numToReadMaximum, out _);
                }
            }
        }
        else
        { 
            // don't pass on anything, at end already.
            tr = 0;
        }
        leftover -= tr;
        // A short read below the minimum is treated as the end of the window, so leftover is
        // forced to 0 and the window ends early.
        if (tr < numToReadMinimum)
        {
            leftover = 0;
            // remember that we are finished, set size to exactly what we found!
        }
        atEnd = (leftover == 0);
        // At its end a window hands the stream to its successor. The last window in the chain
        // closes the stream only when explicitClose is set.
        if (leftover == 0 && successor != null)
        {
            successor.SetActive();
        }
        if (leftover == 0 && explicitClose && successor == null)
        {  // close the bulk when the last bulk closes.
            try
            {
                Close();
            }
            catch (System.IO.IOException)
            {
                // may already be closed.
            }
        }
        return tr;
    }

    //==========private stuf

    ///<summary> from base, returns -1 at eof, otherwise nr of bytes actually read.
    ///Method checks for correct ammount of bytes being read. (exactly as expected)
    ///Throws error or eof if too few bytes present to actually read.
    ///NOTE: When Wanted is bigger then the remaining part, EOF is given back.
    ///</summary>
    private long FromBase(long wanted, byte[] buffer)
    {
        long tr; // EOF int should be -1
        bool dummy;
        tr = currentStream.ReadNext(wanted, wanted, ref buffer, 0, out dummy);
        return tr;
    }

    ///<summary> from base, returns -1 at eof, otherwise nr of bytes actually read.
    ///Method checks for correct ammount of bytes being read.
    ///Throws error or eof if too few bytes present to actually read.
    ///NOTE: When Wanted is bigger then the remaining part, EOF is given back.
    ///</summary>
    private long FromBase(long numToReadMinimum, long numToReadMaximum, byte[] ubuffer, long offset)
    {
        long tr; // EOF int should be -1
        bool dummy;
        tr = currentStream.ReadNext(numToReadMinimum, numToReadMaximum, ref ubuffer, offset, out dummy);
        return tr;
    }


    public virtual long Size
    {
        get
        {
            // A windowLength of -1 marks a compressed window whose length is not yet known. It is
            // fetched once from the stream's current frame after activating, so earlier frames are
            // consumed first.
            if (isCompressed && windowLength == -1)
            {
                EnsureActive();
                // first time read whole stream to read the length.
                object current = null;
                if (currentStream != null)
                {
                    current = currentStream;
                }
                windowLength = ((IDicomBulkStream) current).CurrentFrameSize;
                leftover = windowLength;
            }
            return windowLength;
        }
    }

    public virtual bool IsFixed => true;

    public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
    {
        return ReadNextOrSkip(numToReadMinimum, numToReadMaximum, buffer, offsetInBuffer, out atEnd);
    }

    public virtual long SkipNext(long length, out bool atEnd)
    {
        return ReadNextOrSkip(length, length, null, 0, out atEnd);
    }


    /// <summary>
    /// The bytes read count comes from windowLength - leftover, so it also counts skipped bytes and
    /// any remainder dropped by an early end.
    /// </summary>
    public virtual long NrOfBytesRead => windowLength - leftover;


    public int IsBulkDataFormatSupportedForRead(string formatString)
    {
        object current = null;
        if (currentStream != null)
        {
            current = currentStream;
        }
        if (current is IBulkDataFormatNegotiate)
        {
            return ((IBulkDataFormatNegotiate) current).IsBulkDataFormatSupportedForRead(formatString);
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
        if (CurrentBulkFormat == formatString)
        {
            return this;
        }
        else
        {
            object current = null;
            if (currentStream != null)
            {
                current = currentStream;
            }
            if (current is IBulkDataFormatNegotiate)
            {
                if (((IBulkDataFormatNegotiate) current).IsBulkDataFormatSupportedForRead(formatString) != (int) BulkDataInteroperabilityLevel.Inoperable)
                {
                    if (negotiatedBulks == null)
                    {
                        negotiatedBulks = new System.Collections.Hashtable(1);
                    }
                    IBulkDataWindowStream tr = (IBulkDataWindowStream) negotiatedBulks[formatString];
                    if (tr != null)
                    {
                        if (tr.IsInitialized())
                        {
                            return (IBulkData) tr;
                        }
                        //else: initialize it!
                    }
                    else
                    {
                        tr = new BulkDataWindowStream();
                        negotiatedBulks[formatString] = tr;
                    }
                    IBulkData underlyingBulk = ((IBulkDataFormatNegotiate) current).GiveBulkInFormat(formatString);
                    // create predecessors and successors (uninitialized for the moment)
                    IBulkDataWindowStream pred = null;
                    if (predecessor != null)
                    {
                        // The negotiated window gets its own negotiated predecessor and successor,
                        // which keeps the chain in the new format with the same order.
                        pred = (IBulkDataWindowStream) predecessor.GiveUninitializedBulkInFormat(formatString);
                    }
                    IBulkDataWindowStream succ = null;
                    if (successor != null)
                    {
                        succ = (IBulkDataWindowStream) successor.GiveUninitializedBulkInFormat(formatString);
                    }
                    // The negotiated window is always built as compressed with unknown offset and
                    // length, so its size comes from the frame size.
                    tr.Init(-1, -1, (IBulkDataStreamAccess) underlyingBulk, true, pred, succ, explicitClose);
                    // Close duty moves to the negotiated window, so the stream is closed by one
                    // party only.
                    explicitClose = false;
                    return (IBulkData) tr;
                }
                else
                {
                    throw new FailException("Internal bulk doesn't support format " + formatString);
                }
            }
            else
            {
                throw new FailException("GiveBulkInFormat error: Internal bulk doesn't support bulk format negotiation.");
            }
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
            object current = null;
            if (currentStream != null)
            {
                current = currentStream;
            }
            if (current is IBulkDataFormatNegotiate)
            {
                return ((IBulkDataFormatNegotiate) current).CurrentBulkFormat;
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
            object current = null;
            if (currentStream != null)
            {
                current = currentStream;
            }
            if (current is IBulkDataFormatNegotiate)
            {
                return ((IBulkDataFormatNegotiate) current).ByteFiller;
            }
            else
            {
                throw new FailException("Cannot return ByteFiller: underlying bulk doesn't support IBulkDataFormatNegotiate.");
            }
        }
    }

    public string NativeBulkFormat
    {
        get
        {
            object current = null;
            if (currentStream != null)
            {
                current = currentStream;
            }
            if (current is INativeBulkData)
            {
                return ((INativeBulkData) current).NativeBulkFormat;
            }
            else
            {
                return CurrentBulkFormat; // current is assumed native
            }
        }
    }

    public long NativeBulkSize
    {
        get
        {
            // NativeBulkSize negotiates, and may initialize, a bulk in the native format just to
            // read its size.
            IBulkData bulkInNativeFmt = GiveBulkInFormat(NativeBulkFormat);
            return bulkInNativeFmt.Size; 
        }
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);  // Many Dispose functions call SuppressFinalize by convention.
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        lock (this)
        {
            if (disposing)
            {
                // Dispose is idempotent. Only an explicit Dispose closes anything; the finalizer
                // path does nothing.
                if (isClosed)
                {
                    return;
                }
                isClosed = true;
                // A window in the middle of a chain never closes the stream. It only skips its
                // remainder so its successor can start at the right position.
                if (successor != null)
                {
                    if (leftover > 0)
                    {
                        try
                        {
                            SkipNext(leftover, out _);
                        }
                        finally
                        {
                            leftover = 0;
                        }
                    }
                    return;
                }
                //else: close cascade: we are the last one to close. If we have to close the obj, do now.
                IIOControl c = currentStream as IIOControl;
                // The last window closes the stream only if told to. If it cannot close the
                // stream, it drains its remainder instead.
                if (explicitClose && c != null)
                {
                    leftover = 0;
                    c.Close();
                }
                else
                {
                    if (explicitClose && leftover > 0)
                    {
                        try
                        {
                            SkipNext(leftover, out _);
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
    }
}

using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
/// <summary>
/// Generic implementation of IBulkData in memory.
/// <ul><li>Usage: Init() may be called only ONCE, and ONLY in virgin state
/// <li> Inside Init() the Init(length) method of the subclass is called
/// <or>  The subclass is expected to call SetBulk() to activate the bulk.
/// </ul>
/// <para>Thread safety: not thread safe
/// </para>
/// </summary>
/// 
public class BulkData : IBulkDataMemory, IPkgDataAttributeValue, IBulkDataAccessUnsafe, IBulkDataAccess, IBulkDataStreamAccessUnsafe, IBulkDataStreamAccess, IBulkDataRandomAccessUnsafe, IBulkDataRandomAccess, IBulkData, IDataAttributeValue, IDisposable
  {
    /// <summary>
    /// Null until Init or SetBulk runs; most accessors treat null as "not initialized", and Dispose
    /// returns the array to the cache and leaves this field null again.
    /// </summary>
    private byte[] bulk = null;

    /// <summary>
    /// The stream read position.
    /// </summary>
    private long streamReadPosition = 0;

    /// <summary>
    /// The share count. Some BulkData implementations might provide reference counting
    /// </summary>
    private int shareCount = 0;

    /// <summary>
    /// Guards shareCount and the release in Dispose; the byte array and stream position are not
    /// protected by it.
    /// </summary>
    private readonly object lockObject = new object();

    public BulkData() : base()
    {}

    ~BulkData()
    {
      // Runs with disposing false, but the array is still handed back to the cache when no shares
      // are outstanding.
      Dispose(false);
    }

    /// <summary>
    /// Sets the bulk.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    protected void SetBulk(byte[] bytes)
    {
      // Replaces any existing array without returning it to the cache; Init checks for an existing
      // bulk before calling this.
      bulk = bytes;
    }

    /// <summary>
    /// Copies the bulk from-to offsets.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="size">The size.</param>
    private void CopyInto(byte[] buffer, long offset, long targetOffset, long size)
    {
      checked
      {
        // The checked block makes the int casts throw OverflowException when an offset or size
        // passes int.MaxValue, instead of wrapping to a negative index.
        Array.Copy(bulk, (int)offset, buffer, (int)targetOffset, (int)size);
      }
    }

    /// <summary>
    /// Inits the specified length.
    /// </summary>
    /// <param name="length">The length.</param>
    /// <exception cref="SystemException">BulkData already initialized</exception>
    public virtual void Init(long length)
    {
      // Init may run only once; a second call throws here and the first array stays in place.
      if (bulk != null)
      {
        throw new SystemException("BulkData already initialized");
      }
      // The array cache takes an int size, so lengths above int.MaxValue are refused before the
      // cast can truncate them.
      if (length > int.MaxValue)
      {
        throw new ArgumentOutOfRangeException("length", "Length exceeds maximum value allowed by ArrayCache, this implies a design flaw in calling code.");
      }
      SetBulk(Zentevik.EvvaVex.Private.Base.Utilities.Collections.ByteArrayCacheExactSize.Cache.Alloc((int) length));
    }

    /// <summary>
    /// Inits the specified bulk.
    /// </summary>
    /// <param name="bulk">The bulk.</param>
    /// <exception cref="SystemException">BulkData already initialized</exception>
    public virtual void Init(byte[] bulk)
    {
      if (this.bulk != null)
      {
        throw new SystemException("BulkData already initialized");
      }
      SetBulk(bulk);
    }

    /// <summary>
    /// Gets the bulk data by reference.
    /// </summary>
    /// <value>The bulk data by reference.</value>
    public virtual byte[] BulkDataByReference
    {
      get { return bulk; }
    }

    /// <summary>
    /// Compares all segments of this bulk data with the segments of the buffer.
    /// The compare succeeds when the size of the this bulk data is equal to the buffer.length.
    /// When the bulk is of variable size, the unequal may still succeed if
    /// the set buffer.length exceeds the amount of bytes read from the bulk data,
    /// providing the difference is false. (because isFixed may be false).
    /// </summary>
    /// <param name="compareValue">the data attribute value to compare with</param>
    /// <returns>
    /// in case objects are unequal, implementations may still return equal if one
    /// of the objects has padding bytes or variable length bits which are not set, or not used, or where
    /// data can be left behind without consequence.
    /// 'COMP_UNEQUAL_BUT_SIMILAR' in this case indicates to your process that the
    /// objects differ only in the mentioned aspects which are regarded unimportant.
    /// </returns>
    public CompareResult Compare(IDataAttributeValue compareValue)
    {
      // A null value sorts as smaller than this one, so the result is "compatible" rather than an
      // error.
      if (compareValue == null)
      {
        return CompareResult.COMP_UNEQUAL_BUT_COMPATIBLE;
      }

      try
      {
        // A value that is not IBulkData throws InvalidCastException here, which the catch below
        // turns into a FailException.
        IBulkData aob = (IBulkData) compareValue;
        long bulkSize = Size;
        // A size difference decides the result without looking at the bytes: the shorter side
        // sorts first. For example, 10 bytes against 20 gives COMP_UNEQUAL_BUT_SIMILAR.
        if (bulkSize != aob.Size)
        {
          if (bulkSize < aob.Size) return CompareResult.COMP_UNEQUAL_BUT_SIMILAR;
          return CompareResult.COMP_UNEQUAL_BUT_COMPATIBLE;
        }
        // When sizes match, a fixed value sorts before a variable one.
        if (IsFixed != aob.IsFixed)
        {
          if (IsFixed) return CompareResult.COMP_UNEQUAL_BUT_SIMILAR;
          return CompareResult.COMP_UNEQUAL_BUT_COMPATIBLE;
        }

        // Bulk sizes are equal
        if (bulkSize <= 0) return CompareResult.COMP_EQUAL;

        byte[] buffer;
        // Three paths, tried in order: direct array access, then 64 KB random-access chunks, then
        // one full copy. A source that supports none of them gives
        // COMP_ERROR_UNEQUAL_COMPARE_TYPES.
        if (aob is IBulkDataMemory)
        {
          buffer = ((IBulkDataMemory) aob).BulkDataByReference;
          CompareResult compareResult = CompareUtil.Compare(bulk, buffer);
          if (compareResult != CompareResult.COMP_EQUAL) return compareResult;
        }
        else
        {
          if (aob is IBulkDataRandomAccess)
          {
            buffer = new byte[65536];
            // Reads in 65536-byte chunks and compares them byte by byte; the first differing byte
            // decides the order. For example, 0x10 against 0x20 gives SIMILAR.
            for (long offset = 0; offset < bulkSize; offset += 65536)
            {
              long numberOfBytesInBuffer = ((IBulkDataRandomAccess) aob).GetBulkSegment(offset, 65536, ref buffer, 0);
              for (long i = 0, j = offset; i < numberOfBytesInBuffer; i++, j++)
              {
                if (bulk[j] == buffer[i]) continue;
                if (bulk[j] < buffer[i]) return CompareResult.COMP_UNEQUAL_BUT_SIMILAR;
                return CompareResult.COMP_UNEQUAL_BUT_COMPATIBLE;
              }
            }
          }
          else
          {
            if (aob is IBulkDataAccess)
            {
              buffer = new byte[bulkSize];
              long numberOfBytesInBuffer = ((IBulkDataAccess) aob).GetBulk(bulkSize, ref buffer);
              // A source that returns fewer or more bytes than its reported Size is ordered by
              // that count, not by content.
              if (bulkSize != numberOfBytesInBuffer)
              {
                if (bulkSize < numberOfBytesInBuffer) return CompareResult.COMP_UNEQUAL_BUT_SIMILAR;
                return CompareResult.COMP_UNEQUAL_BUT_COMPATIBLE;
              }
              CompareResult compareResult = CompareUtil.Compare(bulk, buffer);
              if (compareResult != CompareResult.COMP_EQUAL) return compareResult;
            }
            else
            {
              return CompareResult.COMP_ERROR_UNEQUAL_COMPARE_TYPES;
            }
          }
        }

        return CompareResult.COMP_EQUAL;
      }
      catch (InvalidCastException e)
      {
        // Only reached when the cast of compareValue fails.
        throw new FailException("Unequal compare types", e);
      }
    }

    /// <summary>
    /// Inits from.
    /// </summary>
    /// <param name="dataAttributeValue">The data attribute value.</param>
    /// <exception cref="FailException">Not implemented</exception>
    public void InitFrom(IDataAttributeValue dataAttributeValue)
    {
      throw new FailException("Not implemented");
    }

    /// <summary>
    /// Gets the nr of elements.
    /// </summary>
    /// <value>The nr of elements.</value>
    /// <exception cref="FailException">This object is not yet initialized</exception>
    public int NrOfElements
    {
      get
      {
        if (bulk == null) throw new FailException("This object is not yet initialized");
        // A bulk always counts as a single element once it is initialized.
        return 1;
      }
    }

    /// <summary>
    /// Copies this instance.
    /// </summary>
    /// <exception cref="FailException">This object not yet initialized</exception>
    IDataAttributeValue IPkgDataAttributeValue.Copy()
    {
      if (bulk == null) throw new FailException("This object is not yet initialized");
      BulkData bd;
      try
      {
        // Creates a new instance of the runtime type, so subclasses are copied as themselves.
        bd = DataItemsFactoryUtil.CopyHelper<BulkData>(GetType());
      }
      catch (Exception e)
      {
        throw new FailException("Unable to instantiate " + GetType().FullName + ".", e);
      }
      // InitFrom always throws "Not implemented", so this copy fails after the instance has been
      // created.
      bd.InitFrom(this);
      return bd;
    }

    /// <summary>
    /// Gets the size of this object when INSTALLED.
    /// Because of alignment this is not always dependent on the size of the object itself;
    /// in the case of variable length bulk the size of the variable part is irrelevant.
    /// </summary>
    /// <value>The size.</value>
    int IPkgDataAttributeValue.Size // Explicit interface implementation
    {
      // The cast truncates sizes above int.MaxValue; Init(long) refuses such lengths, but
      // Init(byte[]) does not.
      get { return (int) (Size); }
    }

    /// <summary>
    /// Gets the sizes of this bulk data in bytes.
    /// </summary>
    /// <value>The size.</value>
    public virtual long Size
    {
      // Throws NullReferenceException before initialization; the accessors check for null before
      // reading Size.
      get { return bulk.Length; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is fixed.
    /// </summary>
    /// <value><c>true</c> if this instance is fixed; otherwise, <c>false</c>.</value>
    public virtual bool IsFixed
    {
      get { return true; }
    }

    #region I IBulkData

    /// <summary>
    /// Gets the complete bulk data into array.
    /// </summary>
    /// <param name="max">The max.</param>
    /// <param name="bulk">The bulk.</param>
    /// <returns>The number of bytes placed in the buffer. (Up to max)</returns>
    /// <exception cref="FailException">BulkData not initialized</exception>
    /// <exception cref="FailException">buffer too small</exception>
    public virtual long GetBulk(long max, ref byte[] bulk)
    {
      // This checks the parameter bulk, which hides the field of the same name, not the field.
      if (bulk == null) throw new FailException("BulkData not initialized");
      long size = Size;
      if (max < size)
      {
        throw new FailException("buffer too small");
      }
      // Copies the whole bulk to the start of the target. max must be at least Size, or the call
      // throws instead of returning a partial copy.
      CopyInto(bulk, 0, 0, size);
      return size;
    }

    /// <summary>
    /// Gets the complete bulk into buffer.
    /// </summary>
    /// <param name="max">The max.</param>
    /// <param name="buffer">The buffer.</param>
    /// <returns>The number of bytes placed in the buffer. (Up to max)</returns>
    /// <exception cref="FailException">BulkData not initialized</exception>
    /// <exception cref="FailException">buffer too small</exception>
    public virtual long GetBulkUnsafe(long max, IntPtr buffer)
    {
      // Reads through the virtual property so a subclass that supplies its own array is used.
      byte[] bulkData = ((IBulkDataMemory)this).BulkDataByReference;
      if (bulkData == null) throw new FailException("BulkData not initialized");
      long size = Size;
      if (max < size)
      {
        throw new FailException("buffer too small");
      }
      BulkDataUtil.CopyHelper(bulkData, buffer, size);
      return size;
    }

    /// <summary>
    /// Read at most "MaxToRead" bytes into buffer, at least "MinToRead"
    /// at MAIN chapter
    /// atEND may return true even when 0 bytes read in case "MinToRead" > 0
    /// </summary>
    /// <param name="numToReadMinimum">The num to read minimum.</param>
    /// <param name="numToReadMaximum">The num to read maximum.</param>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offsetInBuffer">The offset in buffer.</param>
    /// <param name="atEnd">if set to <c>true</c> [at end].</param>
    /// <returns>Numbers of bytes actually read</returns>
    /// <exception cref="SystemException">BulkData not initialized</exception>
    /// <exception cref="FailException">Illegal argument (negative size)</exception>
    /// <exception cref="FailException">Illegal argument (min greater then max)</exception>
    public virtual long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
    {
      // numToReadMinimum is only validated here; fewer bytes than the minimum may be returned at
      // the end of the data.
      if (bulk == null) throw new SystemException("BulkData not initialized");
      if (numToReadMinimum < 0) throw new FailException("Illegal argument (negative size)");
      if (numToReadMinimum > numToReadMaximum) throw new FailException("Illegal argument (min > max)");
      long numActuallyRead;

      //
      // First try to read maximum requested amount of bytes
      //

      long bulkSize = Size;
      // Limits the read to what remains. For example, Size 100 at position 90 with a maximum of 50
      // reads 10 bytes.
      if (bulkSize - streamReadPosition < numToReadMaximum)
      {
        numActuallyRead = bulkSize - streamReadPosition;
      }
      else
      {
        numActuallyRead = numToReadMaximum;
      }

      if (numActuallyRead > 0)
      {
        CopyInto(buffer, streamReadPosition, offsetInBuffer, numActuallyRead);
        streamReadPosition += numActuallyRead;
      }
      // atEnd is also true when this call read nothing because the position was already at the
      // end.
      atEnd = (streamReadPosition >= bulkSize);

      return numActuallyRead;
    }

    /// <summary>
    /// Skip the next specified amount of bytes
    /// at END chapter possible
    /// </summary>
    /// <param name="length">The length.</param>
    /// <param name="atEnd">if set to <c>true</c> [at end].</param>
    /// <returns>Numbers of bytes actually skipped</returns>
    /// <exception cref="SystemException">BulkData not initialized</exception>
    /// <exception cref="FailException">Illegal argument (negative size)</exception>
    public virtual long SkipNext(long length, out bool atEnd)
    {
      if (bulk == null) throw new SystemException("BulkData not initialized");
      if (length < 0) throw new FailException("Illegal argument (negative size)");
      long numActuallySkipped;

      //
      // First try to skip maximum requested amount possible
      //

      long bulkSize = Size;
      // A skip stops at the end of the data, so the position never moves past Size.
      if (bulkSize - streamReadPosition < length)
      {
        numActuallySkipped = bulkSize - streamReadPosition;
      }
      else
      {
        numActuallySkipped = length;
      }
      streamReadPosition += numActuallySkipped;
      atEnd = (streamReadPosition >= bulkSize);

      return numActuallySkipped;
    }

    /// <summary>
    /// Gets the nr of bytes read.
    /// </summary>
    /// <value>The nr of bytes read.</value>
    public virtual long NrOfBytesRead
    {
      get { return streamReadPosition; }
    }

    /// <summary>
    /// Read at most "MaxToRead" bytes into buffer, at least "MinToRead"
    /// at MAIN chapter
    /// atEND may return true even when 0 bytes read in case "MinToRead" > 0
    /// </summary>
    /// <param name="MinToRead">The min to read.</param>
    /// <param name="MaxToRead">The max to read.</param>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="atEnd">if set to <c>true</c> [at end].</param>
    /// <returns>numbers of bytes actually read</returns>
    public virtual long ReadNextUnsafe(long MinToRead, long MaxToRead, System.IntPtr buffer, long offset, out bool atEnd)
    {
      // The temporary array has exactly MaxToRead bytes, and the checked cast throws above
      // int.MaxValue.
      byte[] b = Zentevik.EvvaVex.Private.Base.Utilities.Collections.ByteArrayCacheExactSize.Cache.Alloc(checked((int) MaxToRead));
      long TheRead = ReadNext(MinToRead, MaxToRead, ref b, 0, out atEnd);
      for (int i = 0; i < TheRead; i++)
      {
        // Copies one byte at a time into unmanaged memory, starting at buffer + offset.
        System.Runtime.InteropServices.Marshal.WriteByte(buffer, checked((int) offset) + i, b[i]);
      }
      // The temporary array goes back to the cache when the read returns normally.
      Zentevik.EvvaVex.Private.Base.Utilities.Collections.ByteArrayCacheExactSize.Cache.Free(ref b);
      return TheRead;
    }

    /// <summary>
    /// Gets the bulk segment.
    /// </summary>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="bulk">The bulk.</param>
    /// <param name="offsetInBulk">The offset in bulk.</param>
    /// <exception cref="FailException">BulkData not initialized</exception>
    /// <exception cref="FailException">Illegal argument (negative size)</exception>
    public virtual long GetBulkSegment(long offset, long length, ref byte[] bulk, long offsetInBulk)
    {
      // This checks the parameter bulk, which hides the field of the same name.
      if (bulk == null) throw new FailException("BulkData not initialized");
      if (offset < 0 || length < 0) throw new FailException("Illegal argument (negative size)");
      long numActuallyRead;

      //
      // First try to read maximum requested amount possible
      //

      long bulkSize = Size;
      // An offset past the end makes the remaining count negative; it is clamped to 0, so the call
      // returns 0 instead of throwing.
      if (bulkSize - offset < length) // Could be negative value if offset == bulkSize
      {
        numActuallyRead = bulkSize - offset;
        if (numActuallyRead < 0)
        {
          numActuallyRead = 0;
        }
      }
      else
      {
        numActuallyRead = length;
      }

      if (numActuallyRead > 0)
      {
        CopyInto(bulk, offset, offsetInBulk, numActuallyRead);
      }
      return numActuallyRead;
    }

    /// <summary>
    /// Gets a segment of bulk data into buffer.
    /// </summary>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offsetInBuffer">The offset in buffer.</param>
    /// <exception cref="FailException">BulkData not initialized</exception>
    /// <exception cref="FailException">Illegal argument (negative size)</exception>
    public virtual long GetBulkSegmentUnsafe(long offset, long length, IntPtr buffer, long offsetInBuffer)
    {
      if (bulk == null) throw new FailException("BulkData not initialized");
      if (offset < 0 || length < 0) throw new FailException("Illegal argument (negative size)");
      long numActuallyRead;

      //
      // First try to read maximum requested amount possible
      //

      long bulkSize = Size;
      if (bulkSize - offset < length) // Could be negative value if offset == bulkSize
      {
        numActuallyRead = bulkSize - offset;
        if (numActuallyRead < 0)
        {
          numActuallyRead = 0;
        }
      }
      else
      {
        numActuallyRead = length;
      }

      if (numActuallyRead > 0)
      {
        System.Runtime.InteropServices.Marshal.Copy(bulk, (int) offset, (IntPtr) ((long) buffer + offsetInBuffer), (int) numActuallyRead);
      }
      return numActuallyRead;
    }

    /// <summary>
    /// Gets a "reference" to the current bulk data pointer.
    /// The current process must no longer reference the bulk data after it
    /// has released it. bulk data protects itself against this condition.
    /// </summary>
    /// <value>The process shared bulk ref.</value>
    public virtual byte[] ProcessSharedBulkRef
    {
      get
      {
        // Each reference handed out raises the share count, and each one must be matched by
        // ReleaseProcessSharedBulkRef, or Dispose will not return the array to the cache.
        lock (lockObject)
          shareCount++;
        return bulk;
      }
    }

    /// <summary>
    /// Adds a process shared bulk ref.
    /// </summary>
    public virtual void AddProcessSharedBulkRef()
    {
      lock (lockObject)
        shareCount++;
    }

    /// <summary>
    /// Releases the process shared bulk ref.
    /// </summary>
    public virtual void ReleaseProcessSharedBulkRef()
    {
      lock (lockObject)
        shareCount--;
    }
    #endregion

    #region dispose stuff
    public void Dispose()
    {
      // Suppresses the finalizer before releasing, so the release runs only once through this
      // path.
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
      lock (lockObject)
      {
        if (bulk != null)
        {
          // While shares are outstanding the array is kept. No later call frees it once the count
          // drops, unless Dispose runs again.
          if (shareCount <= 0)
          {
            // Free takes the field by ref, so it can clear the field and make the instance read as
            // uninitialized again.
            Zentevik.EvvaVex.Private.Base.Utilities.Collections.ByteArrayCacheExactSize.Cache.Free(ref bulk);
          }
        }
      }
    }
    #endregion
  }
}

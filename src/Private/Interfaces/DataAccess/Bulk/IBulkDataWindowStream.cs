using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// One of a chain of windows on one forward-only stream; only the active window reads from it.
    /// </summary>
    public interface IBulkDataWindowStream : IBulkDataStreamAccess
    {
        /// <summary>
        /// The window is length bytes of inputStream from offset; predecessor and successor are the neighbouring
        /// windows on the same stream; mustClose closes the stream after the last window.
        /// </summary>
        void Init(long offset, long length, IBulkDataStreamAccess inputStream, bool isCompressed, IBulkDataWindowStream predecessor, IBulkDataWindowStream successor, bool mustClose);

        /// <summary>Makes this window the one reading the stream.</summary>
        void SetActive();

        /// <summary>Hands the stream on to the successor.</summary>
        void PassOnActive();

        /// <summary>The stream offset just after this window.</summary>
        long OffsetEnd { get; }

        /// <summary>A not yet initialized window of the same kind for formatString.</summary>
        IBulkData GiveUninitializedBulkInFormat(string formatString);

        /// <summary>True once Init has run.</summary>
        bool IsInitialized();
    }
}

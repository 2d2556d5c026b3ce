using System;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A DICOM pixel data stream read frame by frame.
    /// </summary>
    public interface IDicomBulkStream
    {
        /// <summary>The decompressed size of the current frame.</summary>
        long CurrentFrameSize { get; }
    }
}

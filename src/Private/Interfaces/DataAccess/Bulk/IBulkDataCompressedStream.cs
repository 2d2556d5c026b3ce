using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Decompresses a DICOM encapsulated (fragmented) pixel data stream while it is read.
    /// </summary>
    public interface IBulkDataCompressedStream : IBulkDataStreamAccess
    {
        /// <summary>
        /// Reads all frames of the encapsulated pixel data at the stream's current offset, compressed in
        /// transferSyntaxUID; decompressedLength is the size of the decompressed bulk; compressedLengthKnown tells
        /// whether the stream ends with the pixel data.
        /// </summary>
        void Init(IRandomAccessByteInputStream stream, string transferSyntaxUID, int numberOfColorComponents, int planesPerFrame,
            ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength, bool compressedLengthKnown);

        /// <summary>As Init, for one frame of a multi-frame object starting at its first fragment.</summary>
        void InitForOneFrameInMultiFrame(IRandomAccessByteInputStream stream, string transferSyntaxUID, int numberOfColorComponents,
            ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength, bool compressedLengthKnown);

        /// <summary>
        /// The frame offsets of the basic offset table (relative to the first fragment), or null when it is
        /// empty; offset is the stream offset of the first fragment and length the stream offset where the
        /// fragments end.
        /// </summary>
        long[] BasicOffsetTable(out long offset, out long length);

        /// <summary>Stream offset of the frame read last.</summary>
        long LatestFrameOffset { get; }
    }
}

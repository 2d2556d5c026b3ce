// Stand-in for the DICOM codec library (outside code): its decompressing reader of encapsulated
// Pixel Data, decoding RLE Lossless for real and refusing every other transfer syntax with a
// FailException.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace DicomCodecs
{
    /// <summary>
    /// Reads encapsulated Pixel Data (PS3.5 A.4) from a positioned stream and hands out the decoded
    /// pixels front to back, decoding one frame at a time when the reader gets to it (Broker
    /// ("IBulkDataCompressedStream", "DEFAULT")). The data is a Basic Offset Table item, then fragment
    /// items (tag (FFFE,E000), 32-bit little-endian length), ended by a Sequence Delimitation Item
    /// (FFFE,E0DD) or the end of the stream. Frames are delimited by the Basic Offset Table, or, when it
    /// is empty, one fragment per frame as RLE Lossless requires (PS3.5 A.4.2). Stand-in: RLE Lossless only.
    /// </summary>
    public class BulkDataCompressedStream : IBulkDataCompressedStream
    {
        /// <summary>Size of an item header: tag and length.</summary>
        private const int ItemHeaderSize = 8;

        /// <summary>The item tag (FFFE,E000) as read little endian: group in the low half.</summary>
        private const uint ItemTag = 0xE000FFFE;

        private IRandomAccessByteInputStream stream;
        private int samplesPerPixel;
        private ushort bitsAllocated;
        private short planarConfiguration;
        private int decompressedLength;

        private long[] basicOffsetTable;
        private long firstFragmentOffset;
        private long endOffset;
        private readonly List<long> frameStarts = new List<long>();
        private readonly List<long> frameEnds = new List<long>();
        private int frameSize;

        private byte[] frameBuffer;
        private int frameInBuffer = -1;
        private long position;
        private long latestFrameOffset = -1;

        /// <summary>A reader not yet initialized.</summary>
        public BulkDataCompressedStream()
        {
        }

        /// <summary>
        /// Reads the Basic Offset Table at the stream's offset and finds the fragments after it, up to
        /// the Sequence Delimitation Item or the end of the stream (both end the data whether or not
        /// compressedLengthKnown); decompressedLength is split evenly over the frames.
        /// </summary>
        public void Init(IRandomAccessByteInputStream stream, string transferSyntaxUID, int numberOfColorComponents, int planesPerFrame,
                         ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength, bool compressedLengthKnown)
        {
            Setup(stream, transferSyntaxUID, numberOfColorComponents, bitsAllocated, planarConfiguration, decompressedLength);

            long tableOffset = stream.Offset;
            uint tag;
            long tableLength;
            if (!ReadItemHeader(tableOffset, out tag, out tableLength) || tag != ItemTag)
            {
                throw new FailException("Encapsulated pixel data at " + tableOffset + " does not start with a Basic Offset Table item");
            }
            if (tableLength % 4 != 0)
            {
                throw new FailException("Basic Offset Table length " + tableLength + " is not a multiple of 4");
            }
            byte[] table = ReadBytes(tableOffset + ItemHeaderSize, (int)tableLength);
            firstFragmentOffset = tableOffset + ItemHeaderSize + tableLength;

            List<long> fragments = new List<long>();
            long fragmentEnd = firstFragmentOffset;
            long streamLength = stream.Length;
            while (fragmentEnd + ItemHeaderSize <= streamLength)
            {
                long itemLength;
                if (!ReadItemHeader(fragmentEnd, out tag, out itemLength) || tag != ItemTag)
                {
                    break;      // Sequence Delimitation Item, or whatever follows the pixel data
                }
                fragments.Add(fragmentEnd);
                fragmentEnd += ItemHeaderSize + itemLength;
            }
            endOffset = Math.Min(fragmentEnd, streamLength);

            if (table.Length > 0)
            {
                basicOffsetTable = new long[table.Length / 4];
                for (int frame = 0; frame < basicOffsetTable.Length; frame++)
                {
                    basicOffsetTable[frame] = BinaryPrimitives.ReadUInt32LittleEndian(table.AsSpan(4 * frame));
                    frameStarts.Add(firstFragmentOffset + basicOffsetTable[frame]);
                }
                for (int frame = 1; frame < frameStarts.Count; frame++)
                {
                    frameEnds.Add(frameStarts[frame]);
                }
                frameEnds.Add(endOffset);
            }
            else
            {
                for (int fragment = 0; fragment < fragments.Count; fragment++)
                {
                    frameStarts.Add(fragments[fragment]);
                    frameEnds.Add(fragment + 1 < fragments.Count ? fragments[fragment + 1] : endOffset);
                }
            }
            SetupFrames();
        }

        /// <summary>
        /// Reads one frame of a multi-frame image: the fragment item at the stream's offset, of
        /// decompressedLength decoded bytes.
        /// </summary>
        public void InitForOneFrameInMultiFrame(IRandomAccessByteInputStream stream, string transferSyntaxUID, int numberOfColorComponents,
                                                ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength, bool compressedLengthKnown)
        {
            Setup(stream, transferSyntaxUID, numberOfColorComponents, bitsAllocated, planarConfiguration, decompressedLength);

            firstFragmentOffset = stream.Offset;
            uint tag;
            long itemLength;
            if (!ReadItemHeader(firstFragmentOffset, out tag, out itemLength) || tag != ItemTag)
            {
                throw new FailException("No fragment item at offset " + firstFragmentOffset);
            }
            endOffset = firstFragmentOffset + ItemHeaderSize + itemLength;
            frameStarts.Add(firstFragmentOffset);
            frameEnds.Add(endOffset);
            SetupFrames();
        }

        /// <summary>
        /// The Basic Offset Table (frame offsets relative to the first fragment), or null when it is
        /// empty; offset is the stream offset of the first fragment, length the stream offset where the
        /// fragments end (so that length minus a frame's stream offset is that frame's compressed length
        /// when it is the last).
        /// </summary>
        public long[] BasicOffsetTable(out long offset, out long length)
        {
            CheckInitialized();
            offset = firstFragmentOffset;
            length = endOffset;
            return basicOffsetTable == null ? null : (long[])basicOffsetTable.Clone();
        }

        /// <summary>Stream offset of the item of the frame decoded last (-1 before the first).</summary>
        public long LatestFrameOffset
        {
            get { return latestFrameOffset; }
        }

        /// <summary>
        /// Reads decoded bytes: as many as numToReadMaximum allows, fewer only at the end. A read whose
        /// frame fails to decode still consumes the bytes it asked for, then throws FailException.
        /// </summary>
        public long ReadNext(long numToReadMinimum, long numToReadMaximum, ref byte[] buffer, long offsetInBuffer, out bool atEnd)
        {
            CheckInitialized();
            if (numToReadMaximum < 0 || offsetInBuffer < 0)
            {
                throw new FailException("Illegal argument (negative size)");
            }
            long toRead = Math.Min(numToReadMaximum, decompressedLength - position);
            if (buffer == null)
            {
                buffer = new byte[offsetInBuffer + toRead];
            }
            if (buffer.Length - offsetInBuffer < toRead)
            {
                throw new FailException("Buffer too small for " + toRead + " bytes");
            }
            long start = position;
            long done = 0;
            try
            {
                while (done < toRead)
                {
                    int frame = (int)(position / frameSize);
                    int inFrame = (int)(position % frameSize);
                    EnsureFrame(frame);
                    int count = (int)Math.Min(frameSize - inFrame, toRead - done);
                    Buffer.BlockCopy(frameBuffer, inFrame, buffer, checked((int)(offsetInBuffer + done)), count);
                    done += count;
                    position += count;
                }
            }
            catch (Exception)
            {
                position = start + toRead;
                atEnd = position >= decompressedLength;
                throw;
            }
            atEnd = position >= decompressedLength;
            return done;
        }

        /// <summary>Skips decoded bytes (fewer at the end); frames skipped whole are not decoded.</summary>
        public long SkipNext(long length, out bool atEnd)
        {
            CheckInitialized();
            if (length < 0)
            {
                throw new FailException("Illegal argument (negative size)");
            }
            long skipped = Math.Min(length, decompressedLength - position);
            position += skipped;
            atEnd = position >= decompressedLength;
            return skipped;
        }

        /// <summary>Decoded bytes read or skipped so far.</summary>
        public long NrOfBytesRead
        {
            get { return position; }
        }

        /// <summary>Number of decoded bytes.</summary>
        public long Size
        {
            get { return decompressedLength; }
        }

        /// <summary>Always true: the data comes from the stream, so it may be read.</summary>
        public bool IsFixed
        {
            get { return true; }
        }

        /// <summary>One value: the pixel data.</summary>
        public int NrOfElements
        {
            get { return 1; }
        }

        /// <summary>A stream is read once, so its content cannot be compared: never equal.</summary>
        public CompareResult Compare(IDataAttributeValue compareValue)
        {
            return CompareResult.CompareResultNotEqual;
        }

        /// <summary>Not possible: the content comes from the encapsulated stream only; throws FailException.</summary>
        public void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            throw new FailException("A compressed pixel data stream is initialized from its stream only, not from another value");
        }

        private void Setup(IRandomAccessByteInputStream theStream, string transferSyntaxUID, int numberOfColorComponents,
                           ushort theBitsAllocated, short thePlanarConfiguration, int theDecompressedLength)
        {
            if (stream != null)
            {
                throw new FailException("BulkDataCompressedStream already initialized");
            }
            if (theStream == null)
            {
                throw new FailException("No stream to read encapsulated pixel data from");
            }
            if (!RleLossless.IsRleLossless(transferSyntaxUID))
            {
                throw RleLossless.NotSupported(transferSyntaxUID);
            }
            if (theDecompressedLength <= 0)
            {
                throw new FailException("Illegal decompressed length " + theDecompressedLength);
            }
            stream = theStream;
            samplesPerPixel = numberOfColorComponents;
            bitsAllocated = theBitsAllocated;
            planarConfiguration = thePlanarConfiguration;
            decompressedLength = theDecompressedLength;
        }

        private void SetupFrames()
        {
            int frames = frameStarts.Count;
            if (frames == 0 || decompressedLength % frames != 0)
            {
                throw new FailException("Cannot split " + decompressedLength + " decoded bytes over " + frames + " frames");
            }
            frameSize = decompressedLength / frames;
        }

        /// <summary>Decodes a frame into frameBuffer unless it is there already.</summary>
        private void EnsureFrame(int frame)
        {
            if (frame == frameInBuffer)
            {
                return;
            }
            frameInBuffer = -1;
            long frameStart = frameStarts[frame];
            long frameEnd = frameEnds[frame];
            // The frame's compressed bytes: the payloads of its fragment items.
            List<byte[]> payloads = new List<byte[]>();
            int total = 0;
            long itemOffset = frameStart;
            while (itemOffset + ItemHeaderSize <= frameEnd)
            {
                uint tag;
                long itemLength;
                if (!ReadItemHeader(itemOffset, out tag, out itemLength) || tag != ItemTag)
                {
                    break;
                }
                byte[] payload = ReadBytes(itemOffset + ItemHeaderSize, checked((int)itemLength));
                payloads.Add(payload);
                total = checked(total + payload.Length);
                itemOffset += ItemHeaderSize + itemLength;
            }
            byte[] compressed = new byte[total];
            int at = 0;
            foreach (byte[] payload in payloads)
            {
                Buffer.BlockCopy(payload, 0, compressed, at, payload.Length);
                at += payload.Length;
            }
            if (frameBuffer == null)
            {
                frameBuffer = new byte[frameSize];
            }
            latestFrameOffset = frameStart;
            RleLossless.DecodeFrame(compressed, 0, total, bitsAllocated, samplesPerPixel, planarConfiguration, frameSize, frameBuffer, 0);
            frameInBuffer = frame;
        }

        /// <summary>Reads the item header at offset; false when the stream ends before it.</summary>
        private bool ReadItemHeader(long offset, out uint tag, out long length)
        {
            byte[] header = new byte[ItemHeaderSize];
            stream.Offset = offset;
            if (stream.ReadBytesExact(ItemHeaderSize, 0, header) < ItemHeaderSize)
            {
                tag = 0;
                length = 0;
                return false;
            }
            tag = BinaryPrimitives.ReadUInt32LittleEndian(header);
            length = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
            if (tag == ItemTag && length == 0xFFFFFFFF)
            {
                throw new FailException("Fragment item at " + offset + " has an undefined length");
            }
            return true;
        }

        private byte[] ReadBytes(long offset, int count)
        {
            byte[] bytes = new byte[count];
            stream.Offset = offset;
            if (stream.ReadBytesExact(count, 0, bytes) < count)
            {
                throw new FailException("Encapsulated pixel data ends inside the item at " + (offset - ItemHeaderSize));
            }
            return bytes;
        }

        private void CheckInitialized()
        {
            if (stream == null)
            {
                throw new FailException("BulkDataCompressedStream not initialized");
            }
        }
    }
}

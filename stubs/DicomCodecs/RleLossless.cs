// Stand-in for the DICOM codec library (outside code): the RLE Lossless decoder shared by the
// stand-in codecs DecompressEngine and BulkDataCompressedStream.
using System;
using Zentevik.EvvaVex.Public.Exceptions;

namespace DicomCodecs
{
    /// <summary>
    /// Decodes one frame of the DICOM RLE Lossless transfer syntax (PS3.5 Annex G): a 64-byte header of
    /// sixteen little-endian 32-bit values (the number of segments, 1 to 15, then the offset of each
    /// segment from the start of the header), followed by the segments, each one byte of every pixel
    /// sample PackBits-encoded. The segments come per sample (in sample order), and per sample from the
    /// most significant byte to the least; the output is native pixel data, little endian, with the
    /// samples interleaved per pixel (planar configuration 0) or by plane (planar configuration 1).
    /// </summary>
    internal static class RleLossless
    {
        /// <summary>The UID of the RLE Lossless transfer syntax.</summary>
        internal const string TransferSyntaxUID = "1.2.840.10008.1.2.5";

        /// <summary>Size of the RLE header.</summary>
        private const int HeaderSize = 64;

        /// <summary>True for the RLE Lossless UID (trailing NUL or space padding ignored).</summary>
        internal static bool IsRleLossless(string transferSyntaxUID)
        {
            return transferSyntaxUID != null && transferSyntaxUID.TrimEnd('\0', ' ') == TransferSyntaxUID;
        }

        /// <summary>The refusal of a transfer syntax these stand-in codecs cannot decode.</summary>
        internal static FailException NotSupported(string transferSyntaxUID)
        {
            return new FailException("The DICOM codec stand-in decodes RLE Lossless (" + TransferSyntaxUID +
                                     ") only, not transfer syntax '" + transferSyntaxUID + "'");
        }

        /// <summary>
        /// Decodes the RLE frame in source[offset, offset + length) into frameSize bytes of target from
        /// targetOffset; samplesPerPixel (0 when unknown) is checked against the header. Returns frameSize;
        /// throws FailException on data that is not a valid RLE frame of that size.
        /// </summary>
        internal static int DecodeFrame(byte[] source, int offset, int length, ushort bitsAllocated, int samplesPerPixel,
                                        short planarConfiguration, int frameSize, byte[] target, int targetOffset)
        {
            if (length < HeaderSize)
            {
                throw new FailException("RLE frame of " + length + " bytes is shorter than its 64-byte header");
            }
            int segments = ReadInt32(source, offset);
            if (segments < 1 || segments > 15)
            {
                throw new FailException("RLE header gives " + segments + " segments (1 to 15 allowed)");
            }
            int[] segmentOffsets = new int[segments + 1];
            for (int i = 0; i < segments; i++)
            {
                segmentOffsets[i] = ReadInt32(source, offset + 4 + 4 * i);
                int previous = (i == 0) ? HeaderSize : segmentOffsets[i - 1];
                if (segmentOffsets[i] < previous || segmentOffsets[i] > length || (i == 0 && segmentOffsets[0] != HeaderSize))
                {
                    throw new FailException("RLE header has an invalid offset " + segmentOffsets[i] + " for segment " + (i + 1));
                }
            }
            segmentOffsets[segments] = length;

            // Bits Allocated 1 packs eight pixels in each byte; otherwise a sample has whole bytes.
            int bytesPerSample = Math.Max(1, (bitsAllocated + 7) / 8);
            if (segments % bytesPerSample != 0)
            {
                throw new FailException("RLE frame has " + segments + " segments, not a multiple of " + bytesPerSample + " bytes per sample");
            }
            int samples = segments / bytesPerSample;
            if (samplesPerPixel > 0 && samples != samplesPerPixel)
            {
                throw new FailException("RLE frame has " + samples + " samples per pixel, expected " + samplesPerPixel);
            }
            if (frameSize < 0 || frameSize % segments != 0)
            {
                throw new FailException("Frame size " + frameSize + " is not a multiple of the " + segments + " RLE segments");
            }
            if (target == null || targetOffset < 0 || target.Length - targetOffset < frameSize)
            {
                throw new FailException("No room for the " + frameSize + " bytes of the decoded RLE frame");
            }
            int segmentSize = frameSize / segments;           // bytes per segment: one per pixel
            bool byPixel = planarConfiguration == 0 || samples == 1;

            for (int segment = 0; segment < segments; segment++)
            {
                int sample = segment / bytesPerSample;
                // Segment 0 of a sample holds its most significant byte, which comes last in little endian.
                int byteInSample = bytesPerSample - 1 - (segment % bytesPerSample);
                int start;
                int step;
                if (byPixel)
                {
                    start = targetOffset + sample * bytesPerSample + byteInSample;
                    step = samples * bytesPerSample;
                }
                else
                {
                    start = targetOffset + sample * segmentSize * bytesPerSample + byteInSample;
                    step = bytesPerSample;
                }
                int produced = DecodeSegment(source, offset + segmentOffsets[segment], offset + segmentOffsets[segment + 1],
                                             target, start, step, segmentSize);
                if (produced < segmentSize)
                {
                    throw new FailException("RLE segment " + (segment + 1) + " decodes to " + produced + " bytes, expected " + segmentSize);
                }
            }
            return frameSize;
        }

        /// <summary>
        /// PackBits-decodes source[position, end) into at most count bytes, written to target at start,
        /// start + step, ...; returns the number written.
        /// </summary>
        private static int DecodeSegment(byte[] source, int position, int end, byte[] target, int start, int step, int count)
        {
            int produced = 0;
            int index = start;
            while (produced < count && position < end)
            {
                int control = (sbyte)source[position++];
                if (control >= 0)
                {
                    // control + 1 literal bytes.
                    int run = control + 1;
                    if (position + run > end)
                    {
                        throw new FailException("RLE literal run passes the end of its segment");
                    }
                    for (int i = 0; i < run && produced < count; i++)
                    {
                        target[index] = source[position + i];
                        index += step;
                        produced++;
                    }
                    position += run;
                }
                else if (control != -128)
                {
                    // The next byte 1 - control times; -128 is a no-operation.
                    if (position >= end)
                    {
                        throw new FailException("RLE replicate run passes the end of its segment");
                    }
                    byte value = source[position++];
                    int run = 1 - control;
                    for (int i = 0; i < run && produced < count; i++)
                    {
                        target[index] = value;
                        index += step;
                        produced++;
                    }
                }
            }
            return produced;
        }

        private static int ReadInt32(byte[] source, int offset)
        {
            return source[offset] | (source[offset + 1] << 8) | (source[offset + 2] << 16) | (source[offset + 3] << 24);
        }
    }
}

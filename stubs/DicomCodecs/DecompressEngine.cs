// Stand-in for the DICOM codec library (outside code): its image decompressor, decoding RLE Lossless
// for real and refusing every other compressed transfer syntax with a FailException.
using System;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Access;
using Zentevik.EvvaVex.Public.Exceptions;

namespace DicomCodecs
{
    /// <summary>
    /// Decompresses one image (one frame) given as its contiguous compressed bytes, the encapsulation
    /// items already stripped (Broker ("IDecompressEngine", "DEFAULT")). Stand-in: RLE Lossless only.
    /// </summary>
    public class DecompressEngine : IDecompressEngine
    {
        private bool initialized;
        private ushort bitsAllocated;
        private short planarConfiguration;
        private int decompressedLength;

        /// <summary>An engine not yet prepared for an image.</summary>
        public DecompressEngine()
        {
        }

        /// <summary>
        /// Prepares for one frame in transfer syntax format (only RLE Lossless; any other throws
        /// FailException) of decompressedLength bytes with the given pixel layout.
        /// </summary>
        public void InitDecompressorEngine(string format, ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength)
        {
            if (!RleLossless.IsRleLossless(format))
            {
                throw RleLossless.NotSupported(format);
            }
            if (decompressedLength < 0)
            {
                throw new FailException("Illegal decompressed length " + decompressedLength);
            }
            this.bitsAllocated = bitsAllocated;
            this.planarConfiguration = planarConfiguration;
            this.decompressedLength = decompressedLength;
            initialized = true;
        }

        /// <summary>
        /// Decodes the RLE frame in the first compressedLength bytes of compressed into decompressed at
        /// offset (a larger array replaces decompressed when it has no room); returns the bytes produced.
        /// </summary>
        public int Decompress(byte[] compressed, int compressedLength, ref byte[] decompressed, int offset)
        {
            if (!initialized)
            {
                throw new FailException("DecompressEngine not initialized");
            }
            if (compressed == null || compressedLength < 0 || compressedLength > compressed.Length)
            {
                throw new FailException("Illegal compressed input of " + compressedLength + " bytes");
            }
            if (decompressed == null || decompressed.Length - offset < decompressedLength)
            {
                byte[] larger = new byte[offset + decompressedLength];
                if (decompressed != null)
                {
                    Buffer.BlockCopy(decompressed, 0, larger, 0, Math.Min(decompressed.Length, offset));
                }
                decompressed = larger;
            }
            return RleLossless.DecodeFrame(compressed, 0, compressedLength, bitsAllocated, 0, planarConfiguration,
                                           decompressedLength, decompressed, offset);
        }
    }
}

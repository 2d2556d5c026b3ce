using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.Access
{
    /// <summary>
    /// A DICOM image decompressor (a codec).
    /// </summary>
    public interface IDecompressEngine
    {
        /// <summary>
        /// Prepares for one image in transfer syntax format with the given pixel layout; decompressedLength is
        /// the expected size of the result.
        /// </summary>
        void InitDecompressorEngine(string format, ushort bitsAllocated, string colorInterpretation, short planarConfiguration, int decompressedLength);

        /// <summary>
        /// Decompresses compressedLength bytes of compressed into decompressed at offset; returns the number of
        /// bytes produced.
        /// </summary>
        int Decompress(byte[] compressed, int compressedLength, ref byte[] decompressed, int offset);
    }
}

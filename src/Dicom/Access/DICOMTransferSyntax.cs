using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Access;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Dicom.Access
{
    /// <summary>
    /// The transfer syntaxes of the DICOM standard (PS3.5 sections 8 and 10, UIDs from PS3.6 Annex A)
    /// with whether their Pixel Data is encapsulated (PS3.5 A.4: fragments in items) or native
    /// (Broker ("IDICOMTransferSyntax", "DICOM")).
    /// </summary>
    public class DICOMTransferSyntax : IDICOMTransferSyntax
    {
        /// <summary>UID to "Pixel Data is encapsulated".</summary>
        private static readonly Dictionary<string, bool> encapsulated = new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            // Native (uncompressed) Pixel Data.
            { "1.2.840.10008.1.2",          false },    // Implicit VR Little Endian
            { "1.2.840.10008.1.2.1",        false },    // Explicit VR Little Endian
            { "1.2.840.10008.1.2.1.99",     false },    // Deflated Explicit VR Little Endian (the whole data set is deflated)
            { "1.2.840.10008.1.2.2",        false },    // Explicit VR Big Endian (retired)
            { "1.2.840.10008.1.20",         false },    // Papyrus 3 Implicit VR Little Endian (retired)
            // Encapsulated Pixel Data.
            { "1.2.840.10008.1.2.1.98",     true },     // Encapsulated Uncompressed Explicit VR Little Endian
            { "1.2.840.10008.1.2.4.50",     true },     // JPEG Baseline (Process 1), lossy
            { "1.2.840.10008.1.2.4.51",     true },     // JPEG Extended (Process 2 & 4), lossy
            { "1.2.840.10008.1.2.4.52",     true },     // JPEG Extended (Process 3 & 5) (retired)
            { "1.2.840.10008.1.2.4.53",     true },     // JPEG Spectral Selection, Non-Hierarchical (Process 6 & 8) (retired)
            { "1.2.840.10008.1.2.4.54",     true },     // JPEG Spectral Selection, Non-Hierarchical (Process 7 & 9) (retired)
            { "1.2.840.10008.1.2.4.55",     true },     // JPEG Full Progression, Non-Hierarchical (Process 10 & 12) (retired)
            { "1.2.840.10008.1.2.4.56",     true },     // JPEG Full Progression, Non-Hierarchical (Process 11 & 13) (retired)
            { "1.2.840.10008.1.2.4.57",     true },     // JPEG Lossless, Non-Hierarchical (Process 14)
            { "1.2.840.10008.1.2.4.58",     true },     // JPEG Lossless, Non-Hierarchical (Process 15) (retired)
            { "1.2.840.10008.1.2.4.59",     true },     // JPEG Extended, Hierarchical (Process 16 & 18) (retired)
            { "1.2.840.10008.1.2.4.60",     true },     // JPEG Extended, Hierarchical (Process 17 & 19) (retired)
            { "1.2.840.10008.1.2.4.61",     true },     // JPEG Spectral Selection, Hierarchical (Process 20 & 22) (retired)
            { "1.2.840.10008.1.2.4.62",     true },     // JPEG Spectral Selection, Hierarchical (Process 21 & 23) (retired)
            { "1.2.840.10008.1.2.4.63",     true },     // JPEG Full Progression, Hierarchical (Process 24 & 26) (retired)
            { "1.2.840.10008.1.2.4.64",     true },     // JPEG Full Progression, Hierarchical (Process 25 & 27) (retired)
            { "1.2.840.10008.1.2.4.65",     true },     // JPEG Lossless, Hierarchical (Process 28) (retired)
            { "1.2.840.10008.1.2.4.66",     true },     // JPEG Lossless, Hierarchical (Process 29) (retired)
            { "1.2.840.10008.1.2.4.70",     true },     // JPEG Lossless, Non-Hierarchical, First-Order Prediction (Process 14, SV1)
            { "1.2.840.10008.1.2.4.80",     true },     // JPEG-LS Lossless
            { "1.2.840.10008.1.2.4.81",     true },     // JPEG-LS Lossy (Near-Lossless)
            { "1.2.840.10008.1.2.4.90",     true },     // JPEG 2000 (Lossless Only)
            { "1.2.840.10008.1.2.4.91",     true },     // JPEG 2000
            { "1.2.840.10008.1.2.4.92",     true },     // JPEG 2000 Part 2 Multi-component (Lossless Only)
            { "1.2.840.10008.1.2.4.93",     true },     // JPEG 2000 Part 2 Multi-component
            { "1.2.840.10008.1.2.4.100",    true },     // MPEG2 Main Profile / Main Level
            { "1.2.840.10008.1.2.4.100.1",  true },     // Fragmentable MPEG2 Main Profile / Main Level
            { "1.2.840.10008.1.2.4.101",    true },     // MPEG2 Main Profile / High Level
            { "1.2.840.10008.1.2.4.101.1",  true },     // Fragmentable MPEG2 Main Profile / High Level
            { "1.2.840.10008.1.2.4.102",    true },     // MPEG-4 AVC/H.264 High Profile / Level 4.1
            { "1.2.840.10008.1.2.4.102.1",  true },     // Fragmentable MPEG-4 AVC/H.264 High Profile / Level 4.1
            { "1.2.840.10008.1.2.4.103",    true },     // MPEG-4 AVC/H.264 BD-compatible High Profile / Level 4.1
            { "1.2.840.10008.1.2.4.103.1",  true },     // Fragmentable MPEG-4 AVC/H.264 BD-compatible High Profile / Level 4.1
            { "1.2.840.10008.1.2.4.104",    true },     // MPEG-4 AVC/H.264 High Profile / Level 4.2 For 2D Video
            { "1.2.840.10008.1.2.4.104.1",  true },     // Fragmentable MPEG-4 AVC/H.264 High Profile / Level 4.2 For 2D Video
            { "1.2.840.10008.1.2.4.105",    true },     // MPEG-4 AVC/H.264 High Profile / Level 4.2 For 3D Video
            { "1.2.840.10008.1.2.4.105.1",  true },     // Fragmentable MPEG-4 AVC/H.264 High Profile / Level 4.2 For 3D Video
            { "1.2.840.10008.1.2.4.106",    true },     // MPEG-4 AVC/H.264 Stereo High Profile / Level 4.2
            { "1.2.840.10008.1.2.4.106.1",  true },     // Fragmentable MPEG-4 AVC/H.264 Stereo High Profile / Level 4.2
            { "1.2.840.10008.1.2.4.107",    true },     // HEVC/H.265 Main Profile / Level 5.1
            { "1.2.840.10008.1.2.4.108",    true },     // HEVC/H.265 Main 10 Profile / Level 5.1
            { "1.2.840.10008.1.2.4.110",    true },     // JPEG XL Lossless
            { "1.2.840.10008.1.2.4.111",    true },     // JPEG XL JPEG Recompression
            { "1.2.840.10008.1.2.4.112",    true },     // JPEG XL
            { "1.2.840.10008.1.2.4.201",    true },     // High-Throughput JPEG 2000 (Lossless Only)
            { "1.2.840.10008.1.2.4.202",    true },     // High-Throughput JPEG 2000 with RPCL Options (Lossless Only)
            { "1.2.840.10008.1.2.4.203",    true },     // High-Throughput JPEG 2000
            { "1.2.840.10008.1.2.5",        true },     // RLE Lossless
        };

        private string transferSyntaxUID;
        private bool isCompressed;

        /// <summary>An instance not yet set to a transfer syntax.</summary>
        public DICOMTransferSyntax()
        {
        }

        /// <summary>
        /// Sets this to the transfer syntax with the given UID (trailing NUL or space padding of a
        /// DICOM UI value is ignored); throws FailException for a UID that is not a DICOM transfer syntax.
        /// </summary>
        public void InitFromUID(string transferSyntaxUID)
        {
            string uid = (transferSyntaxUID ?? "").TrimEnd('\0', ' ');
            bool isEncapsulated;
            if (!encapsulated.TryGetValue(uid, out isEncapsulated))
            {
                throw new FailException("Unknown DICOM transfer syntax UID '" + uid + "'");
            }
            this.transferSyntaxUID = uid;
            this.isCompressed = isEncapsulated;
        }

        /// <summary>The UID; null before InitFromUID.</summary>
        public string TransferSyntaxUID
        {
            get { return transferSyntaxUID; }
        }

        /// <summary>True when the Pixel Data of this transfer syntax is encapsulated (compressed).</summary>
        public bool IsCompressed
        {
            get { return isCompressed; }
        }
    }
}

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>
    /// Tags of the DICOM image pixel module used by the data layer.
    /// </summary>
    public static class PixelDataModule
    {
        /// <summary>Pixel Data (7FE0,0010).</summary>
        public const uint PIXELDATA_TAG = 0x7FE00010;

        /// <summary>Samples per Pixel (0028,0002).</summary>
        public const uint SAMPLES_PER_PIXEL_TAG = 0x00280002;

        /// <summary>Number of Frames (0028,0008).</summary>
        public const uint NUMBER_OF_FRAMES_TAG = 0x00280008;

        /// <summary>Rows (0028,0010).</summary>
        public const uint ROWS_TAG = 0x00280010;

        /// <summary>Columns (0028,0011).</summary>
        public const uint COLUMNS_TAG = 0x00280011;

        /// <summary>Bits Allocated (0028,0100).</summary>
        public const uint BITS_ALLOCATED_TAG = 0x00280100;
    }
}

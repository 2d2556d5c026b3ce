using System;
using System.Globalization;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>
    /// Frame counts and sizes of (multi-frame) image data objects, read from their DICOM image pixel
    /// attributes.
    /// </summary>
    public static class MultiFrameUtils
    {
        /// <summary>
        /// The Number of Frames (0028,0008) of dataObject. When the attribute is absent the object holds
        /// a single image, so missingMeansOne gives 1 (otherwise 0). Throws FailException when the value
        /// is not a number or is negative.
        /// </summary>
        public static int GetNrOfFrames(IDataObject dataObject, bool missingMeansOne)
        {
            long frames;
            if (!TryGetNumber(dataObject, PixelDataModule.NUMBER_OF_FRAMES_TAG, out frames))
            {
                return missingMeansOne ? 1 : 0;
            }
            if (frames < 0 || frames > int.MaxValue)
            {
                throw new FailException("MultiFrameUtils: invalid Number of Frames " + frames);
            }
            return (int)frames;
        }

        /// <summary>
        /// The size in bytes of one frame of dataObject's pixel data: Rows x Columns x Samples per Pixel x
        /// Bits Allocated, in bits rounded up to whole bytes (512 x 512 x 1 x 16 bits gives 524288).
        /// Throws FailException when one of these attributes is absent or invalid.
        /// </summary>
        public static int GetFrameSize(IDataObject dataObject)
        {
            long rows = GetRequiredNumber(dataObject, PixelDataModule.ROWS_TAG, "Rows");
            long columns = GetRequiredNumber(dataObject, PixelDataModule.COLUMNS_TAG, "Columns");
            long samplesPerPixel = GetRequiredNumber(dataObject, PixelDataModule.SAMPLES_PER_PIXEL_TAG, "Samples per Pixel");
            long bitsAllocated = GetRequiredNumber(dataObject, PixelDataModule.BITS_ALLOCATED_TAG, "Bits Allocated");
            long bits = checked(rows * columns * samplesPerPixel * bitsAllocated);
            return checked((int)((bits + 7) / 8));
        }

        private const uint SpectroscopyDataPointRowsTag = 0x00289001;
        private const uint SpectroscopyDataPointColumnsTag = 0x00289002;
        private const uint VolumeSlicesTag = 0x10011004;

        /// <summary>True for a multi-frame image (a kind of MFImage).</summary>
        public static bool IsMultiFrameImage(IDataObject dataObject)
        {
            return IsKindOfCache.IsKindOf("MFImage", dataObject);
        }

        public static bool IsMultiFrameImage(IStorableObject storableObject)
        {
            return IsKindOfCache.IsKindOf("MFImage", storableObject);
        }

        /// <summary>True when objectType is a kind of MFImage (in the PIIM dictionary; the dictionary given is not needed).</summary>
        public static bool IsMultiFrameImage(string objectType, IDataDictionary dictionary)
        {
            return IsKindOfCache.IsKindOf("MFImage", objectType);
        }

        /// <summary>True for an enhanced spectroscopy object.</summary>
        public static bool IsEnhancedSpectroscopy(IDataObject dataObject)
        {
            return IsKindOfCache.IsKindOf("EnhancedSpectroscopy", dataObject);
        }

        public static bool IsEnhancedSpectroscopy(IStorableObject storableObject)
        {
            return IsKindOfCache.IsKindOf("EnhancedSpectroscopy", storableObject);
        }

        /// <summary>True when objectType is a kind of VolumeSet.</summary>
        public static bool IsVolumeSet(string objectType, IDataDictionary dictionary)
        {
            return IsKindOfCache.IsKindOf("VolumeSet", objectType);
        }

        /// <summary>The number of voxels of a spectroscopy object: Rows x Columns x Number of Frames.</summary>
        public static int GetNrOfVoxels(IDataObject dataObject)
        {
            long rows = GetRequiredNumber(dataObject, PixelDataModule.ROWS_TAG, "Rows");
            long columns = GetRequiredNumber(dataObject, PixelDataModule.COLUMNS_TAG, "Columns");
            return checked((int)(rows * columns * GetNrOfFrames(dataObject, true)));
        }

        /// <summary>
        /// The size in bytes of one spectroscopy voxel: Data Point Rows x Data Point Columns complex
        /// points of two 32-bit floats (8 bytes each).
        /// </summary>
        public static int GetVoxelSize(IDataObject dataObject)
        {
            long pointRows = GetRequiredNumber(dataObject, SpectroscopyDataPointRowsTag, "Data Point Rows");
            long pointColumns = GetRequiredNumber(dataObject, SpectroscopyDataPointColumnsTag, "Data Point Columns");
            return checked((int)(pointRows * pointColumns * 8));
        }

        /// <summary>The pixel size of a volume definition: one frame size per slice (PIIM volume slices, 1001,1004); 0 when it has no pixel attributes and missingMeansZero.</summary>
        public static int GetVolumeDefinitionSize(IDataObject dataObject, bool missingMeansZero)
        {
            long slices;
            if (!TryGetNumber(dataObject, VolumeSlicesTag, out slices))
            {
                slices = 1;
            }
            long rows;
            if (missingMeansZero && !TryGetNumber(dataObject, PixelDataModule.ROWS_TAG, out rows))
            {
                return 0;
            }
            return checked((int)(slices * GetFrameSize(dataObject)));
        }

        /// <summary>The summed sizes of the volume definitions (children) of a volume set.</summary>
        public static int GetVolumeSetSize(IHierarchicalDataObject volumeSet, bool missingMeansZero)
        {
            int size = 0;
            IList children = volumeSet != null ? volumeSet.Children : null;
            if (children != null)
            {
                foreach (IDataObject child in children)
                {
                    size += GetVolumeDefinitionSize(child, missingMeansZero);
                }
            }
            return size;
        }

        private static long GetRequiredNumber(IDataObject dataObject, uint tag, string name)
        {
            long value;
            if (!TryGetNumber(dataObject, tag, out value))
            {
                throw new FailException("MultiFrameUtils: " + name + " (0x" + tag.ToString("X8") + ") is missing");
            }
            if (value < 0)
            {
                throw new FailException("MultiFrameUtils: " + name + " (0x" + tag.ToString("X8") + ") is negative: " + value);
            }
            return value;
        }

        /// <summary>
        /// Reads a whole number held as a 32-bit or 16-bit integer or as a decimal string (DICOM IS);
        /// false when the attribute is absent.
        /// </summary>
        private static bool TryGetNumber(IDataObject dataObject, uint tag, out long value)
        {
            if (dataObject == null)
            {
                throw new FailException("MultiFrameUtils: no data object");
            }
            value = 0;
            IDataAttributeValue attributeValue = dataObject.GetAttributeValue(tag);
            if (attributeValue == null)
            {
                return false;
            }
            if (attributeValue is IInt32)
            {
                value = ((IInt32)attributeValue).Value;
                return true;
            }
            if (attributeValue is IUInt16)
            {
                value = ((IUInt16)attributeValue).Value;
                return true;
            }
            if (attributeValue is IString)
            {
                string text = ((IString)attributeValue).Value;
                if (text == null || text.Trim().Length == 0)
                {
                    return false;
                }
                if (!long.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                {
                    throw new FailException("MultiFrameUtils: attribute 0x" + tag.ToString("X8") + " is not a number: '" + text + "'");
                }
                return true;
            }
            throw new FailException("MultiFrameUtils: attribute 0x" + tag.ToString("X8") + " has unexpected type " + attributeValue.GetType().Name);
        }
    }
}

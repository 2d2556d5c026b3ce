/*
 * Names the value representation codes 0 to 22 as int constants on DictionaryUtil; DorlelioVr
 * numbers the same codes, so a constant casts to its member there.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    /// <summary>
    /// The DORLELIO value representation codes as named constants.
    /// </summary>
    public partial class DictionaryUtil
    {
        public const int BYTE = 0, SINT16 = 1, SINT16_ARRAY = 2, UINT16 = 3, UINT16_ARRAY = 4, SINT32 = 5, SINT32_ARRAY = 6;
        public const int UINT32 = 7, UINT32_ARRAY = 8, SINT64 = 9, SINT64_ARRAY = 10, FLOAT32 = 11, FLOAT32_ARRAY = 12;
        public const int FLOAT64 = 13, FLOAT64_ARRAY = 14, STRING = 15, STRING_ARRAY = 16, DATAROID = 17, DATAROID_ARRAY = 18;
        /// <summary>
        /// SIGNED8 takes 22, after BULK_DATA, keeping the codes gapless from 0.
        /// </summary>
        public const int DATAOBJECT = 19, DATAOBJECT_ARRAY = 20, BULK_DATA = 21, SIGNED8 = 22;
    }
}

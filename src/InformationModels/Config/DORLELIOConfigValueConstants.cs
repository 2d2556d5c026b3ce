namespace Zentevik.EvvaVex.Private.Base.InformationModels.Config
{
    /// <summary>DORLELIOConfigValueConstants class of the DORLELIO Configuration Information Model</summary>
    public sealed class DORLELIOConfigValueConstants
    {
        /// <summary>Configuration value</summary>
        public const string CFG_TRUE = "TRUE";
        /// <summary>Configuration value</summary>
        public const string CFG_FALSE = "FALSE";
        /// <summary>Configuration value</summary>
        public const string CFG_OBJECT = "OBJECT";
        /// <summary>Configuration value</summary>
        public const string CFG_ATTRIBUTE = "ATTRIBUTE";
        /// <summary>Configuration value</summary>
        public const string CFG_NONE = "NONE";
        /// <summary>Configuration value</summary>
        public const string CFG_SKIP = "SKIP";
        /// <summary>Configuration value</summary>
        public const string CFG_STOP = "STOP";
        /// <summary>Configuration value</summary>
        public const string CFG_SYNTAX = "SYNTAX";
        /// <summary>Configuration value</summary>
        public const string CFG_FULL = "FULL";
        /// <summary>Configuration value</summary>
        public const string CFG_STD_GEN = "STD-GEN";
        /// <summary>Configuration value</summary>
        public const string CFG_STD_CTMR = "STD-CTMR";
        /// <summary>Configuration value</summary>
        public const string CFG_STD_XABC = "STD-XABC";
        /// <summary>Configuration value</summary>
        public const string CFG_FILE = "FILE";
        /// <summary>Configuration value</summary>
        public const string CFG_CD = "CD";
        /// <summary>Configuration value</summary>
        public const string CFG_DVD = "DVD";
        /// <summary>Configuration value</summary>
        public const string CFG_MOD650 = "MOD650";
        /// <summary>Configuration value</summary>
        public const string CFG_MOD12 = "MOD12";
        /// <summary>Configuration value</summary>
        public const string CFG_MOD23 = "MOD23";
        /// <summary>Configuration value</summary>
        public const string CFG_MOD41 = "MOD41";
        /// <summary>Configuration value</summary>
        public const string CFG_FOREIGN = "FOREIGN";
        /// <summary>Configuration value</summary>
        public const string CFG_PMG = "PMG";
        /// <summary>Configuration value</summary>
        public const string CFG_DORLELIO = "DORLELIO";
        /// <summary>Configuration value</summary>
        public const string CFG_DICOM = "DICOM";
        /// <summary>Configuration value</summary>
        public const string CFG_DEFAULT_SEARCH = "DEFAULT";
        /// <summary>Configuration value</summary>
        public const string CFG_SERIES_LEVEL_SEARCH = "SERIES_LEVEL";
        /// <summary>Configuration value</summary>
        public const string CFG_EXAMINATION_LEVEL_SEARCH = "EXAMINATION_LEVEL";
        /// <summary>Configuration value</summary>
        public const string CFG_IMAGE_LEVEL_SEARCH = "IMAGE_LEVEL";
    }
}

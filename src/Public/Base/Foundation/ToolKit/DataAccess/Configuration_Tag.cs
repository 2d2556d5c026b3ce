namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
    /// <summary>Tags of the configuration model (InformationModels/Config/Config.dad).</summary>
    public static class Configuration_Tag
    {
        /// <summary>Object_Type: the object type an item of a DICOM dictionary configuration is about.</summary>
        public const uint DICOM_DATA_DICTIONARY_OBJECT_TYPE = 0x30011035;

        /// <summary>Configured_Attributes: the tags added to that object type.</summary>
        public const uint DICOM_DATA_DICTIONARY_CONFIGURED_ATTRIBUTES = 0x3001107F;
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Mandatoriness codes of an attribute within an object type (0 Type 1, 1 Type 1C,
    /// 2 Type 2, 3 Type 2C, 4 not mandatory).
    /// </summary>
    public static class AttributeMandatoriness
    {
        /// <summary>Type 1: the attribute must be present with a value.</summary>
        public const int Type1Required = 0;

        /// <summary>Type 2: the attribute must be present, possibly without a value.</summary>
        public const int Type2Mandatory = 2;
    }
}

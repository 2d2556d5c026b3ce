namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess
{
    /// <summary>
    /// The text of each mandatoriness code, indexed by the code: the DICOM attribute types
    /// 1, 1C, 2, 2C and 3 (not mandatory).
    /// </summary>
    public static class MandatorinessStrings
    {
        /// <summary>Index 0 Type 1, 1 Type 1C, 2 Type 2, 3 Type 2C, 4 Type 3 (not mandatory).</summary>
        public static readonly string[] dataTypeStrings = new string[] { "1", "1C", "2", "2C", "3" };
    }
}

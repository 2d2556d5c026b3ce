namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Usage of an attribute in an object type, as a mandatoriness code (the index in
    /// MandatorinessStrings.dataTypeStrings: "1", "1C", "2", "2C", "3").
    /// </summary>
    public enum DataUsage
    {
        /// <summary>An optional attribute added to a type (type 3).</summary>
        Additional = 4
    }
}

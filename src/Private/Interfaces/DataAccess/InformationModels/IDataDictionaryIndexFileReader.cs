namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Access to a dictionary's index file and the version header of an index file.
    /// </summary>
    public interface IDataDictionaryIndexFileReader
    {
        /// <summary>The index file the dictionary was built from.</summary>
        string DataDictionaryIndexFile { get; }

        /// <summary>Reads the DORLELIOModelVersion, ProductGroup and ProductModelVersion header of an index file.</summary>
        void ReadVersionFromIndexFile(string indexFileName, out string dorlelioVersion, out string issuer, out string modalityVersion);
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Creates data dictionaries from an index file, new or as an extension of a base dictionary.
    /// </summary>
    public interface IDataDictionaryFactory
    {
        /// <summary>Builds a dictionary from the index file in the directory.</summary>
        IDataDictionary CreateDataDictionary(string directory, string fileName);

        /// <summary>Builds a dictionary holding the base dictionary plus the definitions of the index file.</summary>
        IDataDictionary CreateExtendedDataDictionary(IDataDictionary baseDictionary, string directoryName, string fileName);
    }
}

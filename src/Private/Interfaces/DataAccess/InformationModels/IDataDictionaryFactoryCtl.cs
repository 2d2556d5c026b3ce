namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Control of a dictionary factory: which index file its dictionary is read from.
    /// </summary>
    public interface IDataDictionaryFactoryCtl
    {
        /// <summary>Reads this factory's dictionary from another index file.</summary>
        void UseDataDictionaryIndexFile(string indexFile);

        /// <summary>The standard index file of the factory.</summary>
        string DataDictionaryIndexFile { get; }
    }
}

using System.Reflection;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Creates a data dictionary from an index file with a fallback assembly for file lookup.
    /// </summary>
    public interface IPkgDataDictionaryFactory
    {
        /// <summary>Builds a dictionary from the index file, searched in searchDir and then beside the fallback assembly.</summary>
        IDataDictionary CreateDataDictionary(string searchDir, string indexFileName, Assembly fallback);
    }
}

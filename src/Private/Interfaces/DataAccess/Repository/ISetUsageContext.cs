using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Tells a component which repository its data is imported into.</summary>
    public interface ISetUsageContext
    {
        /// <summary>The dictionary (and configuration, may be null) of the import target.</summary>
        void SetACPImportContext(IDataDictionary targetDataDictionary, IDataObject targetConfigData);
    }
}

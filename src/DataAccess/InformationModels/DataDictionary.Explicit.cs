/*
 * Exposes the attribute-definition lookup through the explicit IDataDictionary getter, so
 * interface callers get the same result as this[tag].
 */
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    partial class DataDictionary : IDataDictionary
    {
        IDataAttributeDefinition IDataDictionary.get_AttributeDefinition (uint tag)
        {
            return this[tag];
        }

    }
        
}

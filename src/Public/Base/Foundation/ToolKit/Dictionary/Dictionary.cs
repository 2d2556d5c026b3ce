using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary
{
    /// <summary>
    /// The public face of the shared dictionaries and of attribute lookups; the work is done by
    /// DAIDictionaryUtil.
    /// </summary>
    public static class Dictionary
    {
        /// <summary>The PIIM dictionary.</summary>
        public static IDataDictionary PIIMDictionary
        {
            get { return DAIDictionaryUtil.PIIMDictionary; }
        }

        /// <summary>The dictionary of every model the platform knows, for lookups across models.</summary>
        public static IDataDictionary CompleteMultiDictionary
        {
            get { return DAIDictionaryUtil.CompleteMultiDictionary; }
        }

        public static IDataAttributeDefinition GetAttributeDefinition(uint tag, IDataDictionary dictionary)
        {
            return DAIDictionaryUtil.GetAttributeDefinition(tag, dictionary);
        }

        /// <summary>"(gggg,eeee)", preceded by the attribute name when withName and the dictionary defines the tag.</summary>
        public static string GetTagName(uint tag, IDataDictionary dictionary, bool withName)
        {
            return DAIDictionaryUtil.GetTagName(tag, withName ? dictionary : null);
        }

        /// <summary>Whether the dictionary defines the type as a nested (sequence item) type.</summary>
        public static bool IsNestedObjectType(string objectType, IDataDictionary dictionary)
        {
            IGetNestedObjectTypeDefinition nested = dictionary as IGetNestedObjectTypeDefinition;
            return nested != null && nested.HasNestedObjectTypeDefinition(objectType);
        }
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Initializes a persistent data object with its type and ROID.
    /// </summary>
    public interface IPersistentDataObjectInit
    {
        /// <summary>Sets the object's ROID.</summary>
        string ROID { set; }

        /// <summary>Initializes an empty object of the type with the ROID.</summary>
        void Init(string dataObjectType, string roid);

        /// <summary>Initializes an empty object of the type, with a dictionary and the ROID.</summary>
        void Init(string dataObjectType, IDataDictionary dataDictionary, string roid);
    }
}

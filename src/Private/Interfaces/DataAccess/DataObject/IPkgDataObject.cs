using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Package-level part of a data object: initialization with a dictionary, copying attributes,
    /// type deduction and a settable type.
    /// </summary>
    public interface IPkgDataObject
    {
        /// <summary>Gets or sets the object type (null sets "FOREIGN").</summary>
        string Type { get; set; }

        /// <summary>Initializes an empty object of the type with a dictionary (which may be null).</summary>
        void Init(string dataObjectType, IDataDictionary dataDictionary);

        /// <summary>Copies the attributes of another data object into this one.</summary>
        void CopyFrom(IDataObject dataObject);

        /// <summary>Deduces the object type from the attribute tag that holds it.</summary>
        void DeduceTypeFromTag(uint tag, string fallbackType);
    }
}

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Dictionary information of a data object and its attributes.
    /// </summary>
    public interface IDataObjectDictionaryAccess
    {
        /// <summary>The definition of the object's type, or null.</summary>
        IDataObjectTypeDefinition ObjectTypeDefinition { get; }

        /// <summary>The definition of the attribute with the tag, or null.</summary>
        IDataAttributeDefinition GetAttributeDefinition(uint tag);

        /// <summary>The name of the attribute with the tag, or null.</summary>
    string GetName(uint tag);

    /// <summary>The DORLELIO representation of the attribute with the tag.</summary>
        int GetDORLELIORepresentation(uint tag);

        /// <summary>The DICOM representation of the attribute with the tag.</summary>
        int GetDICOMRepresentation(uint tag);
    }
}

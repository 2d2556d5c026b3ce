using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Package-level part of a data attribute: its definition, its representations and its
    /// initialization with a dictionary.
    /// </summary>
    public interface IPkgDataAttribute
    {
        /// <summary>The attribute's definition from the dictionary, or null.</summary>
        IDataAttributeDefinition AttributeDefinition { get; }

        /// <summary>Sets the DORLELIO representation.</summary>
        int DORLELIORepresentation { set; }

        /// <summary>Sets the DICOM representation.</summary>
        int DICOMRepresentation { set; }

        /// <summary>Initializes the attribute for the tag with a dictionary (which may be null).</summary>
        void Init(uint tag, IDataDictionary dataDictionary);
    }
}

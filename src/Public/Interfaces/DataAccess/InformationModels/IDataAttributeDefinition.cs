using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The dictionary definition of one attribute: tag, name, DORLELIO and DICOM value
    /// representation, multiplicity and, for sequence-like attributes, the nested object types.
    /// </summary>
    public interface IDataAttributeDefinition : IDataObjectAttributeDefinition
    {
        /// <summary>The attribute name.</summary>
        string Name { get; }

        /// <summary>The attribute tag (group in the high 16 bits, element in the low 16 bits).</summary>
        uint Tag { get; }

        /// <summary>The DORLELIO value representation code (0 byte ... 22 code, 1000+ lists).</summary>
        int Representation { get; }

        /// <summary>The DICOM value representation code (AE 0 ... OF 26, 1000+ lists).</summary>
        int DICOMRepresentation { get; }

        /// <summary>The minimum number of values; -1 means "n".</summary>
        int MinMultiplicity { get; }

        /// <summary>The maximum number of values; -1 means "n".</summary>
        int MaxMultiplicity { get; }

        /// <summary>
        /// The object type definitions (IDataObjectTypeDefinition) allowed as nested values, or
        /// null when none were defined.
        /// </summary>
        IList NestedObjectTypeDefinitions { get; }
    }
}

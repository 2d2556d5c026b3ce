using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Verifies data objects against a data dictionary, and repairs, rejects or filters them.
    /// </summary>
    public interface IDataObjectVerifier
    {
        /// <summary>Sets the log level.</summary>
        int LogLevel { set; }

        /// <summary>Sets how thoroughly the attributes are checked.</summary>
        int DataObjectCheckLevel { set; }

        /// <summary>Sets whether objects are checked against the information model.</summary>
        int InformationModelVerifyMode { set; }

        /// <summary>Sets the dictionary to verify against.</summary>
        IDataDictionary DataDictionary { set; }

        /// <summary>Sets whether invalid objects are repaired.</summary>
        bool RepairInvalidDataObjects { set; }

        /// <summary>Sets whether invalid objects are rejected.</summary>
        bool RejectInvalidDataObjects { set; }

        /// <summary>Sets which deviations are accepted.</summary>
        void SetAcceptanceTolerance(
            bool allowUnknownAttributes,
            bool allowIncompatibleDORLELIORepresentation,
            bool allowIncompatibleDICOMRepresentation,
            bool allowIncompatibleMultiplicity,
            bool allowInvalidValue,
            bool allowInvalidPixelDataSize,
            bool allowUnknownObjectType);

        /// <summary>Verifies the object; true when it is valid (or accepted).</summary>
        bool VerifyDataObject(IDataObject verifyObject);

        /// <summary>Verifies the object and collects the definitions of the invalid attributes.</summary>
        bool VerifyDataObject(IDataObject verifyObject, List<IDataAttributeDefinition> invalidDataAttributes);

        /// <summary>Verifies that the object may be a child of the parent.</summary>
        bool VerifyHierarchy(IDataObject verifyObject, IHierarchicalDataObject parentObject);
    }
}

using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// A named module: a list of attribute type definitions that object types include.
    /// </summary>
    public interface IDataModuleDefinition
    {
        /// <summary>The module name.</summary>
        string Name { get; }

        /// <summary>The module's IDataAttributeTypeDefinition entries; never null.</summary>
        IList AttributeTypeDefinitions { get; }

        /// <summary>Adds an attribute type definition; throws once fixated.</summary>
        void AddAttributeTypeDefinition(IDataAttributeTypeDefinition attributeTypeDefinition);

        /// <summary>An unfixated copy with copied attribute type definitions.</summary>
        IDataModuleDefinition Copy();

        /// <summary>Freezes the module.</summary>
        void Fixate();

        /// <summary>Repoints the attribute definitions at those of the dictionary.</summary>
        void RepairReferences(IDataDictionary dictionary);
    }
}

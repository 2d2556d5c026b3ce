using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The building side of an object type definition: settable hierarchy, attributes, kind
    /// (normal, nested, aggregated), copy, reference repair and fixation.
    /// </summary>
    public interface IPkgDataObjectTypeDefinition : IDataObjectTypeDefinition
    {
        /// <summary>The object type name; settable until fixated.</summary>
        new string Name { get; set; }

        /// <summary>The parent object type; settable until fixated.</summary>
        new IDataObjectTypeDefinition Parent { get; set; }

        /// <summary>The super object type; setting it merges the super's modules and aggregated types.</summary>
        new IDataObjectTypeDefinition Super { get; set; }

        /// <summary>The child object types; setting replaces them.</summary>
        new IList Children { get; set; }

        /// <summary>True for a type that is neither nested nor aggregated.</summary>
        /// <summary>The attribute type definitions of the type's own modules.</summary>
        IList TypeDefinitions { get; }

        bool IsNormal { get; }

        /// <summary>True for a type that occurs only nested in a sequence attribute.</summary>
        bool IsNested { get; }

        /// <summary>True for a type that occurs only aggregated in other types.</summary>
        bool IsAggregated { get; }

        /// <summary>Marks the type as nested.</summary>
        void SetNested();

        /// <summary>Marks the type as aggregated.</summary>
        void SetAggregated();

        /// <summary>Adds a child object type.</summary>
        void AddChild(IDataObjectTypeDefinition child);

        /// <summary>Adds an attribute type definition.</summary>
        void AddTypeDefinition(IDataAttributeTypeDefinition dataAttributeTypeDefinition);

        /// <summary>An unfixated deep copy.</summary>
        IDataObjectTypeDefinition Copy();

        /// <summary>Freezes the definition.</summary>
        void Fixate();

        /// <summary>Repoints modules, hierarchy and aggregated types at the dictionary's instances.</summary>
        void RepairReferences(IDataDictionary dictionary, IDictionary<string, IDataObjectTypeDefinition> nameToDataObjTypeDef);
    }
}

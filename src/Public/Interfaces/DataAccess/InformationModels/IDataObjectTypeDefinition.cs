using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The dictionary definition of a data object type: its name, place in the super/parent
    /// hierarchy and the attributes it holds.
    /// </summary>
    public interface IDataObjectTypeDefinition : IDataObjectAttributeDefinition
    {
        /// <summary>The object type name.</summary>
        string Name { get; }

        /// <summary>The parent object type in the containment hierarchy, or null.</summary>
        IDataObjectTypeDefinition Parent { get; }

        /// <summary>The super (base) object type, or null.</summary>
        IDataObjectTypeDefinition Super { get; }

        /// <summary>The child object types in the containment hierarchy.</summary>
        IList Children { get; }

        /// <summary>A new list of the IDataAttributeDefinition of every attribute of the type.</summary>
        IList AttributeDefinitions { get; }

        /// <summary>Whether the type holds an attribute with this tag.</summary>
        bool HasAttributeDefinition(uint tag);

        /// <summary>The mandatoriness (0 Type 1 ... 4 not mandatory) of the attribute with this tag.</summary>
        int GetMandatoriness(uint tag);
    }
}

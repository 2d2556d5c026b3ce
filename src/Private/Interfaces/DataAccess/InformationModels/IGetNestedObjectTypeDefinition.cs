using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Lookup of nested object type definitions: the types that occur only as values of
    /// sequence attributes.
    /// </summary>
    public interface IGetNestedObjectTypeDefinition
    {
        /// <summary>All nested object type definitions.</summary>
        IList AllNestedObjectTypeDefinitions { get; }

        /// <summary>Whether a nested object type with this name exists.</summary>
        bool HasNestedObjectTypeDefinition(string dataObjectTypeName);

        /// <summary>The nested object type with this name, or null.</summary>
        IDataObjectTypeDefinition GetNestedObjectTypeDefinition(string dataObjectTypeName);
    }
}

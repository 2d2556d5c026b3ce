using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Lookup of aggregated object type definitions: the types that are included in other
    /// object types.
    /// </summary>
    public interface IGetAggregatedObjectTypeDefinition
    {
        /// <summary>All aggregated object type definitions.</summary>
        IList AllAggregatedObjectTypeDefinitions { get; }

        /// <summary>Whether an aggregated object type with this name exists.</summary>
        bool HasAggregatedObjectTypeDefinition(string dataObjectTypeName);

        /// <summary>The aggregated object type with this name, or null.</summary>
        IDataObjectTypeDefinition GetAggregatedObjectTypeDefinition(string dataObjectTypeName);
    }
}

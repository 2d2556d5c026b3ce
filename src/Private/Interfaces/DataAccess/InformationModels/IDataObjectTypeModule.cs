using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The module view of an object type definition: its modules and aggregated object types,
    /// each with a usage ("M" mandatory, otherwise conditional or user optional).
    /// </summary>
    public interface IDataObjectTypeModule : IDataObjectTypeDefinition
    {
        /// <summary>The module definitions (IDataModuleDefinition) of the type.</summary>
        IList Modules { get; }

        /// <summary>The aggregated object type definitions (IDataObjectTypeDefinition) of the type.</summary>
        IList AggregatedObjectTypes { get; }

        /// <summary>Adds a module with its usage.</summary>
        void AddModuleDefinition(IDataModuleDefinition module, string usage);

        /// <summary>Adds an aggregated object type with its usage.</summary>
        void AddAggregatedObjectType(IDataObjectTypeDefinition aggregatedObjectTypeDefinition, string usage);

        /// <summary>The usage of a module, or null when the type does not include it.</summary>
        string GetModuleUsage(string moduleName);

        /// <summary>The usage of an aggregated object type, or null when the type does not include it.</summary>
        string GetAggregatedObjectTypeUsage(string aggregatedObjectTypeName);

        /// <summary>Whether the module is mandatory in this type.</summary>
        bool IsModuleMandatory(string moduleName);

        /// <summary>Whether the aggregated object type is mandatory in this type.</summary>
        bool IsAggregatedObjectTypeMandatory(string aggregatedObjectTypeName);
    }
}

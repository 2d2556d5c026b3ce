using System.Collections;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The module side of a data dictionary: module definitions by name and their use in
    /// object types.
    /// </summary>
    public interface IDataDictionaryModule
    {
        /// <summary>All module definitions.</summary>
        IList<IDataModuleDefinition> ModuleDefinitions { get; }

        /// <summary>Whether a module with this name exists.</summary>
        bool HasModuleDefinition(string moduleName);

        /// <summary>The module with this name, or null.</summary>
        IDataModuleDefinition GetModuleDefinition(string moduleName);

        /// <summary>The attribute type definitions of the module.</summary>
        IList GetModuleDataAttributeTypeDefinitions(string moduleName);

        /// <summary>Whether the module is mandatory in the object type.</summary>
        bool IsModuleMandatory(string moduleName, string objectType);
    }
}

using System.Reflection;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Building a data dictionary: initialise from an index file, add definitions, set the
    /// identification, copy and fixate.
    /// </summary>
    public interface IDataDictionaryModify : IDataDictionary
    {
        /// <summary>The version of the data coding; settable.</summary>
        new string DataDictionaryIdVersion { get; set; }

        /// <summary>The issuer; settable.</summary>
        new string DataDictionaryIdIssuer { get; set; }

        /// <summary>The modality identification; settable.</summary>
        new string DataDictionaryIdModality { get; set; }

        /// <summary>Builds every definition named by the index file, optionally fixating after.</summary>
        void Init(string searchDir, string indexFileName, Assembly fallback, bool fixateAfterInit);

        /// <summary>Adds an attribute definition and returns the instance the dictionary keeps.</summary>
        IDataAttributeDefinition AddAttributeDefinition(IDataAttributeDefinition definition);

        /// <summary>Adds a module definition.</summary>
        void AddModuleDefinition(IDataModuleDefinition dataModuleDef);

        /// <summary>Adds an object type definition, optionally with its parents and supers.</summary>
        void AddObjectTypeDefinition(IDataObjectTypeDefinition definition, bool addParentsAndSupers);

        /// <summary>Adds an object type definition unless one with its name is present.</summary>
        void AddObjectTypeDefinitionIfNotPresent(IDataObjectTypeDefinition definition, bool addParentsAndSupers);

        /// <summary>An unfixated copy of the dictionary.</summary>
        IDataDictionaryModify Copy();

        /// <summary>Freezes the dictionary and all its definitions.</summary>
        void Fixate();
    }
}

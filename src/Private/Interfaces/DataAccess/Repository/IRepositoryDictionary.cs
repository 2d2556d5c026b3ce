/*
 * Answers object-type questions for a repository: a type's definition, the type above it, and
 * whether it is a root or a leaf.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>The object-type hierarchy of a repository's dictionary.</summary>
    public interface IRepositoryDictionary
    {
        /// <summary>
        /// The dictionary these answers rest on.
        /// </summary>
        IDataDictionary DataDictionary { get; }
        IDataObjectTypeDefinition GetObjectTypeDefinition(string objectType);
        string GetSuperObjectType(string objectType);
        bool IsLeafObjectType(string objectType);
        bool IsRootObjectType(string objectType);
    }
}

using System.Collections;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Read access to a data dictionary: attribute definitions by tag, object type definitions by
    /// name, and the dictionary's identification.
    /// </summary>
    /// <remarks>
    /// The attribute-by-tag lookup is spelt three ways in the callers: the indexer this[tag],
    /// the method get_AttributeDefinition(tag) and the indexed form AttributeDefinition[tag].
    /// Implementers provide the indexer; the other two forms default to it.
    /// </remarks>
    public interface IDataDictionary
    {
        /// <summary>The version of the data coding the dictionary applies to.</summary>
        string DataDictionaryIdVersion { get; }

        /// <summary>The issuer that released the dictionary.</summary>
        string DataDictionaryIdIssuer { get; }

        /// <summary>The modality (implementation) identification of the dictionary.</summary>
        string DataDictionaryIdModality { get; }

        /// <summary>All attribute definitions (IDataAttributeDefinition).</summary>
        IList AllAttributeDefinitions { get; }

        /// <summary>All normal (not nested, not aggregated) object type definitions.</summary>
        IList AllObjectTypeDefinitions { get; }

        /// <summary>The attribute definition of a tag, or null for an unknown tag.</summary>
        IDataAttributeDefinition this[uint tag] { get; }

        /// <summary>Whether an attribute definition with this tag exists.</summary>
        bool HasAttributeDefinition(uint tag);

        /// <summary>Whether a normal object type definition with this name exists.</summary>
        bool HasObjectTypeDefinition(string dataObjectTypeName);

        /// <summary>The normal object type definition with this name, or null.</summary>
        IDataObjectTypeDefinition GetObjectTypeDefinition(string dataObjectTypeName);

        /// <summary>The attribute definition of a tag, or null; the same as this[tag].</summary>
        IDataAttributeDefinition get_AttributeDefinition(uint tag)
        {
            return this[tag];
        }

        /// <summary>
        /// The tag-indexed view of the attribute definitions, for the form
        /// dictionary.AttributeDefinition[tag]; it is this dictionary's own indexer.
        /// </summary>
        IDataDictionary AttributeDefinition
        {
            get
            {
                return this;
            }
        }
    }
}

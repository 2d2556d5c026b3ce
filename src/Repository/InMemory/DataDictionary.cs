/*
 * Wraps a loaded data dictionary and passes every dictionary query to it unchanged. It also adds
 * IsNested, which classifies an object type as nested or top-level and remembers each answer. The
 * repository creates one wrapper per dictionary index file and shares it between repositories, so
 * the cache and its lock are shared as well.
 */
#region using

using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    internal class DataDictionary : IDataDictionary
    {
        /// <summary>
        /// The wrapped dictionary. Every IDataDictionary member reads straight from it, and
        /// IsNested checks it for top-level and nested definitions.
        /// </summary>
        private readonly IDataDictionary dictionary;
        /// <summary>
        /// Cache of IsNested answers, keyed by object type under RoidComparer's equality. IsNested
        /// locks on this dictionary around both the lookup and the write.
        /// </summary>
        private readonly Dictionary<string, bool> nested = new Dictionary<string, bool>(111, RepositoryUtil.RoidComparer);

        internal DataDictionary(IDataDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        #region IDataDictionary Members

        public IList AllAttributeDefinitions
        {
            get { return dictionary.AllAttributeDefinitions; }
        }

        public IList AllObjectTypeDefinitions
        {
            get { return dictionary.AllObjectTypeDefinitions; }
        }

        /// <summary>
        /// Returns the IdIssuer of this Dictionary.
        /// </summary>
        public string DataDictionaryIdIssuer
        {
            get { return dictionary.DataDictionaryIdIssuer; }
        }

        /// <summary>
        /// Returns the modality of this Dictionary.
        /// </summary>
        public string DataDictionaryIdModality
        {
            get { return dictionary.DataDictionaryIdModality; }
        }

        /// <summary>
        /// Returns the version of this Dictionary.
        /// </summary>
        public string DataDictionaryIdVersion
        {
            get { return dictionary.DataDictionaryIdVersion; }
        }

        public IDataObjectTypeDefinition GetObjectTypeDefinition(string objectType)
        {
            return dictionary.GetObjectTypeDefinition(objectType);
        }

        public bool HasAttributeDefinition(uint tag)
        {
            return dictionary.HasAttributeDefinition(tag);
        }

        public bool HasObjectTypeDefinition(string objectType)
        {
            return dictionary.HasObjectTypeDefinition(objectType);
        }

        /// <summary>
        /// Returns the attribute definition for the specified tag. The returned value may be null when no attribute definition is available
        /// for the specified tag.
        /// </summary>
        /// <param name="tag">
        /// The specified tag.
        /// </param>
        /// <returns>The attribute definition of the specified tag.</returns>
        public IDataAttributeDefinition this[uint tag]
        {
            get { return dictionary[tag]; }
        }

        #endregion

        #region internal Members

        /// <summary>
        /// Answers in this order. A type the wrapped dictionary defines directly is not nested.
        /// Otherwise, if the dictionary can report nested definitions, a nested definition gives
        /// true, FOREIGN gives false and any other type throws. If the dictionary cannot report
        /// nested definitions, every type it does not define counts as nested. For example, an
        /// undefined "XYZ" returns true and is cached on the second kind of dictionary, but throws
        /// FailException on the first.
        /// </summary>
        internal bool IsNested(string objectType)
        {
            bool value;
            lock (nested)
            {
                if (!nested.TryGetValue(objectType, out value))
                {
                    if (dictionary.HasObjectTypeDefinition(objectType))
                    {
                        value = false;
                    }
                    else
                    {
                        var nestedDict = dictionary as IGetNestedObjectTypeDefinition;
                        if (nestedDict != null)
                        {
                            if (nestedDict.HasNestedObjectTypeDefinition(objectType))
                            {
                                value = true;
                            }
                            else if (RepositoryUtil.ObjectTypeComparer.Compare(objectType, "FOREIGN") == 0)
                            {
                                value = false;
                            }
                            else
                            {
                                throw new FailException("Objecttype: '" + objectType + "' unknown in dictionary");
                            }
                        }
                        else
                        {
                            value = true;
                        }
                    }
                    // This line is reached only when nothing was thrown. A type that throws is
                    // never cached, so every later call for it throws the same FailException.
                    nested[objectType] = value;
                }
            }
            return value;
        }

        #endregion
    }
}

/*
 * Answers questions about object types and data attributes by passing them to an IDataDictionary,
 * and adds its own index of parent and child object types built from that dictionary.
 * RetrieveObjectTypes builds the index the first time a parent, child or descendant query runs.
 * Both maps are then reused for the life of the instance. Child and descendant queries fill a set
 * supplied by the caller, and descendant queries recurse through the child map. Attribute queries
 * look up a definition by tag and turn it into a display name or into the interface type that
 * holds the attribute's value.
 */
namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Public.Utilities;
    using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
    using Zentevik.EvvaVex.Private.Interfaces.Utilities;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
    using Zentevik.EvvaVex.Public.Interfaces.Services;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
    using IDataObjectFactory = Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObjectFactory;
    using Zentevik.EvvaVex.Private.Interfaces;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

    /// <summary>
    ///   Caches object types and tags defined in the database.
    /// </summary>
    public class RepositoryDictionary : IRepositoryDictionary
    {
        private IRepositoryClient client;
        private IDataDictionary dictionary;
        /// <summary>
        /// Maps a parent type name to the names of its direct children, with keys compared ignoring
        /// case. It is null until RetrieveObjectTypes runs, which also fills childToParentType, so
        /// the two maps are always built together.
        /// </summary>
        private Dictionary<string, StringHashSet> parentToChildTypes;
        /// <summary>
        /// Reverse of parentToChildTypes: each child type name maps to the name of its Parent
        /// definition.
        /// </summary>
        private Dictionary<string, string> childToParentType;

        /// <summary>
        /// Only stores the two references; no definitions are read until the first query about the
        /// type hierarchy.
        /// </summary>
        public RepositoryDictionary(IRepositoryClient theRepositoryClient, IDataDictionary theDataDictionary)
        {
            this.client = theRepositoryClient;
            this.dictionary = theDataDictionary;
        }

        #region IRepositoryDictionary Members

        public IDataDictionary DataDictionary
        {
            get
            {
                return this.dictionary;
            }
        }

        #region Object Type Methods

        public virtual bool HasObjectTypeDefinition(string objectType)
        {
            return this.dictionary.HasObjectTypeDefinition(objectType);
        }

        /// <summary>
        /// A null type returns null at once without asking the dictionary, so GetSuperObjectType
        /// can pass its argument through unchecked.
        /// </summary>
        public virtual IDataObjectTypeDefinition GetObjectTypeDefinition(string objectType)
        {
            if (objectType == null)
            {
                return null;
            }

            return this.dictionary.GetObjectTypeDefinition(objectType);
        }

        /// <summary>
        /// Follows the definition's Super link, not the Parent link the child and parent maps are
        /// built from, so the result can differ from GetParentObjectType. Returns null when the
        /// type is unknown or has no super definition.
        /// </summary>
        public virtual string GetSuperObjectType(string objectType)
        {
            IDataObjectTypeDefinition dot = this.GetObjectTypeDefinition(objectType);
            if (dot == null)
            {
                return null;
            }
            IDataObjectTypeDefinition superDot = dot.Super;
            if (superDot == null)
            {
                return null;
            }

            return superDot.Name;
        }

        /// <summary>
        /// Always returns a set, possibly empty, because the fresh set is passed in as the result
        /// and the private overload hands it back unchanged when the type has no children.
        /// </summary>
        public virtual ISet GetChildObjectTypes(string objectType)
        {
            return this.GetChildObjectTypes(objectType, new StringHashSet());
        }

        /// <summary>
        /// Collects children, grandchildren and so on into one fresh set, which stays empty when
        /// the type has no children.
        /// </summary>
        public virtual ISet GetDescendantObjectTypes(string objectType)
        {
            return this.GetDescendantObjectTypes(objectType, new StringHashSet());
        }

        /// <summary>
        /// Builds the maps on first use. Returns null for a type with no Parent, including a type
        /// that is not defined at all; the lookup ignores case.
        /// </summary>
        public virtual string GetParentObjectType(string objectType)
        {
            string parentObjectType = null;
            if (this.childToParentType == null)
            {
                this.RetrieveObjectTypes();
            }

            this.childToParentType.TryGetValue(objectType, out parentObjectType);

            return parentObjectType;
        }

        /// <summary>
        /// The type named exactly Series is never a leaf, and this check is case-sensitive. Any
        /// other type is a leaf when it has no child types, except a childless type that
        /// MultiFrameUtils reports as a multi-frame image.
        /// </summary>
        public virtual bool IsLeafObjectType(string objectType)
        {
            if (objectType.Equals("Series"))
            {
                return false;
            }

            ISet children = this.GetChildObjectTypes(objectType);
            if (children == null || children.Empty)
            {
                if (MultiFrameUtils.IsMultiFrameImage(objectType, this.dictionary))
                {
                    return false;
                }
            }

            return children == null || children.Empty;
        }

        /// <summary>
        /// The comparison ignores case, so root or ROOT also count.
        /// </summary>
        public virtual bool IsRootObjectType(string objectType)
        {
            if (objectType == null)
            {
                return false;
            }

            return String.Compare(objectType, "Root", true) == 0;
        }

        #endregion Object Type Methods

        #region Data Attribute Methods

        public virtual bool HasAttributeDefinition(uint tag)
        {
            return this.dictionary.HasAttributeDefinition(tag);
        }

        public virtual IDataAttributeDefinition GetAttributeDefinition(uint tag)
        {
            // Reads the definition straight from the dictionary's AttributeDefinition indexer; the
            // methods below treat a null result as an unknown tag.
            return this.dictionary.AttributeDefinition[tag];
        }

        public virtual string GetAttributeName(uint tag)
        {
            IDataAttributeDefinition dad = this.GetAttributeDefinition(tag);
            if (dad == null)
            {
                return null;
            }

            return dad.Name;
        }

        /// <summary>
        /// Puts the attribute name into display form through ConvertToLower, so STUDY_DATE becomes
        /// Study Date. Returns null when the tag has no name.
        /// </summary>
        public virtual string GetPresentationAttributeName(uint tag)
        {
            string name = this.GetAttributeName(tag);
            if (name == null)
            {
                return null;
            }

            return ConvertToLower(name);
        }

        /// <summary>
        /// Maps the definition's Representation code to the interface type that holds its value.
        /// Signed and unsigned codes share a type, so SQA_S and SQA_US both give IInt16. SQA_F and
        /// SQA_FD both give IDouble, and SQA_C and SQA_BYTE both give IByteArray.
        /// </summary>
        public virtual Type GetAttributeClass(uint tag)
        {
            IDataAttributeDefinition dad = this.GetAttributeDefinition(tag);
            if (dad == null)
            {
                return null;
            }

            // Stays null for any Representation not matched below, and the method returns that
            // null.
            Type valueClass = null;

            switch (dad.Representation)
            {
                case (int)DORLELIOConstant.DBValueCategory.SQA_C:
                    valueClass = typeof(IByteArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_S:
                    valueClass = typeof(IInt16);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_SA:
                    valueClass = typeof(IInt16Array);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_US:
                    valueClass = typeof(IInt16);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_USA:
                    valueClass = typeof(IInt16Array);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_L:
                    valueClass = typeof(IInt32);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_LA:
                    valueClass = typeof(IInt32Array);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_UL:
                    valueClass = typeof(IInt32);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_ULA:
                    valueClass = typeof(IInt32Array);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_LL:
                    valueClass = typeof(IInt64);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_LLA:
                    valueClass = typeof(IInt64Array);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_F:
                    valueClass = typeof(IDouble);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_FA:
                    valueClass = typeof(IDoubleArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_FD:
                    valueClass = typeof(IDouble);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_FDA:
                    valueClass = typeof(IDoubleArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_STR:
                    valueClass = typeof(IString);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_STRA:
                    valueClass = typeof(IStringArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_ROID:
                    valueClass = typeof(IDataROID);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_ROIDA:
                    valueClass = typeof(IDataROIDArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_SO:
                    valueClass = typeof(IDataObject);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_SOA:
                    valueClass = typeof(IDataObjectArray);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_BULK:
                    valueClass = typeof(IBulkData);
                    break;
                case (int)DORLELIOConstant.DBValueCategory.SQA_BYTE:
                    valueClass = typeof(IByteArray);
                    break;
            }

            return valueClass;
        }

        #endregion Data Attribute Methods

        #endregion IRepositoryDictionary Members

        #region Object Type methods

        /// <summary>
        /// Creates both maps before reading anything, so if the dictionary returns no definitions
        /// the maps stay empty and later calls do not try again. A definition is entered as a child
        /// only when it has a Parent; a type with no Parent appears only as a key of
        /// parentToChildTypes, and only if some other type names it as Parent.
        /// </summary>
        private void RetrieveObjectTypes()
        {
            this.parentToChildTypes = new Dictionary<string, StringHashSet>(StringComparer.InvariantCultureIgnoreCase);
            this.childToParentType = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            IList allDefinitions = null;
            // If the dictionary is a multi data dictionary not always using the secondary one, take the entire definition
            if (this.dictionary is IMultiDataDictionary && !(this.dictionary as IMultiDataDictionary).AlwaysUseSecondary)
            {
                (this.dictionary as IMultiDataDictionary).AlwaysUseSecondary = true;
                // The definitions are read while AlwaysUseSecondary is true. The flag was false on
                // entry, so setting it back to false below restores its earlier state.
                allDefinitions = this.dictionary.AllObjectTypeDefinitions;
                (this.dictionary as IMultiDataDictionary).AlwaysUseSecondary = false;
            }
            else
            {
                allDefinitions = this.dictionary.AllObjectTypeDefinitions;
            }

            if (allDefinitions == null)
            {
                return;
            }

            int size = allDefinitions.Count;
            for (int i = 0; i < size; i++)
            {
                // Each list element is cast to IDataObjectTypeDefinition, so the list must hold
                // only such definitions.
                IDataObjectTypeDefinition dataObjectType = (IDataObjectTypeDefinition)allDefinitions[i];
                IDataObjectTypeDefinition parent = dataObjectType.Parent;
                if (parent != null)
                {
                    string parentObjectType = parent.Name;
                    StringHashSet children = null;
                    // A child set is created the first time a parent name is seen, and adding to
                    // the set drops repeated child names.
                    this.parentToChildTypes.TryGetValue(parentObjectType, out children);
                    if (children == null)
                    {
                        children = new StringHashSet();
                        this.parentToChildTypes.Add(parentObjectType, children);
                    }

                    children.Add(dataObjectType.Name);
                    // If one child name occurs under two parents, this map keeps the parent seen
                    // last.
                    this.childToParentType[dataObjectType.Name] = parentObjectType;
                }
            }
        }

        /// <summary>
        /// When result is null, a new set is made only if the type has children. A null argument
        /// therefore comes back null for a childless or unknown type, and GetDescendantObjectTypes
        /// relies on this to decide whether to recurse.
        /// </summary>
        private ISet GetChildObjectTypes(string objectType, ISet result)
        {
            if (this.parentToChildTypes == null)
            {
                this.RetrieveObjectTypes();
            }

            StringHashSet children = null;
            if (this.parentToChildTypes.TryGetValue(objectType, out children))
            {
                if (children != null)
                {
                    if (result == null)
                    {
                        result = new StringHashSet();
                    }

                    result.AddAll(children);
                }
            }

            return result;
        }

        /// <summary>
        /// Works depth-first: adds the type's direct children to result, then recurses into each
        /// child with the same set. For example, if A has child B and B has child C, calling it for
        /// A yields {B, C}.
        /// </summary>
        private ISet GetDescendantObjectTypes(string objectType, ISet result)
        {
            // Passing null here only tests whether the type has children, without touching the
            // caller's set.
            ISet children = this.GetChildObjectTypes(objectType, null);
            if (children != null)
            {
                result = this.GetChildObjectTypes(objectType, result);
                foreach (string child in children)
                {
                    result = this.GetDescendantObjectTypes(child, result);
                }
            }

            return result;
        }

        #endregion Object Type methods

        /// <summary>
        /// Strips a leading DICOM or SPI_MR prefix (case-sensitive), then uppercases the first
        /// character and each one after a space or underscore and lowercases the rest. Underscores
        /// become spaces. For example, PATIENT_NAME gives Patient Name.
        /// </summary>
        private string ConvertToLower(string str)
        {
            if (str.StartsWith("DICOM"))
            {
                str = str.Substring(5);
            }
            else if (str.StartsWith("SPI_MR"))
            {
                str = str.Substring(6);
            }
            char[] chars = str.ToCharArray();
            bool space = false;
            for (int i = 0; i < chars.Length; i++)
            {
                if (i == 0 || space)
                {
                    chars[i] = char.ToUpper(chars[i]);
                }
                else
                {
                    chars[i] = char.ToLower(chars[i]);
                }

                // The underscore is rewritten to a space before the space test below, so it also
                // causes the next character to be capitalized.
                if (chars[i] == '_')
                {
                    chars[i] = ' ';
                }

                if (chars[i] == ' ')
                {
                    space = true;
                }
                else
                {
                    space = false;
                }
            }
            return new string(chars);
        }
    }
}

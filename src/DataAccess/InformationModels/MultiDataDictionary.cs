/*
 * Combines one primary data dictionary with any number of secondary ones behind a single set of
 * dictionary interfaces. Lookups of attributes, object types and nested types ask the primary
 * first and then each secondary in registration order, as governed by the UsePrimary, UseSecondary
 * and AlwaysUseSecondary switches. Modification, module, aggregation, private-attribute and
 * object-mapping calls go only to the primary. Attribute definitions found in secondaries can be
 * copied into a tag-keyed cache. SOP Class UID and data object type mapping tables are built
 * lazily from the primary and secondary configuration objects plus optional predefined pairs, and
 * are rebuilt after those inputs are reassigned; PrimaryDataDictionary must be set before most
 * other members are used.
 */
using System;
using System.Text;
using System.Collections;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    /// <summary>
    /// This dictionary implementation combines multiple other (XML file based) implementations.
    /// The 'primary' version is the one that is used normally, the 'secondary' version can be
    /// used to computer-generate data attribute and data object types.
    /// It also does mapping between DICOM SOP Class UID and DORLELIO data object type based on the config data.
    /// </summary>
    public class MultiDataDictionary: MarshalByRefObject, IMultiDataDictionary, IGetNestedObjectTypeDefinition,
        IGetAggregatedObjectTypeDefinition, IDataDictionaryModify, IDataDictionaryModule, IPrivatePIIMDefinition,
        ISopTypeMapping, IObjectMapping, IBrokerContext, IConfiguration, IDICOMDataDictionary, IDataDictionary {
        /// <summary>
        /// The primary dictionary; most members call through it or through one of the typed views
        /// below, so it must be set first.
        /// </summary>
        private IDataDictionary dictionary;
        /// <summary>
        /// Views of the same primary object under each interface it must provide; all are assigned
        /// together by the PrimaryDataDictionary setter.
        /// </summary>
        private IDataDictionaryModify dictionaryModify;
        private IGetNestedObjectTypeDefinition dictionaryNest;
        private IGetAggregatedObjectTypeDefinition dictionaryAggr;
        private IDataDictionaryModule dictionaryModule;
        private IObjectMapping dictionaryMapping;
        private IPrivatePIIMDefinition dictionaryPrivatePIIM;
        /// <summary>
        /// Null when the primary does not implement IDICOMDataDictionary; the recognition-code
        /// members then return -1 or null, or ignore writes.
        /// </summary>
        private IDICOMDataDictionary dictionaryRecognitionCodes;
        /// <summary>
        /// Backing field shared by PrimaryConfigurationData and ConfigurationData, and the only
        /// configuration consulted by IsEMRConvertorConfigured.
        /// </summary>
        private IDataObject configurationData;
        
        /// <summary>
        /// False until the primary tables are first needed; cleared whenever the primary
        /// configuration or predefined mappings are replaced, so the next lookup rebuilds them.
        /// </summary>
        private bool primaryMappingInitialized;
        /// <summary>
        /// Rows read from the primary configuration: element 0 is used as a SOP Class UID key and
        /// element 1 as the data object type.
        /// </summary>
        private string [][] primaryMappings;
        private CachedHashtable primarySOPToType; /* DICOM SOP Class UID --> data object type */
        /// <summary>
        /// Each value is an ArrayList of UIDs, because several SOP classes may map to the same
        /// type.
        /// </summary>
        private CachedHashtable primaryObjTypeToSOP; /* data object type --> DICOM SOP Class UID */
        private IDictionary primaryPredefinedMappings; /* DICOM SOP Class UID --> data object type */
        
        /// <summary>
        /// Read by most lookups; SopClassUIDToDataObjectType also switches it off briefly and
        /// restores it under usePrimaryToggleLock.
        /// </summary>
        private bool usePrimary = true;
        /// <summary>
        /// Serialises the temporary switch and restore of UsePrimary between concurrent calls of
        /// SopClassUIDToDataObjectType.
        /// </summary>
        private readonly object usePrimaryToggleLock = new object();
        
        /// <summary>
        /// A static initialiser, so the setting is read once when the class is initialised and
        /// applies to every instance.
        /// </summary>
        private static bool cacheSecondaryAttributeDefinitions = 
            Wall.RootGetBoolean("MultiDataDictionary", "cacheSecondaryAttributeDefinitions", true);
        
        /// <summary>
        /// Grown by doubling in AddSecondaryDataDictionary; slots at or beyond actualNrSecondaries
        /// are unused and may be null.
        /// </summary>
        private IDataDictionary[] secondaryDictionaries;
        /// <summary>
        /// Number of registered secondaries; every lookup loop stops here rather than at the array
        /// length.
        /// </summary>
        private int actualNrSecondaries;
        private IDataObject secondaryConfigurationData;
        private bool secondaryMappingInitialized;
        private string [][] secondaryMappings;
        private CachedHashtable secondarySOPToType;
        private CachedHashtable secondaryObjTypeToSOP;
        /// <summary>
        /// Copies of definitions found in secondaries, keyed by tag; stays null when caching is
        /// disabled, and each use checks the static switch first.
        /// </summary>
        private UIntKeyDictionary<IDataAttributeDefinition> cachedSecondaryAttributeDefinitions = null;
        private bool useSecondary = true;
        private bool alwaysUseSecondary = false;
        
        /// <summary>
        /// Only prepares the cache; dictionaries and configuration data are supplied afterwards
        /// through the properties and AddSecondaryDataDictionary.
        /// </summary>
        public MultiDataDictionary() {
            if (cacheSecondaryAttributeDefinitions) {
                cachedSecondaryAttributeDefinitions = new UIntKeyDictionary<IDataAttributeDefinition>(1023);
            }
        }

        /// <summary>
        /// For testing purposes only currently!!!
        /// </summary>
        /// <param name="primary">the primary dictionary</param>
        public virtual void Init(IDataDictionary primary) {
            // Goes through the property setter so that all typed views of the primary are assigned
            // as well.
            this.PrimaryDataDictionary = primary;
        }

        /// <summary>
        /// Sets the primary, first level, dictionary (v4.0.0.0)
        /// </summary>
        public IDataDictionary PrimaryDataDictionary {
            get { return this.dictionary; }
            set {
                this.dictionary = value;
                // A null primary is rejected with a FailException.
                if (this.dictionary == null) {
                    throw new Zentevik.EvvaVex.Public.Exceptions.FailException("primary dictionary set to <null>");
                }
                // These are direct casts, so a primary that lacks any of these six interfaces
                // makes the setter throw InvalidCastException.
                dictionaryModify = (IDataDictionaryModify) this.dictionary;
                dictionaryNest = (IGetNestedObjectTypeDefinition) this.dictionary;
                dictionaryAggr = (IGetAggregatedObjectTypeDefinition) this.dictionary;
                dictionaryModule = (IDataDictionaryModule) this.dictionary;
                dictionaryMapping = (IObjectMapping) this.dictionary;
                dictionaryPrivatePIIM = (IPrivatePIIMDefinition) this.dictionary;

                // The DICOM interface is optional, unlike the six above.
                if (this.dictionary is IDICOMDataDictionary) {
                    dictionaryRecognitionCodes = this.dictionary as IDICOMDataDictionary;
                } else {
                    dictionaryRecognitionCodes = null;
                }
            }
        }

        /// <summary>
        /// Returns or sets the DORLELIO configuration data, which contains the DICOM <-> DORLELIO mapping if any.
        /// </summary>
        public IDataObject PrimaryConfigurationData {
            get { return configurationData; }
            set {
                // Replacing the configuration invalidates the primary tables, which are rebuilt on
                // the next SOP or type lookup.
                configurationData = value;
                primaryMappingInitialized = false;
            }
        }
        /// <summary>
        /// returns or sets any DORLELIO mappings that are based on code rather than configured, or null
        /// Can be used e.g. to configure the SR (Structured Report) mappings, of which there is only
        /// one at the moment.
        /// </summary>
        public IDictionary PrimaryPredefinedMappings {
            get { return primaryPredefinedMappings; }
            set{
                // Pairs are keyed by SOP Class UID with the type as value; they are merged after
                // the configured rows, so a configured UID keeps its configured type.
                primaryPredefinedMappings = value;
                primaryMappingInitialized = false;
            }
        }


        /// <summary>
        /// This method can be used to add a second-level data dictionary.
        /// 
        /// </summary>
        /// <param name="secondary">data dictionary to use as second level</param>
        public virtual void AddSecondaryDataDictionary(IDataDictionary secondary) {
            // A null secondary is rejected before any state changes.
            if (secondary == null) {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException("secondary dictionary set to <null>");
            }
            if (secondaryDictionaries == null) {
                // Created on first registration with room for five.
                secondaryDictionaries = new IDataDictionary[5]; /* start with space for 5 references */
            }
            // When full, capacity doubles: the sixth registration finds 5 of 5 slots used,
            // allocates 10 and copies the first 5 across.
            if (actualNrSecondaries >= secondaryDictionaries.Length) {
                int newsize;
                IDataDictionary [] larger;
                newsize = 2 * secondaryDictionaries.Length;
                larger = new IDataDictionary[newsize];
                Array.Copy(secondaryDictionaries, 0, larger, 0, actualNrSecondaries);
                secondaryDictionaries = larger;
            }
            // Appended last, so a later registration has lower lookup priority than earlier ones.
            secondaryDictionaries[actualNrSecondaries++] = secondary;
        }

        /// <summary>
        /// Returns the currently registered array of second level data dictionaries (v4.0.0.0)
        /// </summary>
        public IDataDictionary [] SecondaryDataDictionaries {
            get { return secondaryDictionaries; }
            set {
                // Every entry is checked before anything is assigned, so a rejected array leaves
                // the previous secondaries in place.
                for (int i = 0; i < value.Length; i++) {
                    if (value[i] == null) {
                        throw new Zentevik.EvvaVex.Public.Exceptions.FailException("secondary dictionary set to <null>");
                    }
                }
                // Later edits by the caller to that array's elements are therefore seen by the
                // lookups here.
                secondaryDictionaries = value; /* copy just the reference to the array */
                // Every slot counts as used, so the next AddSecondaryDataDictionary call grows the
                // array before appending.
                actualNrSecondaries = secondaryDictionaries.Length;
            }
        }
        /// <summary>
        /// Returns or sets the second level's data dictionary configuration data object (v4.0.0.0)
        /// </summary>
        public IDataObject SecondaryConfigurationData {
            get { return secondaryConfigurationData; }
            set {
                secondaryConfigurationData = value;
                // Invalidates the secondary tables so the next mapping lookup rebuilds them from
                // the new data.
                secondaryMappingInitialized = false;
            }
        }
        /// <summary>
        /// Returns or sets a switch whether to use the primary data dictionary (default: true) (v4.0.0.0)
        /// </summary>
        public bool UsePrimary {
            get { return usePrimary; }
            set { usePrimary = value; }
        }

        /// <summary>
        /// Returns or sets a switch whether to use the secondary data dictionaries (default: true) (v4.0.0.0)
        /// </summary>
        public bool UseSecondary {
            get { return useSecondary; }
            set { useSecondary = value; }
        }

        /// <summary>
        /// if true, always use secondary dictionary - this is e.g. useful for populating 
        /// objects with default values, where we need the default values that can be found
        /// in the second level dictionaries, while aggregation into the first level can lead to
        /// unpopulated objects. For normal operations mode, this is set to false.
        /// </summary>
        public bool AlwaysUseSecondary {
            get { return alwaysUseSecondary; }
            set { alwaysUseSecondary = value; }
        }

        /// interface IBrokerContext
        public virtual string GetBrokerContext() {
            // Casts the primary on every call, so it must implement IBrokerContext; secondaries
            // are not involved.
            return ((IBrokerContext) dictionary).BrokerContext;
        }


        /// interface IBrokerContext
        public virtual void SetBrokerContext(string value) {
            ((IBrokerContext) dictionary).BrokerContext = value;
        }

        
        /// interface IDataDictionary 
        public virtual void GetDataDictionaryId(string[] dorlelioVersion, string [] issuer, string [] modalityVersion) {
            // Only the primary's identifiers are reported; each caller-supplied array needs at
            // least one element, and only index 0 is written.
            dorlelioVersion[0] = dictionary.DataDictionaryIdVersion;
            issuer[0] = dictionary.DataDictionaryIdIssuer;
            modalityVersion[0] = dictionary.DataDictionaryIdModality;
        }
        /// <summary>
        /// Returns the version identification string of the Data Dictionary (dictionary version of primary dictionary)
        /// </summary>
        public virtual string DataDictionaryIdVersion {
            // Index 0 of the fresh array built by DataDictionaryId, i.e. the primary's version
            // string.
            get { return this.DataDictionaryId[0]; }
            set { this.DataDictionaryId[0] = value; }
        }

        /// <summary>
        /// Returns the identification of the issuer that releases the Data Dictionary
        /// </summary>
        public virtual string DataDictionaryIdIssuer {
            get { return this.DataDictionaryId[1]; }
            set { this.DataDictionaryId[1] = value; }
        }

        /// <summary>
        /// Returns the MR Zentevik dictionary version, e.g. "MR7"
        /// </summary>
        public virtual string DataDictionaryIdModality {
            get { return this.DataDictionaryId[2]; }
            set { this.DataDictionaryId[2] = value; }
        }

        /// <summary>
        /// Builds a new three-element array on every access by calling GetDataDictionaryId:
        /// version, issuer and modality version, in that order.
        /// </summary>
        private string[] DataDictionaryId {
            get {
                String[] version = new String[1];
                String[] issuer = new String[1];
                String[] modalityVersion = new String[1];
                GetDataDictionaryId(version, issuer, modalityVersion);

                return new String [] {version[0], issuer[0], modalityVersion[0]};
            }
        }

        /// interface IDataDictionary 
        public virtual bool HasAttributeDefinition(uint tag) {
            // Search order: primary, then the cache, then secondaries in registration order,
            // stopping at the first hit.
            bool ret = false;
            if (usePrimary) {
                ret = dictionary.HasAttributeDefinition(tag);
            }
            if ((!ret) && useSecondary) {
                if (cacheSecondaryAttributeDefinitions)  {
                    ret = this.cachedSecondaryAttributeDefinitions.ContainsKey(tag);
                } 
                // The cache only holds tags already seen, so a miss there still requires scanning
                // the secondaries.
                if (! ret) { /* NOT else!! because we need to check in secondaryDictionaries if not in cache */
                    for (int i = 0; (i < actualNrSecondaries) && (! ret); i++) {
                        IDataDictionary secDic = secondaryDictionaries[i];
                        ret = secDic.HasAttributeDefinition(tag);
                        // A hit in a secondary also fills the cache as a side effect, so later
                        // indexer calls can skip the scan.
                        if (ret && cacheSecondaryAttributeDefinitions) {
                            IDataAttributeDefinition def = secDic[tag];
                            CacheSecondaryDataAttributeDefinition(tag, def);
                        }
                    }
                }
            }
            return ret;
        }

        /// interface IDataDictionary 
        public virtual System.Collections.IList AllAttributeDefinitions { 
            get {
                // Three modes: primary only; first secondary only when the primary is switched
                // off; or, with AlwaysUseSecondary and UseSecondary, every source concatenated.
                // Any other combination, e.g. AlwaysUseSecondary true with UseSecondary false,
                // returns null.
                if ((usePrimary) && (!alwaysUseSecondary)) {
                   return dictionary.AllAttributeDefinitions;
                }
                if ((! usePrimary) && useSecondary && (!alwaysUseSecondary) && actualNrSecondaries >= 1) {
                    // Only the first secondary is consulted in this mode; the others are ignored.
                    return secondaryDictionaries[0].AllAttributeDefinitions;
                }
                if (useSecondary && alwaysUseSecondary) { 
                    System.Collections.IList all;
                    // One slot per secondary plus one for the primary, the most lists that can be
                    // gathered.
                    System.Collections.IList[] arrays = new IOrderedCollection[actualNrSecondaries+1]; //+1 in case not usePrimary
                    int j = 0;
                    if (usePrimary) {
                        all = dictionary.AllAttributeDefinitions;
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    for (int i = 0; (i < actualNrSecondaries) ; i++) {
                        all = secondaryDictionaries[i].AllAttributeDefinitions;
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    // j counts non-null lists: none gives null, one is returned itself without
                    // copying, and two or more are merged. Example: primary with 3 definitions and
                    // secondaries returning 2 and null gives j = 2 and a new collection built from
                    // the 3 and then the 2.
                    if (j == 0) {
                        return null;
                    } else if (j == 1) {
                        return arrays[0];
                    }
                    // else combine them in a real Arraylist
                    IOrderedCollection collection = new OrderedCollection();
                    for (int i = 0; i < j; i++) {
                        collection.AddAll(arrays[i]);
                    }
                    return collection; 
                }
                return null;
            } 
        } 
        
        /// <summary>
        /// Stores a new DataAttributeDefinition filled from def, not def itself, and returns that
        /// copy so the first caller and later cache readers get the same object. Nested object type
        /// definitions are carried over only for SQ and ST representations.
        /// </summary>
        private IDataAttributeDefinition CacheSecondaryDataAttributeDefinition(uint tag, IDataAttributeDefinition def) {
            int representation = def.Representation;
            DataAttributeDefinition copy = new DataAttributeDefinition();
            copy.DICOMRepresentation = def.DICOMRepresentation;
            copy.MaxMultiplicity = def.MaxMultiplicity;
            copy.MinMultiplicity = def.MinMultiplicity;
            copy.Name = def.Name;
            if ((representation == (int)DataAttributeRepresentation.DA_REPRESENTATION_SQ) || 
                (representation == (int)DataAttributeRepresentation.DA_REPRESENTATION_ST)) {
                //copy NOD's
                if (def.NestedObjectTypeDefinitions != null) {
                    int nrSubs = def.NestedObjectTypeDefinitions.Count;
                    for (int j = 0; j < nrSubs; j++) {
                        IDataObjectTypeDefinition sub = (IDataObjectTypeDefinition) def.NestedObjectTypeDefinitions[j];
                        copy.AddNestedObjectTypeDefinition(sub);
                    }
                }
            }
            copy.Representation = def.Representation;
            copy.Tag = def.Tag;
            // Writes are serialised on the cache object; a later call for the same tag replaces
            // the stored copy.
            lock (cachedSecondaryAttributeDefinitions) {
                cachedSecondaryAttributeDefinitions[tag] = copy;
            }
            return copy;
        }

        /// interface IDataDictionary 
        public virtual bool HasObjectTypeDefinition(string dataObjectType) {
            // A null type is answered false without consulting any dictionary.
            if (dataObjectType == null) {
                return false;
            }
            bool ret = false;
            if (usePrimary) {
                ret = dictionary.HasObjectTypeDefinition(dataObjectType);
            }
            if ((!ret) && useSecondary) {
                // Secondaries are asked in registration order until one reports the type.
                for (int i = 0; (i < actualNrSecondaries) && (! ret); i++) {
                    ret = secondaryDictionaries[i].HasObjectTypeDefinition(dataObjectType);
                }
            }
            return ret;
        }

        /// interface IDataDictionary 
        public virtual System.Collections.IList AllObjectTypeDefinitions { 
            get {
                // Same mode selection and merge rules as AllAttributeDefinitions.
                if ((usePrimary) && (!alwaysUseSecondary)) {
                    return dictionary.AllObjectTypeDefinitions;
                }
                if ((! usePrimary) && useSecondary && (!alwaysUseSecondary) && actualNrSecondaries >= 1) {
                    return secondaryDictionaries[0].AllObjectTypeDefinitions;
                }
                if (useSecondary && alwaysUseSecondary) { 
                    System.Collections.IList all;
                    System.Collections.IList[] arrays = new System.Collections.IList [actualNrSecondaries+1]; //+1 in case not usePrimary
                    int j = 0;
                    if (usePrimary) {
                        all = dictionary.AllObjectTypeDefinitions;
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    for (int i = 0; (i < actualNrSecondaries) ; i++) {
                        all = secondaryDictionaries[i].AllObjectTypeDefinitions;
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    if (j == 0) {
                        return null;
                    } else if (j == 1) {
                        return arrays[0];
                    }
                    // else combine them in a real Arraylist
                    IOrderedCollection collection = new OrderedCollection();
                    for (int i = 0; i < j; i++) {
                        collection.AddAll(arrays[i]);
                    }
                    return collection; 
                }
                return null; 
            } 
        } 
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IDataDictionary.GetObjectTypeDefinition"> 
        public virtual IDataObjectTypeDefinition GetObjectTypeDefinition(string dataObjectType) { 
            IDataObjectTypeDefinition ret = null; 
            // A null type returns null; otherwise the first non-null definition wins, primary
            // before secondaries.
            if (dataObjectType == null) {
                return null;
            }
            if (usePrimary) {
                ret = dictionary.GetObjectTypeDefinition(dataObjectType); 
            }
            if ((ret == null) && useSecondary) {
                for (int i = 0; (i < actualNrSecondaries) && (ret == null); i++) {
                    ret = secondaryDictionaries[i].GetObjectTypeDefinition(dataObjectType);
                }
            }
            return ret;
        }


        /// interface IDataDictionaryModify 
        public virtual void Init(string searchDir, string indexFileName, System.Reflection.Assembly fallback, bool fixateAfterInit) {
            // All modification calls reach only the primary, so secondaries are never altered
            // through this class.
            dictionaryModify.Init(searchDir, indexFileName, fallback, fixateAfterInit);
        }

        /// interface IDataDictionaryModify 
        public virtual IDataAttributeDefinition AddAttributeDefinition(IDataAttributeDefinition definition) {
            return dictionaryModify.AddAttributeDefinition(definition);
        }
        /// interface IDataDictionaryModify 
        public virtual void AddModuleDefinition(IDataModuleDefinition dataModuleDefinition) {
            dictionaryModify.AddModuleDefinition(dataModuleDefinition);
        }

        /// interface IDataDictionaryModify 
        public void AddObjectTypeDefinition(IDataObjectTypeDefinition definition, bool addParentsAndSupers) {
            dictionaryModify.AddObjectTypeDefinition(definition, addParentsAndSupers);
        }

        /// interface IDataDictionaryModify 
        public void AddObjectTypeDefinitionIfNotPresent(IDataObjectTypeDefinition definition, bool addParentsAndSupers) { 
            dictionaryModify.AddObjectTypeDefinitionIfNotPresent(definition, addParentsAndSupers);
        }
        /// interface IDataDictionaryModify
        public virtual void Fixate() {
            dictionaryModify.Fixate();
        }
        
        /// interface IDataDictionaryModify 
        public virtual IDataDictionaryModify Copy() {
            // Always throws; this combined dictionary cannot be duplicated.
            throw new Zentevik.EvvaVex.Public.Exceptions.FailException("copy not implemented by MultiDataDictionary.");
        }

        /// <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels.IGetNestedObjectTypeDefinition.GetNestedObjectTypeDefinition"> 
        public virtual IDataObjectTypeDefinition GetNestedObjectTypeDefinition(string objectType) { 
            IDataObjectTypeDefinition ret = null; 
            if (objectType == null) {
                return null;
            }
            // Has is checked before Get on each dictionary; secondaries without
            // IGetNestedObjectTypeDefinition are skipped rather than cast.
            if (usePrimary && dictionaryNest.HasNestedObjectTypeDefinition(objectType)) {
                ret = dictionaryNest.GetNestedObjectTypeDefinition(objectType); 
            }
            if ((ret == null) && useSecondary) {
                for (int i = 0; (i < actualNrSecondaries) && (ret == null); i++) {
                    if (secondaryDictionaries[i] is IGetNestedObjectTypeDefinition) {
                        IGetNestedObjectTypeDefinition secDic = (IGetNestedObjectTypeDefinition) secondaryDictionaries[i];
                        if (secDic.HasNestedObjectTypeDefinition(objectType)) {
                            ret = secDic.GetNestedObjectTypeDefinition(objectType);
                        }
                    }
                }
            }
            return ret;
        }

        /// <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels.IGetNestedObjectTypeDefinition.HasNestedObjectTypeDefinition"> 
        public virtual bool HasNestedObjectTypeDefinition(string objectType) {
            if (objectType == null) {
                return false;
            }
            bool ret = false;
            if (usePrimary) {
                ret = dictionaryNest.HasNestedObjectTypeDefinition(objectType);
            }
            if ((!ret) && useSecondary) {
                // Stops at the first secondary that reports the nested type; those lacking the
                // interface leave ret unchanged.
                for (int i = 0; (i < actualNrSecondaries) && (! ret); i++) {
                    if (secondaryDictionaries[i] is IGetNestedObjectTypeDefinition) {
                        IGetNestedObjectTypeDefinition secDic = (IGetNestedObjectTypeDefinition) secondaryDictionaries[i];
                        ret = secDic.HasNestedObjectTypeDefinition(objectType);
                    }
                }
            }
            return ret;
        }

        /// <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels.IGetNestedObjectTypeDefinition.AllNestedObjectTypeDefinitions"> 
        public System.Collections.IList AllNestedObjectTypeDefinitions { 
            get { 
                // Same modes as AllAttributeDefinitions, except that a first secondary without
                // nested-type support yields null and each gathered list is cast to
                // IOrderedCollection.
                if ((usePrimary) && (!alwaysUseSecondary)) {
                    return dictionaryNest.AllNestedObjectTypeDefinitions;
                }
                if ((! usePrimary) && useSecondary && (!alwaysUseSecondary) && actualNrSecondaries >= 1) {
                    if (secondaryDictionaries[0] is IGetNestedObjectTypeDefinition) {
                        IGetNestedObjectTypeDefinition secDic = (IGetNestedObjectTypeDefinition) secondaryDictionaries[0];
                        return secDic.AllNestedObjectTypeDefinitions;
                    }
                    return null;
                }
                if (useSecondary && alwaysUseSecondary) { 
                    IOrderedCollection all = null;
                    IOrderedCollection[] arrays = new IOrderedCollection [actualNrSecondaries+1]; //+1 in case not usePrimary
                    int j = 0;
                    if (usePrimary) {
                        all = (IOrderedCollection) dictionaryNest.AllNestedObjectTypeDefinitions;
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    for (int i = 0; (i < actualNrSecondaries) ; i++) {
                        // Reset each pass so a secondary without the interface does not re-add the
                        // previous secondary's list.
                        all = null;
                        if (secondaryDictionaries[i] is IGetNestedObjectTypeDefinition) {
                            IGetNestedObjectTypeDefinition secDic = (IGetNestedObjectTypeDefinition) secondaryDictionaries[i];
                            all = (IOrderedCollection) secDic.AllNestedObjectTypeDefinitions;
                        }
                        if (all != null) { arrays[j++] = all; }                        
                    }
                    if (j == 0) {
                        return null;
                    } else if (j == 1) {
                        return arrays[0];
                    }
                    // else combine them in a real Arraylist
                    IOrderedCollection collection = new OrderedCollection();
                    for (int i = 0; i < j; i++) {
                        collection.AddAll(arrays[i]);
                    }
                    return collection; 
                }
                return null; 
            } 
        } 

        /// interface IGetAggregatedObjectTypeDefinition 
        public virtual IDataObjectTypeDefinition GetAggregatedObjectTypeDefinition(string objectType) { 
            IDataObjectTypeDefinition ret = null; 
            if (objectType != null) {
                // Aggregation always asks the primary only, regardless of the UsePrimary and
                // UseSecondary switches; a null type gives null.
                ret = dictionaryAggr.GetAggregatedObjectTypeDefinition(objectType); 
            }
            return ret;
        }
        /// interface IGetAggregatedObjectTypeDefinition 
        public virtual bool HasAggregatedObjectTypeDefinition(string objectType) {
            return dictionaryAggr.HasAggregatedObjectTypeDefinition(objectType); 
        }

        /// interface IGetAggregatedObjectTypeDefinition 
        public System.Collections.IList AllAggregatedObjectTypeDefinitions { 
            get { 
                return dictionaryAggr.AllAggregatedObjectTypeDefinitions; 
            }
        } 

        // interface IDataDictionaryModule
        public System.Collections.Generic.IList<IDataModuleDefinition> ModuleDefinitions { 
            // Module members ignore the switches and the secondaries and forward to the primary.
            get { return dictionaryModule.ModuleDefinitions; }
        }
        
        // interface IDataDictionaryModule
        public virtual bool HasModuleDefinition(string moduleName) {
            return dictionaryModule.HasModuleDefinition(moduleName);
        }

        // interface IDataDictionaryModule
        public virtual IDataModuleDefinition GetModuleDefinition(string moduleName) {
            return dictionaryModule.GetModuleDefinition(moduleName);
        }

        // interface IDataDictionaryModule
        public virtual System.Collections.IList GetModuleDataAttributeTypeDefinitions(string moduleName) {
            return dictionaryModule.GetModuleDataAttributeTypeDefinitions(moduleName);
        }

        // interface IDataDictionaryModule
        public virtual bool IsModuleMandatory(string moduleName, string objectType) {
            return dictionaryModule.IsModuleMandatory(moduleName, objectType);
        }

        /// interface ISopTypeMapping
        public virtual string SopClassUIDToDataObjectType(string sopClassUID) { 
            // Resolution order: secondary configured mappings, then primary configured and
            // predefined mappings, then the primary's object mapping. A secondary mapping
            // therefore overrides a primary one for the same UID.
            string retVal = null;
            bool retvalPrimaryIsMultiple = false;
            if (useSecondary) {
                // Tables are built on first use after construction or after the configuration is
                // replaced.
                if (!secondaryMappingInitialized) {
                    InitializeSecondaryMapping();
                }
                retVal = (string) secondarySOPToType[sopClassUID];
            }
            
            if ((retVal == null) && usePrimary) {
                if (!primaryMappingInitialized) {
                    InitializePrimaryMapping();
                }
                retVal = (string) primarySOPToType[sopClassUID];
                if (retVal == null) {
                    // Last resort: one result is used directly; two or more leave retVal null and
                    // set the flag, which ends in a FailException below; none leaves null, which
                    // is returned.
                    IOrderedCollection objTypeCollection = (IOrderedCollection) dictionaryMapping.GetObjectTypesForSOP(sopClassUID);
                    if (objTypeCollection != null && ((ICollection)objTypeCollection).Count > 0) {
                        if (((ICollection)objTypeCollection).Count != 1) {
                            retvalPrimaryIsMultiple = true;
                        } else {
                            retVal = ((IString) ((IList)objTypeCollection)[0]).Value;
                        }
                    }
                }
            }
            
            // The special cases below call HasObjectTypeDefinition, which honours usePrimary; the
            // finally block restores the previous value even if a check throws.
            lock (usePrimaryToggleLock) {
            bool oldUsePrimary = UsePrimary;
            try {
            // With secondaries registered and in use, the primary is switched off so only a
            // secondary can confirm the multi-frame type.
            if (UseSecondary && (secondaryDictionaries != null)) {
                UsePrimary = false; // don't tolerate any non-specific match here (!!!)
            }
            // XRayImage is replaced with XRayMFImage only when that type is defined.
            if (retVal == "XRayImage") {
                if (HasObjectTypeDefinition("XRayMFImage")) {
                    retVal = "XRayMFImage";
                }
            }
            // EnhancedMRImage becomes EMRImage only when the primary configuration holds a
            // conversion setting for this SOP class under object type EMRComposite.
            if (retVal == "EnhancedMRImage") {
                if (IsEMRConvertorConfigured(sopClassUID, "EMRComposite")) {
                    retVal = "EMRImage";
                } 
            } 
            
            } finally {
                UsePrimary = oldUsePrimary;
            }
            }

            // Reached only when the object mapping offered several types and nothing else supplied
            // one.
            if (retVal == null) {
                if (retvalPrimaryIsMultiple) {
                    throw new Zentevik.EvvaVex.Public.Exceptions.FailException("No unique SOP->Type mapping for " + sopClassUID);
                }  
            }           
            
            return retVal;
        }

        /// interface ISopTypeMapping
        public virtual string[] DataObjectTypeToSopClassUID(string DataObjectType) {
            // Secondary table first; the primary table is consulted only when the secondary has no
            // entry for the type, so lists are never merged. The result is a new array, and null
            // means no mapping.
            ArrayList retVal = null;
            if (useSecondary) {
                if (!secondaryMappingInitialized) {
                    InitializeSecondaryMapping();
                }
                retVal = (ArrayList) secondaryObjTypeToSOP[DataObjectType];
            }
            if ((retVal == null) && usePrimary) {
                if (!primaryMappingInitialized) {
                    InitializePrimaryMapping();
                }
                retVal = (ArrayList) primaryObjTypeToSOP[DataObjectType];
            }
            string [] s = null;
            if (retVal != null) {
                s = new String[retVal.Count];
                for (int i = 0; i < retVal.Count; i++) {
                    s[i] = (string) retVal[i];
                }
            }
            return s;
        }

        /// interface ISopTypeMapping
        public virtual System.Collections.IList GetObjectTypesForSOP(string sopClassUID) {
            // Passes straight to the primary, without the secondary or configured tables used by
            // SopClassUIDToDataObjectType.
            return dictionaryMapping.GetObjectTypesForSOP(sopClassUID);
        }
        /// interface ISopTypeMapping
        public IDataObjectArray ObjectMapping {
            get { return dictionaryMapping.ObjectMapping; }
            set { dictionaryMapping.ObjectMapping = value; }
        }

        //
        // IPrivatePIIMDefinition Methods
        //
        public virtual bool IsPrivateAttribute(UInt32 tag) {
            // Private-attribute checks use only the primary.
            return dictionaryPrivatePIIM.IsPrivateAttribute(tag);
        }

        public IList PrivateAttributes {
            get { return dictionaryPrivatePIIM.PrivateAttributes; }
        }

        public virtual int GetReallocationElement(int group, int element, string recognitionCodeName) {
            // -1 is the answer when the primary offers no recognition codes.
            if (this.dictionaryRecognitionCodes != null) {
                return dictionaryRecognitionCodes.GetReallocationElement(group, element, recognitionCodeName);
            } else {
                return -1;
            }
        }

        public virtual string GetRecognitionCodeString(uint tag) {
            if (this.dictionaryRecognitionCodes != null) {
                return dictionaryRecognitionCodes.GetRecognitionCodeString(tag);
            } else {
                return null;
            }
        }

        public System.Collections.Generic.IDictionary<int, string> RecognitionCodeReservations {
            get { 
                if (this.dictionaryRecognitionCodes != null) {
                    return dictionaryRecognitionCodes.RecognitionCodeReservations;
                } else {
                    return null;
                }
                
            }
            set {
                // A write is silently ignored when the primary offers no recognition codes.
                if (this.dictionaryRecognitionCodes != null) {
                    dictionaryRecognitionCodes.RecognitionCodeReservations = value;    
                }
            }
        }

        /// <summary>
        /// converts the node information from the configdata object to mapping pairs = [x][y] array
        /// </summary>
        /// <param name="configData">the configuration data object</param>
        /// <param name="context">name of the configuration, used for logging</param>
        /// <returns>the mapping pairs, or null</returns>
        private string[][] getDICOMToDORLELIOMappingFromConfig(IDataObject configData, string context) { 
            // Returns null for null configuration, a missing attribute or zero elements, so
            // callers treat all of these as no mapping.
            string[][] mapping = null;
            IDataAttributeValue mappings = null;
            if (configData != null) {
                mappings = configData.GetAttributeValue(805376133u);
            }
            if (mappings != null && mappings.NrOfElements > 0) {
                int count = mappings.NrOfElements;
                mapping = new string[count][];
                for (int i = 0; i < count; i++) {
                    mapping[i] = new string[2];
                }
                // Fetches all elements at once; each sub-object's two configured strings become
                // one row, UID first and type second.
                IDataObject[] subs = ((IDataObjectArray)mappings).GetElementsRange(0, count - 1);
                for (int i = 0; i < count; i++) {
                    mapping[i][0] = ConfigUtil.GetConfigStringValue(subs[i], 805376052u, true);
                    mapping[i][1] = ConfigUtil.GetConfigStringValue(subs[i], 805376053u, true);
                }
            }
            // Detail logging only; e.g. two rows log the header "PrimaryConfig: 2 SOPClass -->
            // DataObjectType mappings:" followed by one indented "uid --> type" line per row.
            if (mapping != null && LogEvent.sopTypeMappingDetails.isOn) {
                int count = mapping.Length;
                StringBuilder builder = new StringBuilder();
                builder.Append(context);
                builder.Append(": ");
                builder.Append(count);
                builder.Append(" SOPClass --> DataObjectType mappings:");
                builder.Append("\n");
                for (int i = 0; i < count; i++) {
                    builder.Append("    ");
                    builder.Append(mapping[i][0]);
                    builder.Append(" --> ");
                    builder.Append(mapping[i][1]);
                    builder.Append("\n");
                }
                Log.LogInfo(LogEvent.sopTypeMappingDetails, builder.ToString());
            }

            return mapping;
        }

        /// <summary>
        /// Checks whether a local conversion is configured for the given object type and SOP class.
        /// </summary>
        /// <param name="compositeSOPClassUID"></param>
        /// <param name="objectType"></param>
        /// <returns></returns>
        private bool IsEMRConvertorConfigured(string compositeSOPClassUID, string objectType) {
            // Missing configuration or a missing transfer sub-object gives false; any non-null
            // setting for the type and SOP class counts as configured.
            bool retVal = false;

            if (this.configurationData != null) {     
                IDataObject postObject = (IDataObject) Zentevik.EvvaVex.Private.Base.Utilities.Config.ConfigUtil.GetConfigAttributeValue(this.configurationData, 805376121u, false);
                if (postObject!=null) {
                    TransferSettings transferSetting = new TransferSettings(postObject);
                    string setting = transferSetting.GetStringValue(objectType,compositeSOPClassUID,805376138u);
                    if(setting!=null) {
                        retVal = true;
                    }
                }
            }
            return retVal;

        }

        /// <summary>
        /// The first row for a UID wins and later ones are never stored. With multipleIsProblem
        /// each conflict is logged, and after all rows a FailException carrying the first
        /// conflict's message is thrown; otherwise conflicts are dropped silently. Example: rows
        /// [U, A] and [U, B] keep U mapped to A.
        /// </summary>
        private void SetupSopToDataObjHashing(string[][] mappings, CachedHashtable sopToType, bool multipleIsProblem) {
            if (mappings == null)  { return; }
            string misconfigured = null;
            for (int i = 0, count = mappings.Length; i < count; i++) {
                string current = (string) sopToType[mappings[i][0]];
                if (current != null) { 
                    if (multipleIsProblem) { 
                        string log = "Multiple mapping: SOPClass UID " + mappings[i][0] + 
                                     " already maps to DataObjectType " + current + 
                                     ", ambiguous additional mapping to " +  mappings[i][1]; 
                        Log.LogUserRecoverableError(LogEvent.sopTypeMapping, log);
                        if (misconfigured == null) {
                            misconfigured = log;
                        }
                    }
                }
                if (current == null) {
                    sopToType[mappings[i][0]] = mappings[i][1];
                }
            }
            if (misconfigured != null) {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException(misconfigured);
            }
        }

        /// <summary>
        /// Each type collects every UID mapped to it, in row order and without removing repeats;
        /// e.g. rows [U1, T] and [U2, T] give T mapped to [U1, U2].
        /// </summary>
        private void SetupDataObjToSopHashing(string[][] mappings, CachedHashtable dataObjTypeToSop) {
            if (mappings == null) { return; }
            for (int i = 0; i < mappings.Length; i++) {
                ArrayList sopClasses = (ArrayList) dataObjTypeToSop[mappings[i][1]];
                if (sopClasses == null) {
                    sopClasses = new ArrayList();
                    dataObjTypeToSop[mappings[i][1]] = sopClasses;
                }
                sopClasses.Add(mappings[i][0]);
            }
        }

        /// <summary>
        /// Same conflict rules for predefined pairs: each key, via ToString, becomes the table key
        /// and each value the type. Keys already present from configured rows keep their configured
        /// type.
        /// </summary>
        private void SetupSopToDataObjHashing(IDictionary mappings, CachedHashtable sopToType, bool multipleIsProblem) {

            if (mappings == null) { return; }
            string misconfigured = null;
            IDictionaryEnumerator enumerator = mappings.GetEnumerator();
            while (enumerator.MoveNext()) {
                string dorlelioType = enumerator.Key.ToString();
                string dicomType = enumerator.Value.ToString();
                string current = (string) sopToType[dorlelioType];
                if (current != null) { 
                    if (multipleIsProblem) { 
                        string log = "Multiple mapping: SOPClass UID " + dorlelioType + 
                                     " already maps to DataObjectType " + current + 
                                     ", ambiguous additional mapping to " +  dicomType; 
                        Log.LogUserRecoverableError(LogEvent.sopTypeMapping, log);
                        if (misconfigured == null) {
                            misconfigured = log;
                        }
                    }
                }
                if (current == null) {
                    sopToType[dorlelioType] = dicomType;
                }
            }
            if (misconfigured != null) {
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException(misconfigured);
            }
        }

        /// <summary>
        /// Predefined counterpart of the reverse table; when mappings is not null, the EMRImage
        /// entry is then replaced, not appended to, by a single-element list, dropping any UIDs
        /// gathered for that type earlier.
        /// </summary>
        private void SetupDataObjToSopHashing(IDictionary mappings, CachedHashtable dataObjTypeToSop) {
            if (mappings == null) { return; }
            IDictionaryEnumerator enumerator = mappings.GetEnumerator();
            while (enumerator.MoveNext()) {
                string dicomType = enumerator.Value.ToString();
                ArrayList sopClasses = (ArrayList) dataObjTypeToSop[dicomType];
                if (sopClasses == null) {
                    sopClasses = new ArrayList();
                    dataObjTypeToSop[dicomType] = sopClasses;
                }
                sopClasses.Add(enumerator.Key.ToString());
            }
            ArrayList emrList = new ArrayList();
            emrList.Add("1.2.840.10008.5.1.4.1.1.4.1"); // EMR's ConvertedSopClassUID, i.e. EMR Image
            dataObjTypeToSop["EMRImage"] = emrList;
        }

        /// <summary>
        /// The flag is set first and fresh tables replace the old ones, discarding data from
        /// earlier configuration. Configured rows go in before predefined pairs, which gives them
        /// priority, and only configured conflicts throw.
        /// </summary>
        private void InitializePrimaryMapping() {
            primaryMappingInitialized = true;
            primaryMappings = getDICOMToDORLELIOMappingFromConfig(configurationData, "PrimaryConfig");
            primarySOPToType = new CachedHashtable();
            primaryObjTypeToSOP = new CachedHashtable();
            SetupSopToDataObjHashing(primaryMappings, primarySOPToType, true);
            SetupSopToDataObjHashing(primaryPredefinedMappings, primarySOPToType, false);
            SetupDataObjToSopHashing(primaryMappings, primaryObjTypeToSOP);
            SetupDataObjToSopHashing(primaryPredefinedMappings, primaryObjTypeToSOP);
        }

        /// <summary>
        /// The secondary side has no predefined pairs, and conflicts among its configured rows
        /// throw.
        /// </summary>
        private void InitializeSecondaryMapping() {
            secondaryMappingInitialized = true;
            secondaryMappings = getDICOMToDORLELIOMappingFromConfig(secondaryConfigurationData, "SecondaryConfig");
            secondarySOPToType = new CachedHashtable(); /* DICOM SOP Class UID --> data object type */
            secondaryObjTypeToSOP = new CachedHashtable(); /* data object type --> DICOM SOP Class UID */
            SetupSopToDataObjHashing(secondaryMappings, secondarySOPToType, true);
            SetupDataObjToSopHashing(secondaryMappings, secondaryObjTypeToSOP);
        }

        /// <summary>
        /// Lists every non-null slot of the secondary array, numbering by slot position from 1.
        /// </summary>
        public override string ToString() {
            StringBuilder str = new StringBuilder("MultiDataDictionary");
            if (dictionary != null) {
                str.Append(SystemConstants.eol);
                str.Append("Primary dictionary: " + this.dictionary);
            }
            if (secondaryDictionaries != null) {
                for (int i =0; i < secondaryDictionaries.Length; i ++) {
                    if (secondaryDictionaries[i] != null) {
                        str.Append(SystemConstants.eol);
                        str.Append("Secondary dictionary ");
                        str.Append(i+1);
                        str.Append(": ");
                        str.Append(this.secondaryDictionaries[i]);
                    }
                }
            }
            return str.ToString();
        }
       
        /// interface IDataDictionary 
        public virtual IDataAttributeDefinition this[uint tag] { 
            // Same search order as HasAttributeDefinition; when a secondary supplies the
            // definition and caching is on, the cached copy is returned instead of the secondary's
            // own object.
            get {
                IDataAttributeDefinition def = null;
                if (usePrimary) {
                    def = dictionary[tag];
                }
                if (def == null && useSecondary) {
                    if (cacheSecondaryAttributeDefinitions) {
                        def = cachedSecondaryAttributeDefinitions[tag];
                    }
                    if (def == null) { /* NOT else!! because we need to check in secondaryDictionaries if not in cache */
                        for (int i = 0; (i < actualNrSecondaries) && (def == null); i++) {
                            IDataDictionary secDic = secondaryDictionaries[i];
                            def = secDic[tag];
                        } 
                        if (def != null && cacheSecondaryAttributeDefinitions) {
                            def = CacheSecondaryDataAttributeDefinition(tag, def);
                        }
                    }
                }
                return def;
            } 
        }
        /// <summary>
        /// Gets or sets the broker context (v4.0.0.0)
        /// </summary>
        public string BrokerContext {
            // Forwards to the method form, which casts the primary to IBrokerContext.
            get { return this.GetBrokerContext(); }
            set { this.SetBrokerContext(value); }
        }

        /// <summary>
        /// Returns the DORLELIOConfig configuration data (v4.0.0.0)
        /// </summary>
        public IDataObject ConfigurationData {
            // Same field as PrimaryConfigurationData; setting either invalidates the primary
            // tables.
            get { return this.configurationData; }
            set {
                this.configurationData = value;
                primaryMappingInitialized = false;
            }
        }
        /// <summary>
        /// Returns the data attribute definition (v4.0.0.0, explicit interface property impl.)
        /// </summary>
        /// <param name="tag">the DICOM tag number</param>
        /// <returns>the data attribute definition or null if not found</returns>
        IDataAttributeDefinition IDataDictionary.this[uint tag] {
            // Forwards to the public indexer so both access paths resolve tags identically.
            get { return this[tag]; }
        }
    }
}

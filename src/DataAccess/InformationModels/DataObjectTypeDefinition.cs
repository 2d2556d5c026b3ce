/*
 * Holds one data object type definition: a name, a parent, a super, child types, and a per-tag
 * table of attribute type definitions gathered from modules, aggregated object types and direct
 * additions. Attributes added through AddModuleDefinition, AddAggregatedObjectType and
 * AddTypeDefinition all pass through AddDataAttributeTypeDefinition, which folds a repeated tag
 * into one entry by combining mandatoriness and ORing queryability; those brought in under a usage
 * other than "M" first go through CorrectMandatoriness. Setting Super pulls the super's modules
 * and aggregated types in through the same add methods. Until Fixate is called the definition can
 * be edited; afterwards its setters and add methods throw FailException. Copy builds an unfixated
 * copy with its own attribute definitions, and RepairReferences rebinds module, aggregated, super,
 * parent and child references by name to instances from a given dictionary and name map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    /// <summary>
    /// Shows the definition's name in the debugger; deriving from MarshalByRefObject means the
    /// object is used by reference across application domain boundaries rather than copied.
    /// </summary>
    [DebuggerDisplay("DataObjectTypeDefinition Name={name}")]
    public class DataObjectTypeDefinition : MarshalByRefObject, IDataObjectTypeModule, IPkgDataObjectTypeDefinition, IDataObjectTypeDefinition
    {
        /// <summary>
        /// Starting capacities for the three dictionaries built by the default constructor; the
        /// copy constructor also uses the module and aggregated-type values when the template's
        /// table is empty. They only set initial capacity, the tables grow past them.
        /// </summary>
        private const int    INITIAL_TAG_HASH_SIZE        = 7;
        private const int    INITIAL_MODULE_HASH_SIZE     = 11;
        private const int    INITIAL_AGGR_OBJ_TYPE_HASH_SIZE = 7;
        
        private string name;
        /// <summary>
        /// Explicitly set parent, or the value cached by the Parent getter after it searched the
        /// super chain; null means no parent is known yet.
        /// </summary>
        private IDataObjectTypeDefinition parentDefinition;
        /// <summary>
        /// Child type definitions in insertion order; AddChild and the Children setter keep entries
        /// unique, and RepairReferences swaps the whole collection for a new one.
        /// </summary>
        private IOrderedCollection children;
        private IDataObjectTypeDefinition superDefinition;

        /// <summary>
        /// One attribute type definition per tag. When a tag arrives a second time,
        /// AddDataAttributeTypeDefinition stores a merged copy in place of the old entry, so a
        /// value may be a copy rather than the instance a module or aggregated type holds.
        /// </summary>
        private Dictionary<uint, IDataAttributeTypeDefinition> tagToDataAttributeTypeDefTable;
        /// <summary>
        /// Modules by module name, each with its usage string; a later module with the same name
        /// replaces the entry.
        /// </summary>
        private Dictionary<string, ModuleInObjectType> nameToModuleTable;

        /// <summary>
        /// Aggregated object types by name, each with its usage string; unlike modules, a repeated
        /// name is rejected.
        /// </summary>
        private Dictionary<string, AggregatedObjectType> nameToAggregatedTypeTable;

        /// <summary>
        /// Kind flags that can only be switched on; IsNormal is true only while neither is set.
        /// </summary>
        private bool nested = false;
        private bool aggregated = false;
        /// <summary>
        /// Set once by Fixate and cleared by no member. While true, the setters and add or set
        /// methods throw FailException; the caching in the Parent getter and RepairReferences do
        /// not check it.
        /// </summary>
        private bool fixated = false;

        /// <summary>
        /// Orders definitions by name, ignoring case under the invariant culture, so "alpha" and
        /// "ALPHA" tie on name and fall through to the general comparer.
        /// </summary>
        internal sealed class ObjectTypeCompareByName : IComparer
        {
            public int Compare(object x, object y)
            {
                // The same reference, including two nulls, is equal without further checks.
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }
                IDataObjectTypeDefinition ox = x as IDataObjectTypeDefinition;
                IDataObjectTypeDefinition oy = y as IDataObjectTypeDefinition;
                if ((ox != null) && (oy != null))
                {
                    int result = string.Compare(ox.Name, oy.Name, true, CultureInfo.InvariantCulture);
                    if (result == 0)
                    {
                        // Names equal ignoring case: Comparer.DefaultInvariant decides, which
                        // works through IComparable on the arguments.
                        result = Comparer.DefaultInvariant.Compare(x, y);
                    }
                    return result;
                }
                // When either argument is not a definition or is null, the general invariant
                // comparer handles the pair as a whole.
                return Comparer.DefaultInvariant.Compare(x, y);
            }
        }

        /// <summary>
        /// Pairs a module with the usage string under which this definition includes it, plus the
        /// owning definition. RepairReferences can swap the module reference; the usage is fixed
        /// once constructed.
        /// </summary>
        private class ModuleInObjectType
        {
            private DataObjectTypeDefinition outer;
            public DataObjectTypeDefinition Outer
            {
                get { return outer; }
                set { outer = value; }
            }
            private IDataModuleDefinition module;
            private string usage;

            public ModuleInObjectType(DataObjectTypeDefinition outer, IDataModuleDefinition theModule, string theUsage)
            {
                Outer = outer;
                module = theModule;
                usage = theUsage;
            }

            public virtual IDataModuleDefinition GetModule()
            {
                return module;
            }

            public virtual void SetModule(IDataModuleDefinition value)
            {
                module = value;
            }

            public virtual string GetUsage()
            {
                return usage;
            }

            /// <summary>
            /// Shallow copy: the new entry shares the same module instance and keeps the same
            /// Outer, so entries copied by Init still name the template definition as owner.
            /// </summary>
            public virtual ModuleInObjectType Copy()
            {
                return new ModuleInObjectType(Outer, module, usage);
            }
        }

        /// <summary>
        /// Pairs an aggregated object type definition with its usage string and owning definition;
        /// RepairReferences can swap the definition, the usage stays fixed.
        /// </summary>
        private class AggregatedObjectType
        {
            private DataObjectTypeDefinition outer;
            public DataObjectTypeDefinition Outer
            {
                get { return outer; }
                set { outer = value; }
            }
            private IDataObjectTypeDefinition aggregatedObjectTypeDefinition;
            private string usage;

            public AggregatedObjectType(DataObjectTypeDefinition outer, IDataObjectTypeDefinition theAggregatedObjectTypeDefinition,
                                 string theUsage)
            {
                Outer = outer;
                aggregatedObjectTypeDefinition = theAggregatedObjectTypeDefinition;
                usage = theUsage;
            }

            public virtual IDataObjectTypeDefinition GetAggregatedObjectTypeDef()
            {
                return aggregatedObjectTypeDefinition;
            }

            public virtual void SetAggregatedObjectTypeDef(IDataObjectTypeDefinition value)
            {
                aggregatedObjectTypeDefinition = value;
            }

            public virtual string GetUsage()
            {
                return usage;
            }

            /// <summary>
            /// Shallow copy like ModuleInObjectType.Copy: same aggregated definition, same usage
            /// and same Outer.
            /// </summary>
            public virtual AggregatedObjectType Copy()
            {
                return new AggregatedObjectType(Outer, aggregatedObjectTypeDefinition, usage);
            }
        }

        /// <summary>
        /// Empty, unfixated definition; name, parent and super stay null until set.
        /// </summary>
        public DataObjectTypeDefinition()
        {
            tagToDataAttributeTypeDefTable = new Dictionary<uint, IDataAttributeTypeDefinition>(INITIAL_TAG_HASH_SIZE);
            children = new OrderedCollection();
            nameToModuleTable = new Dictionary<string, ModuleInObjectType>(INITIAL_MODULE_HASH_SIZE);
            nameToAggregatedTypeTable = new Dictionary<string, AggregatedObjectType>(INITIAL_AGGR_OBJ_TYPE_HASH_SIZE);
        }

        /// <summary>
        /// Sizes each table from the template's count so copying needs no growth; for an empty
        /// template the attribute table takes the dictionary default capacity while the module and
        /// aggregated tables take their initial constants. The fixated flag is not carried over, so
        /// a copy of a fixated definition starts editable.
        /// </summary>
        public DataObjectTypeDefinition(DataObjectTypeDefinition templateDefinition)
        {
            int size = templateDefinition.tagToDataAttributeTypeDefTable.Count;
            if (size > 0)
            {
                tagToDataAttributeTypeDefTable = new Dictionary<uint, IDataAttributeTypeDefinition>(size);
            }
            else
            {
                tagToDataAttributeTypeDefTable = new Dictionary<uint, IDataAttributeTypeDefinition>();
            }
            size = templateDefinition.children.Count;
            if (size > 0)
            {
                children = new OrderedCollection(size);
            }
            else
            {
                children = new OrderedCollection();
            }

            size = templateDefinition.nameToModuleTable.Count;
            if (size > 0)
            {
                nameToModuleTable = new Dictionary<string, ModuleInObjectType>(size);
            }
            else
            {
                nameToModuleTable = new Dictionary<string, ModuleInObjectType>(INITIAL_MODULE_HASH_SIZE);
            }
            size = templateDefinition.nameToAggregatedTypeTable.Count;
            if (size > 0)
            {
                nameToAggregatedTypeTable = new Dictionary<string, AggregatedObjectType>(size);
            }
            else
            {
                nameToAggregatedTypeTable = new Dictionary<string, AggregatedObjectType>(INITIAL_AGGR_OBJ_TYPE_HASH_SIZE);
            }

            Init(templateDefinition);
        }

        /// <summary>
        /// Name, parent, super and children are shared references; module and aggregated entries
        /// are shallow copies; attribute definitions are new copies made with the template's own
        /// queryable and mandatoriness, so changing one in either definition does not touch the
        /// other.
        /// </summary>
        private void Init(DataObjectTypeDefinition templateDefinition)
        {
            name = templateDefinition.Name;
            // Reads through the Parent getter, so an unset parent is first resolved from the
            // template's super chain, which also caches it in the template.
            parentDefinition = templateDefinition.Parent;
            superDefinition = templateDefinition.Super;
            nested = templateDefinition.IsNested;
            aggregated = templateDefinition.IsAggregated;
            // additional member functions to add all child ID's in one line
            children.AddAll(templateDefinition.children);
            
            IEnumerator objTypeModuleEnumerator = templateDefinition.nameToModuleTable.Values.GetEnumerator();
            ModuleInObjectType objTypeModule;

            while (objTypeModuleEnumerator.MoveNext())
            {
                objTypeModule = objTypeModuleEnumerator.Current as ModuleInObjectType;
                ModuleInObjectType objTypeModuleCopy = objTypeModule.Copy();
                // Keys are rebuilt from each module's current name rather than taken from the
                // template's keys.
                string tmp = objTypeModuleCopy.GetModule().Name;
                nameToModuleTable[tmp] = objTypeModuleCopy;
            }

            IEnumerator aggrObjectTypesEnumerator = templateDefinition.nameToAggregatedTypeTable.Values.GetEnumerator();
            AggregatedObjectType aggrObj;
            while (aggrObjectTypesEnumerator.MoveNext())
            {
                aggrObj = aggrObjectTypesEnumerator.Current as AggregatedObjectType;
                AggregatedObjectType aggrObjCopy = aggrObj.Copy();
                string tmp2 = aggrObjCopy.GetAggregatedObjectTypeDef().Name;
                nameToAggregatedTypeTable[tmp2] = aggrObjCopy;
            }
                
            foreach (IDataAttributeTypeDefinition currentDataAttribute in templateDefinition.tagToDataAttributeTypeDefTable.Values)
            {
                // Copy with unchanged values only to get a separate instance; it is stored
                // directly, bypassing the merge in AddDataAttributeTypeDefinition, because tags
                // are already unique in the template.
                IDataAttributeTypeDefinition attributeCopy = currentDataAttribute.Copy(currentDataAttribute.Queryable, currentDataAttribute.Mandatoriness);
                tagToDataAttributeTypeDefTable[attributeCopy.Tag] = attributeCopy;
            }
        }

        virtual public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Shared guard of the setters in this class: once Fixate has run, any change
                // throws FailException naming the current definition.
                if (fixated)
                {
                    throw new FailException("Setting name illegal for fixated object type definition: " +
                                            name + ".");
                }
                name = value;
            }
        }

        /// <summary>
        /// When no parent is set, walks up the super chain and takes the first non-null Parent
        /// found there.
        /// </summary>
        virtual public IDataObjectTypeDefinition Parent
        {
            get
            {
                if (parentDefinition == null)
                {
                    IDataObjectTypeDefinition parent = null;
                    // The loop body is empty; the work is in the iterator. Example: with Super =
                    // A, A.Parent null, A.Super = B and B.Parent = P, the first pass sets parent
                    // to null and moves to B, the second sets parent to P and the condition ends
                    // the loop. If A is also a DataObjectTypeDefinition, its own Parent getter
                    // already searches A's super chain.
                    for (IDataObjectTypeDefinition objectSuperDefinition = this.Super;
                        ((objectSuperDefinition != null) && (parent == null));
                        parent = objectSuperDefinition.Parent, objectSuperDefinition = objectSuperDefinition.Super)
                    {
                        ;
                    }
                    // Caches the result; when nothing was found it stays null, so the search
                    // repeats on the next call. This write also happens after Fixate.
                    parentDefinition = parent;
                }
                return parentDefinition;
            }
            set
            {
                if (fixated)
                {
                    throw new FailException("Setting parent illegal for fixated object type definition: " +
                                            name + ".");
                }
                parentDefinition = value;
            }
        }

        virtual public IList Children
        {
            get
            {
                // Returns the live collection, unlike Modules and TypeDefinitions, which build new
                // lists on each call.
                return children;
            }
            set
            {
                if (fixated)
                {
                    throw new FailException(
                        "Setting children illegal for fixated object type definition: " + name + ".");
                }
                // Replaces the whole content; AddAllUnique drops repeated entries from value.
                children.Clear();
                children.AddAllUnique(value); // an object can only have one instance with the same tag/ZType combination
            }
        }

        virtual public IDataObjectTypeDefinition Super
        {
            get
            {
                return superDefinition;
            }
            set
            {
                if (fixated)
                {
                    throw new FailException("Setting super illegal for fixated object type definition: " +
                                            name + ".");
                }
                // The field is assigned before the super's modules and aggregated types are
                // merged, so if a merge fails below, the super stays set and entries added before
                // the failure remain.
                superDefinition = value;

                // The new super must also expose modules and aggregated types through
                // IDataObjectTypeModule; Debug.Assert checks this only in debug builds.
                IDataObjectTypeModule dataObjTypeDef = value as IDataObjectTypeModule;

                Debug.Assert(dataObjTypeDef != null);
                IOrderedCollection localModules = dataObjTypeDef.Modules as IOrderedCollection;

                int count = localModules.Count;
                for (int i = 0; i < count; i++)
                {
                    IDataModuleDefinition localModule = localModules[i] as IDataModuleDefinition;
                    // Each module is added with the usage the super has for it, so a module the
                    // super takes under "M" is added here without CorrectMandatoriness.
                    string usage = dataObjTypeDef.GetModuleUsage(localModule.Name);
                    // after rearranging the inheritance tree, the same Module could be added more
                    // than once by following different inheritance paths
                    try
                    {
                        // AddModuleDefinition replaces an existing module of the same name instead
                        // of rejecting it, logging only when dataDictionaryDebug is on.
                        AddModuleDefinition(localModule, usage);
                    }
                    catch(OutAlreadyPresentException e)
                    {
                        throw new FailException("Error setting super of object type definition " + name +
                            " to " + value.Name + "; reason: " + e.Message, e);
                    }
                }

                IOrderedCollection localAggrObjTypes = dataObjTypeDef.AggregatedObjectTypes as IOrderedCollection;
                count = localAggrObjTypes.Count;
                for (int i = 0; i < count; i++)
                {
                    IDataObjectTypeDefinition localAggrObj = localAggrObjTypes[i] as IDataObjectTypeDefinition;
                    string usage = dataObjTypeDef.GetAggregatedObjectTypeUsage(localAggrObj.Name);
                    // after rearranging the inheritance tree, the same Aggregated object type could be added more
                    // than once by following different inheritance paths
                    try
                    {
                        // AddAggregatedObjectType rejects a name already present with
                        // OutAlreadyPresentException, which is wrapped in a FailException naming
                        // both definitions; for example, setting a super that has aggregated types
                        // a second time fails here.
                        AddAggregatedObjectType(localAggrObj, usage);
                    }
                    catch (OutAlreadyPresentException e)
                    {
                        throw new FailException("Error setting super of object type definition " + name +
                            " to " + value.Name + "; reason: " + e.Message, e);
                    }
                }
            }
        }

        public bool HasAttributeDefinition(uint tag)
        {
            return tagToDataAttributeTypeDefTable.ContainsKey(tag);
        }

        /// <summary>
        /// Builds a new list holding each table entry's AttributeDefinition, one per tag, in
        /// dictionary enumeration order.
        /// </summary>
        virtual public IList AttributeDefinitions
        {
            get
            {
                ICollection<IDataAttributeTypeDefinition> dataAttributeTypeDefinitions = tagToDataAttributeTypeDefTable.Values;
                IOrderedCollection attributeDefinitions = null;

                if (dataAttributeTypeDefinitions != null)
                {
                    attributeDefinitions = new OrderedCollection(dataAttributeTypeDefinitions.Count);
                    foreach (IDataAttributeTypeDefinition dataAttributeTypeDefinition in dataAttributeTypeDefinitions)
                    {
                        attributeDefinitions.Add(dataAttributeTypeDefinition.AttributeDefinition);
                    }
                }
                else
                {
                    attributeDefinitions = new OrderedCollection();
                }

                return attributeDefinitions;
            }
        }

        /// <summary>
        /// Unlike GetTypeDefinition, an unknown tag is an error here and raises
        /// NotPresentException.
        /// </summary>
        public bool GetQueryable(uint tag)
        {
            IDataAttributeTypeDefinition attributeTypeDefinition;
            if (tagToDataAttributeTypeDefTable.TryGetValue(tag, out attributeTypeDefinition))
            {
                return attributeTypeDefinition.Queryable;
            }
            else
            {
                ThrowNotPresentException(tag);
                // Not reached, since ThrowNotPresentException always throws; it only gives this
                // path a return value.
                return false;
            }
        }

        public int GetMandatoriness(uint tag)
        {
            IDataAttributeTypeDefinition attributeTypeDefinition;
            if (tagToDataAttributeTypeDefTable.TryGetValue(tag, out attributeTypeDefinition))
            {
                return attributeTypeDefinition.Mandatoriness;
            }
            else
            {
                ThrowNotPresentException(tag);
                // Not reached for the same reason as in GetQueryable.
                return 0;
            }
        }

        /// <summary>
        /// Returns null for an unknown tag instead of throwing.
        /// </summary>
        public IDataAttributeTypeDefinition GetTypeDefinition(uint tag)
        {
            IDataAttributeTypeDefinition attributeTypeDefinition;
            tagToDataAttributeTypeDefTable.TryGetValue(tag, out attributeTypeDefinition);
            return attributeTypeDefinition;
        }

        /// <summary>
        /// New list of the merged per-tag definitions themselves rather than their
        /// AttributeDefinition; AddAggregatedObjectType reads an aggregated type's attributes
        /// through this.
        /// </summary>
        public IList TypeDefinitions
        {
            get
            {
                OrderedCollection result = new OrderedCollection();
                result.AddAll(tagToDataAttributeTypeDefTable.Values.GetEnumerator());
                return result;
            }
        }

        /// <summary>
        /// Adds only when the child is not already present.
        /// </summary>
        public void AddChild(IDataObjectTypeDefinition  child)
        {
            if (fixated)
            {
                throw new FailException("Adding child illegal for fixated object type definition: " +
                                        name + ".");
            }
            children.AddUnique(child);
        }

        /// <summary>
        /// Single attribute definitions are merged like module attributes but skip
        /// CorrectMandatoriness, so their mandatoriness is taken as given.
        /// </summary>
        public void AddTypeDefinition(IDataAttributeTypeDefinition dataAttributeTypeDefinition)
        {
            if (fixated)
            {
                throw new FailException("Adding attribute type definition illegal for fixated object type definition: " +
                                        name + ".");
            }
            AddDataAttributeTypeDefinition(dataAttributeTypeDefinition);
        }

        public bool IsNormal
        {
            get
            {
                return (!nested && !aggregated);
            }
        }

        public bool IsNested
        {
            get
            {
                return nested;
            }
        }

        public void SetNested()
        {
            if (fixated)
            {
                throw new FailException("setNested illegal for fixated object type definition: " +
                                        name + ".");
            }
            nested = true;
        }

        public bool IsAggregated
        {
            get
            {
                return aggregated;
            }
        }

        public void SetAggregated()
        {
            if (fixated)
            {
                throw new FailException("setAggregated illegal for fixated object type definition: " +
                                        name + ".");
            }
            aggregated = true;
        }

        /// <summary>
        /// One-way; calling it again changes nothing.
        /// </summary>
        public void Fixate()
        {
            fixated = true;
        }

        /// <summary>
        /// Snapshot of the module definitions held, in dictionary order; usages come from
        /// ModuleToUsageTable or GetModuleUsage.
        /// </summary>
        public IList Modules
        {
            get
            {
                OrderedCollection result = new OrderedCollection();
                IEnumerator enumerator = nameToModuleTable.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ModuleInObjectType objTypeModule = (ModuleInObjectType) enumerator.Current;
                    result.Add(objTypeModule.GetModule());
                }
                return result;
            }
        }

        /// <summary>
        /// Registers the module under its name, then merges every attribute type definition it
        /// lists into the tag table. Replacing an existing module only swaps the entry; attributes
        /// the earlier module contributed stay in the tag table.
        /// </summary>
        public void AddModuleDefinition(IDataModuleDefinition module, string usage)
        {
            if (fixated)
            {
                throw new FailException("Adding module illegal for fixated object type definition: " +
                                        name + ".");
            }
            if (nameToModuleTable.ContainsKey(module.Name) && LogEvent.dataDictionaryDebug.isOn)
            {
                Log.LogInfo(LogEvent.dataDictionaryDebug, 
                    "Overriding module with name " + module.Name + " in object type definition " +
                    name + ".");
            }

            nameToModuleTable[module.Name] = new ModuleInObjectType(this, module, usage);

            // The module's attribute list must be an IOrderedCollection; the cast throws
            // InvalidCastException otherwise.
            IOrderedCollection attributeTypeDefinitions = (IOrderedCollection) module.AttributeTypeDefinitions;
            int count = attributeTypeDefinitions.Count;
            for (int i = 0; i < count; i++)
            {
                IDataAttributeTypeDefinition dataAttributeTypeDefinition =
                    (IDataAttributeTypeDefinition) attributeTypeDefinitions[i];
                // extra attributes must be treated optional
                if (!usage.Equals("M"))
                {
                    // Any usage other than "M" adds a copy whose mandatoriness went through
                    // CorrectMandatoriness, for example 0 becomes 1 and 2 becomes 3, leaving the
                    // module's own definition untouched; under "M" the module's instance itself is
                    // added, though a tag already present still ends up as a merged copy.
                    IDataAttributeTypeDefinition dataAttributeTypeDefinitionCopy =
                        dataAttributeTypeDefinition.Copy(dataAttributeTypeDefinition.Queryable,
                                                         CorrectMandatoriness(dataAttributeTypeDefinition));
                    AddDataAttributeTypeDefinition(dataAttributeTypeDefinitionCopy);
                }
                else
                {
                    AddDataAttributeTypeDefinition(dataAttributeTypeDefinition);
                }
            }
        }

        /// <summary>
        /// New dictionary from module name to usage, rebuilt on each call, so changes made to it do
        /// not reach this definition.
        /// </summary>
        public IDictionary<string, string> ModuleToUsageTable
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>(INITIAL_MODULE_HASH_SIZE);
                IEnumerator<KeyValuePair<string, ModuleInObjectType>> enumerator = nameToModuleTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string moduleName = enumerator.Current.Key;
                    ModuleInObjectType objTypeModule = enumerator.Current.Value;
                    string usage = objTypeModule.GetUsage();
                    result[moduleName] = usage;
                }
                return result;
            }
        }

        /// <summary>
        /// An unknown module yields a null usage and therefore false; only the exact string "M"
        /// counts as mandatory.
        /// </summary>
        public bool IsModuleMandatory(string moduleName)
        {
            return "M".Equals(GetModuleUsage(moduleName));
        }

        public string GetModuleUsage(string moduleName)
        {
            ModuleInObjectType moduleInObject;

            if (nameToModuleTable.TryGetValue(moduleName, out moduleInObject))
            {
                return moduleInObject.GetUsage(); 
            }
            return null;
        }

        /// <summary>
        /// Merges like AddModuleDefinition, but a name already present throws
        /// OutAlreadyPresentException before anything changes.
        /// </summary>
        public void AddAggregatedObjectType(IDataObjectTypeDefinition aggregatedObjectTypeDefinition, string usage)
        {
            if (fixated)
            {
                throw new FailException(
                    "Adding aggregated object type definition illegal for fixated object type definition: " +
                    name + ".");
            }

            if (nameToAggregatedTypeTable.ContainsKey(aggregatedObjectTypeDefinition.Name))
            {
                throw new OutAlreadyPresentException("Data object type definition " + name +
                    " already contains an aggregated object type definition with name " + aggregatedObjectTypeDefinition.Name + ".");
            }

            nameToAggregatedTypeTable[aggregatedObjectTypeDefinition.Name] =
                new AggregatedObjectType(this, aggregatedObjectTypeDefinition, usage);
            
            // The aggregated definition must implement IPkgDataObjectTypeDefinition; its merged
            // per-tag definitions are taken, so attributes it gained from its own modules and
            // aggregated types come along too.
            IList attributeTypeDefinitions = ((IPkgDataObjectTypeDefinition) aggregatedObjectTypeDefinition).TypeDefinitions;
            int count = attributeTypeDefinitions.Count;

            for (int i = 0; i < count; i++)
            {
                IDataAttributeTypeDefinition dataAttributeTypeDefinition =
                    (IDataAttributeTypeDefinition) attributeTypeDefinitions[i];
                // attributes from an aggragated object type must be treated optionally
                if (!usage.Equals("M"))
                {
                    // As for modules: a usage other than "M" adds a corrected copy, while "M" adds
                    // the instance itself.
                    IDataAttributeTypeDefinition dataAttributeTypeDefinitionCopy =
                        dataAttributeTypeDefinition.Copy(dataAttributeTypeDefinition.Queryable,
                                                         CorrectMandatoriness(dataAttributeTypeDefinition));

                    AddDataAttributeTypeDefinition(dataAttributeTypeDefinitionCopy);
                }
                else
                {
                    AddDataAttributeTypeDefinition(dataAttributeTypeDefinition);
                }
            }
        }

        /// <summary>
        /// Snapshot of the aggregated definitions held, in dictionary order.
        /// </summary>
        public IList AggregatedObjectTypes
        {
            get
            {
                OrderedCollection result = new OrderedCollection();
                
                IEnumerator enumerator = nameToAggregatedTypeTable.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    AggregatedObjectType aggregated = enumerator.Current as AggregatedObjectType;
                    result.Add(aggregated.GetAggregatedObjectTypeDef());
                }
                return result;
            }
        }

        public IDictionary<string, string> AggrObjectTypeToUsageTable
        {
            get
            {
                // Sized to the current count since every entry is copied into the new dictionary.
                Dictionary<string, string> result = new Dictionary<string, string>(nameToAggregatedTypeTable.Count);
                IEnumerator<KeyValuePair<string, AggregatedObjectType>> enumerator = nameToAggregatedTypeTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string aggrObjName = enumerator.Current.Key;
                    AggregatedObjectType aggregated = enumerator.Current.Value;
                    string usage = aggregated.GetUsage();
                    result[aggrObjName] = usage;
                }
                return result;
            }
        }

        /// <summary>
        /// Like IsModuleMandatory, an unknown name gives false.
        /// </summary>
        public bool IsAggregatedObjectTypeMandatory(string aggregatedObjectTypeName)
        {
            return "M".Equals(GetAggregatedObjectTypeUsage(aggregatedObjectTypeName));
        }

        public string GetAggregatedObjectTypeUsage(string aggregatedObjectTypeName)
        {
            AggregatedObjectType aggregated;
            // Null when the name is not present; lookup is case-sensitive because the dictionary
            // uses the default string comparer.
            if (!nameToAggregatedTypeTable.TryGetValue(aggregatedObjectTypeName, out aggregated) || aggregated == null)
            {
                return null;
            }
            return aggregated.GetUsage();
        }

        /// <summary>
        /// A new tag stores the given instance; a known tag stores a copy of the incoming
        /// definition with combined mandatoriness and queryable, so other properties of the old
        /// entry are dropped.
        /// </summary>
        private void AddDataAttributeTypeDefinition(IDataAttributeTypeDefinition attributeTypeDefinition)
        {
            if (fixated)
            {
                throw new FailException("Adding attribute type definition illegal for fixated object type definition: " +
                                        name + ".");
            }
            uint tag = attributeTypeDefinition.Tag;
            IDataAttributeTypeDefinition oldAttributeTypeDef;
            if (!tagToDataAttributeTypeDefTable.TryGetValue(tag, out oldAttributeTypeDef))
            {
                tagToDataAttributeTypeDefTable[tag] = attributeTypeDefinition;
            }
            else
            {
                // take most general combination of to be added and existing definitions
                
                int newMandatoriness = attributeTypeDefinition.Mandatoriness;
                int oldMandatoriness = oldAttributeTypeDef.Mandatoriness;
                // The result is normally the smaller of the two values, with the single exception
                // handled below.
                int newOldMinimumMandatoriness = Math.Min(newMandatoriness, oldMandatoriness);
                int newOldMaximumMandatoriness = Math.Max(newMandatoriness, oldMandatoriness);
                int mandatoriness;

                // if old and new are equationally conditional, result is optional conditional
                if ((newOldMinimumMandatoriness == 1) && (newOldMaximumMandatoriness == 2))
                {
                    // Worked values: old 1 and new 2 give 2 through this branch; old 2 and new 3
                    // give the minimum 2; old 0 and new 3 give 0; old 1 and new 3 give 1.
                    mandatoriness = newOldMaximumMandatoriness;
                }
                else
                {
                    mandatoriness = newOldMinimumMandatoriness;
                }

                // Queryable if either side is, so repeated additions never make a tag
                // non-queryable.
                bool queryable = attributeTypeDefinition.Queryable || oldAttributeTypeDef.Queryable;
                IDataAttributeTypeDefinition generalTypeDefinition =
                    attributeTypeDefinition.Copy(queryable, mandatoriness);

                // Replaces the entry with the merged copy; the previous object is no longer held
                // by this table.
                tagToDataAttributeTypeDefTable[tag] = generalTypeDefinition;
            }
        }

        /// <summary>
        /// Always throws, which is why its callers follow it with a return that is never reached.
        /// </summary>
        private void ThrowNotPresentException(uint tag)
        {
            String tagString = Tag.ToString(tag);
            string msg = "Attribute with tag " + tagString + " is not present in object type definition " +
                            name + ".";
            throw new NotPresentException(msg);
        }

        // mandatoriness values of extra attributes obtained from
        // includes or aggregated object types must have values
        // mandatory or optional, since these attributes are inserted
        // as a reference copy, mandatoryness values of other attributes
        // of the include or aggregated object type cannot be modified.
        
        private int CorrectMandatoriness(IDataAttributeTypeDefinition attributeTypeDefinition)
        {
            // Maps 0 to 1 and 2 to 3; 1, 3 and any other value pass through unchanged, so applying
            // it twice gives the same result as once.
            int result = attributeTypeDefinition.Mandatoriness;
            switch (result)
            {
                case 0:
                    result = 1;
                    break;
                case 2:
                    result = 3;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Goes through the copy constructor, so the result is unfixated and shares name, parent,
        /// super and children with this definition while holding its own attribute definitions.
        /// </summary>
        public IDataObjectTypeDefinition Copy()
        {
            DataObjectTypeDefinition result = new DataObjectTypeDefinition(this);
            return result;
        }

        /// <summary>
        /// Rebinds references held by this definition to instances from the given dictionary and
        /// name map, leaving the tag table untouched. Names are the join key throughout, so every
        /// referenced name must be found or a FailException or KeyNotFoundException is raised;
        /// entries rebound before such a failure stay rebound.
        /// </summary>
        public void RepairReferences(IDataDictionary dictionary,
                                     IDictionary<string, IDataObjectTypeDefinition> nameToDataObjTypeDef)
        {
            IEnumerator moduleEnumerator = nameToModuleTable.Values.GetEnumerator();
            ModuleInObjectType module;
            IDataModuleDefinition moduleDef;
            IDataModuleDefinition dictionaryModuleDef;

            while (moduleEnumerator.MoveNext())
            {
                module = (ModuleInObjectType) moduleEnumerator.Current;
                moduleDef = module.GetModule();
                // The dictionary must implement IDataDictionaryModule; modules are looked up by
                // their exact stored name.
                dictionaryModuleDef = ((IDataDictionaryModule)dictionary).GetModuleDefinition(moduleDef.Name);
                if (dictionaryModuleDef == null)
                {
                    throw new FailException("Error repairing references for object type definition " + name
                            + ". Module " + moduleDef.Name + " not present in "
                            + DictionaryUtil.GetIDString(dictionary) + ".");
                }
                else
                {
                    // Only the entry's module is swapped; its table key and usage stay as they
                    // were.
                    module.SetModule(dictionaryModuleDef);
                }
            }

            
            
            IEnumerator aggrObjTypeEnumerator = nameToAggregatedTypeTable.Values.GetEnumerator();
            AggregatedObjectType aggrObj;
            IDataObjectTypeDefinition aggrObjDef;
            // bug in C# default culture
            string aggrObjDefName;
            IDataObjectTypeDefinition dictionaryAggrObjDef;
            
            while (aggrObjTypeEnumerator.MoveNext())
            {
                aggrObj = (AggregatedObjectType) aggrObjTypeEnumerator.Current;
                aggrObjDef = aggrObj.GetAggregatedObjectTypeDef();
                // Aggregated types are looked up by their name upper-cased under the invariant
                // culture, so the key does not depend on the current culture; the map must hold
                // such keys for these lookups.
                aggrObjDefName = aggrObjDef.Name.ToUpper(CultureInfo.InvariantCulture);
                // A name absent from the map makes the indexer throw KeyNotFoundException.
                dictionaryAggrObjDef = nameToDataObjTypeDef[aggrObjDefName];

                aggrObj.SetAggregatedObjectTypeDef(dictionaryAggrObjDef);
            }

            if (superDefinition != null)
            {
                // Super and parent are looked up by their name as stored, without upper-casing,
                // and are read from the fields, so a parent the Parent getter has not yet resolved
                // stays null here.
                superDefinition = nameToDataObjTypeDef[superDefinition.Name];
            }
            if (parentDefinition != null)
            {
                parentDefinition = nameToDataObjTypeDef[parentDefinition.Name];
            }

            // A new collection is built instead of clearing the old one, so a list obtained
            // earlier from Children still holds the previous child objects.
            IOrderedCollection oldChildren = children;
            children = new OrderedCollection();
            int count = oldChildren.Count;
            for (int n = 0; n < count; n++)
            {
                IDataObjectTypeDefinition oldChild = (IDataObjectTypeDefinition) oldChildren[n];
                IDataObjectTypeDefinition newChild = nameToDataObjTypeDef[oldChild.Name];
                children.Add(newChild);
            }
        }

        public override string ToString()
        {
            // Base object text, which is the type name, followed by the definition's name.
            return base.ToString() + " name: " + name;
        }
    }
}

/*
 * Collects unfinished module, object type and attribute definitions in name tables that ignore
 * case, with attribute definitions also indexed by tag, then turns them into finished definitions
 * registered in the IDataDictionaryModify given to the constructor. Callers first fill the tables
 * through the FindOrCreate, Add and Mark methods, then call WrapUp. WrapUp builds a
 * super-to-derived name map, wraps up and registers attribute definitions, modules and object
 * types in that order, and then sets the aggregated and nested flags over whole hierarchies.
 * Name-tag conflicts and duplicate registrations set one shared failure flag instead of throwing
 * at once; WrapUp throws a FailException if the flag is set before or after its passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Utilities.Base.Native;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels

	{
	public class DataDictionaryBuilder

		{
		/// <summary>
		/// Both counts only set initial capacities of the tables below; the tables still grow past
		/// them.
		/// </summary>
		private static int expectedTags = 4117; // expectations based on pRIS-MR
		private static int expectedObjectTypes = 611; // expectations based on pRIS-MR

		/// <summary>
		/// Sized at twice the object type count, on the expectation of more modules than object
		/// types.
		/// </summary>
		private Dictionary<string,UnfinishedModuleDef> nameToUnfinishedModuleTable;
		private Dictionary<string,UnfinishedObjectTypeDef> nameToUnfinishedObjectTypeDefTable;
		private Dictionary<string,UnfinishedAttributeDef> nameToUnfinishedAttributeDefTable;
		/// <summary>
		/// WrapUpAttributeDefs walks this table, not the name table, so only the definition last
		/// stored under each tag gets wrapped up and registered.
		/// </summary>
		private UIntKeyDictionary<UnfinishedAttributeDef> tagToUnfinishedAttributeDefTable;
		/// <summary>
		/// Holds object types marked by MarkUnfinishedDotdToBeAggregated; the flag is only applied
		/// during WrapUp, to the whole hierarchy of each entry.
		/// </summary>
		private Dictionary<string,UnfinishedObjectTypeDef> nameToAggregatedUnfinishedDotds;
		private Dictionary<string,UnfinishedObjectTypeDef> nameToNestedUnfinishedDotds;

		// we use one directory to build the dictionary from, the dictionary stores the paths to modules;
		// this builds a dependency towards the original directory;
		private IDataDictionaryModify dictionary;

		/// <summary>
		/// Set by tag conflicts in AddUnfinishedAttributeDef and by duplicate registrations during
		/// WrapUp; nothing in this class resets it.
		/// </summary>
		private bool failedVar;
		/// <summary>
		/// Starts from the configuration value and can only be switched on afterwards through
		/// CheckConsistency.
		/// </summary>
		private bool doConsistencyCheck;
		/// <summary>
		/// When true, the FindOrCreate methods skip the lookup and always create a new definition
		/// that replaces any table entry of the same name.
		/// </summary>
		private bool overrideMode;

		internal bool IgnoreHierarchy;
		/// <summary>
		/// When set, a later attribute definition whose tag is already known is stored as the first
		/// definition for that tag, also under the later name.
		/// </summary>
		internal bool ReuseAttributeDef;
		/// <summary>
		/// Null until WrapUp runs BuildObjectToDerivedMap; maps a super type name to the names of
		/// its direct subtypes.
		/// </summary>
		internal Dictionary<string,List<string>> objectsToDerivedMap;
		
		public DataDictionaryBuilder(IDataDictionaryModify theDataDictionary)

			{
			this.dictionary = theDataDictionary;
			this.nameToUnfinishedObjectTypeDefTable =
				new Dictionary<string,UnfinishedObjectTypeDef>(expectedObjectTypes,StringComparer.InvariantCultureIgnoreCase);
			this.nameToUnfinishedModuleTable =
				new Dictionary<string,UnfinishedModuleDef>(expectedObjectTypes*2,StringComparer.InvariantCultureIgnoreCase);
			this.nameToUnfinishedAttributeDefTable =
				new Dictionary<string,UnfinishedAttributeDef>(expectedTags,StringComparer.InvariantCultureIgnoreCase);
			this.nameToAggregatedUnfinishedDotds =
				new Dictionary<string,UnfinishedObjectTypeDef>(expectedObjectTypes*2,StringComparer.InvariantCultureIgnoreCase);
			this.nameToNestedUnfinishedDotds =
				new Dictionary<string,UnfinishedObjectTypeDef>(expectedObjectTypes*2,StringComparer.InvariantCultureIgnoreCase);
			
			this.tagToUnfinishedAttributeDefTable = new UIntKeyDictionary<UnfinishedAttributeDef>(expectedTags);


			// Reads the boolean "checkConsistency" in section "DataDictionary", defaulting to
			// false.
			this.doConsistencyCheck = Wall.RootGetBoolean("DataDictionary","checkConsistency",false);
			}

		public virtual void CheckConsistency()

			{
			// The check runs when attribute definitions are added, so this must be called before
			// those calls to cover them.
			this.doConsistencyCheck = true;
			}

		public virtual bool Failed()

			{
			return (this.failedVar);
			}

		// derived classes can override this, must keep that, otherwise
		// the builder methods can not build the dictionary from scratch
		public virtual IDataDictionary GetDictionary()

			{
			return(dictionary);
			}

		internal bool OverrideMode

			{
			get

				{
				return overrideMode;
				}
			set

				{
				overrideMode = value;
				}
			}

		//
		// unfinished object type defs
		//

		public virtual UnfinishedObjectTypeDef GetUnfinishedObjectTypeDef(string objectTypeDefName)

			{
			if (objectTypeDefName == null)
				return null;

			UnfinishedObjectTypeDef result;

			nameToUnfinishedObjectTypeDefTable.TryGetValue(objectTypeDefName,out result);

			return result;
			}

		/// <summary>
		/// Names ignore case, so in normal mode "Patient" and "PATIENT" return the same definition;
		/// in override mode each call creates a new one and the earlier object leaves the table.
		/// </summary>
		public virtual UnfinishedObjectTypeDef FindOrCreateUnfinishedObjectTypeDef(string objectTypeDefName)

			{
			UnfinishedObjectTypeDef unfinishedObjectTypeDef = null;

			if (!overrideMode)
				unfinishedObjectTypeDef = GetUnfinishedObjectTypeDef(objectTypeDefName);

			if (unfinishedObjectTypeDef == null)

				{
				IPkgDataObjectTypeDefinition dotd = new DataObjectTypeDefinition();
				unfinishedObjectTypeDef = new UnfinishedObjectTypeDef(dotd,this);
				// The name must be set before AddUnfinishedObjectTypeDef, which keys the table by
				// the definition's Name.
				dotd.Name = objectTypeDefName;
				AddUnfinishedObjectTypeDef(unfinishedObjectTypeDef);
				}

			return unfinishedObjectTypeDef;
			}

		public virtual IPkgDataObjectTypeDefinition GetObjectTypeDefinition(string objectTypeDefName)

			{
			if (objectTypeDefName == null)
				return null;

			UnfinishedObjectTypeDef unfinishedObjectTypeDef;

			if (nameToUnfinishedObjectTypeDefTable.TryGetValue(objectTypeDefName,out unfinishedObjectTypeDef))
				return unfinishedObjectTypeDef.GetObjectTypeDefinition();

			return null;
			}

		/// <summary>
		/// Returns a new collection filled from the table values, so definitions added later do not
		/// appear in it.
		/// </summary>
		public virtual IOrderedCollection GetUnfinishedObjectTypeDefs()

			{
			OrderedCollection res = new OrderedCollection();
			res.AddAll(nameToUnfinishedObjectTypeDefTable.Values);

			return (res);
			}

		public virtual IOrderedCollection GetObjectTypeDefinitions()

			{
            OrderedCollection result = new OrderedCollection();

            // create an objekt table from the def table    
            foreach (UnfinishedObjectTypeDef tmp in nameToUnfinishedObjectTypeDefTable.Values)
				{
                IDataObjectTypeDefinition absts = tmp.GetObjectTypeDefinition();
                result.Add(absts);
				}

			return (result);
			}

		public virtual void AddUnfinishedObjectTypeDef(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			string objectTypeName = unfinishedObjectTypeDef.GetObjectTypeDefinition().Name;
			// The indexer replaces an entry of the same name instead of throwing.
			nameToUnfinishedObjectTypeDefTable[objectTypeName] = unfinishedObjectTypeDef;
			}

        //
		// unfinished module defs
		//

		public virtual UnfinishedModuleDef GetUnfinishedModuleDef(string moduleDefName)

			{
			if (moduleDefName == null)
				return null;

			UnfinishedModuleDef result;
			
			nameToUnfinishedModuleTable.TryGetValue(moduleDefName,out result);

			return result;
			}

		public virtual UnfinishedModuleDef FindOrCreateUnfinishedModuleDef(string moduleName)

			{
            UnfinishedModuleDef unfinishedModuleDef = null;

			if (!overrideMode)
				unfinishedModuleDef = GetUnfinishedModuleDef(moduleName);

			if (unfinishedModuleDef == null)

				{
				IDataModuleDefinition res = new DataModuleDefinition(moduleName);
                unfinishedModuleDef = new UnfinishedModuleDef(res);
                AddUnfinishedModuleDef(unfinishedModuleDef);
				}

            return unfinishedModuleDef;
			}

		public virtual IOrderedCollection GetUnfinishedModuleDefs()

			{
			OrderedCollection res = new OrderedCollection();
			res.AddAll(nameToUnfinishedModuleTable.Values);

			return (res);
			}

		public virtual void AddUnfinishedModuleDef(UnfinishedModuleDef unfinishedModuleDef)

			{
			string moduleName = unfinishedModuleDef.GetModuleDefinition().Name;

			// A module without a name is not stored, so it is never wrapped up or registered.
			if (moduleName != null)
				nameToUnfinishedModuleTable[moduleName] = unfinishedModuleDef;
			}

		public virtual IDataModuleDefinition GetModuleDefinition(string moduleName)

			{
			UnfinishedModuleDef unfinishedModuleDef = null;
	
			// Unlike GetUnfinishedModuleDef there is no null check here; moduleName must not be
			// null, since Dictionary.TryGetValue throws ArgumentNullException for a null key.
			if (! nameToUnfinishedModuleTable.TryGetValue(moduleName,out unfinishedModuleDef))
				return null;

			return unfinishedModuleDef.GetModuleDefinition();
			}

		//
		// unfinished attribute defs
		//

		public virtual IDataAttributeDefinition GetAttributeDefinition(string attributeName)

			{
			UnfinishedAttributeDef unfinishedAttributeDef;
			
			if (!nameToUnfinishedAttributeDefTable.TryGetValue(attributeName,out unfinishedAttributeDef))

				return null;

			return unfinishedAttributeDef.GetAttributeDefinition();
			}

		public virtual IOrderedCollection GetAttributeDefinitions()

			{
			IEnumerator unfinishedAttributeDefs = nameToUnfinishedAttributeDefTable.Values.GetEnumerator();

			OrderedCollection res = new OrderedCollection();

			while (unfinishedAttributeDefs.MoveNext())

				{
				IDataAttributeDefinition atd = ((UnfinishedAttributeDef) unfinishedAttributeDefs.Current).GetAttributeDefinition();
				res.Add(atd);
				}

			return (res);
			}

		public virtual IOrderedCollection GetUnfinishedAttributeDefs()

			{
			OrderedCollection res = new OrderedCollection();
			res.AddAll(nameToUnfinishedAttributeDefTable.Values);

			return (res);
			}

		public virtual IOrderedCollection GetAttributeTypeDefinitionsForModule(string moduleName)

			{
			UnfinishedModuleDef unfinishedModuleDef = null;
	
			if (! nameToUnfinishedModuleTable.TryGetValue(moduleName,out unfinishedModuleDef))
				return null;

			return ((IOrderedCollection) unfinishedModuleDef.GetModuleDefinition().AttributeTypeDefinitions);
			}

		public virtual void AddUnfinishedAttributeDef(UnfinishedAttributeDef unfinishedAttributeDef)

			{
			IDataAttributeDefinition toBeAdded;

			// The definition being added is taken before any reuse swap below, so the consistency
			// check compares the caller's tag, not the reused one.
			toBeAdded = unfinishedAttributeDef.GetAttributeDefinition();

			string atdName = toBeAdded.Name;
			uint atdTag = toBeAdded.Tag;

			// tags of all attribute definitions need to be unique!
			UnfinishedAttributeDef existingUnfinishedAttributeDef;

			// in case we have different unfinished attributes with the same tag 
			// we reuse the first attribute;
			// do not need to wrap it up twice;
			// first occuring definition takes precedence over later definitions;
			if (ReuseAttributeDef && tagToUnfinishedAttributeDefTable.TryGetValue(atdTag, out existingUnfinishedAttributeDef))
				unfinishedAttributeDef = existingUnfinishedAttributeDef;

			UnfinishedAttributeDef conflictingUnfinishedAttributeDef;

			// allow identical redefinition; replaces existing definition
			if (doConsistencyCheck && nameToUnfinishedAttributeDefTable.TryGetValue(atdName,out conflictingUnfinishedAttributeDef))

				{
				IDataAttributeDefinition conflictingAtd = conflictingUnfinishedAttributeDef.GetAttributeDefinition();

				// Example: X with tag 0x10 already stored and X with tag 0x20 added gives a
				// message naming 0x10 and 0x20 and sets the failure flag; equal tags pass and just
				// replace.
				if (conflictingAtd.Tag != toBeAdded.Tag)

					{
					string message = "Attribute definition with name " + atdName + " not allowed with different tags 0x" +
						System.Convert.ToString(conflictingAtd.Tag,16) + " and 0x" +
						System.Convert.ToString(toBeAdded.Tag,16) + " in " +
						DictionaryUtil.GetIDString((IDataDictionary) this.dictionary) + ".";
					Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency,message);
					this.failedVar = true;
					}
				}

			// Both tables are written even after a logged conflict, so the later definition still
			// wins under its name and tag.
			nameToUnfinishedAttributeDefTable[atdName] = unfinishedAttributeDef;
			tagToUnfinishedAttributeDefTable[atdTag] = unfinishedAttributeDef;
			}

		//
		// aggregation
		//

		public virtual void MarkUnfinishedDotdToBeAggregated(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			string originalName = unfinishedObjectTypeDef.GetObjectTypeDefinition().Name;
			// Keyed by the current name, so marking the same type twice keeps one entry.
			nameToAggregatedUnfinishedDotds[originalName] = unfinishedObjectTypeDef;
			}

		public virtual void MarkUnfinishedDotdToBeNested(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			string originalName = unfinishedObjectTypeDef.GetObjectTypeDefinition().Name;
			nameToNestedUnfinishedDotds[originalName] = unfinishedObjectTypeDef;
			}


		// wraps up the whole dictionary by wrapping up all unfinished
		// attribute defs and all unfinished dots.
		public virtual void WrapUp()

			{
			HighPerformanceTimer timer = null;

			// The timer exists only while timing details are logged; the same check guards its use
			// at the end.
			if (LogEvent.dataDictionaryTimingDetails.isOn)

				{
				timer = new HighPerformanceTimer();
				timer.Start();
				} 

			// Refuses to start when an add-time conflict has already been recorded, before
			// anything is registered.
			if (failedVar)
				throw new FailException("Cannot wrapup dictionary " + DictionaryUtil.GetIDString((IDataDictionary) dictionary) + ", error has occurred already.");

			// note that we do not feel free to reorganize inheritance trees
			// etc.
			// thus we do not support wrapping up again once we wrapped up,
			// because we may call this function again by chance (from init(),xxx())

			// we first need to build the map from objects to the derived objects
			BuildObjectToDerivedMap();

			// Attribute definitions are wrapped and registered before modules and object types;
			// the aggregated and nested passes come last, after all object types have been wrapped
			// up.
			WrapUpAttributeDefs();

			WrapUpModules();

			WrapUpObjectTypes();

			WrapUpAggregatedObjectTypeDefs();

			WrapUpNestedObjectTypeDefs();

			if (LogEvent.dataDictionaryTimingDetails.isOn)

				{
				timer.Stop();
				string message = "wrapUp() takes " + timer.ElapsedMilliStr;
				Log.LogInfo(LogEvent.dataDictionaryTimingDetails,message);
				}
			
			// A failure in one pass does not stop the later passes; definitions registered so far
			// stay in the dictionary when this exception is thrown.
			if (failedVar)

				{
				string message = "Failed initialization of " + DictionaryUtil.GetIDString((IDataDictionary) dictionary) + ".";
				
				Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency,message);
				throw new FailException(message);
				}
			}


		private void BuildObjectToDerivedMap()


			{
			// Capacity is only an initial size; unlike the name tables, this map uses the default
			// comparer, so its keys match case-sensitively.
			this.objectsToDerivedMap = new Dictionary<string,List<string>>(3071); // rounded up number from prisMr, derived objects

			IEnumerator<KeyValuePair<string,UnfinishedObjectTypeDef>> nameUnfinishedDotdEnum = nameToUnfinishedObjectTypeDefTable.GetEnumerator();

			while (nameUnfinishedDotdEnum.MoveNext())

				{
				List<string> derivedObjectTypes;

				KeyValuePair<string,UnfinishedObjectTypeDef> next = nameUnfinishedDotdEnum.Current;
				string derivedName = next.Key;
				UnfinishedObjectTypeDef unfinishedDotd = nameUnfinishedDotdEnum.Current.Value;
				string superName = unfinishedDotd.GetSuperName();

				// A type without a super name is a root and gets no entry of its own. Example: B
				// and C with super A give the entry "A" with the list [B, C] in table enumeration
				// order.
				if (superName != null)

					{
					this.objectsToDerivedMap.TryGetValue(superName, out derivedObjectTypes);

					if (derivedObjectTypes == null)
						{
						derivedObjectTypes = new List<string>(20); // rounded up number from prisMr, derived objects
						this.objectsToDerivedMap[superName] = derivedObjectTypes;
						}

					derivedObjectTypes.Add(derivedName);
					}
				}
			}

		private void WrapUpAttributeDefs()

			{
			// Walks the tag-indexed table, so an attribute reused for several names is wrapped up
			// once.
			ICollection<UnfinishedAttributeDef> values = tagToUnfinishedAttributeDefTable.Values;

			IEnumerator attrs = values.GetEnumerator();

			while (attrs.MoveNext())

				{
				UnfinishedAttributeDef unfinished  = (UnfinishedAttributeDef) attrs.Current;

				// Wrap-up has to finish before the definition goes into the shared store below.
				unfinished.WrapUp(this);

				DataAttributeDefinition ad = (DataAttributeDefinition) unfinished.GetAttributeDefinition();

				// for sharing memory: finished attribute definitions are stored statically in DataAttributeDefinitionStore
				DataAttributeDefinition adFine = (DataAttributeDefinition) DataAttributeDefinitionStore.AddAttributeDefinition(ad);

				// When the store hands back another instance, the unfinished definition switches
				// to it, so the dictionary and later lookups through this builder use the stored
				// instance.
				if (!Object.ReferenceEquals(ad,adFine))
					unfinished.SetAttributeDefinition(adFine);


				// Only OutAlreadyPresentException is caught; it is logged and flagged and the loop
				// goes on, while any other exception leaves WrapUp.
				try

					{
					// add the ad to the table
					dictionary.AddAttributeDefinition(unfinished.GetAttributeDefinition());
				
					}
				catch (OutAlreadyPresentException e)

					{
					Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency,"wrapUp",e);
					failedVar = true;
					}
				}
			}

		private void WrapUpModules()

			{
			ICollection values = nameToUnfinishedModuleTable.Values;

			IEnumerator mods = values.GetEnumerator();

			while (mods.MoveNext())

				{
				UnfinishedModuleDef unfinished = (UnfinishedModuleDef) mods.Current;

				// Module wrap-up receives the builder so it can use the tables filled here.
				unfinished.WrapUp(this);
							
				try

					{
					// add the module def to the table
					dictionary.AddModuleDefinition(unfinished.GetModuleDefinition());
					}
					
				catch (OutAlreadyPresentException e)

					{
					Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency,"wrapUp",e);
					failedVar = true;
					}
				}
			}

		private void WrapUpObjectTypes()

			{
			ICollection values = nameToUnfinishedObjectTypeDefTable.Values;

			IEnumerator dotds = values.GetEnumerator();

			while (dotds.MoveNext())

				{
				UnfinishedObjectTypeDef unfinished = (UnfinishedObjectTypeDef) dotds.Current;

				// Object type wrap-up takes no argument; the builder was handed over when the
				// unfinished definition was created.
				unfinished.WrapUp();

				try

					{
					// add dotd to the table
					dictionary.AddObjectTypeDefinition(unfinished.GetObjectTypeDefinition(),false);
					}
				catch (OutAlreadyPresentException e)

					{
					Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency,"wrapUp",e);
					failedVar = true;
					}
				}
			}

		private void WrapUpAggregatedObjectTypeDefs()

			{
			ICollection values = nameToAggregatedUnfinishedDotds.Values;

			IEnumerator dotds = values.GetEnumerator();

			while (dotds.MoveNext())

				{
				UnfinishedObjectTypeDef unfinished = (UnfinishedObjectTypeDef) dotds.Current;
				// Each marked type flags its whole hierarchy, so marking two types under the same
				// root sets the flags twice.
				MakeObjectTypeDefAggregated(unfinished);
				}
			}

		private void MakeSubObjectTypeDefAggregated(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			unfinishedObjectTypeDef.GetObjectTypeDefinition().SetAggregated();
			IOrderedCollection unfinishedSubObjectTypeDefs = unfinishedObjectTypeDef.GetSubUnfinishedObjectTypeDefs();

			// The count is read once before the loop; recursion depth equals the depth of the type
			// hierarchy below this type.
			for (int i = ((ICollection) unfinishedSubObjectTypeDefs).Count, j = 0; j < i; j++)

				{
				UnfinishedObjectTypeDef unfinishedSubObjectTypeDef = (UnfinishedObjectTypeDef) ((IList) unfinishedSubObjectTypeDefs)[j];
				MakeSubObjectTypeDefAggregated(unfinishedSubObjectTypeDef);
				}
			}

		private void MakeObjectTypeDefAggregated(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			// Goes to the top of the hierarchy first. Example: marking C in A, B, C flags A, B, C
			// and every other subtype of A.
			UnfinishedObjectTypeDef unfinishedRootObjectTypeDef = unfinishedObjectTypeDef.GetSuperRoot();
            MakeSubObjectTypeDefAggregated(unfinishedRootObjectTypeDef);
			}


		private void WrapUpNestedObjectTypeDefs()

			{
			ICollection values = nameToNestedUnfinishedDotds.Values;

			IEnumerator dotds = values.GetEnumerator();

			while (dotds.MoveNext())

				{
				UnfinishedObjectTypeDef unfinished = (UnfinishedObjectTypeDef) dotds.Current;
				// Same pattern as the aggregated pass, applying the nested flag instead.
				MakeObjectTypeDefNested(unfinished);
				}
			}

		private void MakeSubObjectTypeDefNested(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			unfinishedObjectTypeDef.GetObjectTypeDefinition().SetNested();
			IOrderedCollection unfinishedSubObjectTypeDefs = unfinishedObjectTypeDef.GetSubUnfinishedObjectTypeDefs();

			for (int i = ((ICollection) unfinishedSubObjectTypeDefs).Count, j = 0; j < i; j++)

				{
				UnfinishedObjectTypeDef unfinishedSubObjectTypeDef = (UnfinishedObjectTypeDef) ((IList) unfinishedSubObjectTypeDefs)[j];
				MakeSubObjectTypeDefNested(unfinishedSubObjectTypeDef);
				}
			}

		private void MakeObjectTypeDefNested(UnfinishedObjectTypeDef unfinishedObjectTypeDef)

			{
			// As in the aggregated case, the root's whole subtree is flagged, not just the marked
			// type and its subtypes.
			UnfinishedObjectTypeDef unfinishedRootObjectTypeDef = unfinishedObjectTypeDef.GetSuperRoot();
            MakeSubObjectTypeDefNested(unfinishedRootObjectTypeDef);
			}
		}
	}

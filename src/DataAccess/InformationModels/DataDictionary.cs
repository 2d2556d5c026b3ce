using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;


using Zentevik.EvvaVex.Public.Exceptions;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

using Zentevik.EvvaVex.Private.Interfaces.Utilities;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Stream;

using Zentevik.EvvaVex.Private.Base.Utilities;

using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

using Zentevik.EvvaVex.Private.Base.Utilities.Stream;


using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;

using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

using Zentevik.EvvaVex.Public.Utilities.Base.Native;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
	/// <summary>
	/// Implementation of the data dictionary interfaces IDataDictionary, IDataDictionaryModify and IDataDictionaryModule,
	/// with an in memory implementation. It is an InProc class.
	/// </summary>
	public partial class DataDictionary: System.MarshalByRefObject, 
		IDataDictionaryModify, 
		IGetNestedObjectTypeDefinition, 
		IGetAggregatedObjectTypeDefinition, 
		IDataDictionaryModule, 
		IDataDictionary,
		IPrivatePIIMDefinition,
        IObjectMapping,
        IDataDictionaryIndexFileReader
	{
		/// <summary>
		/// Once true it is never reset; every Add* method and the ObjectMapping and FileLocations
		/// setters throw FailException after it is set, and the All* getters start caching their
		/// results.
		/// </summary>
		private bool fixated;
		/// <summary>
		/// Lazily built snapshot of the attribute definitions, kept only after fixation; before
		/// that each call to AllAttributeDefinitions builds a fresh list.
		/// </summary>
		private OrderedCollection dataAttrDefCltn;
		private OrderedCollection normalDataObjectTypeDefCltn;
		private OrderedCollection nestedDataObjectTypeDefCltn;
		private OrderedCollection aggregatedDataObjectTypeDefCltn;
		/// <summary>
		/// Names are compared with InvariantCultureIgnoreCase, so two modules whose names differ
		/// only in case collide as duplicates.
		/// </summary>
		private Dictionary<string, IDataModuleDefinition> nameToModuleDefTable;
		private UIntKeyDictionary<IDataAttributeDefinition> tagToDataAttrDef;
		/// <summary>
		/// Holds normal, nested and aggregated object type definitions in one table; the getters
		/// filter by kind, so a name may belong to only one kind. Lookup ignores case.
		/// </summary>
		private Dictionary<string, IDataObjectTypeDefinition> nameToDataObjTypeDef;
		private string dorlelioVersion;
		private string issuer;
		private string modalityVersion;
		private string dataDictionaryIndexFile;
		/// <summary>
		/// Each element carries a SOP class UID under tag 0x30011034 and an object type value under
		/// tag 0x30011035; see GetObjectTypesForSOP.
		/// </summary>
		private IDataObjectArray objectMapping;
		private ResourceLocation[] fileLocations;

		/// <summary>
		/// Trivial constructor.
		/// </summary>
		public DataDictionary()
		{
			this.dataAttrDefCltn = null;
			// The numbers are only initial capacities; the tables grow past them.
			this.tagToDataAttrDef = new UIntKeyDictionary<IDataAttributeDefinition> ( 1201 );
			this.nameToDataObjTypeDef = new Dictionary<string, IDataObjectTypeDefinition> ( 201 ,StringComparer.InvariantCultureIgnoreCase);
			this.nameToModuleDefTable = new Dictionary<string, IDataModuleDefinition> ( 151 ,StringComparer.InvariantCultureIgnoreCase);
		}
	
		/// <summary>
		/// Initializes the dictionary by building all the objects defined by the index file.
		/// </summary>
		/// <param name="searchDir">the directory from which the index file or the other dictionary files are read.</param>
		/// <param name="indexFileName">the filename of the dictionary index file.</param>
		/// <param name="fallback">the assembly to fallback when the index file is not found in the regular way.</param>
		/// <param name="fixateAfterInit">if should fixate immediately after initiation </param>
		public virtual void Init ( string searchDir, 
			string indexFileName,
			System.Reflection.Assembly fallback,
			bool fixateAfterInit)
		{
			// A null base dictionary means every definition is built from the index files.
			Init ( null, searchDir, indexFileName, fallback, fixateAfterInit );
		}

		/// <summary>
		/// Initializes the dictionary by building all the objects defined by the index file,
		/// except for the ones already present in a base dictionary.
		/// </summary>
        /// <param name="baseDictionary">the dictionary containing the base definitions.</param>
        /// <param name="searchDir">the directory from which the index file or the other dictionary files are read.</param>
        /// <param name="indexFileName">the filename of the dictionary index file.</param>
        /// <param name="fallback">the assembly to fallback when the index file is not found in the regular way.</param>
        /// <param name="fixateAfterInit">if we should fixate (=set readIn) when initialized</param>
        public virtual void Init ( IDataDictionary baseDictionary,
			string searchDir, 
			string indexFileName,
			System.Reflection.Assembly fallback,
			bool fixateAfterInit)
		{
			if ( LogEvent.dataDictionaryFiles.isOn ) {
				Log.LogInfo ( LogEvent.dataDictionaryFiles, "Init from index file in " + searchDir + "/" + indexFileName );
			}

			HighPerformanceTimer hpTimer = null;
			if (LogEvent.dataDictionaryTiming.isOn)
			{
				Log.LogInfo (LogEvent.dataDictionaryTiming, "start Init() via " + indexFileName);
				hpTimer = new HighPerformanceTimer();
				hpTimer.Start();
			}

			// The lock is on the type, not the instance, so at most one dictionary in the process
			// builds or copies at a time; this also serialises any work done on shared state such
			// as DataAttributeDefinitionStore.
			lock ( typeof (DataDictionary) )
			{
				this.dataDictionaryIndexFile = indexFileName;

				DataDictionaryBuilder builder = new DataDictionaryBuilder(this);
				DataDictionaryReader.BuildDictionary(builder, baseDictionary, searchDir, indexFileName, fallback);
				// WrapUp runs before Fixate so that the finished definitions are the ones that get
				// frozen.
				builder.WrapUp();
				if (fixateAfterInit)
				{
					Fixate ();
				}
			}

			// hpTimer is non-null here only if the timing log was on at the start; if the flag is
			// switched on during Init this line throws NullReferenceException.
			if (LogEvent.dataDictionaryTiming.isOn)
			{
				hpTimer.Stop();
				string str ="completed Init() in " + hpTimer.ElapsedMilliStr;
				Log.LogInfo (LogEvent.dataDictionaryTiming, str);
			}
		}


		/// <summary>
		/// Initializes the dictionary from a source dictionary.
		/// </summary>
		/// <param name="sourceDictionary">The source dictionary.</param>
		/// <param name="fixateAfterInit">should fixate immediately after initiation.</param>
		public virtual void Init ( IDataDictionary sourceDictionary, bool fixateAfterInit )
		{
			HighPerformanceTimer hpTimer = null;
			if ( LogEvent.dataDictionaryTiming.isOn )
			{
				Log.LogInfo ( LogEvent.dataDictionaryTiming, "start Init()/copy" );
				hpTimer = new HighPerformanceTimer();
				hpTimer.Start();
			}

			lock ( typeof (DataDictionary) )
			{
				// attribute definitions
				IList attrDefs = sourceDictionary.AllAttributeDefinitions;
				foreach ( object o in attrDefs ) 
				{
					IDataAttributeDefinitionModify definition = o as IDataAttributeDefinitionModify ;
					IDataAttributeDefinition copy;
					// Only definitions that can hold nested types are copied, because their type
					// references are rewired below to this dictionary's object types. Other
					// definitions are shared with the source.
					if (DictionaryUtil.CanHaveNestedTypes(definition)) 
					{
						copy = definition.Copy ();
					} 
					else
					{
						copy = definition;
					}
					try
					{
						this.AddAttributeDefinition( copy );
					}
					catch ( OutAlreadyPresentException e )
					{
						// A duplicate tag in the source is treated as a fatal copy error and
						// reports the name of the attribute.
						throw new FailException( copy.Name, e );
					}
				}

				// module definitions
				IList<IDataModuleDefinition> modDefinitions = 
					(sourceDictionary as IDataDictionaryModule).ModuleDefinitions;
				// Modules are copied before the object types, and all references are repaired only
				// after every table is filled, so each copy can resolve names against the complete
				// set.
				foreach ( IDataModuleDefinition md in modDefinitions )
				{
					IDataModuleDefinition mdCopy = md.Copy();
					try
					{
						this.AddModuleDefinition( mdCopy );
					}
					catch ( OutAlreadyPresentException e )
					{
						throw new FailException( mdCopy.Name, e );
					}
				}

				// the object type definitions
				CopyObjectTypeDefinitions(sourceDictionary.AllObjectTypeDefinitions);
				// CopyObjectTypeDefinitions skips names that are already present, so a definition
				// that an earlier pass added (for example one that is both nested and aggregated)
				// is not added a second time.
				CopyObjectTypeDefinitions(((IGetNestedObjectTypeDefinition)sourceDictionary).AllNestedObjectTypeDefinitions);
				CopyObjectTypeDefinitions(((IGetAggregatedObjectTypeDefinition)sourceDictionary).AllAggregatedObjectTypeDefinitions);

				// repair the references
				IEnumerator iModuleEnum = nameToDataObjTypeDef.Values.GetEnumerator ();
				while ( iModuleEnum.MoveNext () )
				{
					IPkgDataObjectTypeDefinition objDef = iModuleEnum.Current as IPkgDataObjectTypeDefinition ;
					objDef.RepairReferences ( this, nameToDataObjTypeDef);
				}

				// repair references in modules
				IEnumerator<IDataModuleDefinition> iDataModuleDefEnum = nameToModuleDefTable.Values.GetEnumerator();
				while ( iDataModuleDefEnum.MoveNext() )
				{
					IDataModuleDefinition dataModDef = iDataModuleDefEnum.Current;
					dataModDef.RepairReferences ( this );
				}

				// repair references in attributes
				foreach ( IDataAttributeDefinitionModify attrDef in tagToDataAttrDef.Values )
				{
					attrDef.RepairReferences( nameToDataObjTypeDef );
				}

				// the object type mapping, all SOP to UID information
				IDataObjectArray mapping = ((IObjectMapping)sourceDictionary).ObjectMapping;
				// A source with no mapping leaves this.objectMapping unchanged. The new array
				// holds the same element objects as the source array.
				if ( mapping != null )
				{
					int nr = mapping.NrOfElements;
					this.objectMapping = new DataObjectArray ();
					this.objectMapping.Init ( nr );
					for ( int i = 0; i < nr; i++ )
					{
						this.objectMapping.set_Element(i, mapping.get_Element(i));
					}
				}

				// the version
				this.dorlelioVersion = sourceDictionary.DataDictionaryIdVersion;
				this.issuer = sourceDictionary.DataDictionaryIdIssuer;
				this.modalityVersion = sourceDictionary.DataDictionaryIdModality;

				if ( sourceDictionary is DataDictionary )
				{
					// The array reference is shared with the source, not cloned.
					this.fileLocations = ((DataDictionary)sourceDictionary).FileLocations;
				}

				// Fixate must come after the references are repaired, because fixated definitions
				// can no longer be changed.
				if (fixateAfterInit) {
					Fixate ();
				}
			}

			if ( LogEvent.dataDictionaryTiming.isOn )
			{
				hpTimer.Stop();
				string str = "completed Init()/copy in " + hpTimer.ElapsedMilliStr +
					" for " + DictionaryUtil.GetIDString ( this );
				Log.LogInfo ( LogEvent.dataDictionaryTiming, str );
			}
		}

		/// <summary>
		/// Copies every definition from the list whose name is not yet in this dictionary. Each
		/// copy is added without its parents and supers, which are expected to come from the same
		/// source lists.
		/// </summary>
		private void CopyObjectTypeDefinitions ( IList sourceDataObjectTypeDefinitions )
		{
			foreach ( object o in sourceDataObjectTypeDefinitions )
			{
				IPkgDataObjectTypeDefinition definition = o as IPkgDataObjectTypeDefinition ;
				if ( !this.nameToDataObjTypeDef.ContainsKey ( definition.Name ) )
				{
					IDataObjectTypeDefinition copy = definition.Copy ();
					try
					{
						this.AddObjectTypeDefinition ( copy, false );
					}
					catch ( OutAlreadyPresentException e )
					{
						throw new FailException ( copy.Name, e );
					}
				}
			}
		}

		/// <summary>
		/// Fixes the dictionary, so that it can no longer be updated.
		/// </summary>
		public virtual void Fixate () 
		{
			// Repeat calls return at once, so Fixate can be called more than once.
			if (fixated) {
				return;
			}

			// The flag is set before the child definitions are fixated. AllAttributeDefinitions
			// below therefore caches its result as the snapshot.
			fixated = true;

			HighPerformanceTimer hpTimer = null;
			
			if ( LogEvent.dataDictionaryTimingDetails.isOn )
			{
				hpTimer = new HighPerformanceTimer();
				hpTimer.Start();
			}

			// Fixate the attributes, to make them thread-safe
			IOrderedCollection collection = this.AllAttributeDefinitions as IOrderedCollection;
			int nr = collection.Count;
			for ( int i = 0; i < nr; i++ )
			{
				IDataAttributeDefinitionModify attrDef = collection[i] as IDataAttributeDefinitionModify ;
				attrDef.Fixate();
			}

			// Fixate the modules, to make them thread-safe
			IEnumerator<IDataModuleDefinition> iMod = nameToModuleDefTable.Values.GetEnumerator();
			while ( iMod.MoveNext() )
			{
				IDataModuleDefinition module = iMod.Current;
				module.Fixate();
			}

			// Fixate the object type defintions, to make them thread safe
			IEnumerator iOTD = nameToDataObjTypeDef.Values.GetEnumerator ();
			while ( iOTD.MoveNext () )
			{
				IPkgDataObjectTypeDefinition objDef = iOTD.Current as IPkgDataObjectTypeDefinition ;
				objDef.Fixate ();
			}

			if ( LogEvent.dataDictionaryTimingDetails.isOn )
			{
				hpTimer.Stop();
				string str = "fixate() takes " + hpTimer.ElapsedMilliStr;
				Log.LogInfo ( LogEvent.dataDictionaryTimingDetails, str );
			}

		}

		/// <summary>
		/// Adds an attribute definition when building the dictionary.
		/// </summary>
		/// <param name="definition"></param>
		/// <returns>
		/// The definition which was inserted in the dictionary.
		/// </returns>
		public virtual IDataAttributeDefinition AddAttributeDefinition( IDataAttributeDefinition definition )
		{
			if ( fixated ) {
				throw new FailException ( "Trying to addAttributeDefinition while " + 
					DictionaryUtil.GetIDString ( this ) +
					" is already fixated." );
			}

			uint tag = definition.Tag;
			if ( LogEvent.dataDictionary.isOn )
			{
				Log.LogInfo ( LogEvent.dataDictionary, "Adding attribute definition, tag " 
					+ Tag.ToString( tag ) + " name: "+ definition.Name + "." );
			}

			IDataAttributeDefinition addedDefinition;
			// The indexer is expected to return null for a missing tag, which is how a free tag is
			// detected here.
			IDataAttributeDefinition existingDefinition = this.tagToDataAttrDef[tag];
			if ( existingDefinition == null )
			{
				// The store may hand back another instance than the one passed in; that returned
				// instance is what gets indexed and returned.
				addedDefinition = DataAttributeDefinitionStore.AddAttributeDefinition( definition );
				this.tagToDataAttrDef[tag] = addedDefinition;
			}
			else
			{
				throw new OutAlreadyPresentException( DictionaryUtil.GetIDString(definition) + 
					" already present in " + DictionaryUtil.GetIDString ( this ) + "." );
			}
			return addedDefinition;

		}

		private void LogAddedObjectTypeDefinition ( IDataObjectTypeDefinition definition )
		{
			IPkgDataObjectTypeDefinition pkgDefinition = (IPkgDataObjectTypeDefinition) definition;
			bool aggregated = pkgDefinition.IsAggregated;
			bool nested = pkgDefinition.IsNested;

			string kind = "";
			if ( nested || aggregated )
			{
				kind = " (";
				if ( nested )
				{
					kind += "nested";
				}
				if ( nested && aggregated )
				{
					kind += ", ";
				}
				if ( aggregated )
				{
					kind += "aggregated";
				}
				kind += ")";
			}

			Log.LogInfo ( LogEvent.dataDictionary, "Adding object type definition, name: " + definition.Name + kind + "." );
		}

		/// <summary>
		/// Throws OutAlreadyPresentException on a duplicate name. With addParentsAndSupers, the
		/// parent and super chains are added recursively but silently skip names that are already
		/// present.
		/// </summary>
		public void AddObjectTypeDefinition ( IDataObjectTypeDefinition definition, bool addParentsAndSupers )
		{
			if ( fixated )
			{
				throw new FailException ( "Trying to addObjectTypeDefinition while "+ 
					DictionaryUtil.GetIDString ( this ) +
					" is already fixated." );
			}

			if ( LogEvent.dataDictionary.isOn )
			{
				LogAddedObjectTypeDefinition ( definition );
			}

			string name = definition.Name;
			if ( this.nameToDataObjTypeDef.ContainsKey ( name ) )
			{
				throw new OutAlreadyPresentException ( "Object type definition " + name +
					" already present in " + DictionaryUtil.GetIDString ( this ) + "." );
			}

			this.nameToDataObjTypeDef[name] = definition;

			if ( addParentsAndSupers )
			{
				IDataObjectTypeDefinition parent = definition.Parent;
				if ( parent != null )
				{
					AddObjectTypeDefinitionIfNotPresent( parent, true );
				}

				IDataObjectTypeDefinition super = definition.Super;
				if ( super != null )
				{
					AddObjectTypeDefinitionIfNotPresent( super, true );
				}
			}
		}

		/// <summary>
		/// Recursion ends when a name is already present. Because the entry is inserted before its
		/// parent and super are visited, a cycle in Parent or Super also terminates.
		/// </summary>
		public void AddObjectTypeDefinitionIfNotPresent ( IDataObjectTypeDefinition definition, bool addParentsAndSupers )
		{
			if ( fixated )
			{
				throw new FailException ( "Trying to addObjectTypeDefinition while "+ 
					DictionaryUtil.GetIDString ( this ) +
					" is already fixated." );
			}

			string name = definition.Name;
			if ( !this.nameToDataObjTypeDef.ContainsKey ( name ) )
			{
				this.nameToDataObjTypeDef[name] = definition;
				if ( LogEvent.dataDictionary.isOn )
				{
					LogAddedObjectTypeDefinition ( definition );
				}

				if ( addParentsAndSupers )
				{
					IDataObjectTypeDefinition parent = definition.Parent;
					if ( parent != null )
					{
						AddObjectTypeDefinitionIfNotPresent( parent, true );
					}

					IDataObjectTypeDefinition super = definition.Super;
					if ( super != null )
					{
						AddObjectTypeDefinitionIfNotPresent( super, true );
					}
				}
			}
		}

		/// <summary>
		/// Asks if the dictionary has an attribute definition with a certain tag.
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public virtual bool HasAttributeDefinition( uint tag ) 
		{
			return tagToDataAttrDef.ContainsKey ( tag );
		}

		/// <summary>
		/// Gets the attribute definitions inserted into the dictionary.
		/// </summary>
		/// <returns>A collection with all attribute definitions.</returns>
		public virtual IList AllAttributeDefinitions
		{
			get
			{
				if ( this.dataAttrDefCltn != null ) 
				{
					return this.dataAttrDefCltn;
				}

				OrderedCollection cltn = new OrderedCollection ( tagToDataAttrDef.Count );
				cltn.AddAll ( (ICollection) this.tagToDataAttrDef.Values );

				// Caching only after fixation keeps callers from seeing a stale list while
				// definitions can still be added.
				if ( fixated )
				{
					this.dataAttrDefCltn = cltn;
				}

				return cltn;
			}
		}

		/// <summary>
		/// Gets the object type definitions inserted into the dictionary.
		/// </summary>
		/// <returns>A collection with all object type definitions.</returns>
		public virtual IList AllObjectTypeDefinitions
		{
			get
			{
				if ( this.normalDataObjectTypeDefCltn != null ) 
				{
					return this.normalDataObjectTypeDefCltn;
				}

				OrderedCollection cltn = new OrderedCollection ();

				// for all dataobjecttypes which are not nested and not aggregated
				IEnumerator iDataObjTypeDef = nameToDataObjTypeDef.Values.GetEnumerator ();
				while ( iDataObjTypeDef.MoveNext () )
				{
					IPkgDataObjectTypeDefinition objDef = iDataObjTypeDef.Current as IPkgDataObjectTypeDefinition ;
					// "Normal" means neither nested nor aggregated, and only these count as plain
					// object types for the Get and Has lookups.
					if ( objDef.IsNormal )
					{
						cltn.Add ( objDef );
					}
				}

				if ( fixated )
				{
					this.normalDataObjectTypeDefCltn = cltn;
				}

				return cltn;
			}
		}

		public virtual bool HasObjectTypeDefinition (  string dataObjectTypeName )
		{
			if ( dataObjectTypeName == null )
			{
				return false;
			}
			
			IDataObjectTypeDefinition objectTypeDef;
			nameToDataObjTypeDef.TryGetValue (dataObjectTypeName, out objectTypeDef);
			IPkgDataObjectTypeDefinition objDef = objectTypeDef as IPkgDataObjectTypeDefinition;
			return objDef != null && objDef.IsNormal;
		}

		/// <summary>
		/// Gets the data object type definition (side-)keyed with a certain name.
		/// </summary>
		/// <param name="dataObjectTypeName">name of the data object type definition.</param>
		/// <returns>the data object type definition, or null if not present.</returns>
		public virtual IDataObjectTypeDefinition GetObjectTypeDefinition ( string dataObjectTypeName ) 
		{
			if ( dataObjectTypeName == null )
			{
				return null;
			}
			
			IDataObjectTypeDefinition dataObjectTypeDef;
			nameToDataObjTypeDef.TryGetValue(dataObjectTypeName, out dataObjectTypeDef);
			IPkgDataObjectTypeDefinition doDef = dataObjectTypeDef as IPkgDataObjectTypeDefinition;
			if ( doDef == null || !doDef.IsNormal )
			{
				return null;
			}

			return doDef;
		}

		/// <summary>
		/// Gets a data object type definition that specifies an aggregated data object which is (side-)keyed with a certain name.
		/// </summary>
		/// <param name="dataObjectTypeName">name of the data object type definition.</param>
		/// <returns>the data object type definition, or null if not present.</returns>
		public virtual IDataObjectTypeDefinition GetAggregatedObjectTypeDefinition ( string dataObjectTypeName ) 
		{
			if ( dataObjectTypeName == null )
			{
				return null;
			}
			
			IDataObjectTypeDefinition dataObjectTypeDef;
			nameToDataObjTypeDef.TryGetValue(dataObjectTypeName, out dataObjectTypeDef);
			IPkgDataObjectTypeDefinition doDef = dataObjectTypeDef as IPkgDataObjectTypeDefinition;
			if ( doDef == null || !doDef.IsAggregated )
			{
				return null;
			}

			return doDef;
		}

		/// <summary>
		/// Asks if the dictionary has an object type definition that specifies an aggregated data object which is (side-)keyed with a certain name.
		/// </summary>
		/// <param name="dataObjectTypeName">the name of the object type definition requested.</param>
		/// <returns>true if the dictionary has an aggregated data object type that is (side-)keyed with a certain name.</returns>
		public virtual bool HasAggregatedObjectTypeDefinition ( string dataObjectTypeName ) 
		{
			if ( dataObjectTypeName == null )
			{
				return false;
			}
			
			IDataObjectTypeDefinition objectTypeDef;
			nameToDataObjTypeDef.TryGetValue (dataObjectTypeName, out objectTypeDef);
			IPkgDataObjectTypeDefinition objDef = objectTypeDef as IPkgDataObjectTypeDefinition;
			return objDef != null && objDef.IsAggregated;
		}

		public IList AllAggregatedObjectTypeDefinitions
		{
			get
			{
				if ( aggregatedDataObjectTypeDefCltn != null ) {
					return aggregatedDataObjectTypeDefCltn;
				}

				OrderedCollection cltn	= new OrderedCollection ();

				// for all dataobjecttypes which are aggregated
				IEnumerator iDataObjTypeDef = nameToDataObjTypeDef.Values.GetEnumerator ();
				while ( iDataObjTypeDef.MoveNext () )
				{
					IPkgDataObjectTypeDefinition objDef = iDataObjTypeDef.Current as IPkgDataObjectTypeDefinition ;
					if ( objDef.IsAggregated )
					{
						cltn.Add ( objDef );
					}
				}

				if ( fixated )
				{
					this.aggregatedDataObjectTypeDefCltn = cltn;
				}

				return cltn;
			}
		}

		public virtual IDataObjectTypeDefinition GetNestedObjectTypeDefinition ( string dataObjectTypeName ) 
		{
			if ( dataObjectTypeName == null )
			{
				return null;
			}
			
			IDataObjectTypeDefinition dataObjectTypeDef;
			nameToDataObjTypeDef.TryGetValue(dataObjectTypeName, out dataObjectTypeDef);
			IPkgDataObjectTypeDefinition doDef = dataObjectTypeDef as IPkgDataObjectTypeDefinition;
			if ( doDef == null || !doDef.IsNested )
			{
				return null;
			}

			return doDef;
		}

		public virtual bool HasNestedObjectTypeDefinition ( string dataObjectTypeName ) 
		{
			if ( dataObjectTypeName == null )
			{
				return false;
			}
			
			IDataObjectTypeDefinition objectTypeDef;
			nameToDataObjTypeDef.TryGetValue(dataObjectTypeName, out objectTypeDef);
			IPkgDataObjectTypeDefinition objDef = objectTypeDef as IPkgDataObjectTypeDefinition;
			return objDef != null && objDef.IsNested;
		}

		public IList AllNestedObjectTypeDefinitions
		{
			get
			{
				if ( nestedDataObjectTypeDefCltn != null ) {
					return nestedDataObjectTypeDefCltn;
				}

				OrderedCollection cltn	= new OrderedCollection ();

				// for all dataobjecttypes which are nested
				IEnumerator iDataObjTypeDef = nameToDataObjTypeDef.Values.GetEnumerator ();
				while ( iDataObjTypeDef.MoveNext () )
				{
					IPkgDataObjectTypeDefinition objDef = iDataObjTypeDef.Current as IPkgDataObjectTypeDefinition ;
					if ( objDef.IsNested )
					{
						cltn.Add ( objDef );
					}
				}

				if ( fixated )
				{
					this.nestedDataObjectTypeDefCltn = cltn;
				}

				return cltn;
			}
		}

		public virtual void AddModuleDefinition ( IDataModuleDefinition dataModuleDef )
		{
			if ( fixated ) {
				throw new FailException ( "Trying to addModule while " + 
					DictionaryUtil.GetIDString ( this ) +
					" is already fixated." );
			}
			if ( LogEvent.dataDictionary.isOn )
			{
				Log.LogInfo ( LogEvent.dataDictionary, "Adding module definition, name: "+ dataModuleDef.Name +  "." );
			}
			try 
			{
				nameToModuleDefTable.Add( dataModuleDef.Name, dataModuleDef );
			}
			catch (System.ArgumentException e)
			{
				throw new OutAlreadyPresentException("Module definition " + dataModuleDef.Name + 
					" already present in " + DictionaryUtil.GetIDString (this ) + ".", e);
			}
		}

		public IList<IDataModuleDefinition> ModuleDefinitions
		{
			get 
			{
				// Always returns a new list, so callers can change it without affecting the table.
				List<IDataModuleDefinition> retVal = new List<IDataModuleDefinition>(this.nameToModuleDefTable.Count);
				retVal.AddRange(this.nameToModuleDefTable.Values);
				return retVal;
			}
		}

		public virtual bool HasModuleDefinition( string moduleName )
		{
			// A null moduleName makes Dictionary throw ArgumentNullException; unlike the object
			// type lookups, there is no null guard here.
			return nameToModuleDefTable.ContainsKey ( moduleName );
		}

		public virtual IDataModuleDefinition GetModuleDefinition( string moduleName ) 
		{
			IDataModuleDefinition result;
			this.nameToModuleDefTable.TryGetValue(moduleName, out result);
			return result;
		}

		public virtual IList GetModuleDataAttributeTypeDefinitions ( string moduleName )
		{
			IDataModuleDefinition dataModuleDef;
			if ( nameToModuleDefTable.TryGetValue ( moduleName, out dataModuleDef ) )
			{
				return dataModuleDef.AttributeTypeDefinitions;
			}
			return null;
		}

		public virtual bool IsModuleMandatory ( string moduleName, string objectType ) 
		{
			IDataObjectTypeModule objDef;
			IDataObjectTypeDefinition objectTypeDef;
			// A missing type and a type that is not an IDataObjectTypeModule both end in
			// NotPresentException.
			nameToDataObjTypeDef.TryGetValue ( objectType, out objectTypeDef );
			objDef = objectTypeDef as IDataObjectTypeModule;
			if ( objDef == null )
			{
				throw new NotPresentException ("Data object type definition with name " + objectType + 
					" not present in " + DictionaryUtil.GetIDString ( this ) + "." );
			}

			return objDef.IsModuleMandatory ( moduleName );
		}


		public virtual IList GetObjectTypesForSOP ( string sopClassUID ) 
		{
			// Null, not an empty list, signals that this dictionary has no mapping at all; an
			// empty list means there was no match.
			if ( objectMapping == null )
			{
				//at this moment this is a version without object type mapping, for backward compatibility
				return null;
			}
			
			int nr = this.objectMapping.NrOfElements;
			OrderedCollection retVal = new OrderedCollection();
			for ( int i = 0; i < nr; i++ )
			{
				IDataObject dataObject = this.objectMapping.get_Element(i);
				string sop = DAIUtil.GetStringValue ( dataObject, 0x30011034u );
				// The comparison is ordinal and case-sensitive, unlike the name tables.
				if ( sop != null && sop.Equals ( sopClassUID ) )
				{
					IDataAttributeValue av = dataObject.GetAttributeValue ( 0x30011035u );
					if ( av != null )
					{
						retVal.Add ( av );
					}
				}
			}
			return retVal;
		}

		public IDataObjectArray ObjectMapping
		{
			get
			{
				return objectMapping;
			}
			set
			{
				if ( fixated )
				{
					throw new FailException ( "Trying to setObjectMapping while " + 
						DictionaryUtil.GetIDString ( this ) +
						" is already fixated." );
				}
				
				// Setting the mapping a second time appends instead of replacing. For example, 3
				// existing elements plus 2 new ones give a 5-element array: old [0..2], then new
				// [3..4].
				if ( this.objectMapping == null )
				{
					this.objectMapping = value;
				}
				else
				{
					// new value is added after this.objectMapping
					int first = value.NrOfElements;
					int second = this.objectMapping.NrOfElements;

					IDataObjectArray newValue;
					newValue = DataItemsFactoryUtil.CreateIDataObjectArray ( null );
					newValue.Init ( first + second );

					int oldIndex = 0;
					for ( int i = 0; i < second; i++ )
					{
						newValue.set_Element(oldIndex, this.objectMapping.get_Element(i));
						oldIndex++;
					}

					for ( int i = 0; i < first; i++ )
					{
					newValue.set_Element(oldIndex, value.get_Element(i));
						oldIndex++;
					}

					this.objectMapping = newValue;
				}
			}
		}

		public virtual bool IsPrivateAttribute ( uint tag )
		{
			// the upper 16 bits of the tag contain the group
			uint group = GetGroup( tag );

			// The mask keeps the group's low bit and all its high-byte bits except the lowest. The
			// test matches odd groups whose high byte is 0x10 or 0x11, for example 0x1001 and
			// 0x1101, but not 0x1003 or 0x0009.
			bool isPrivate = ( group & 0xFF01 ) == 0x1001;
	
			if ( isPrivate )
			{
				// The int overloads are picked here because of the cast; GetElement returns the
				// low 16 bits either way.
				int element = this.GetElement ( (int) tag );
				//private attributes do not contain A0XX..FFXX or A0..FF as element number
				if ( element >= 0xA000 && element <= 0xFFFF || element >= 0xA0 && element <= 0xFF ) 
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public IList PrivateAttributes
		{
			get
			{
				OrderedCollection privAttrs = new OrderedCollection();
				// This uses AllAttributeDefinitions, which returns the cached snapshot once fixated
				// and a freshly built list before that.
				IList attrDefs = this.AllAttributeDefinitions;
				int nrOfAttributes = attrDefs.Count;
				for ( int i = 0; i < nrOfAttributes; i++ )
				{
					IDataAttributeDefinition attrDef = attrDefs[i] as IDataAttributeDefinition ;
					uint tag = attrDef.Tag;
					if ( IsPrivateAttribute ( tag ) )
					{
						privAttrs.Add ( attrDef );
					}
				}

				return privAttrs;
			}
		}


		public string DataDictionaryIndexFile
		{
			get
			{
				return this.dataDictionaryIndexFile;
			}
        }

        internal ResourceLocation[] FileLocations
        {
            get
            {
                return fileLocations;
            }
            set
            {
                if (fixated)
                {
                    throw new FailException("Trying to set FileLocations while " +
                        DictionaryUtil.GetIDString(this) + " is already fixated.");
                }

                this.fileLocations = value;
            }
        }

        public void ReadVersionFromIndexFile(string indexFileName, out string dorlelioVersion, out string issuer, out string modalityVersion)
        {
            // One-element arrays serve as out slots for the reader; a slot it does not fill stays
            // null.
            string[] dorlelioV = new string[1];
            string[] iss = new string[1];
            string[] modV = new string[1];

            ITextStreamable iStream = DictionaryUtil.GetTextStream(indexFileName, null);
            try
            {
                DataDictionaryReader.ReadVersionFromStream(iStream, dorlelioV, iss, modV);
            }
            catch (System.Exception e)
            {
                string msg = "Error reading Version info from dictionary apf file: " + indexFileName + ".";
                // The error is logged only when the log flag is on; the wrapped exception is
                // thrown either way.
                if (LogEvent.dataDictionary.isOn)
                {
                    Log.LogNonRecoverableError(LogEvent.dataDictionary, msg, e);
                }
                throw new System.Exception(msg,e);    
            }
            finally
            {
                // The out parameters are assigned in finally, so they are set on every path that
                // returns normally.
                iStream.Close();

                dorlelioVersion = dorlelioV[0];
                issuer = iss[0];
                modalityVersion = modV[0];
            }
        }

		#region helpers

		protected internal virtual int GetGroup ( int tag )
		{
			// An arithmetic shift on int, so a tag with the top bit set gives a negative group;
			// the uint overload in the other part has no such sign.
			return tag >> 16;
		}

		protected internal virtual int GetElement ( int tag )
		{
			return tag & 0xFFFF;
		}
        #endregion helpers
    }


}

using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Xml;
using System.Reflection;
using System.Globalization;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Private.InformationModels;
using Zentevik.EvvaVex.Private.InformationModels.Foundation;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
	/// <summary>
	/// Factory that creates code dictionaries
	/// </summary>
	public static class DICOMCodeDictionaries
	{
		private const string definitionFile = "InformationModels/Dicom/CodeDictionaries.apf";
		
		private const string SNOMEDEquivalent = "99SDM";

		private static System.Collections.Generic.Dictionary<string, DICOMCodeDictionary> dictionaries;
		
		static DICOMCodeDictionaries()
		{
			IBroker broker = Broker.GetBroker("DEFAULT");
			IRegisterResources resReg = broker.CreateInstanceFromCache("ResourceRegistry") as IRegisterResources;
			// The resource assembly must be registered before the dictionaries load, because
			// loading reads codes from resources.
			resReg.RegisterAssembly("Zentevik.EvvaVex.Private.InformationModels.Dicom.DICOMCodeDictionary", InfoModelResourceLocator.assembly);
			dictionaries = new System.Collections.Generic.Dictionary<string, DICOMCodeDictionary>();
			LoadCodeDictionaries(definitionFile, InfoModelResourceLocator.assembly);
		}
        
          
        /// <summary>
        /// Loads code dictionaries from the given file. This can be either an XML file or an index file pointing to other
        /// files.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="fallback">Location to search for files if the default is not found first.</param>
        public static void LoadCodeDictionaries(string filename, Assembly fallback)
        {
            // The extension test ignores case; ".apf" files are indexes and any other file is read
            // as XML.
            if (filename.ToLower().EndsWith(".apf"))
            {
                LoadCodeDictionariesFromIndex(filename, fallback);
            }
            else
            {
                LoadCodeDictionariesFromXml(filename, fallback);
            }
        }
        
        /// <summary>
        /// Loads code dictionaries from the given index file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="fallback">Location to search for files if the default is not found first.</param>
        public static void LoadCodeDictionariesFromIndex(string filename, Assembly fallback)
        {
            Stream stream = ResourceUtil.GetResourceAsStream(filename, fallback);

            if (stream == null)
            {
                throw new InitializationException("File " + filename + " could not be opened.");
            }

            TextReader reader = new StreamReader(stream);

            // Each non-blank line that does not begin with "//" names another file, loaded through
            // LoadCodeDictionaries, so indexes may nest. An index that lists itself recurses
            // without end.
            while ((filename = reader.ReadLine()) != null)
            {
                filename = filename.Trim();
                if (! filename.StartsWith("//"))
                {
                    if (filename != "")
                    {
                        LoadCodeDictionaries(filename, fallback);
                    }
                }

            }
            // The readers are not closed if a nested load throws.
            reader.Close();
            stream.Close();
        }
        
        /// <summary>
        /// Loads code dictionaries from an xml file. 
        /// </summary>
        /// <param name="filename">The name of file to read</param>
        /// <param name="fallback">Location to search for files if the default is not found first</param>
        public static void LoadCodeDictionariesFromXml(string filename, Assembly fallback)
        {
            Stream stream = ResourceUtil.GetResourceAsStream(filename, fallback);

            if (stream == null)
            {
                throw new InitializationException("File " + filename + " could not be opened.");
            }

            XmlTextReader reader = new XmlTextReader(stream);
            reader.WhitespaceHandling = WhitespaceHandling.Significant;
            // Setting XmlResolver to null stops external DTDs and entities from being fetched
            // while parsing.
            reader.XmlResolver = null;

            try
            {
                while(reader.Read())
                {
                    // Each Dictionary element is consumed by ReadDictionary up to its end tag, and
                    // the scan resumes after it.
                    if (reader.NodeType == XmlNodeType.Element
                        && reader.Name == "Dictionary")
                    {
                        ReadDictionary(reader);
                    }
                }

            }
            finally
            {
                reader.Close();
            }
        } 
		
		/// <summary>
		/// Adds a new code dictionary to the set of possible code dictionaries
        /// </summary>
        public static void AddDictionary(DICOMCodeDictionary dictionary)
        {
            // The key is designator and version joined without a separator, so "AB"+"C" and
            // "A"+"BC" collide. A later dictionary with the same key replaces the earlier one.
            string code = dictionary.Designator + dictionary.Version;
            dictionaries[code] = dictionary;
        }
       
		/// <summary>
		/// Returns a <see cref="DICOMCodeDictionary"/> of the given Designator and version
        /// </summary>
        public static DICOMCodeDictionary GetDictionary(string designator, string version)
        {
            if (designator == null)
            {
                return null;
            }
            string key = designator;

            // A null version looks up the key made of the designator alone, the same key an empty
            // version gives.
            if (version != null)
            {
                key = key + version;
            }
            DICOMCodeDictionary dictionary;
            dictionaries.TryGetValue(key, out dictionary);

            // 99SDM == SNM33
            if (dictionary == null && designator == SNOMEDEquivalent)
            {
                key = "SNM33";
                dictionaries.TryGetValue(key, out dictionary);
            }
            
            return dictionary;
        }
        
        /// <summary>
        /// Looks up a code in the dictionary of the given designator and version
        /// </summary>
        public static DICOMCodedConcept LookupCode(string designator, string version, string value)
        {
            DICOMCodedConcept concept = null;
            DICOMCodeDictionary dict = GetDictionary(designator, version);

            if (dict != null && value != null)
            {
                dict.TryGetValue(value, out concept);
            }

            return concept;
        }
        
        /// <summary>
        /// Lookup Code for the given dataObject
        /// </summary>
        public static DICOMCodedConcept LookupCode(Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject dataObject)
		{
			string value = DAIUtil.GetStringValue(dataObject, (uint)DICOMCodeConstants.Attributes.codeValue);
			string designator =  DAIUtil.GetStringValue( dataObject, (uint)DICOMCodeConstants.Attributes.codingSchemeDesignator);
			// The version defaults to null when absent, so a code without a version matches a
			// dictionary with an empty version.
			string version = DAIUtil.GetStringValue( dataObject, (uint)DICOMCodeConstants.Attributes.codingSchemeVersion, null);
			return LookupCode(designator, version, value);
		}

        private static void ReadCodes(DICOMCodeDictionary dictionary, string resourceAssembly, string resourceBase)
        {
            Assembly assembly = AssemblyUtil.Load(resourceAssembly);
            ResourceManager resourceManager = new ResourceManager(resourceBase, assembly);
            // Only invariant-culture resources are enumerated, with creation and parent fallback
            // allowed; localized meanings are resolved later per concept.
            ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);

            foreach(DictionaryEntry resource in resourceSet)
            {
                string key = resource.Key as string;
                string designator;
                string version;
                string value;

                // Only keys matching this dictionary's designator and version are added, so one
                // resource base may hold several dictionaries. Meanings are left null to be
                // resolved lazily.
                if(DICOMCodedConcept.ParseResourceIdentifier(key, out designator, out version, out value) && 
                    designator == dictionary.Designator && version == dictionary.Version)
                {
                    dictionary.AddConcept(value, null);
                }
            }
        }

        private static void ReadDictionary(XmlTextReader reader)
        {
            DICOMCodeDictionary dictionary = new DICOMCodeDictionary();
            string resourceAssembly = string.Empty;
            string resourceBase = string.Empty;

            while(reader.Read())
            {
                switch(reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if(reader.Name == "Designator")
                        {
                            dictionary.Designator = reader.ReadString();
                        }
                        else if(reader.Name == "Version")
                        {
                            dictionary.Version = reader.ReadString();
                        }
                        else if(reader.Name == "ResourceAssembly")
                        {
                            resourceAssembly = reader.ReadString();
                        }
                        else if(reader.Name == "ResourceBase")
                        {
                            resourceBase = reader.ReadString();
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if(reader.Name == "Dictionary")
                        {
                            // Without a ResourceAssembly element the dictionary is still
                            // registered, but with no codes.
                            if (!String.IsNullOrEmpty(resourceAssembly))
                            {
                                ReadCodes(dictionary, resourceAssembly, resourceBase);
                            }
                            AddDictionary(dictionary);
                            // A Dictionary element with no end tag before the stream ends is never
                            // added.
                            return;
                        }
                        break;
                }
            }
        }
	}
    /// <summary>
	/// Describes a mapping from a string representation (code value) to a <see cref="DICOMCodedConcept"/>.
    /// </summary>
    public class DICOMCodeDictionary : System.Collections.Generic.Dictionary<string, DICOMCodedConcept>
    {
        private string designator;
        /// <summary>
        /// The version defaults to empty and a null never replaces it, so Version is never null and
        /// AddDictionary keys never contain null.
        /// </summary>
        private string version = string.Empty;

        /// <summary>
        /// Creates a new dictionary of the given type.
        /// </summary>
        /// <param name="dictionaryDesignator">Designator for this dictionary</param>
        /// <param name="dictionaryVersion">Version for this dictionary</param>
        public DICOMCodeDictionary(string dictionaryDesignator, string dictionaryVersion)
            : base()
        {
            this.designator = dictionaryDesignator;
            if (dictionaryVersion != null)
            {
                this.version = dictionaryVersion;
            }
        }
        
        /// <summary>
        /// constructor
        /// </summary>
        public DICOMCodeDictionary() {}
        

        /// <summary>
        /// Designator for the dictionary
        /// </summary>
        public string Designator
        {
            get
            {
                return this.designator;
            }
            set
            {
                this.designator = value;
            }
        }
        
        /// <summary>
        /// Version for the dictionary.
        /// </summary>
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                if (value != null)
                {
                    version = value;
                }
            }
        }
        
        /// <summary>
        /// Adds a code to this dictionary.  The code's designator and version will be set to this dictionary's values.
        /// </summary>
        /// <param name="value">Code value</param>
        /// <param name="meaning">Invariant code meaning - may be null</param>
        public void AddConcept(string value, string meaning)
        {
            DICOMCodedConcept concept = new DICOMCodedConcept(value, designator, this.version, meaning);
            // The indexer replaces an existing code value instead of throwing, so duplicate
            // resource keys keep the last entry.
            this[value] = concept;
        }
    }
}

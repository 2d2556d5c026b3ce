/*
 * Represents a coded concept identified by its value, designator and version, and resolves its
 * meaning text through a resource identifier built from those three parts. The static constructor
 * fetches a text manager and a resource manager from the default broker, and every meaning lookup
 * goes through them. BuildResourceIdentifier and ParseResourceIdentifier share one dotted layout
 * of prefix, designator, version and value. Concepts can be built from plain strings or read from
 * a data object, and turned back into a new data object. Equality and hashing use value,
 * designator and version, never the meaning.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Globalization;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.InformationModels.Foundation;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
	/// <summary>
	/// DICOMCodedConcept.cs 
	/// </summary>
	public sealed class DICOMCodedConcept
	{
		/// <summary>
		/// Both managers are fetched once for the type; GetMeaning and LocalizedMeaning depend on
		/// them being set before any instance reads a meaning.
		/// </summary>
		static DICOMCodedConcept()
		{
			IBroker broker = Broker.GetBroker("DEFAULT");
			textManager = (ITextManager) broker.CreateInstanceFromCache("TextManager");
			resourceManager = (IResourceManager) broker.CreateInstanceFromCache("ResourceManager");
		}

        /// <summary>
        /// The prefix itself holds two dots, which is why parsing expects five parts and reads the
        /// designator, version and value from indices 2, 3 and 4.
        /// </summary>
        private static readonly string ResourceIdPrefix = "string.code.";
		private static Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager.IResourceManager resourceManager;
		private static Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager.ITextManager textManager;
		private string designator;		
		private string version;
		private string value;
		private string invariantMeaning;				
				
		/// <summary>
		/// Constructor
		/// </summary>
        public DICOMCodedConcept(string codeValue, string dictionaryDesignator, string dictionaryVersion, string codeMeaning)
        {
            this.value = codeValue;
            this.designator = dictionaryDesignator;
            this.version = dictionaryVersion;
            this.invariantMeaning = codeMeaning;
        }

		/// <summary>
		/// Constructor
		/// </summary>
        public DICOMCodedConcept(IDataObject data)
        {
            // Absent attributes become empty strings, and invariantMeaning stays null, so
            // InvariantMeaning resolves it from resources on first read.
            this.value = DAIUtil.GetStringValue(data, (uint) DICOMCodeConstants.Attributes.codeValue, "");
            this.designator = DAIUtil.GetStringValue(data, (uint) DICOMCodeConstants.Attributes.codingSchemeDesignator, "");
            this.version = DAIUtil.GetStringValue(data, (uint) DICOMCodeConstants.Attributes.codingSchemeVersion, "");
        }
		
		/// <summary>
		/// Builds a resource identifier
		/// </summary>
        public static string BuildResourceIdentifier(string designator, string version, string value)
		{
			// A null version becomes empty so the identifier keeps both separators: designator
			// "DCM", version null and value "121" give "string.code.DCM..121".
			if(version == null)
			{
				version = string.Empty;
			}
			StringBuilder result = new StringBuilder(ResourceIdPrefix);
			result.Append(designator);
			result.Append(".");
			result.Append(version);
			result.Append(".");            
            result.Append(value);
			return result.ToString();
		}
		
		/// <summary>
		/// Parses a resource identifier
		/// </summary>
        public static bool ParseResourceIdentifier(string ident, 
            out string designator, out string version, out string value)
        {
            designator = string.Empty;
            version = string.Empty;
            value = string.Empty;

            if(ident.StartsWith(ResourceIdPrefix))
            {
                string[] parts = ident.Split('.');
                // "string.code.DCM..121" splits into five parts with an empty version and parses.
                // Any dot inside the designator, version or value yields more parts, so the call
                // returns false with all three outputs left empty.
                if(parts.Length == 5)
                {
                    designator = parts[2];
                    version = parts[3];
                    value = parts[4];
                    return true;
                }
            }
            return false;
        }
		
		/// <summary> 
		/// The code's code value 
        /// </summary>
        public string Value
        {
            get
            {
                return this.value;
            }
        }
		
		/// <summary> 
		/// The code's invariant meaning
        /// </summary>
        public string InvariantMeaning
		{
			get
			{
				// The looked-up meaning is cached in the field; a null result leaves the field
				// null, so the lookup repeats on the next read.
				if (this.invariantMeaning == null)
				{
					this.invariantMeaning = GetMeaning(CultureInfo.InvariantCulture);
				}
				return this.invariantMeaning;
			}
        }

		/// <summary> 
		/// The code's localized meaning
        /// </summary>
        public string LocalizedMeaning
        {
            get
            {
                // Not cached: each read uses the resource manager's current culture, so a culture
                // change shows up on the next access.
                return this.GetMeaning(resourceManager.Culture);
            }
        }
		
		/// <summary>
		/// The designator of the code dictionary this code is from
        /// </summary>
        public string Designator
        {
             get
            {
                return this.designator;
            }
        }
		
		/// <summary>
		/// The version of the code dictionary this code is from
        /// </summary>
        public string Version
        {
            get
            {
                return this.version;
            }
        }
		
		/// <summary>
		/// A Data Object instance for this code
        /// </summary>
        public IDataObject DataObject
        {
            get
            {
                // Each read builds a new data object and may trigger the invariant meaning lookup.
                return CreateCode(this.value,  this.InvariantMeaning, this.designator, this.version);
            }
        }
		
		/// <summary>
		/// Creates a CodeSequence data object for the given attributes
        /// </summary>
        public static IDataObject CreateCode(string value, string meaning, string designator, string version)
        {
            IDataObject  codeSeq = DataItemsFactoryUtil.CreateDataObject("Code", (IDataDictionary) null, (string) null);
            DAIUtil.SetStringValue(codeSeq,  (uint)DICOMCodeConstants.Attributes.codeValue, value);
            DAIUtil.SetStringValue(codeSeq,  (uint)DICOMCodeConstants.Attributes.codingSchemeDesignator, designator);

            // A null version leaves the version attribute unset; the data-object constructor reads
            // that back as an empty string.
            if (version != null)
            {
                DAIUtil.SetStringValue(codeSeq,  (uint)DICOMCodeConstants.Attributes.codingSchemeVersion, version);
            }
            DAIUtil.SetStringValue(codeSeq,  (uint)DICOMCodeConstants.Attributes.codeMeaning, meaning);
            
            return codeSeq;
        }

		/// <summary>
		/// Equality operator overload
        /// </summary>
        public static bool operator ==(DICOMCodedConcept op1, DICOMCodedConcept op2)
        {
            // Two nulls compare equal; one null and one instance compare unequal. The casts to
            // object keep this check from calling the operator recursively.
            if ((object)op1 == null || (object)op2 == null)
            {
                return (object) op1 == (object) op2;
            }

            // Comparison is ordinal string equality, so a null version and an empty version are
            // unequal, and concepts differing only in meaning are equal.
            return (op1.value == op2.value)
                && (op1.designator == op2.designator)
                && (op1.version == op2.version);
        }

		/// <summary>
		/// Inequality operator overload
        /// </summary>
        public static bool operator !=(DICOMCodedConcept op1, DICOMCodedConcept op2)
        {
            return !(op1 == op2);
        }
        
        /// <summary>
        /// Equals override
        /// </summary>
        public override bool Equals(object obj)
        {
            DICOMCodedConcept cc = obj as DICOMCodedConcept;

            // Delegates to the operator after a type check, so Equals and == agree for every pair
            // of concepts.
            return (cc != null) && (this == cc);
        }

        /// <summary>
        /// Hash code override
        /// </summary>
        public override int GetHashCode()
        {
            // A null value or designator throws here; the first constructor stores its
            // arguments as given. A null version hashes as zero.
            return this.value.GetHashCode() ^ 
                this.designator.GetHashCode() ^ 
                (this.version == null ? 0 : this.version.GetHashCode());
        }

        private string GetMeaning(CultureInfo culture)
        {
			// Uses the same identifier format that ParseResourceIdentifier reads, so the resource
			// keys match the concept's three parts.
			string resId = BuildResourceIdentifier (designator, version, value);
			return textManager.GetText(resId, culture);
        }
	}
}

/*
 * Maps value representation strings to integer codes and converts those codes between the DICOM
 * and Dorlelio numbering schemes, then finds and opens the dictionary's resource files as text
 * streams. The static constructor fills two string-to-code tables once, and the Lookup methods
 * read them. DefaultVRForImplicitVR, MatchingDorlelioVR and DefaultDORLELIORepresentation turn the
 * list codes (1000 and up) into concrete codes, using the tag and the multiplicity. GetStream
 * searches absolute names, then search paths, then a fallback assembly. The GetTextStream
 * overloads pass what it finds through GetITextStreamableWrapper.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    using System;
    using System.IO;

    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
    using Zentevik.EvvaVex.Private.Interfaces.Stream;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
	using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

    public partial class DictionaryUtil
	{

		/// <summary>
		/// Single-valued DICOM strings map to their index in dicomVRStrings, and list strings map
		/// to 1000 plus their index, so a code of 1000 or more always marks a list kind.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> dicomVRLookup;
		/// <summary>
		/// Same layout as dicomVRLookup. Obsolete strings share the code of the interface string at
		/// the same position, so an old name and a new name both resolve to one code.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> dorlelioVRLookup;

		static DictionaryUtil()
		{
			int i;

			string[] dicomVRStrings  = DicomValueRepresentationStrings.dicomVRStrings;
			string[] dicomVRListStrings = DicomValueRepresentationStrings.dicomVRListStrings;

			// The indexer assignments below overwrite rather than throw on a repeated string, so a
			// later table wins any duplicate key.
			dicomVRLookup = new System.Collections.Generic.Dictionary<string, int>(dicomVRStrings.Length + dicomVRListStrings.Length);

			for (i = 0; i < dicomVRStrings.Length; i++)
			{
				dicomVRLookup[dicomVRStrings[i]] = i;
			}
			for (i = 0; i < dicomVRListStrings.Length; i++)
			{
				// Example: the third list string (index 2) is stored as 1002.
				int actual = i + 1000;

				dicomVRLookup[dicomVRListStrings[i]] = actual;
			}

			string[] dorlelioVRInterfaceStrings = DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings;
			string[] dorlelioVRObsoleteStrings = OldStyleDataAccessConstants.PMSVR_INTERFACE_STRINGS;
			string[] dorlelioVRListStrings      = DORLELIOValueRepresentationStrings.dorlelioVRListStrings;
			string[] dorlelioListVRObsoleteStrings = OldStyleDataAccessConstants.PMSVR_LIST_STRINGS;

			dorlelioVRLookup = new System.Collections.Generic.Dictionary<string, int>(dorlelioVRInterfaceStrings.Length + dorlelioVRObsoleteStrings.Length);
			for (i = 0; i < dorlelioVRInterfaceStrings.Length; i++) {
				dorlelioVRLookup[dorlelioVRInterfaceStrings[i]] = i;
			}
			for (i = 0; i < dorlelioVRObsoleteStrings.Length; i++) {
				dorlelioVRLookup[dorlelioVRObsoleteStrings[i]] = i;
			}
			for (i = 0; i < dorlelioVRListStrings.Length; i++) {
				int actual  = i + 1000;
				dorlelioVRLookup[dorlelioVRListStrings[i]] = actual;
			}
			for (i = 0; i < dorlelioListVRObsoleteStrings.Length; i++) {
				int actual  = i + 1000;
				dorlelioVRLookup[dorlelioListVRObsoleteStrings[i]] = actual;
			}
		}

		/// <summary>
		/// Returns -2 for any string missing from the table. A null string makes TryGetValue throw
		/// ArgumentNullException instead of returning -2.
		/// </summary>
		public static int LookupDicomVROrList(string dicomVR)
		{
			int result;
			bool trying;

			trying = dicomVRLookup.TryGetValue(dicomVR, out result);
			if (trying)
			{
				return result;
			}
			
			return -2;
		}

		/// <summary>
		/// Accepts only single-valued strings: a list string such as the one stored as 1002 is
		/// reported as -2, the same as an unknown string.
		/// </summary>
		public static int LookupDicomVR(string dicomVR)
		{
			int actual = LookupDicomVROrList(dicomVR);

			if (actual >= 1000)
			{
				actual = -2;
			}
			return actual;
		}

		/// <summary>
		/// Returns -2 for an unknown string. Obsolete spellings resolve to the same code as their
		/// current equivalents.
		/// </summary>
		public static int LookupDorlelioVROrList(string dorlelioVR)
		{
			int result;
			bool trying;

			trying = dorlelioVRLookup.TryGetValue(dorlelioVR, out result);
			if (trying)
			{
				return result;
			}

			return -2;
		}

		/// <summary>
		/// Like LookupDicomVR, this turns list codes of 1000 and up into -2, so callers see one
		/// "not a plain VR" value.
		/// </summary>
		public static int LookupDorlelioVR(string dorlelioVR)
		{
			int actual = LookupDorlelioVROrList(dorlelioVR);

			if (actual >= 1000)
			{
				actual = -2;
			}
			return actual;
		}

		/// <summary>
		/// Turns a definition code that is -1 or a list code into one concrete DICOM code; any
		/// other value passes through unchanged.
		/// </summary>
		public static int DefaultVRForImplicitVR(uint tag, int definitionDicomVR)
		{
			switch (definitionDicomVR)
			{
				case -1:
				{
					return 23;
				}
				case 1000:
				{
					// The mask ignores the tag's second byte. Example: 0x50023000 & 0xff00ffff
					// gives 0x50003000, so it returns 12, while 0x00100010 gives 13.
					if ((tag & 0xff00ffff) == 0x50003000)
					{
						return 12;
					}
					else
					{
						return 13;
					}
				}
				case 1001:
				{
					return 24;
				}
				case 1002:
				{
					// These three exact tags are the only ones where list 1002 resolves to 13
					// instead of 24.
					if ((tag == 0x00281201)
						|| (tag == 0x00281202)
						|| (tag == 0x00281203))
					{
						return 13;
					}
					return 24;
				}
				case 1003:
				{
					return 23;
				}
				default:
				{
				    return definitionDicomVR;
				}
			}
		}

		/// <summary>
		/// Picks the Dorlelio code for a value whose actual DICOM code is known. For list
		/// definitions it allows only the codes that list permits, returning -1 when nothing fits.
		/// A definition of -1 or 1003 defers to DefaultDORLELIORepresentation, and any other
		/// definition is returned as is.
		/// </summary>
		public static int MatchingDorlelioVR(uint tag, int actualDicomVR, int definitionDicomVR, int definitionDorlelioVR, bool maxMultiplicityIsOne)
		{
			int theDefault;

			switch (definitionDorlelioVR)
			{
				case 1000:
				{
					if (actualDicomVR == 13)
					{
						return 2;
					}
					else if (actualDicomVR == 12)
					{
						return 0;
					}
					// Only the results 2 or 0 fit list 1000. Example: actual code 12 was already
					// handled above, and actual code 26 defaults to 12, so it gives -1.
					theDefault = DefaultDORLELIORepresentation(actualDicomVR, false);
					if ((theDefault == 2)
						|| (theDefault == 0))
					{
						return theDefault;
					}
					return -1;
				}
				case 1001:
				{
					if (actualDicomVR == 24)
					{
						return 3;
					}
					else if (actualDicomVR == 18)
					{
						return 1;
					}
					// This passes true, so the default is the single-valued code. Results 3 and 7
					// collapse to 3, and 1, 5 and 9 collapse to 1.
					theDefault = DefaultDORLELIORepresentation(actualDicomVR, true);
					switch (theDefault)
					{
						case 3:
						case 7:
						{
							return 3;
						}
						case 1:
						case 5:
						case 9:
						{
							return 1;
						}
						default:
						{
							return -1;
						}
					}
				}
				case 1002:
				{
					if (actualDicomVR == 24)
					{
						return 4;
					}
					else if (actualDicomVR == 18)
					{
						return 2;
					}
					else if (actualDicomVR == 13)
					{
						// Mirrors DefaultVRForImplicitVR: for these three tags an actual code of
						// 13 maps to 4, not 2.
						if ((tag == 0x00281201)
						 || (tag == 0x00281202)
						 || (tag == 0x00281203))
						{
						    return 4;
						}
						else
						{
						    return 2;
						}
					}
					// This passes false, so the default is the multi-valued code. Results 4 and 8
					// collapse to 4, and 2, 6 and 10 collapse to 2.
					theDefault = DefaultDORLELIORepresentation(actualDicomVR, false);
					switch (theDefault)
					{
						case 4:
						case 8:
						{
							return 4;
						}
						case 2:
						case 6:
						case 10:
						{
							return 2;
						}
						default:
						{
							return -1;
						}
					}
				}
				case -1:
				case 1003:
				{
					theDefault = DefaultDORLELIORepresentation(actualDicomVR, maxMultiplicityIsOne);
					return theDefault;
				}
				default:
				{
					return definitionDorlelioVR;
				}
			}
		}
		/// <summary>
		/// Most DICOM codes map to a pair of Dorlelio codes: the first when maxMultiplicityIsOne is
		/// true, the next one up otherwise (15/16, 1/2, 3/4, 5/6, 7/8, 11/12, 13/14). Some codes
		/// map to one fixed value, and unknown codes give -1.
		/// </summary>
		public static int DefaultDORLELIORepresentation(int dicomVR, bool maxMultiplicityIsOne)
		{
			switch (dicomVR)
			{
				case 0:
				case 1:
				case 3:
				case 4:
				case 6:
				case 10:
				case 14:
				case 15:
				case 20:
				case 21:
				{
					if (! maxMultiplicityIsOne)
					{
						return 16;
					}
					return 15;
				}
				case 11:
				case 19:
				case 25:
				{
				    return 15;
				}
				case 13:
				{
					return 2;
				}
				case 18:
				{
					if (! maxMultiplicityIsOne)
					{
						return 2;
					}
					return 1;
				}
				case 24:
				{
					if (! maxMultiplicityIsOne)
					{
						return 4;
					}
					return 3;
				}
				case 9:
				case 16:
				{
					if (! maxMultiplicityIsOne)
					{
						return 6;
					}
					return 5;
				}
				case 2:
				case 22:
				{
					if (! maxMultiplicityIsOne)
					{
						return 8;
					}
					return 7;
				}
				case 26:
				{
					return 12;
				}
				case 7:
				{
					if (! maxMultiplicityIsOne)
					{
						return 12;
					}
					return 11;
				}
				case 5:
				case 8:
				{
					if (! maxMultiplicityIsOne)
					{
						return 14;
					}
					return 13;
				}
				case 17:
				{
					return 20;
				}
				case 12:
				{
					return 0;
				}
				case 23:
				{
					return 22;
				}
				// List codes pass through unchanged, except that 1001 becomes 1002 when
				// multiplicity above one is allowed.
				case 1000:
				{
					return 1000;
				}
				case 1001:
				{
					if (! maxMultiplicityIsOne)
					{
						return 1002;
					}
					return 1001;
				}
				case 1002:
				{
					return 1002;
				}
				case 1003:
				{
					return 1003;
				}
				case -1:
				{
					return -1;
				}
				default:
				{
					return -1;
				}
			}
		}
		
		/// <summary>
		/// Defaults to the multi-valued result. Example: dicomVR 24 gives 4, where passing true
		/// would give 3.
		/// </summary>
		public static int DefaultDORLELIORepresentation(int dicomVR)
		{
			return DefaultDORLELIORepresentation(dicomVR, false);
		}
		
		/// <summary>
		/// Builds a log-friendly identity line and returns placeholder text instead of throwing
		/// when the dictionary is null.
		/// </summary>
		public static string GetIDString(IDataDictionary dictionary)
		{
			if (dictionary == null)
			{
				return "data dictionary null";
			}
			string[] dorlelioVersion = new string[1];
			string[] issuer = new string[1];
			string[] modalityVersion = new string[1];
			dorlelioVersion[0] = dictionary.DataDictionaryIdVersion;
			issuer[0] = dictionary.DataDictionaryIdIssuer;
			modalityVersion[0] = dictionary.DataDictionaryIdModality;
			return "data dictionary dorlelioVersion: " + dorlelioVersion[0]
				+ " issuer: " + issuer[0]
				+ " modalityVersion: " + modalityVersion[0];
		}
		
		public static string GetIDString(IDataAttributeDefinition attributeDefinition)
		{
			if (attributeDefinition == null)
			{
				return "data attribute definition null";
			}
			// The format pads no zeros and uses lowercase hex. Example: tag 0x00100010 is written
			// as "0x100010".
			return "attribute definition: tag: 0x"
				+ String.Format("{0:x}", attributeDefinition.Tag)
				+ " name: " + attributeDefinition.Name;
		}

		/// <summary>
		/// Tries the default resource lookup first, then the fallback assembly. If both give null,
		/// it logs a non-recoverable error and throws InitializationException.
		/// </summary>
		public static ITextStreamable GetTextStream(string fileName, System.Reflection.Assembly fallback)
		{
			Stream fileStream = ResourceUtil.GetResourceAsStream(fileName);
			if (fileStream == null)
			{
				fileStream = ResourceUtil.GetResourceAsStream(fileName, fallback);
			}
			if (fileStream == null)
			{
				string messageString = "getTextStream: " + fileName + " not found";
				Log.LogNonRecoverableError(LogEvent.dataDictionaryFiles, messageString);
				throw new InitializationException(messageString);
			}
			return GetITextStreamableWrapper(fileStream);
		}

		/**
		 * get an input stream for a relative filename, search in order:
		 *		1) absolute file name
		 *		2) given search path or paths
		 *		3) fallback assembly
		 */
		public static Stream GetStream(string searchPaths,
			string fileName, System.Reflection.Assembly fallback,
			out ResourceBaseLocation foundBaseLocation)
		{
			// Each later step runs only while result is still null, so the first hit wins. If an
			// absolute name is not found, the search still goes on through the paths.
			Stream result = null;
			
			foundBaseLocation = null;
			if (ResourceUtil.IsAbsolute(fileName))
			{
				result = ResourceUtil.GetResourceAsStream(fileName);
				if (result != null)
				{
					// An empty base directory records a hit by absolute name rather than under a
					// search path.
					foundBaseLocation = new ResourceBaseDir("");
				}
			}
			string[] paths = null;
			// Both null and "" mean no search paths, so the search goes straight to the fallback
			// lookup by bare file name.
			if (searchPaths != null && (! searchPaths.Equals("")))
			{
				paths = searchPaths.Split(';');
			}

			if ((result == null) && paths != null)
			{
				for (int i = 0; (i < paths.Length) && (result == null); i++)
				{
					string path = null;
					if (paths[i] != null)
					{
						path = Path.Combine(paths[i], fileName);
					}
					if (path != null)
					{
						result = ResourceUtil.GetResourceAsStream(path);
						if (result != null)
						{
							foundBaseLocation = new ResourceBaseDir(paths[i]);
						}
					}
				}
			}
			// A second pass over the same paths asks the fallback assembly. Here foundBaseLocation
			// is set by ResourceUtil through ref rather than by this method.
			if ((result == null) && paths != null)
			{
				for (int i = 0; (i < paths.Length) && (result == null); i++)
				{
					string path = null;
					if (paths[i] != null)
					{
						path = Path.Combine(paths[i], fileName);
					}
					if (path != null)
					{
						result = ResourceUtil.GetResourceAsStream(path, fallback, ref foundBaseLocation);
					}
				}
			}
			if (result == null)
			{
				result = ResourceUtil.GetResourceAsStream(fileName, fallback, ref foundBaseLocation);
			}
			
			// Reaching this point means every step failed. The error is logged before the
			// exception so that the missing file name is recorded.
			if (result == null)
			{
				string messageString = "getInputStream: " + fileName + " not found";
				Log.LogNonRecoverableError(LogEvent.dataDictionaryFiles, messageString);
				throw new InitializationException(messageString);
			}
			return result;
		}

		/**
		 * get an input stream for a relative filename, search in order:
		 *		1) absolute file name
		 *		2) given search path or paths
		 *		3) fallback assembly
		 */
		public static ITextStreamable GetTextStream(string searchPaths,
			string fileName, System.Reflection.Assembly fallback,
			out ResourceBaseLocation foundLocation)
		{
			// foundLocation receives whatever GetStream recorded, and any lookup failure has
			// already thrown there.
			Stream txtInputStream = GetStream(searchPaths, fileName, fallback, out foundLocation);
			return GetITextStreamableWrapper(txtInputStream);
		}
		
		/// <summary>
		/// Wraps the stream in a BufferedStream and hands it to a "TextStream" instance created by
		/// the "DEFAULT" broker. Only InitializationException is logged and rethrown as
		/// FailException; other exceptions, such as a failed cast, propagate unchanged.
		/// </summary>
		public static ITextStreamable GetITextStreamableWrapper(Stream fileStream)
		{
			ITextStreamable textStreamer;
			IBroker broker = Broker.GetBroker("DEFAULT");
			Stream inputStream = new BufferedStream(fileStream);
			try
			{
				textStreamer = (ITextStreamable) broker.CreateInstance("TextStream");
				textStreamer.Init(inputStream);
			}
			catch (InitializationException caught)
			{
				Log.LogWarning(LogEvent.dataDictionary, "Broker: TextStream initialization failed.", caught);
				throw new FailException("Broker: TextStream initialization failed: " + caught, caught);
			}
			return textStreamer;
		}
		
		/**
		 * can this VR type have nested types (Value Representation Sequence or List)
		 */
		public static bool CanHaveNestedTypes(IDataAttributeDefinition attributeDefinition)
		{
		    if (attributeDefinition == null)
		    {
		        return false;
		    }
		    int vr = attributeDefinition.Representation;
		    // Only the codes 19 and 20 count, and a null definition counts as unable to nest.
		    return (vr == 19) || (vr == 20);
		}
	}
}

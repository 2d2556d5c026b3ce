/*
 * Reads an XML data dictionary from a stream and feeds its classes, modules and attributes into a
 * DataDictionaryBuilder. The static Read creates a fresh InternalXmlReader, which walks the
 * XmlTextReader node stream and hands each start and end tag to StartElement and EndElement. The
 * parentParse field records which top-level element is open, and the unfinished object type,
 * module or attribute for that element is kept in a field until its end tag. Content errors such
 * as an unknown VR or a duplicate entry set the failed flag and parsing goes on; a FailException
 * is thrown only after the whole document is read. XML syntax errors are logged and rethrown at
 * once.
 */
using System.IO;
using System.Xml;
using System.Text;

using System.Collections.Generic;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;

using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

using System.Globalization;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
 	/// <summary>
	/// This reader reads dictionary files in XML format.
	/// </summary>
	public class DataDictionaryXmlReader
	{
		public static void Read( DataDictionaryBuilder dictionaryBuilder, Stream inputStream)
		{
			// A new instance per call is needed because all parse state (level, nesting depth,
			// failed flag, unfinished definitions) lives in instance fields and would otherwise
			// carry over into the next document.
			InternalXmlReader thisReader = new InternalXmlReader();
			thisReader.Read(dictionaryBuilder, inputStream);
		}

		private class InternalXmlReader 
		{
			// file level constants
			const int levelDictionary = 0;
			const int levelClass = 1;
			const int levelModule = 2;
			const int levelAttribute = 3;

			// file element constants
			const string elmClass = "Class";
			/// <summary>
			/// Several element constants share the same text; which one applies depends on
			/// parentParse. So a Class tag starts a new object type at top level, adds an
			/// aggregated type inside a Class, and names a nested type inside an Attribute.
			/// </summary>
			const string elmModuleInClass = "Module";
			const string elmClassInClass = "Class";

			const string elmModule = "Module";
			const string elmAttributeInModule = "Attribute";

			const string elmAttribute = "Attribute";
			const string elmClassInAttribute = "Class";

			// file attribute constants
			const string attrName = "Name";
			const string attrSuperClass = "Super";
			const string attrParentClass = "Parent";
			const string attrTag = "Tag";
			const string attrUsage = "Usage";
			const string attrVersion = "Version";
			const string attrMandatoriness = "Mandatoriness";
			const string attrQueryable = "Queryable";
			/// <summary>
			/// Attribute keys are matched case-sensitively in StartElement's switch statements, and
			/// an attribute with any other key is ignored. This key fills Representation and the
			/// DICOMVR key fills DICOMRepresentation.
			/// </summary>
			const string attrDorlelioVr = "PMSVR";
			const string attrDicomVr = "DICOMVR";
			const string attrMultiplicity = "Multiplicity";
			const string attrMaxMultiplicity = "MaxMultiplicity";

			// special result strings
			const string oneString = "1";
			/// <summary>
			/// Queryable is true when the value is exactly "1" or equals this text ignoring case
			/// under the invariant culture. For example "true" gives true, while "yes" or "0" give
			/// false.
			/// </summary>
			const string trueString = "TRUE";

			/// <summary>
			/// Starts at 0, which equals levelDictionary, so parsing begins at top level. Only the
			/// top-level element is tracked, and deeper tags are interpreted relative to it.
			/// </summary>
			int parentParse;
			/// <summary>
			/// Number of Class elements currently open inside a top-level Class.
			/// </summary>
			int nestedClassDepth;
			/// <summary>
			/// Set by content errors and checked only at the end of Read. This lets one pass log
			/// every such error before the single FailException is thrown.
			/// </summary>
			bool failed;

			DataDictionaryBuilder dictionaryBuilder;

			/// <summary>
			/// These fields hold the definition being built between a top-level start tag and its
			/// end tag. EndElement sets each one back to null, and unfinishedDad is handed to the
			/// builder there.
			/// </summary>
			UnfinishedAttributeDef unfinishedDad;
			UnfinishedObjectTypeDef unfinishedDotd;
			UnfinishedModuleDef unfinishedModuleDef;

			public InternalXmlReader()
			{
				failed = false;
			}

			private void LogAtLine(string logText, int lineNumber)
			{
				StringBuilder sb = new StringBuilder();
				// A zero line number marks document-level messages, which get no prefix; otherwise
				// the text becomes, for example, "12: text".
				if (lineNumber != 0)
				{
					sb.Append(lineNumber);
					sb.Append(": ");
				}
				sb.Append(logText);
				Log.LogInfo(LogEvent.dataDictionaryXmlReader, sb.ToString());
			}
			/// <summary>
			/// Builds the text "Name[(key)value,(key)value]" followed by an end of line. The
			/// trailing comma is removed only when there is at least one attribute, so an element
			/// without attributes gives "Name[]".
			/// </summary>
			private string CreateXmlElementLogString(string localName, Dictionary<string, string> attributes)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(localName);
				sb.Append("[");
				IEnumerator<KeyValuePair<string, string>> attrEnumerator = attributes.GetEnumerator();
				attrEnumerator.Reset();
				while (attrEnumerator.MoveNext())
				{
					sb.Append("(");
					sb.Append(attrEnumerator.Current.Key);
					sb.Append(")");
					sb.Append(attrEnumerator.Current.Value);
					sb.Append(",");
				}
				// remove ","
				if (attributes.Count > 0)
				{
					sb.Remove(sb.Length - 1, 1);
				}
				sb.Append("]");
				sb.Append(SystemConstants.eol);
				return sb.ToString();
			}
			public virtual void Read(DataDictionaryBuilder theDictionaryBuilder, Stream stream)
			{
				dictionaryBuilder = theDictionaryBuilder;
				XmlTextReader reader;
				try
				{
					reader = new XmlTextReader(stream);
				}
				catch (System.ArgumentNullException e)
				{
					failed = true;
					throw Warn("Error in setting up XMLReader: ", e, 0, 0);
				}
				// With no resolver, external resources referenced by the document, such as a DTD,
				// are not resolved.
				reader.XmlResolver = null;

				if (LogEvent.dataDictionaryXmlReader.isOn)
				{
					LogAtLine("Start parsing document.", 0);
				}
				try
				{
					// Parse the file and display each of the nodes.
					while (reader.Read() && !reader.EOF)
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								Dictionary<string, string> currentAttributes = new Dictionary<string, string>(7);
								if (reader.HasAttributes)
								{
									while (reader.MoveToNextAttribute())
									{
										// Keys are qualified attribute names. The element's
										// attributes are copied out before StartElement runs
										// because the reader is positioned on them.
										currentAttributes[reader.Name] = reader.Value;
									}
									// Moves back to the element, so that LocalName and
									// IsEmptyElement below refer to the element and not to its
									// last attribute.
									reader.MoveToElement();
								}
								StartElement(reader.LocalName, currentAttributes, reader.LineNumber);
								// A self-closing tag such as <Module Name="X"/> produces no
								// EndElement node. Calling EndElement here is what restores
								// parentParse for such tags.
								if (reader.IsEmptyElement)
								{
									EndElement(reader.LocalName, reader.LineNumber);
								}
								break;
			
							// end of the element				
							case XmlNodeType.EndElement:
								EndElement(reader.LocalName, reader.LineNumber);
								break;

							case XmlNodeType.Whitespace:
								if (LogEvent.dataDictionaryXmlReaderDetails.IsOn)
								{
									LogAtLine("XmlNodeType.Whitespace. reader.Name: " + reader.Name + "reader.Value: (" + reader.Value + ")", reader.LineNumber);
								}
								break;
							default:
								if (LogEvent.dataDictionaryXmlReader.isOn)
								{
									LogAtLine(reader.NodeType.ToString() + " reader.Name: " + reader.Name + "reader.Value: " + reader.Value, reader.LineNumber);
								}
								break;
						}
					}
				}
				catch (XmlException e)
				{
					// The finally block closes the reader whether parsing succeeds or throws.
					// Exceptions other than XmlException, such as a FormatException from an
					// unparsable Tag, also pass out of Read, but without this log entry.
					string logString = "Error parsing xml file. LineNumber: " + reader.LineNumber + "Reader.Name: " + reader.Name + "Reader.Value: " + reader.Value + "e.Message: " + e.Message + "e.StackTrace: " + e.StackTrace;
					Log.LogNonRecoverableError(LogEvent.dataDictionaryXmlReader, logString, e);
					throw ;
				}

				finally 
				{
					reader.Close(); 
				}

				if (LogEvent.dataDictionaryXmlReader.isOn) 
				{
					LogAtLine("End of document reached.", 0);
				}

				// Reached only when no exception escaped the loop, so content errors are reported
				// after the whole document has been processed.
				if (failed) 
				{
					throw new FailException();
				}
			}
			/// <summary>
			/// Appends Line and Column only when they are positive; the one caller passes 0 for
			/// both. Exception logging is forced only while the log event is on, and the previous
			/// setting is restored afterwards. The exception is returned, not thrown, so the caller
			/// throws it.
			/// </summary>
			protected FailException Warn(string msg, System.Exception t, int lineNumber, int columnNumber)
			{
				StringBuilder sbAppendMsg = new StringBuilder(msg);
				sbAppendMsg.Append(SystemConstants.eol);
				if (lineNumber > 0)
				{
					sbAppendMsg.Append("Line: ");
					sbAppendMsg.Append(lineNumber);
				}
				if (columnNumber > 0)
				{
					sbAppendMsg.Append(" Column: ");
					sbAppendMsg.Append(columnNumber);
				}
				msg = sbAppendMsg.ToString();

				// temporary logging
				bool forceState = ExceptionHelper.ForceExceptionLogging;
				if (LogEvent.dataDictionaryXmlReader.IsOn)
				{
					ExceptionHelper.ForceExceptionLogging = true;
				}

				Log.LogWarning(LogEvent.dataDictionaryXmlReader, msg, t);

				// temporary logging
				ExceptionHelper.ForceExceptionLogging = forceState;

				return new FailException(msg, t);
			}

			void StartElement(string localName, Dictionary<string, string> attributes, int lineNumber)
			{
				if (LogEvent.dataDictionaryXmlReader.isOn) 
				{
					LogAtLine("StartElement(" + CreateXmlElementLogString(localName, attributes) + ".", lineNumber);
				}

				IEnumerator<KeyValuePair<string, string>> attrEnumerator = attributes.GetEnumerator();
				if (parentParse == levelDictionary) 
				{
					if (elmClass.Equals(localName)) 
					{
						parentParse = levelClass;

						// Empty defaults mean that a missing attribute and an empty value are
						// handled the same: super and parent names are set only when non-empty,
						// and a missing Name passes "" to the builder.
						string name = ""; 
						string superClassName = ""; 
						string parentClassName = "";

						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									name = Intern(attrEnumerator.Current.Value);
									break;
								case attrSuperClass:
									superClassName = Intern(attrEnumerator.Current.Value);
									break;
								case attrParentClass:
									parentClassName = Intern(attrEnumerator.Current.Value);
									break;
							
							}
						}

						unfinishedDotd = dictionaryBuilder.FindOrCreateUnfinishedObjectTypeDef(name);
						// trigger generating the object type definition
						unfinishedDotd.GetObjectTypeDefinition();


						if (superClassName != "") 
						{
							unfinishedDotd.SetSuperName(superClassName);
						}
						if (parentClassName != "") 
						{
							unfinishedDotd.SetParentName(parentClassName);
						}
					}
					else if (elmModule.Equals(localName))
					{
						parentParse = levelModule;
						string name = ""; 

						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									name = Intern(attrEnumerator.Current.Value);
									break;
							}
						}
						unfinishedModuleDef = dictionaryBuilder.FindOrCreateUnfinishedModuleDef(name);
					}
					else if (elmAttribute.Equals(localName))
					{
						parentParse = levelAttribute;
						DataAttributeDefinition newAttributeDef = new DataAttributeDefinition();
						// When Multiplicity is missing, the minimum becomes 1. When
						// MaxMultiplicity is missing, the maximum copies the minimum. For example,
						// Multiplicity="2" alone gives 2..2, and MaxMultiplicity="n" alone gives
						// minimum 1 and maximum -1.
						int multiplicity = -2;
						bool multiplicitySpecified = false;
						bool maxMultiplicitySpecified = false;

						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									newAttributeDef.Name = Intern(attrEnumerator.Current.Value);
									break;
								case attrTag:
									string val = attrEnumerator.Current.Value;
									// A value containing "0x" is parsed as hexadecimal;
									// Convert.ToInt64 with base 16 accepts the prefix. Either way
									// only the low 32 bits are kept. For example "0x00100010" and
									// "1048592" give the same tag.
									if (val.IndexOf("0x") >= 0) 
									{
										long i = System.Convert.ToInt64(val, 16);
										newAttributeDef.Tag = (uint) (i & 0xFFFFFFFF);
									}
									else
									{
										long i = System.Convert.ToInt64(val);
										newAttributeDef.Tag = (uint) (i & 0xFFFFFFFF);
									}
									
									break;
								case attrDorlelioVr:
									int vr = DictionaryUtil.LookupDorlelioVROrList(attrEnumerator.Current.Value);
									// The lookup returns -2 for a value it does not know. The
									// stored -1 is the value EndElement treats as a missing VR.
									if (vr == -2)
									{
										Log.LogNonRecoverableError(LogEvent.dataDictionaryFiles, "Illegal DORLELIO VR " + attrEnumerator.Current.Value + " for " + DictionaryUtil.GetIDString(newAttributeDef) + ".");
										vr = -1; // just for statistical reasons				
										failed = true;
									}
									newAttributeDef.Representation = vr;
									break;
								case attrDicomVr:
									int dicomvr = DictionaryUtil.LookupDicomVROrList(attrEnumerator.Current.Value);
									if (dicomvr == -2)
									{
										Log.LogNonRecoverableError(LogEvent.dataDictionaryFiles, "Illegal DICOM VR " + attrEnumerator.Current.Value + " for " + DictionaryUtil.GetIDString(newAttributeDef) + ".");
										failed = true;
										dicomvr = -1; // just for statistical reasons
									}

									newAttributeDef.DICOMRepresentation = dicomvr;
									break;
								case attrMultiplicity:
									multiplicity = MultiplicityStringToInt(attrEnumerator.Current.Value);
									newAttributeDef.MinMultiplicity = multiplicity;
									multiplicitySpecified = true;
									break;
								case attrMaxMultiplicity:
									maxMultiplicitySpecified = true;
									int maxMult = MultiplicityStringToInt(attrEnumerator.Current.Value);
									newAttributeDef.MaxMultiplicity = maxMult;
									break;						
							}
						}
						if (!multiplicitySpecified) 
						{
							multiplicity = 1;
							newAttributeDef.MinMultiplicity = multiplicity;
						}
						if (!maxMultiplicitySpecified) 
						{
							newAttributeDef.MaxMultiplicity = multiplicity;
						}
						// Kept in unfinishedDad until the matching end tag, where its VRs are
						// checked and it is passed to the builder.
						unfinishedDad = new UnfinishedAttributeDef(newAttributeDef);
					}
				}
				else if (parentParse == levelClass) 
				{
					// Inside a Class, a Module child adds a module reference with its usage. A
					// Name or Usage that is missing stays null. A duplicate reported by
					// OutAlreadyPresentException only marks the parse as failed.
					if (elmModule == localName) 
					{			
						string name = null; 
						string usage = null;
						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									name = Intern(attrEnumerator.Current.Value);
									break;
								case attrUsage:
									usage = Intern(attrEnumerator.Current.Value);
									break;
							}
						}
						try 
						{
							unfinishedDotd.AddModule(name, usage);
						}
						catch (OutAlreadyPresentException)
						{
							failed = true;
						}
					}
					else if (elmClassInClass.Equals(localName)) 
					{
						// The depth count lets EndElement tell an inner </Class> from the one that
						// closes the top-level Class. For example, in <Class Name="A"><Class
						// Name="B"/></Class>, B raises the depth to 1 and its explicit end lowers
						// it to 0, so only the outer end returns to top level.
						nestedClassDepth++;
						string name = null; 
						string usage = null;
						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									name = Intern(attrEnumerator.Current.Value);
									break;
								case attrUsage:
									usage = Intern(attrEnumerator.Current.Value);
									break;
							}
						}
						try
						{
							unfinishedDotd.AddAggregatedObjectType(name, usage);
						}
						catch (OutAlreadyPresentException)
						{
							failed = true;
						}
					}
				}
				else if (parentParse == levelModule) 
				{
					if (elmAttributeInModule.Equals(localName)) 
					{
						DataAttributeTypeDefinition newDatd = new DataAttributeTypeDefinition();
						// Queryable is false unless a Queryable attribute says otherwise.
						newDatd.Queryable = false;
						string name = null;
						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							KeyValuePair<string, string> currentAttribute = attrEnumerator.Current;
							switch(currentAttribute.Key)
							{
								case attrName:
									name = Intern(attrEnumerator.Current.Value);
									break;
								case attrMandatoriness:
									newDatd.MandatorinessString = Intern(attrEnumerator.Current.Value);
									break;
								case attrQueryable:
									string propertyValue = attrEnumerator.Current.Value;
									bool isTrue = oneString.Equals(propertyValue) || (string.Compare(trueString, propertyValue, true, CultureInfo.InvariantCulture) == 0);
									newDatd.Queryable = isTrue;
									break;
							}
						}				
						UnfinishedAttributeTypeDef unfinishedDatd = new UnfinishedAttributeTypeDef(newDatd, name);
						try 
						{
							unfinishedModuleDef.AddUnfinishedAttributeTypeDef(unfinishedDatd);
						}
						catch (OutAlreadyPresentException)
						{
							failed = true;
						}
					}
				}
				else if (parentParse == levelAttribute) 
				{
					// Inside an Attribute, a Class child records a nested object type by name. A
					// child without a Name is ignored.
					if (elmClassInAttribute == localName) 
					{
						string nestedClassName = null;

						attrEnumerator.Reset();
						while (attrEnumerator.MoveNext())
						{
							if (attrName == attrEnumerator.Current.Key)
							{
								nestedClassName = Intern(attrEnumerator.Current.Value);
							}
						}
						if (nestedClassName != null) 
						{
							unfinishedDad.AddNestedObjectType(nestedClassName);
						}
					}
				}
			}
			public void EndElement(string localName, int lineNumber) 
			{
				if (LogEvent.dataDictionaryXmlReader.isOn) 
				{
					LogAtLine("EndElement(" + localName + ")", lineNumber);
				}

				// This test must come before the top-level Class test. Otherwise an inner </Class>
				// would end the outer Class and clear unfinishedDotd while the outer element is
				// still open.
				if (parentParse == levelClass && elmClassInClass.Equals(localName) && nestedClassDepth > 0)
				{
					nestedClassDepth--;
				}
				else if (parentParse == levelClass && elmClass.Equals(localName)) 
				{
					parentParse = levelDictionary;
					unfinishedDotd = null;
				}
				else if (parentParse == levelModule && elmModule.Equals(localName))
				{
					parentParse = levelDictionary;
					unfinishedModuleDef = null;
				}
				else if (parentParse == levelAttribute && elmAttribute.Equals(localName)) 
				{
					parentParse = levelDictionary;
					DataAttributeDefinition dad = (DataAttributeDefinition) unfinishedDad.GetAttributeDefinition();
					// A missing DORLELIO VR is derived from the DICOM VR. Having neither VR is an
					// error, but the attribute is still added to the builder.
					if (dad.Representation == -1) 
					{
						if (dad.DICOMRepresentation == -1) 
						{
							Log.LogNonRecoverableError(LogEvent.dataDictionary, "No dicomVR and no dorlelioVR found for " + DictionaryUtil.GetIDString(dad));
							failed = true;
						}
						else 
						{
							// The value comes from DefaultDORLELIORepresentation, so it is only
							// reached when a DICOM VR was given.
							dad.Representation = dad.DefaultDORLELIORepresentation();;
						}
					}
					// The attribute is added even when it set failed, so later errors in the same
					// document can still be detected.
					dictionaryBuilder.AddUnfinishedAttributeDef(unfinishedDad);
					unfinishedDad = null;
				}
			}
			private static int MultiplicityStringToInt(string stringMultiplicity)
			{
				// A value ending in "n" gives -1, and a value containing "0x" is read as
				// hexadecimal. Any other value is read as decimal. For example "2-n" gives -1,
				// "0x10" gives 16 and "3" gives 3.
				if (stringMultiplicity.EndsWith("n"))
				{
					return -1;
				}
				if (stringMultiplicity.IndexOf("0x") >= 0)
				{
					return System.Convert.ToInt32(stringMultiplicity, 16);
				}
				return System.Convert.ToInt32(stringMultiplicity);
			}
			private string Intern(string value)
			{
				// The null check is needed because string.Intern throws on null. Interning makes
				// equal names share one string instance across the dictionary.
				if (value != null)
				{
					return string.Intern(value);
				}
				else
				{
					return null;
				}
			}
		}
	}
}

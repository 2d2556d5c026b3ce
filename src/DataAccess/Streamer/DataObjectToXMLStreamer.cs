/*
 * Serializes data objects, and arrays of them, into an XML document written to a Stream or a
 * TextWriter through one shared buffered writer. Each public writer resets that buffer, binds the
 * target, writes the optional DTD heading and stylesheet instruction, and sets the streamROID and
 * streamChildren flags that decide whether ROIDs and CHILDREN elements appear. It then hands off
 * to WriteIDataObject or WriteIDataObjectArray and flushes in a finally block. WriteIDataObject
 * and WriteDataAttribute call each other for nested objects, object arrays and children, raising
 * and lowering indentationLevel around every nested level. The settings properties shape the
 * output: names, tag numbers, representations, filtering, inline or side-file bulk data, and child
 * sorting. The buffer, flags and indentation are instance fields, so every public writer locks the
 * instance for the whole document.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Utilities.Base;

#endregion

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    /// <summary>
    /// Streamer for writing data objects as XML
    /// </summary>
    public class DataObjectToXMLStreamer : IDataObjectOutputStream, IDataObjectOutputStreamCtl, IDataObjectOutputStreamSettings, IStreamSettings, IPkgDataObjectOutputStreamCtl, IDataObjectOutputTextWriter, IDataObjectOutputXMLWriter, IDataObjectArrayStreamWriter
    {
        #region Constructors

        /// <summary>
        /// Sets up the per-instance state that every writer needs: the default dictionary used for
        /// attribute names, the comparer used to order attributes, and the buffered writer that all
        /// output passes through.
        /// </summary>
        public DataObjectToXMLStreamer()
        {
            dataDictionary = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary.Dictionary.PIIMDictionary;
            // The comparer comes from the "DEFAULT" broker rather than being constructed here, so
            // the attribute order in the XML is whatever that broker's ICompareSort implementation
            // defines.
            IBroker broker = BrokerUtilities.GetBroker("DEFAULT");
            compareSort = (ICompareSort)broker.CreateInstance("ICompareSort");
            // One buffered writer serves the instance for its whole life; each public writer
            // method re-targets it with Reset plus a new stream or text writer rather than
            // creating a new one.
            bufferedOutputStreamer = new BufferedWriterOutputStreamer(2048);
        }



        #endregion

        #region Memeber Fields


        /// <summary>
        /// Static field initializers run in textual order, so eol must stay declared above every
        /// static fragment that concatenates it; moved below them, those fragments would be built
        /// while it is still null and lose their line breaks.
        /// </summary>
        private static String eol = SystemConstants.eol;

        /// <summary>
        /// These static fragments are shared by every instance and are appended as whole units, so
        /// the fixed pieces of markup are built once rather than concatenated on each write.
        /// </summary>
        static BufferedWriterOutputStreamer bufferedEol = new BufferedWriterOutputStreamer(SystemConstants.eol);
        static BufferedWriterOutputStreamer bufferedSpace = new BufferedWriterOutputStreamer(space);
        static BufferedWriterOutputStreamer bufferedQuote = new BufferedWriterOutputStreamer(quote);
        static BufferedWriterOutputStreamer bufferedIndent = new BufferedWriterOutputStreamer("  ");
        static BufferedWriterOutputStreamer bufferedNull = new BufferedWriterOutputStreamer("NULL");

        /// <summary>
        /// The DOCTYPE declares the element vocabulary the writer emits: DataObject,
        /// HierarchicalDataObject and PersistentDataObject, each holding Attribute elements, the
        /// latter two with an optional CHILDREN list, and Array for object arrays. It also lists
        /// the attributes those elements may carry, with ObjectType required on all three object
        /// kinds and ROID required on PersistentDataObject.
        /// </summary>
        static BufferedWriterOutputStreamer bufferedXmlHeading = new BufferedWriterOutputStreamer(
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + eol + eol +
            "<!DOCTYPE PersistentDataObject [" + eol +
            "<!ELEMENT DataObject             ( Attribute*)>" + eol +
            "<!ELEMENT HierarchicalDataObject ( Attribute*, CHILDREN?)>" + eol +
            "<!ELEMENT PersistentDataObject   ( Attribute*, CHILDREN?)>" + eol +
            "<!ELEMENT CHILDREN               ( HierarchicalDataObject* | PersistentDataObject* )?>" + eol +
            "<!ELEMENT Attribute (#PCDATA | HierarchicalDataObject | PersistentDataObject |  DataObject | Array )*>" + eol +
            "<!ELEMENT Array     (#PCDATA | HierarchicalDataObject | PersistentDataObject |  DataObject)*>" + eol +
            "<!ELEMENT INCLUDES (#PCDATA | HierarchicalDataObject | PersistentDataObject| DataObject | Attribute | ALIASES)*>" + eol +
            "<!ELEMENT ALIASES  (#PCDATA)>" + eol +
            "<!ATTLIST DataObject             ObjectType   CDATA #REQUIRED>" + eol +
            "<!ATTLIST HierarchicalDataObject ObjectType   CDATA #REQUIRED>" + eol +
            "<!ATTLIST PersistentDataObject   ObjectType   CDATA #REQUIRED>" + eol +
            "<!ATTLIST PersistentDataObject   ROID         CDATA #REQUIRED>" + eol +
            "<!ATTLIST Attribute              Name         CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              Group        CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              Element      CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              DICOMVR      CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              PMSVR        CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              VALUE        CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              INCLUDE      CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              ALIAS      CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              EXPAND      CDATA #IMPLIED>" + eol +
            "<!ATTLIST Attribute              ENABLE_EXPAND      CDATA #IMPLIED>" + eol +
            "]>" + eol
        );


        static BufferedWriterOutputStreamer bufferedClosingBrace = new BufferedWriterOutputStreamer(closingBrace);
        /// <summary>
        /// Closes an element that has no content, used for null objects and null attribute values
        /// written as VALUE="NULL".
        /// </summary>
        static BufferedWriterOutputStreamer bufferedClosingBraceDelimiter = new BufferedWriterOutputStreamer("/>");
        /// <summary>
        /// Written, inside quotes, as the whole content of an Attribute element whose value is
        /// suppressed by filtering.
        /// </summary>
        static BufferedWriterOutputStreamer bufferedFiltered = new BufferedWriterOutputStreamer("Filtered");
        /// <summary>
        /// Start fragments stop before the closing "&gt;" so that ObjectType and ROID can still be
        /// added to the tag; end fragments carry their own line break.
        /// </summary>
        static BufferedWriterOutputStreamer bufferedPdoStart = new BufferedWriterOutputStreamer(openingBrace + pdo);
        static BufferedWriterOutputStreamer bufferedPdoEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + pdo + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedHdoStart = new BufferedWriterOutputStreamer(openingBrace + hdo);
        static BufferedWriterOutputStreamer bufferedHdoEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + hdo + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedDoStart = new BufferedWriterOutputStreamer(openingBrace + doString);
        static BufferedWriterOutputStreamer bufferedDoEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + doString + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedAttrStart = new BufferedWriterOutputStreamer(openingBrace + attr);
        static BufferedWriterOutputStreamer bufferedAttrEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + attr + closingBrace + eol);
        /// <summary>
        /// CHILDREN and Array start tags are complete because they never take XML attributes.
        /// </summary>
        static BufferedWriterOutputStreamer bufferedChildrenStart = new BufferedWriterOutputStreamer(openingBrace + children + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedChildrenEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + children + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedArrayStart = new BufferedWriterOutputStreamer(openingBrace + arrayString + closingBrace + eol);
        static BufferedWriterOutputStreamer bufferedArrayEnd = new BufferedWriterOutputStreamer(openingBraceDelimiter + arrayString + closingBrace + eol);
        /// <summary>
        /// Each of these fragments begins with a space and ends with an opening quote; the caller
        /// appends the value and then bufferedQuote to finish the XML attribute.
        /// </summary>
        static BufferedWriterOutputStreamer roidStart = new BufferedWriterOutputStreamer(space + "ROID" + equals + quote);
        static BufferedWriterOutputStreamer typeStart = new BufferedWriterOutputStreamer(space + "ObjectType" + equals + quote);
        static BufferedWriterOutputStreamer groupStart = new BufferedWriterOutputStreamer(space + "Group" + equals + quote);
        static BufferedWriterOutputStreamer elementStart = new BufferedWriterOutputStreamer(space + "Element" + equals + quote);
        static BufferedWriterOutputStreamer nameStart = new BufferedWriterOutputStreamer(space + "Name" + equals + quote);
        static BufferedWriterOutputStreamer pmsvrStart = new BufferedWriterOutputStreamer(space + "PMSVR" + equals + quote);
        static BufferedWriterOutputStreamer dicomvrStart = new BufferedWriterOutputStreamer(space + "DICOMVR" + equals + quote);
        /// <summary>
        /// Complete self-contained fragment; unlike the others it needs no value and no closing
        /// quote appended.
        /// </summary>
        static BufferedWriterOutputStreamer attributeValueNull = new BufferedWriterOutputStreamer(space + "VALUE" + equals + quote + "NULL" + quote);
        /// <summary>
        /// Starts the INCLUDE attribute that names the side file to which an IBULK value is written
        /// when bulkDataPrefix is set.
        /// </summary>
        static BufferedWriterOutputStreamer include = new BufferedWriterOutputStreamer(space + "INCLUDE" + equals + quote);
        /// <summary>
        /// Maps a 4-bit value 0 to 15 to its lowercase hexadecimal digit; WriteByte indexes it with
        /// the high and low halves of each bulk byte.
        /// </summary>
        static char[] nibbleToChar =
            new char[]{
                '0','1','2','3',
                '4','5','6','7',
                '8','9','a','b',
                'c','d','e','f'
             };
        /// <summary>
        /// Dictionary consulted for attribute names when the object itself supplies none; may be
        /// set to null, which skips dictionary lookups.
        /// </summary>
        private IDataDictionary dataDictionary;
        /// <summary>
        /// Depth in two-space units that WriteIndentation emits; each nesting step increments it
        /// and the matching close decrements it, so it returns to its starting value after a
        /// complete object.
        /// </summary>
        private int indentationLevel = 0;
        /// <summary>
        /// When false no name lookup is done, so name stays null for every attribute; that forces
        /// Group and Element to be written and, with filtering on, filters every value.
        /// </summary>
        private bool writeName = false;
        /// <summary>
        /// Passed to the byte-to-string conversion for byte array values only; bulk values streamed
        /// inline always use nibbleToChar.
        /// </summary>
        private bool writeHex = true;

        private bool writeDICOMrep = false;
        /// <summary>
        /// When true, values of unnamed attributes and of tags in the streamer's filter set are
        /// replaced by "Filtered".
        /// </summary>
        private bool filtering = false;
        /// <summary>
        /// When false, IBULK attributes and file-mapped array values are left out of the XML
        /// entirely.
        /// </summary>
        private bool writeBulkData;
        private bool writeDTD = true;
        /// <summary>
        /// Target of an xml-stylesheet processing instruction; null means none is written.
        /// </summary>
        private string styleSheet;
        /// <summary>
        /// When set, IBULK values go to side files named from this prefix instead of being written
        /// inline as hex.
        /// </summary>
        private string bulkDataPrefix;
        /// <summary>
        /// Set by each public writer, never by settings: true makes hierarchical objects open as
        /// HierarchicalDataObject and list their children.
        /// </summary>
        private bool streamChildren = false;
        /// <summary>
        /// When true and every child is persistent, children are written in order of their
        /// "Type/ROID" keys instead of list order.
        /// </summary>
        private bool sortChildren = false;
        /// <summary>
        /// Set by each public writer; true only for WritePersistentDataObject, where persistent
        /// objects open as PersistentDataObject with a ROID.
        /// </summary>
        private bool streamROID = false;
        /// <summary>
        /// Object type at which the descent into children stops; null means no limit.
        /// </summary>
        private string lowestObjectType;
        /// <summary>
        /// When true, Group and Element are written even if a name was found; they are always
        /// written when no name is available.
        /// </summary>
        private bool writeTagNumber = true;
        private bool writeRep = true;
        private ICompareSort compareSort;
        /// <summary>
        /// Size of the buffer that bulk data is read through in chunks.
        /// </summary>
        private const int byteArraySize = 16384;
        private const string unknown = "UNKNOWN";
        private const string space = " ";
        private const string quote = "\"";
        private const string equals = "=";
        private const string openingBrace = "<";
        private const string closingBrace = ">";
        private const string openingBraceDelimiter = "</";
        private const string pdo = "PersistentDataObject";
        private const string hdo = "HierarchicalDataObject";
        private const string doString = "DataObject";
        private const string attr = "Attribute";
        private const string children = "CHILDREN";
        private const string arrayString = "Array";

        /// <summary>
        /// Shared output buffer for the current document; its target is rebound at the start of
        /// every public writer call.
        /// </summary>
        private BufferedWriterOutputStreamer bufferedOutputStreamer;

        #endregion

        #region IDataObjectOutputStream Members

        /// <summary>
        /// Writes one data object as a plain DataObject tree with no ROIDs or CHILDREN. The Stream
        /// is wrapped in a byte output converter so the same buffered writer can serve both stream
        /// and text-writer targets.
        /// </summary>
        public void WriteDataObject(Stream stream, IDataObject dataObject)
        {
            // Locks the instance because the buffer, indentationLevel and the stream flags are
            // instance fields that one document write changes from start to end.
            lock (this)
            {
                try
                {
                    // Reset comes before rebinding the target so nothing left from an earlier call
                    // reaches the new stream.
                    bufferedOutputStreamer.Reset();
                    IByteOutputStream outputStream = new StreamToByteOutputStreamConverter(stream);
                    bufferedOutputStreamer.ByteOutputStream = outputStream;
                    // The diagnostic log is built only when parser logging is on, avoiding the
                    // ToString calls otherwise.
                    if (LogEvent.parser.IsOn)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(" Incoming Stream is ");
                        sb.Append(stream == null ? "Null" : stream.ToString());
                        sb.Append("\n Incoming Data object is ");
                        sb.Append(dataObject == null ? "Null" : dataObject.ToString());
                        sb.Append("\n");
                        sb.Append("Generated stream converters is ");
                        sb.Append(outputStream == null ? "Null" : outputStream.ToString());
                        Log.LogInfo(LogEvent.parser, sb.ToString());
                    }
                    // Heading and stylesheet come before the root element; with writeDTD false and
                    // no stylesheet only the line break is written ahead of the root.
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    // Both flags are reassigned on every call because they persist between calls;
                    // here both are false, so every object, including persistent and hierarchical
                    // ones, is written as DataObject without children.
                    streamROID = false;
                    streamChildren = false;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    // Any failure during serialization, including FailExceptions thrown by the
                    // attribute writer for unknown representations, ends up here and is rethrown
                    // wrapped in a new FailException.
                    Log.LogStackTrace(LogEvent.parser, exception);
                    // The buffer is reset before rethrowing; the finally block below still calls
                    // Flush after either outcome.
                    bufferedOutputStreamer.Reset();
                    string message = "WriteDataObject(Stream) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }



        /// <summary>
        /// TextWriter variant of WriteDataObject; same heading, flags and error handling, but the
        /// buffered writer targets the text writer directly and no incoming-stream log is written.
        /// </summary>
        public void WriteDataObject(TextWriter writer, IDataObject dataObject)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.SetTextWriter(writer);
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = false;
                    streamChildren = false;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WriteDataObject(TextWriter) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }


        #endregion

        #region IPkgDataObjectOutputXMLStreamCtl Members
        /// <summary>
        /// Writes a hierarchical object with its CHILDREN: streamChildren is true and streamROID
        /// false, so nested hierarchical objects open as HierarchicalDataObject and persistent ones
        /// get no ROID.
        /// </summary>
        public void WriteHierarchicalDataObject(Stream stream, IHierarchicalDataObject dataObject)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.ByteOutputStream = new StreamToByteOutputStreamConverter(stream);
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }

                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }

                    bufferedOutputStreamer.Append(eol);
                    streamROID = false;
                    streamChildren = true;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WriteHierarchicalDataObject(Stream) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }

        /// <summary>
        /// TextWriter variant of WriteHierarchicalDataObject with the same flag settings.
        /// </summary>
        public void WriteHierarchicalDataObject(TextWriter writer, IHierarchicalDataObject dataObject)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.SetTextWriter(writer);
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = false;
                    streamChildren = true;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WriteHierarchicalDataObject(TextWriter) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }

        /// <summary>
        /// Writes a persistent object tree with both flags on: every persistent object found at any
        /// depth, including those nested in attribute values and children, opens as
        /// PersistentDataObject with its ROID and lists its children.
        /// </summary>
        public void WritePersistentDataObject(Stream stream, IPersistentDataObject dataObject)
        {

            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.ByteOutputStream = new StreamToByteOutputStreamConverter(stream);
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = true;
                    streamChildren = true;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WritePersistentDataObject(Stream) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }

        /// <summary>
        /// TextWriter variant of WritePersistentDataObject with the same flag settings.
        /// </summary>
        public void WritePersistentDataObject(TextWriter writer, IPersistentDataObject dataObject)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.SetTextWriter(writer);
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = true;
                    streamChildren = true;
                    WriteIDataObject(dataObject);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WritePersistentDataObject(TextWriter) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }
        #endregion

        #region IDataObjectOutputStreamSettings Members

        /// <summary>
        /// Replacing the dictionary changes only the fallback name lookup in WriteDataAttribute;
        /// names the data object supplies itself take precedence.
        /// </summary>
        public virtual IDataDictionary Dictionary
        {
            set
            {
                lock (this)
                {
                    dataDictionary = value;
                }
            }
            get
            {
                return dataDictionary;
            }
        }


        #endregion

        #region IDataObjectOutputStreamSettings Members

        public bool IsFiltering
        {
            get
            {
                return filtering;
            }
        }

        /// <summary>
        /// The new value is ignored and logged only when stream logging is on and either
        /// SystemConstants.BackDoors is set or the two forceEPHITagsFiltering log events differ in
        /// state. With stream logging off, or with neither condition met, the value is always
        /// applied.
        /// </summary>
        public bool Filtering
        {
            set
            {
                if (LogEvent.stream.IsOn)
                {
                    if (SystemConstants.BackDoors ||
                        LogEvent.forceEPHITagsFilteringXOR1.IsOn != LogEvent.forceEPHITagsFilteringXOR2.IsOn)
                    {
                        Log.LogInfo(LogEvent.stream, "Ignored setFiltering: " + value);
                    }
                    else
                    {
                        filtering = value;
                    }
                }
                else
                {
                    filtering = value;
                }
            }
        }

        /// <summary>
        /// Same field as IsStreamingIBulkData; either one switches bulk values in or out of the
        /// output.
        /// </summary>
        public void WriteBulkValues(bool doShowBulkValues)
        {
            writeBulkData = doShowBulkValues;
        }

        /// <summary>
        /// Turning names on makes WriteDataAttribute look up a Name for each tag; with
        /// IsWritingTagNumber also false, Group and Element then appear only for tags without a
        /// name.
        /// </summary>
        public bool IsWritingAttributeNames
        {
            set
            {
                lock (this)
                {
                    writeName = value;
                }
            }
            get
            {
                return writeName;
            }
        }

        /// <summary>
        /// Applies only to children of objects written through CHILDREN; attributes are always
        /// ordered by the comparer set up in the constructor.
        /// </summary>
        public bool SortChildren
        {
            set
            {
                lock (this)
                {
                    sortChildren = value;
                }
            }
            get
            {
                return sortChildren;
            }
        }

        /// <summary>
        /// Affects byte array and other-byte-string values; inline bulk data is always lowercase
        /// hex.
        /// </summary>
        public bool IsUsingHexForBulk
        {
            set
            {
                lock (this)
                {
                    writeHex = value;
                }
            }
            get
            {
                return writeHex;
            }
        }

        /// <summary>
        /// Adds a DICOMVR attribute per attribute; representations that are not valid DICOM VRs are
        /// written as their number.
        /// </summary>
        public bool IsWritingDICOMRepresentation
        {
            set
            {
                lock (this)
                {
                    writeDICOMrep = value;
                }
            }
            get
            {
                return writeDICOMrep;
            }
        }

        /// <summary>
        /// Even when false, Group and Element are still written for attributes whose name could not
        /// be found, so each Attribute element keeps at least one identifier.
        /// </summary>
        public bool IsWritingTagNumber
        {
            set
            {
                lock (this)
                {
                    writeTagNumber = value;
                }
            }
            get
            {
                return writeTagNumber;
            }
        }

        /// <summary>
        /// Controls the PMSVR attribute, taken from the attribute's DORLELIO representation.
        /// </summary>
        public bool IsWritingRepresentation
        {
            set
            {
                lock (this)
                {
                    writeRep = value;
                }
            }
            get
            {
                return writeRep;
            }
        }


        /// <summary>
        /// Side files are named prefix + ".bulk." + a counter; the prefix may include a directory
        /// path and is used as given.
        /// </summary>
        public string BulkDataPrefix
        {
            set
            {
                bulkDataPrefix = value;
            }
            get
            {
                return bulkDataPrefix;
            }
        }

        /// <summary>
        /// When false, neither the XML declaration nor the DOCTYPE is written.
        /// </summary>
        public virtual bool IsWritingDTD
        {
            set
            {
                writeDTD = value;
            }
            get
            {
                return writeDTD;
            }
        }

        public bool IsStreamingIBulkData
        {
            set
            {
                writeBulkData = value;
            }

            get
            {
                return writeBulkData;
            }
        }

        /// <summary>
        /// Children are not written for an object whose type equals this value or that IsKindOfType
        /// reports as this type, so the tree stops at that level.
        /// </summary>
        public virtual string LowestObjectType
        {
            set
            {
                lowestObjectType = value;
            }

            get
            {
                return lowestObjectType;

            }
        }

        /// <summary>
        /// Write-only; stays in effect for every later document until set to null.
        /// </summary>
        public virtual string StyleSheet
        {
            set
            {
                styleSheet = value;
            }
        }

        #endregion

        #region Private Members


        /// <summary>
        /// Emits two spaces per indentationLevel; with indentationLevel 3 it writes six spaces.
        /// </summary>
        private void WriteIndentation()
        {
            for (int i = 0; i < indentationLevel; i++)
            {
                bufferedOutputStreamer.Append(bufferedIndent);
            }
        }

        /// <summary>
        /// Copies the whole byte array and writes it through WriteByteArray. The range read is only
        /// requested when there are elements, since its end argument would otherwise be -1; an
        /// empty array is written as an empty byte[].
        /// </summary>
        private void WriteIByteArray(IByteArray byteArray)
        {
            byte[] contents = new byte[byteArray.NrOfElements];
            if (contents.Length > 0)
            {
                contents = byteArray.GetElementsRange(0, contents.Length - 1);
            }
            WriteByteArray(contents);
        }

        /// <summary>
        /// Each numeric array writer puts one element per line at the current indentation, which
        /// the caller has raised by one and lowers afterwards.
        /// </summary>
        private void WriteIInt16Array(IInt16Array av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }

        }

        private void WriteIUInt16Array(IUInt16Array av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        private void WriteIInt32Array(IInt32Array av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        private void WriteIUInt32Array(IUInt32Array av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        private void WriteIInt64Array(IInt64Array av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        private void WriteISingleArray(ISingleArray av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        private void WriteIDoubleArray(IDoubleArray av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(av[i]);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }

        /// <summary>
        /// String and ROID arrays write each element on its own line between quotes, passed through
        /// AppendByteString like single string values.
        /// </summary>
        private void WriteIStringArray(IStringArray av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(bufferedQuote);
                bufferedOutputStreamer.AppendByteString(av[i], true);
                bufferedOutputStreamer.Append(bufferedQuote);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }
        private void WriteIDataROIDArray(IDataROIDArray av, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(bufferedQuote);
                bufferedOutputStreamer.AppendByteString(av[i], true);
                bufferedOutputStreamer.Append(bufferedQuote);
                bufferedOutputStreamer.Append(bufferedEol);
            }
        }


        /// <summary>
        /// Writes bytes in rows of up to 16, values separated by single spaces and each row ended
        /// by eol, after a leading line break and with indentation raised for the rows. For 20
        /// bytes the rows hold 16 and 4 values. The text is gathered in a StringBuilder and
        /// appended in one call, and the closing indentation leaves the caller positioned for the
        /// end tag.
        /// </summary>
        private void WriteByteArray(byte[] bytes, Int32 maxLen)
        {
            bufferedOutputStreamer.Append(bufferedEol);
            indentationLevel++;
            /// trim maximimal values of bytes according to buffersize.
            Int32 max = maxLen;
            if (max > bytes.Length)
            {
                max = bytes.Length;
            }
            // Initial capacity assumes about three characters per byte, value plus separator; the
            // StringBuilder grows if conversion produces more.
            Int32 strLen = 3 * max;
            StringBuilder stringbuilder = new StringBuilder(strLen);
            for (int i = 0; i < max; i += 16)
            {
                WriteIndentation();
                // The last row takes the remainder: for max 20 the second row, starting at i 16,
                // gets 20 - 16 = 4 bytes.
                int numBytes = (i + 16 < max) ? 16 : max - i;
                // Every value but the last in a row is followed by a space, so rows carry no
                // trailing separator.
                for (Int32 j = 0; j < numBytes - 1; j++)
                {
                    Zentevik.EvvaVex.Private.Base.Utilities.Convert.ByteToString(bytes[i + j], writeHex, stringbuilder);
                    stringbuilder.Append(space);
                }
                if (numBytes > 0)
                {
                    Zentevik.EvvaVex.Private.Base.Utilities.Convert.ByteToString(bytes[i + numBytes - 1], writeHex, stringbuilder);
                }
                stringbuilder.Append(eol);
            }
            bufferedOutputStreamer.Append(stringbuilder.ToString());
            indentationLevel--;
            WriteIndentation();
        }

        /// <summary>
        /// Writes the whole array; the two-argument form exists so a caller can cap the count.
        /// </summary>
        private void WriteByteArray(byte[] bytes)
        {
            WriteByteArray(bytes, bytes.Length);
        }

        /// <summary>
        /// Wraps the objects in an Array element one indentation step below the enclosing
        /// attribute, with each object one step further in. Indentation is raised twice and lowered
        /// twice, ending back at the caller's level so the enclosing end tag lines up.
        /// </summary>
        private void WriteIDataObjectArray(IDataObjectArray dataObjectArray)
        {
            bufferedOutputStreamer.Append(bufferedEol);
            indentationLevel++;
            WriteIndentation();
            bufferedOutputStreamer.Append(bufferedArrayStart);
            indentationLevel++;
            // A zero-length array still produces an empty Array element.
            int len = dataObjectArray.NrOfElements;
            for (int i = 0; i < len; i++)
            {
                IDataObject dataObj = dataObjectArray[i];
                // Elements go through the same WriteIDataObject as everything else, so the current
                // streamROID and streamChildren flags apply to them too; a null element becomes a
                // DataObject with VALUE="NULL".
                WriteIDataObject(dataObj);
            }
            indentationLevel--;
            WriteIndentation();
            bufferedOutputStreamer.Append(bufferedArrayEnd);
            indentationLevel--;
            WriteIndentation();
        }

        /// <summary>
        /// Chooses between a side file and inline hex. A file name is only passed when the value is
        /// IBULK and bulkDataPrefix is set; if no write stream is obtained for it, the data is
        /// written inline instead.
        /// </summary>
        private void WriteIBulkData(IBulkData bulkData, string bulkFileName)
        {
            FileStream fileStream = null;
            if (bulkFileName != null)
            {
                fileStream = FileUtil.GetFullAccessStreamForWrite(bulkFileName);
            }
            if (fileStream != null)
            {
                WriteIBulkDataAsFile(bulkData, fileStream);
            }
            else
            {
                WriteIBulkDataAsStream(bulkData);
            }
        }

        /// <summary>
        /// Copies the bulk content chunk by chunk into the side file and closes the file once the
        /// end is reached.
        /// </summary>
        private void WriteIBulkDataAsFile(IBulkData bulkData, FileStream fileStream)
        {
            IBulkDataStreamAccess bulkDataAccess = null;
            // Bulk data with random access, or that cannot be read sequentially, is read through a
            // new IBulkDataWindow covering offsets 0 to Size, so each write reads it from its start.
            if (bulkData is IBulkDataStreamAccess && !(bulkData is IBulkDataRandomAccess))
            {
                bulkDataAccess = (IBulkDataStreamAccess)bulkData;
            }
            else
            {
                IBroker broker = BrokerUtilities.GetBroker("DEFAULT");
                bulkDataAccess = broker.CreateInstance("IBulkDataWindow") as IBulkDataStreamAccess;
                ((IBulkDataWindow)bulkDataAccess).Init(0, bulkData.Size, bulkData);
            }
            // Chunks are read into a byte array of byteArraySize bytes that is reused for every
            // read.
            byte[] readData = new byte[byteArraySize];
            long bytesRead;
            bool atEnd = false;
            do
            {
                bytesRead = bulkDataAccess.ReadNext(1, byteArraySize, ref readData, 0, out atEnd);
                // A read returning no bytes before the end would otherwise loop forever, so it is
                // treated as a failure; a final read at the end may return zero bytes and simply
                // writes nothing.
                if (bytesRead <= 0 && !atEnd)
                {
                    throw new FailException("Could not read " + bytesRead + " bytes while not at end of bulk");
                }
                fileStream.Write(readData, 0, (Int32)bytesRead);
            }while (!atEnd);
            // The XML already carries the INCLUDE file name; only the bulk bytes go into this
            // file.
            fileStream.Close();
        }



        /// <summary>
        /// Writes bulk content inline: an 'x' marker followed by lowercase hex, two digits per
        /// byte, read in byteArraySize chunks using the same access selection as the file variant.
        /// </summary>
        private void WriteIBulkDataAsStream(IBulkData bulkData)
        {
            IBulkDataStreamAccess bulkDataAccess = null;
            // Same rule as the file variant: only sequential-only bulk data is read directly,
            // anything else through a fresh window over its whole size.
            if (bulkData is IBulkDataStreamAccess && !(bulkData is IBulkDataRandomAccess))
            {
                bulkDataAccess = (IBulkDataStreamAccess)bulkData;
            }
            else
            {
                IBroker broker = BrokerUtilities.GetBroker("DEFAULT");
                bulkDataAccess = broker.CreateInstance("IBulkDataWindow") as IBulkDataStreamAccess;
                ((IBulkDataWindow)bulkDataAccess).Init(0, bulkData.Size, bulkData);
            }
            byte[] readData = new byte[byteArraySize];
            bufferedOutputStreamer.Append('x');
            long bytesRead;
            bool atEnd;
            do
            {
                bytesRead = bulkDataAccess.ReadNext(1, byteArraySize, ref readData, 0, out atEnd);
                if (bytesRead <= 0 && !atEnd)
                {
                    throw new FailException("Could not read " + bytesRead + " bytes while not at end of bulk");
                }
                // Only bytesRead bytes of the reused buffer are valid, so the count is passed
                // along rather than the buffer length.
                WriteBulkByteArray(readData, bytesRead);
            } while (!atEnd);
        }

        /// <summary>
        /// Writes count bytes as hex, starting a new line before each group of 256 bytes. For a
        /// 300-byte chunk: newline, 256 bytes as 512 digits, newline, 44 bytes as 88 digits. Line
        /// numbering restarts with every chunk, so a short chunk begins its own line.
        /// </summary>
        private void WriteBulkByteArray(byte[] bytes, long count)
        {
            for (int i = 0; i < count; i++)
            {
                // The mask keeps the low 8 bits of i, so the test is true at i = 0, 256, 512 and
                // so on.
                if ((i & 0xff) == 0)
                {
                    bufferedOutputStreamer.Append('\n');
                }
                WriteByte(bytes[i]);
            }
        }


        /// <summary>
        /// Writes one byte as two lowercase hex digits, high half first: 0xA7 gives 'a' then '7'.
        /// </summary>
        private void WriteByte(byte bt)
        {
            bufferedOutputStreamer.Append(nibbleToChar[bt >> 4]);
            bufferedOutputStreamer.Append(nibbleToChar[bt & 15]);
        }
        /// <summary>
        /// Writes a CHILDREN element holding each child of a hierarchical object, optionally
        /// sorted. Nothing at all is written when the object has no children, when Children is
        /// null, or when it is no longer in the data repository.
        /// </summary>
        private void WriteChildren(IHierarchicalDataObject dataObject)
        {
            int childrenNumber = 0;
            IList children = null;
            try
            {
                children = dataObject.Children;
                if (children != null)
                {
                    childrenNumber = children.Count;
                }
            }
            catch (NotPresentException e)
            {
                // The missing object is logged as a warning and treated as having no children, so
                // the document is still written.
                Log.LogWarning(LogEvent.unknown, "DataObject is no longer in DataRepository: " + e.Message, e);
            }
            if (childrenNumber > 0)
            {
                WriteIndentation();
                bufferedOutputStreamer.Append(bufferedChildrenStart);
                indentationLevel++;

                // Sorting builds a map keyed by "Type/ROID", for example "Series/2" and "Study/1",
                // and rebuilds the list from the sorted keys. A duplicate key makes Dictionary.Add
                // throw, which the public writer turns into a FailException.
                if (sortChildren)
                {
                    /// if children are all instances of IPersistentDataObject
                    /// sort them by type and roid
                    bool sortable = true;
                    int nrOfElements = children.Count;
                    Dictionary<string, IPersistentDataObject> map =
                        new Dictionary<string, IPersistentDataObject>(nrOfElements, StringComparer.Ordinal);

                    // One child that is not an IPersistentDataObject, a null child included, stops
                    // the scan; the partly filled map is discarded and the original order is kept.
                    foreach (object rawObject in children)
                    {
                        if (rawObject is IPersistentDataObject)
                        {
                            IPersistentDataObject pdo = rawObject as IPersistentDataObject;
                            // A null ROID still gives a key, since string concatenation treats
                            // null as empty, e.g. "Series/".
                            string key = pdo.Type + "/" + pdo.ROID;
                            map.Add(key, pdo);
                        }
                        else
                        {
                            sortable = false;
                            break;
                        }
                    }

                    if (sortable)
                    {
                        string[] keys = new string[nrOfElements];
                        map.Keys.CopyTo(keys, 0);
                        // Array.Sort on strings uses the default string comparer, so the order is
                        // that comparer's, not the ordinal one used by the map.
                        Array.Sort(keys);
                        children = new List<IPersistentDataObject>(nrOfElements);
                        for (int i = 0; i < nrOfElements; i++)
                        {
                            children.Add(map[keys[i]]);
                        }
                    }
                }
                // Each child is cast to IDataObject and written through WriteIDataObject, so
                // children get the same flag handling and may carry their own CHILDREN.
                foreach (object child in children)
                {
                    WriteIDataObject((IDataObject)child);
                }
                indentationLevel--;
                WriteIndentation();
                bufferedOutputStreamer.Append(bufferedChildrenEnd);

            }

        }

        /// <summary>
        /// Writes one object element: start tag with ObjectType, attributes in comparer order,
        /// optional CHILDREN, then the matching end tag. The tag kind depends on streamROID,
        /// streamChildren and the object's interfaces, and the same local flags pick the end tag,
        /// so start and end always match.
        /// </summary>
        private void WriteIDataObject(IDataObject dataObject)
        {
            WriteIndentation();
            bool writeROID = false;
            bool writeChildren = false;

            // A null object becomes an empty DataObject carrying VALUE="NULL" and ends the element
            // immediately, with no end tag.
            if (dataObject == null)
            {
                bufferedOutputStreamer.Append(bufferedDoStart);
                bufferedOutputStreamer.Append(attributeValueNull);
                bufferedOutputStreamer.Append(bufferedClosingBraceDelimiter);
                bufferedOutputStreamer.Append(bufferedEol);
                return;
            }


            // PersistentDataObject takes precedence: it is chosen only when ROIDs are being
            // streamed, and it also enables children.
            if (streamROID && dataObject is IPersistentDataObject)
            {
                writeROID = true;
                writeChildren = true;
                bufferedOutputStreamer.Append(bufferedPdoStart);
                string roid = ((IPersistentDataObject)dataObject).ROID;
                // A missing ROID is written as the placeholder text so the required ROID attribute
                // is still present.
                if (roid == null)
                {
                    roid = "Unknown roid";
                }
                bufferedOutputStreamer.Append(roidStart);
                bufferedOutputStreamer.Append(roid);
                bufferedOutputStreamer.Append(bufferedQuote);

            }
            else if (streamChildren && dataObject is IHierarchicalDataObject)
            {
                // With ROIDs off, a hierarchical object, persistent or not, opens as
                // HierarchicalDataObject and lists its children.
                writeChildren = true;
                bufferedOutputStreamer.Append(bufferedHdoStart);
            }
            else
            {
                // Objects outside both cases, and every object when both flags are false, are
                // written as DataObject with no children.
                bufferedOutputStreamer.Append(bufferedDoStart);
            }

            // A null type is written as UNKNOWN so the required ObjectType attribute is never
            // empty.
            string type = dataObject.Type;
            if (type == null)
            {
                type = unknown;
            }
            bufferedOutputStreamer.Append(typeStart);
            bufferedOutputStreamer.Append(type);
            bufferedOutputStreamer.Append(bufferedQuote);

            bufferedOutputStreamer.Append(bufferedClosingBrace);
            bufferedOutputStreamer.Append(bufferedEol);
            // Attributes and children sit one level deeper than the object's own tags; the
            // matching decrement below restores the level before the end tag.
            indentationLevel++;
            IList list = dataObject.Attributes;
            // Attributes are copied into an ordered collection before sorting, so the object's own
            // attribute list is not reordered.
            Zentevik.EvvaVex.Private.Base.Utilities.Collections.OrderedCollection orderedCollection = new Zentevik.EvvaVex.Private.Base.Utilities.Collections.OrderedCollection();
            orderedCollection.AddAll(list);
            orderedCollection.QuickSort(compareSort);
            foreach (object rawAttribute in orderedCollection)
            {
                WriteDataAttribute((IDataAttribute)rawAttribute, dataObject);
            }
            // The descent stops when the type equals lowestObjectType or the object is of that
            // kind. With lowestObjectType "Series", neither a "Series" object nor one whose
            // IsKindOfType("Series") is true gets a CHILDREN element.
            if (writeChildren && type != lowestObjectType)
            {
                if (lowestObjectType == null || !dataObject.IsKindOfType(lowestObjectType))
                {
                    WriteChildren((IHierarchicalDataObject)dataObject);
                }
            }
            indentationLevel--;
            WriteIndentation();
            // Chooses the end tag from the same flags that chose the start tag.
            if (writeROID)
            {
                bufferedOutputStreamer.Append(bufferedPdoEnd);
            }
            else if (writeChildren)
            {
                bufferedOutputStreamer.Append(bufferedHdoEnd);
            }
            else
            {
                bufferedOutputStreamer.Append(bufferedDoEnd);
            }
        }

        /// <summary>
        /// Writes one Attribute element. Identifiers come first (Name, Group and Element, PMSVR,
        /// DICOMVR, INCLUDE), then the value as element content in a form chosen by the attribute's
        /// DORLELIO representation. Filtering, null values and skipped bulk data end the element
        /// early.
        /// </summary>
        private void WriteDataAttribute(IDataAttribute dataAttribute, IDataObject dataObject)
        {
            /// test if Bulk data should be included in the output.
            Int32 dorlelioRep = dataAttribute.DORLELIORepresentation;
            IDataAttributeValue dataAttributeValue = dataAttribute.Value;
            // Skipped bulk attributes leave no trace at all, not even an empty Attribute element.
            if (!writeBulkData)
            {
                if (dorlelioRep == (Int32)DorlelioRepresentation.IBULK ||
                    dataAttributeValue is IFileMappedArray)
                {
                    return;
                }
            }
            // The tag drives the name lookup, the Group and Element attributes and the filter
            // check.
            UInt32 tag = dataAttribute.Tag;
            WriteIndentation();
            bufferedOutputStreamer.Append(bufferedAttrStart);

            /// write names
            string name = null;
            // Name lookup order: the data object's own dictionary access, then the configured
            // dictionary, then the attribute's own definition if it is a package attribute. The
            // second and third steps run only when a dictionary is configured.
            if (writeName)
            {
                if (dataObject as IDataObjectDictionaryAccess != null)
                {
                    name = ((IDataObjectDictionaryAccess)dataObject).GetName(tag);
                }
                if (name == null && dataDictionary != null)
                {
                    IDataAttributeDefinition attrDefinition = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary.Dictionary.GetAttributeDefinition(tag, dataDictionary);
                    if (attrDefinition == null && dataAttribute is IPkgDataAttribute)
                    {
                        attrDefinition = ((IPkgDataAttribute)dataAttribute).AttributeDefinition;
                    }
                    if (attrDefinition != null)
                    {
                        name = attrDefinition.Name;
                    }
                    // A missing name is only logged; the attribute is still written, identified by
                    // Group and Element.
                    if (name == null && LogEvent.dataAttribute.IsOn)
                    {
                        Log.LogInfo(LogEvent.dataAttribute, "Dictionary does not contain name for tag " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary.Dictionary.GetTagName(tag, null, true));
                    }
                }
            }

            if (writeName && name != null)
            {
                bufferedOutputStreamer.Append(nameStart);
                bufferedOutputStreamer.Append(name);
                bufferedOutputStreamer.Append(bufferedQuote);
            }

            /// write group, element 
            /// if writeTagNumber is true
            /// if name is not available

            if (writeTagNumber || name == null)
            {
                // Group and Element are formatted from the tag by the Tag helper.
                string group = Tag.GetGroup(tag, false, true);
                bufferedOutputStreamer.Append(groupStart);
                bufferedOutputStreamer.Append(group);
                bufferedOutputStreamer.Append(bufferedQuote);

                string element = Tag.GetElement(tag, false, true);
                bufferedOutputStreamer.Append(elementStart);
                bufferedOutputStreamer.Append(element);
                bufferedOutputStreamer.Append(bufferedQuote);
            }

            /// write PMSVR 
            if (writeRep)
            {
                // PMSVR is the string form of the DORLELIO representation that also selects the
                // value branch below.
                string pmsvrString = VRStringUtil.DorlelioVrString(dorlelioRep);
                bufferedOutputStreamer.Append(pmsvrStart);
                bufferedOutputStreamer.Append(pmsvrString);
                bufferedOutputStreamer.Append(bufferedQuote);
            }

            ///write DICOMVR
            if (writeDICOMrep)
            {
                Int32 dicomRep = dataAttribute.DICOMRepresentation;
                bufferedOutputStreamer.Append(dicomvrStart);
                // Invalid DICOM representations are written as their decimal number instead of
                // being dropped, so DICOMVR is always present when enabled.
                if (VRStringUtil.IsValidDicomVr(dicomRep, false, false))
                {
                    bufferedOutputStreamer.Append(VRStringUtil.DicomVrString(dicomRep, false, false));
                }
                else
                {
                    bufferedOutputStreamer.Append(dicomRep.ToString());
                }
                bufferedOutputStreamer.Append(bufferedQuote);
            }

            /// check for filtering of value
            if (filtering)
            {
                // An attribute without a name is filtered even when its tag is not in the filter
                // set, so with names off every value is filtered. Filtering is checked before the
                // null check, so a filtered null value also shows "Filtered".
                if (name == null || DataObjectStreamerConstants.GetFilterTags().Contains(tag))
                {
                    bufferedOutputStreamer.Append(bufferedClosingBrace);
                    bufferedOutputStreamer.Append(bufferedQuote);
                    bufferedOutputStreamer.Append(bufferedFiltered);
                    bufferedOutputStreamer.Append(bufferedQuote);
                    bufferedOutputStreamer.Append(bufferedAttrEnd);
                    return;
                }
            }

            /// write attribute value
            if (dataAttributeValue == null)
            {
                // A null value becomes an empty element with VALUE="NULL" instead of element
                // content.
                bufferedOutputStreamer.Append(attributeValueNull);
                bufferedOutputStreamer.Append(bufferedClosingBraceDelimiter);
                bufferedOutputStreamer.Append(bufferedEol);
                return;
            }

            string bulkFileName = null;
            // The file name has to go into the start tag as the INCLUDE attribute, so it is chosen
            // here, before ">" is written; the bytes are written to that file later in the IBULK
            // case.
            if (dorlelioRep == (Int32)DorlelioRepresentation.IBULK && bulkDataPrefix != null)
            {
                /// create unique name
                int suffix = DateTime.Now.Millisecond;
                do
                {
                    // The name is the prefix plus ".bulk." plus the current millisecond (0 to
                    // 999), for example "out.bulk.417", counted up until the name is not an
                    // existing file.
                    bulkFileName = BulkDataPrefix + ".bulk." + suffix++;
                }
                while (File.Exists(bulkFileName));
                // The name written to the XML is the same string the bulk writer later opens,
                // including any directory part of the prefix.
                bufferedOutputStreamer.Append(include);
                bufferedOutputStreamer.AppendByteString(bulkFileName, true);
                bufferedOutputStreamer.Append(bufferedQuote);
            }
            // From here the value becomes element content between ">" and the end tag appended at
            // the end of the method.
            bufferedOutputStreamer.Append(bufferedClosingBrace);
            // Each case casts the value to the interface for its representation, so a value whose
            // type does not match its representation fails with an invalid cast, which the public
            // writer wraps as a FailException.
            switch (dorlelioRep)
            {
                case (Int32)DorlelioRepresentation.IINT16:
                    {
                        bufferedOutputStreamer.Append(((IInt16)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IUINT16:
                    {
                        bufferedOutputStreamer.Append(((IUInt16)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IINT32:
                    {
                        bufferedOutputStreamer.Append(((IInt32)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IUINT32:
                    {
                        bufferedOutputStreamer.Append(((IUInt32)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IINT64:
                    {
                        bufferedOutputStreamer.Append(((IInt64)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.ISINGLE:
                    {
                        bufferedOutputStreamer.Append(((ISingle)dataAttributeValue).Value);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IDOUBLE:
                    {
                        bufferedOutputStreamer.Append(((IDouble)dataAttributeValue).Value);
                    }
                    break;
                // Strings and ROIDs are quoted and passed through AppendByteString; numbers are
                // appended bare.
                case (Int32)DorlelioRepresentation.ISTRING:
                    {
                        bufferedOutputStreamer.Append(bufferedQuote);
                        bufferedOutputStreamer.AppendByteString(((IString)dataAttributeValue).Value, true);
                        bufferedOutputStreamer.Append(bufferedQuote);
                    }
                    break;
                case (Int32)DorlelioRepresentation.IDATAROID:
                    {
                        bufferedOutputStreamer.Append(bufferedQuote);
                        bufferedOutputStreamer.AppendByteString(((IDataROID)dataAttributeValue).Value, true);
                        bufferedOutputStreamer.Append(bufferedQuote);
                    }
                    break;
                // A nested object starts on its own line one level deeper; WriteIndentation
                // afterwards puts the end tag of the enclosing Attribute under its start tag.
                case (Int32)DorlelioRepresentation.IDATAOBJECT:
                    {
                        bufferedOutputStreamer.Append(bufferedEol);
                        indentationLevel++;
                        WriteIDataObject((IDataObject)dataAttributeValue);
                        indentationLevel--;
                        WriteIndentation();
                    }
                    break;
                // bulkFileName is null here unless bulkDataPrefix was set, in which case the data
                // goes to the named file and nothing but the INCLUDE attribute appears in the XML.
                case (Int32)DorlelioRepresentation.IBULK:
                    {
                        WriteIBulkData((IBulkData)dataAttributeValue, bulkFileName);

                    }
                    break;
                case (Int32)DorlelioRepresentation.IDATAOBJECTARRAY:
                    WriteIDataObjectArray((IDataObjectArray)dataAttributeValue);
                    break;
                // Other byte strings are written the same way as byte arrays and must implement
                // IByteArray.
                case (Int32)DorlelioRepresentation.IBYTEARRAY:
                case (Int32)DorlelioRepresentation.IOTHERBYTESTRING:
                    {
                        WriteIByteArray((IByteArray)dataAttributeValue);
                    }
                    break;
                // All primitive arrays share the same frame: line break, one extra indentation
                // level for the elements, then back out to the attribute's level before the end
                // tag.
                case (Int32)DorlelioRepresentation.IINT16ARRAY:
                case (Int32)DorlelioRepresentation.IUINT16ARRAY:
                case (Int32)DorlelioRepresentation.IINT32ARRAY:
                case (Int32)DorlelioRepresentation.IUINT32ARRAY:
                case (Int32)DorlelioRepresentation.IINT64ARRAY:
                case (Int32)DorlelioRepresentation.ISINGLEARRAY:
                case (Int32)DorlelioRepresentation.IDOUBLEARRAY:
                case (Int32)DorlelioRepresentation.ISTRINGARRAY:
                case (Int32)DorlelioRepresentation.IDATAROIDARRAY:
                    bufferedOutputStreamer.Append(bufferedEol);
                    indentationLevel++;
                    // The element count is read from the value once and passed to the element
                    // writer, which indexes elements 0 to len - 1.
                    Int32 len = dataAttributeValue.NrOfElements;
                    switch (dorlelioRep)
                    {
                        case (Int32)DorlelioRepresentation.IINT16ARRAY:
                            WriteIInt16Array((IInt16Array)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IUINT16ARRAY:
                            WriteIUInt16Array((IUInt16Array)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IINT32ARRAY:
                            WriteIInt32Array((IInt32Array)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IUINT32ARRAY:
                            WriteIUInt32Array((IUInt32Array)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IINT64ARRAY:
                            WriteIInt64Array((IInt64Array)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.ISINGLEARRAY:
                            WriteISingleArray((ISingleArray)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IDOUBLEARRAY:
                            WriteIDoubleArray((IDoubleArray)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.ISTRINGARRAY:
                            WriteIStringArray((IStringArray)dataAttributeValue, len);
                            break;
                        case (Int32)DorlelioRepresentation.IDATAROIDARRAY:
                            WriteIDataROIDArray((IDataROIDArray)dataAttributeValue, len);
                            break;
                        // Only reachable if this inner list and the outer case list above stop
                        // naming the same representations.
                        default:
                            throw new FailException("Program error for attribute of type " + dorlelioRep);
                    }
                    indentationLevel--;
                    WriteIndentation();
                    break;
                // A representation without a branch aborts the whole document with a FailException
                // rather than writing an incomplete attribute.
                default:
                    throw new FailException("No method to write attribute of type " + dorlelioRep);
            }
            // Every branch that reaches here ends with the Attribute end tag; the early returns
            // above close their elements themselves.
            bufferedOutputStreamer.Append(bufferedAttrEnd);
        }



        #endregion

        #region IDataObjectArrayStreamWriter Members

        /// <summary>
        /// Writes a top-level Array of data objects, with the same heading, logging and error
        /// handling as WriteDataObject. Both flags are false, so each element is a plain DataObject
        /// without children.
        /// </summary>
        public void WriteDataObjectArray(Stream stream, IDataObjectArray dataObjects)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    IByteOutputStream outputStream = new StreamToByteOutputStreamConverter(stream);
                    bufferedOutputStreamer.ByteOutputStream = outputStream;
                    if (LogEvent.parser.IsOn)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(" Incoming Stream is ");
                        sb.Append(stream == null ? "Null" : stream.ToString());
                        sb.Append("\n Incoming Data object is ");
                        sb.Append(dataObjects == null ? "Null" : dataObjects.ToString());
                        sb.Append("\n");
                        sb.Append("Generated stream converters is ");
                        sb.Append(outputStream == null ? "Null" : outputStream.ToString());
                        Log.LogInfo(LogEvent.parser, sb.ToString());
                    }
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = false;
                    streamChildren = false;
                    // The Array element is written one indentation step in and preceded by a line
                    // break, because WriteIDataObjectArray is also used inside attributes.
                    WriteIDataObjectArray(dataObjects);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WriteDataObject(Stream) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }

        /// <summary>
        /// TextWriter variant of WriteDataObjectArray; it logs the incoming writer instead of a
        /// stream converter.
        /// </summary>
        public void WriteDataObjectArray(TextWriter textWriter, IDataObjectArray dataObjects)
        {
            lock (this)
            {
                try
                {
                    bufferedOutputStreamer.Reset();
                    bufferedOutputStreamer.SetTextWriter(textWriter);
                    if (LogEvent.parser.IsOn)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(" Incoming Text Writer is ");
                        sb.Append(textWriter == null ? "Null" : textWriter.ToString());
                        sb.Append("\n Incoming Data object is ");
                        sb.Append(dataObjects == null ? "Null" : dataObjects.ToString());
                        sb.Append("\n");
                        Log.LogInfo(LogEvent.parser, sb.ToString());
                    }
                    if (writeDTD)
                    {
                        bufferedOutputStreamer.Append(bufferedXmlHeading);
                    }
                    if (styleSheet != null)
                    {
                        bufferedOutputStreamer.Append("<?xml-stylesheet type=\"text/xsl\" href=\"");
                        bufferedOutputStreamer.Append(styleSheet);
                        bufferedOutputStreamer.Append("\"?>");
                    }
                    bufferedOutputStreamer.Append(eol);
                    streamROID = false;
                    streamChildren = false;
                    // Same flags as the stream variant, so array elements never get ROIDs or
                    // CHILDREN here.
                    WriteIDataObjectArray(dataObjects);
                }
                catch (Exception exception)
                {
                    bufferedOutputStreamer.Reset();
                    string message = "WriteDataObject(Stream) failed";
                    Log.LogInfo(LogEvent.parser, message, exception);
                    throw new FailException(message, exception);
                }
                finally
                {
                    bufferedOutputStreamer.Flush();
                }
            }
        }


        #endregion
    }
}

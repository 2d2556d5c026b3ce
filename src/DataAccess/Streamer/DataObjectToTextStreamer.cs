namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Security;
    using System.Text;
    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Streamer;
    using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
    using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
    using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
    using Zentevik.EvvaVex.Private.Interfaces.Utilities;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
    using Zentevik.EvvaVex.Private.Base.Utilities.Config;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Private.Base.Utilities.IO;

    /// <summary>
    /// Writes a complete IDataObject content in a human readable format
    /// </summary>
    public class DataObjectToTextStreamer : IDataObjectOutputStream, IDataObjectOutputStreamCtl, IDataObjectOutputStreamSettings, IPkgDataObjectOutputStreamCtl, IStreamSettings, IDataObjectOutputTextWriter, IDataObjectArrayStreamWriter
    {
        /// <summary>
        /// Buffered EOL
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedEol = new BufferedWriterOutputStreamer(Zentevik.EvvaVex.Private.Base.Utilities.Config.SystemConstants.eol, false);
        
        /// <summary>
        /// Buffered space
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedSpace = new BufferedWriterOutputStreamer(DataObjectToTextStreamer.space, false);
        
        /// <summary>
        /// Buffered quote
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedQuote = new BufferedWriterOutputStreamer("\"", false);
        
        /// <summary>
        /// Buffered indent
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedIndent = new BufferedWriterOutputStreamer("    ", false);

        /// <summary>
        /// Buffered null
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedNull = new BufferedWriterOutputStreamer("NULL", false);

        /// <summary>
        /// Buffered opening brace
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedOpeningBrace = new BufferedWriterOutputStreamer("{", false);        

        /// <summary>
        /// Buffered closing brace
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedClosingBrace = new BufferedWriterOutputStreamer("}", false);

        /// <summary>
        /// Buffered filtered
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedFiltered = new BufferedWriterOutputStreamer("Filtered", false);
        
        /// <summary>
        /// Buffered Items
        /// </summary>
        private static   BufferedWriterOutputStreamer bufferedItems = new BufferedWriterOutputStreamer("items", false);

        /// <summary>
        /// Do not log ePHI string for debug verification
        /// </summary>
        private static uint doNotLog = 0x3001144C;

        /// <summary>
        /// Constant, space character
        /// </summary>
        private const string space = " ";

        /// <summary>
        /// Constant of OS specific end-of-line character
        /// </summary>
        private static   string eol = Zentevik.EvvaVex.Private.Base.Utilities.Config.SystemConstants.eol;

        /// <summary>
        /// Constant for string unknown
        /// </summary>
        private const string unknown = "UNKNOWN";

        /// <summary>Representation: byte array</summary>
        private const int repByteArray = 0;

        /// <summary>Representation: 16 bit signed integer</summary>
        private const int repInt16 = 1;

        /// <summary>Representation: 16 bit signed integer array</summary>
        private const int repInt16Array = 2;

        /// <summary>Representation: 16 bit unsigned integer</summary>
        private const int repUInt16 = 3;

        /// <summary>Representation: 16 bit unsigned integer array</summary>
        private const int repUInt16Array = 4;

        /// <summary>Representation: 32 bit signed integer</summary>
        private const int repInt32 = 5;

        /// <summary>Representation: 32 bit signed integer array</summary>
        private const int repInt32Array = 6;

        /// <summary>Representation: 32 bit unsigned integer</summary>
        private const int repUInt32 = 7;

        /// <summary>Representation: 32 bit unsigned integer array</summary>
        private const int repUInt32Array = 8;

        /// <summary>Representation: 64 bit signed integer</summary>
        private const int repInt64 = 9;

        /// <summary>Representation: 64 bit signed integer array</summary>
        private const int repInt64Array = 10;

        /// <summary>Representation: single precision float</summary>
        private const int repSingle = 11;

        /// <summary>Representation: single precision float array</summary>
        private const int repSingleArray = 12;

        /// <summary>Representation: double precision float</summary>
        private const int repDouble = 13;

        /// <summary>Representation: double precision float array</summary>
        private const int repDoubleArray = 14;

        /// <summary>Representation: string</summary>
        private const int repString = 15;

        /// <summary>Representation: string array</summary>
        private const int repStringArray = 16;

        /// <summary>Representation: ROID</summary>
        private const int repRoid = 17;

        /// <summary>Representation: ROID array</summary>
        private const int repRoidArray = 18;

        /// <summary>Representation: data object</summary>
        private const int repDataObject = 19;

        /// <summary>Representation: data object array</summary>
        private const int repDataObjectArray = 20;

        /// <summary>Representation: bulk data</summary>
        private const int repBulkData = 21;

        /// <summary>Representation: package bytes</summary>
        private const int repPackageByte = 22;

        /// <summary>
        /// Current data dictionary
        /// </summary>
        private IDataDictionary dataDictionary = null;

        /// <summary>
        /// Current indentation level
        /// </summary>
        private int indentationLevel = 0;

        /// <summary>
        /// Indicates that bytes for bulk are to be shown in hex
        /// </summary>
        private bool usingHexNumbers = false;

        /// <summary>
        /// Indicates whether the streamer writes the tag number. Default value is 'true'.
        /// </summary>
        private bool writeTagNumber = true;

        /// <summary>
        /// Indicates whether the streamer writes the attribute names
        /// </summary>
        private bool writeNames = false;          

        /// <summary>
        /// Indicates that DICOM representations should be written
        /// </summary>
        private bool writingDICOMrep = false;

        /// <summary>
        /// Indicates that DORLELIO representations should be written
        /// </summary>
        private bool writingPMSrep = false;

        /// <summary>
        /// Indicates that filtered attributes are not streamed
        /// </summary>
        private bool filtering = false;

        /// <summary>
        /// Indicates that IBulk, bulk data, should send actual values 
        /// rather then title for sequence.
        /// </summary>
        private bool showBulkDataValues = false;

        /// <summary>
        /// the lowest object type allowed for streaming children filter
        /// </summary>
        private string lowestObjectType = null;

        /// <summary>
        /// The buffered writer, output stream
        /// </summary>
        private BufferedWriterOutputStreamer b;

        /// <summary>
        /// Constructor
        /// </summary>
        public DataObjectToTextStreamer()
        {
            // A single 2048-character buffer is reused by every write. Each public write resets it
            // first and locks on this, so two writes on one instance cannot interleave.
            b = new BufferedWriterOutputStreamer(2048);
        }

        /// <summary>
        /// Gets the IndentationLevel
        /// </summary>
        private int IndentationLevel
        {
            get
            {
                return this.indentationLevel;
            }
        }
        
        /// <summary>
        /// Increases the indentation
        /// </summary>
        private void IncreaseIndentation()
        {
            this.indentationLevel++;
        }
        
        /// <summary>
        /// Decrease the indentation
        /// </summary>
        private void DecreaseIndentation()
        {
            this.indentationLevel--;
        }
        
        /// <summary>
        /// Writes the indentation. The streams automatically flush when the buffer is full. This means that this protects against large
        /// indentations.
        /// </summary>
        private void WriteIndentation()
        {
            // Each level adds four spaces. The buffer flushes itself when full, so deep nesting
            // cannot overflow it.
            int totalIndentation = this.IndentationLevel;
            for (int c = 0; c < totalIndentation; c++)
            {
                b.Append(bufferedIndent);
            }
        }

        /// <summary>
        /// Writes an IDataObject to a TextWriter
        /// </summary>
        /// <param name="writer">The writer to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>writer != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WriteDataObject(TextWriter writer, Public.Interfaces.DataAccess.DataObject.IDataObject dataObject)
        {
            lock (this)
            {
                // Reset must come before attaching the new writer, so nothing left from an earlier
                // failed write leaks into this output.
                this.b.Reset();
                this.b.SetTextWriter(writer);
                // A plain write never recurses into children or writes ROIDs, even if the object
                // supports them.
                this.WriteIDataObject(dataObject, false, false);
                // Output only reaches the target on Flush. An exception before this point leaves
                // the target without the buffered tail.
                this.b.Flush();
            }
        }
        
        /// <summary>
        /// Writes an IDataObject to a Stream
        /// </summary>
        /// <param name="stream">The stream to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>stream != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WriteDataObject(Stream stream, Public.Interfaces.DataAccess.DataObject.IDataObject dataObject)
        {
            lock (this)
            {
                this.b.Reset();
                this.b.ByteOutputStream = new Zentevik.EvvaVex.Private.Base.Utilities.IO.StreamToByteOutputStreamConverter(stream);
                this.WriteIDataObject(dataObject, false, false);
                this.b.Flush();
            }
        }

        /// <summary>
        /// Writes an IDataObject to a TextWriter
        /// </summary>
        /// <param name="writer">The writer to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>writer != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WriteHierarchicalDataObject(TextWriter writer, IHierarchicalDataObject dataObject)
        {
            lock (this)
            {
                this.b.Reset();
                this.b.SetTextWriter(writer);
                // Hierarchical writes recurse into children but do not write ROIDs.
                this.WriteIDataObject(dataObject, true, false);
                this.b.Flush();
            }
        }
        
        /// <summary>
        /// Writes an IDataObject to a Stream
        /// </summary>
        /// <param name="stream">The stream to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>stream != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WriteHierarchicalDataObject(Stream stream, IHierarchicalDataObject dataObject)
        {
            lock (this)
            {                
                this.b.Reset();
                this.b.ByteOutputStream = new Zentevik.EvvaVex.Private.Base.Utilities.IO.StreamToByteOutputStreamConverter(stream);
                this.WriteIDataObject(dataObject, true, false);
                this.b.Flush();
            }
        }        
                        
        /// <summary>
        /// Writes an IDataObject to a TextWriter
        /// </summary>
        /// <param name="writer">The writer to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>writer != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WritePersistentDataObject(TextWriter writer, IPersistentDataObject dataObject)
        {
            lock (this)
            {
                this.b.Reset();
                this.b.SetTextWriter(writer);
                // Persistent writes recurse into children and also write the ROID of each
                // persistent object met.
                this.WriteIDataObject(dataObject, true, true);
                this.b.Flush();
            }
        }
        
        /// <summary>
        /// Writes an IDataObject to a Stream
        /// </summary>
        /// <param name="stream">The stream to write the string to</param>
        /// <param name="dataObject">The dataobject to be streamed</param>
        /// <Precondition>stream != null</Precondition>
        /// <Precondition>dataObject != null</Precondition>
        public virtual void WritePersistentDataObject(Stream stream, IPersistentDataObject dataObject)
        {
            lock (this)
            {                
                this.b.Reset();
                this.b.ByteOutputStream = new Zentevik.EvvaVex.Private.Base.Utilities.IO.StreamToByteOutputStreamConverter(stream);
                this.WriteIDataObject(dataObject, true, true);
                this.b.Flush();
            }
        }
        /// <summary>
        /// Writes an IByteArray
        /// </summary>
        /// <param name="attrVal">The value to write</param>
        private void WriteIByteArray(object attrVal)
        {
            IByteArray byteArray = (IByteArray)attrVal;

            // The element count sizes the array. An empty byte array skips the range read, because
            // an end index of Length - 1 would be -1.
            byte[] localByteArray = new byte[byteArray.NrOfElements];
            if (localByteArray.Length > 0)
            {
                // GetElementsRange takes an inclusive end index, hence Length - 1. The returned
                // array replaces the presized one.
                localByteArray = byteArray.GetElementsRange(0, localByteArray.Length - 1);
            }
            this.WriteByteArray(localByteArray);
        }

        /// <summary>
        /// Writes an IInt16
        /// </summary>
        /// <param name="attrVal">The value to write</param>
        private void WriteIInt16(IInt16 attrVal)
        {
            // Scalars are padded with a space on each side, so the closing brace written by the
            // caller does not touch the value.
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(attrVal.Value);
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IInt16Array
        /// </summary>
        /// <param name="attrVal">The value to write</param>
        private void WriteIInt16Array(IInt16Array attrVal)
        {
            // Array elements go one per line, one level deeper than the attribute. The trailing
            // indentation places the attribute's closing brace at the attribute's level. The same
            // layout is repeated for every array writer below.
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IUInt16
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIUInt16(IUInt16 attrVal)
        {
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                this.b.Append(attrVal.Value);
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IUInt16Array
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIUInt16Array(IUInt16Array attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IInt32
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIInt32(IInt32 attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(attrVal.Value);
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IInt32Array
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIInt32Array(IInt32Array attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;

            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IUInt32
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIUInt32(IUInt32 attrVal)
        {
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                this.b.Append(attrVal.Value);
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IUInt32Array
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIUInt32Array(IUInt32Array attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IInt64
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIInt64(IInt64 attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(attrVal.Value);
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IInt64Array
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIInt64Array(IInt64Array attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an ISingle
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteISingle(ISingle attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(attrVal.Value);
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an ISingleArray
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteISingleArray(ISingleArray attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(attrVal.get_Element(c));
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IDouble
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIDouble(IDouble attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(attrVal.Value);
            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
        }

        /// <summary>
        /// Writes an IDoubleArray
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIDoubleArray(IDoubleArray attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                // This uses the indexer instead of get_Element. The printed layout is the same as
                // for the other numeric arrays.
                this.b.Append(attrVal[c]);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IString
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIString(IString attrVal)
        {
            // Strings are quoted and written through AppendByteString. A value containing a quote
            // is not escaped, so the quotes only delimit and are not parseable boundaries.
            this.b.Append(DataObjectToTextStreamer.bufferedQuote);
            this.b.AppendByteString(attrVal.Value, false);
            this.b.Append(DataObjectToTextStreamer.bufferedQuote);
        }

        /// <summary>
        /// Writes an IStringArray
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIStringArray(IStringArray attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedQuote);
                this.b.AppendByteString(attrVal.get_Element(c), false);
                this.b.Append(DataObjectToTextStreamer.bufferedQuote);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IDataROID
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIDataROID(IDataROID attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedQuote);
            this.b.AppendByteString(attrVal.Value, false);
            this.b.Append(DataObjectToTextStreamer.bufferedQuote);
        }

        /// <summary>
        /// Writes an IDataROIDArray
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        private void WriteIDataROIDArray(IDataROIDArray attrVal)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalElements = attrVal.NrOfElements;
            for (int c = 0; c < totalElements; c++)
            {
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedQuote);
                this.b.AppendByteString(attrVal.get_Element(c), false);
                this.b.Append(DataObjectToTextStreamer.bufferedQuote);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.DecreaseIndentation();
            this.WriteIndentation();
        }   

        /// <summary>
        /// Writes the children
        /// </summary>
        /// <param name="dataObject">The dataobject containing the children that need to be written</param>
        /// <param name="streamChildren">boolean indicating whether children need to be streamed recursed</param>
        /// <param name="streamROID">When a PersistentDataObject is encoutered, should t's ROID be streamed</param>
        private void WriteChildrenInformation(IHierarchicalDataObject dataObject, bool streamChildren, bool streamROID)
        {
            int numberOfChildren = 0;

            IList allChildren = null;
           
            // A data object removed from the repository throws NotPresentException when its
            // children are read. That case is logged as a warning and treated as having no
            // children, so the rest of the object still streams.
            try 
            {
                allChildren = dataObject.Children;
                if (allChildren != null)
                {
                    numberOfChildren = allChildren.Count;
                }                
            }
            catch (NotPresentException npeObj)
            {
                Log.LogWarning(LogEvent.unknown, "DataObject is no longer in DataRepository: " + npeObj.Message, npeObj);
            }

            // The CHILDREN block is written only when there is at least one child. A null list or
            // zero count produces no block at all.
            if (numberOfChildren > 0)
            {                    
                this.WriteIndentation();                    
                this.b.Append("CHILDREN");
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                this.b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                this.IncreaseIndentation();
                IDataObject childDataObject;
                foreach(object row in allChildren)
                {
                        // Every child must be an IDataObject. Any other element type throws
                        // InvalidCastException mid-stream.
                        childDataObject = (IDataObject)row;
                        this.WriteIDataObject(childDataObject, streamChildren, streamROID);
                }
                this.DecreaseIndentation();
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
            }
        }

        /// <summary>
        /// Writes an IDataObject
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        /// <param name="streamChildren">Should children defined in the dataobject be streamed</param>
        /// <param name="streamRoid">Should persistent dataobjects ROIDs be streamed</param>
        private void WriteIDataObject(object attrVal, bool streamChildren, bool streamROID)
        {
            // A null object is written as the word null on the current indented line. The trailing
            // end-of-line is shared with the non-null path.
            IDataObject dataObject = (IDataObject)attrVal;
            this.WriteIndentation();
            if (dataObject != null)
            {
                string dataType = dataObject.Type;
                b.Append(dataType == null ? "null" : dataType);                 
                b.Append(DataObjectToTextStreamer.bufferedSpace);                
                
                // Each object may carry its own list of extra tags to hide, stored as a UInt32
                // array under the doNotLog tag. It is sorted here so ShouldFilter can
                // binary-search it once per attribute. A null or empty list adds nothing to the
                // filter.
                uint[] additionalTagsToFilter = ((IDataObjectReadAccess)dataObject).GetUInt32(DataObjectToTextStreamer.doNotLog);
                if (additionalTagsToFilter != null && additionalTagsToFilter.Length > 0)
                {                   
                    // Array.Sort sorts in place, so the array returned by GetUInt32 is reordered.
                    // The order within the data object may change if that call hands out its own
                    // storage.
                    System.Array.Sort(additionalTagsToFilter);
                }
                string roid;
                // The header reflects the call mode. The persistent form with its ROID is used
                // only when ROIDs are requested, and the hierarchical form only when children are
                // requested. Otherwise the object is labelled DataObject even if it implements
                // richer interfaces.
                if (streamROID && (dataObject is IPersistentDataObject))
                {
                    roid = ((IPersistentDataObject)dataObject).ROID;
                    // A persistent object without a ROID is still written, with a placeholder so
                    // the quoted field is never empty.
                    if (roid == null)
                    {
                        roid = "Unknown roid";
                    }
                    b.Append("PersistentDataObject");
                    b.Append(DataObjectToTextStreamer.bufferedSpace);
                    b.Append(DataObjectToTextStreamer.bufferedQuote);
                    b.Append(roid);
                    b.Append(DataObjectToTextStreamer.bufferedQuote);
                    b.Append(DataObjectToTextStreamer.bufferedSpace);
                    b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);                   
                    b.Append(DataObjectToTextStreamer.bufferedEol);

                } else if (streamChildren && (dataObject is IHierarchicalDataObject))                {
                    b.Append("HierarchicalDataObject");
                    b.Append(DataObjectToTextStreamer.bufferedSpace);                   
                    b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                }
                else
                {
                    b.Append("DataObject");
                    b.Append(DataObjectToTextStreamer.bufferedSpace);
                    b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                }
                
                // Attributes and children are indented one level inside the object's braces. The
                // decrease below must stay paired with this increase.
                this.IncreaseIndentation();
                
                IList attrList = dataObject.Attributes;                
                // The attributes are copied into an OrderedCollection and sorted with the broker's
                // comparer. The output order therefore comes from that comparer and not from the
                // object's own attribute order. That keeps the text stable for the same content.
                Zentevik.EvvaVex.Private.Base.Utilities.Collections.OrderedCollection orderedCollection = new Zentevik.EvvaVex.Private.Base.Utilities.Collections.OrderedCollection();
                orderedCollection.AddAll(attrList);
                
                // The comparer is fetched from the "DEFAULT" broker for every object written. A
                // broker without an "ICompareSort" registration makes the cast or the sort fail.
                IBroker broker = Broker.GetBroker("DEFAULT");
                orderedCollection.QuickSort((ICompareSort)broker.CreateInstance("ICompareSort"));
                for(int cnt = 0; cnt < orderedCollection.Count; cnt++)
                {
                    IDataAttribute childDataAttribute = (IDataAttribute)orderedCollection[cnt];
                    this.WriteDataAttribute(childDataAttribute, streamChildren, streamROID, additionalTagsToFilter);
                }    

                if (streamChildren)
                {
                    IHierarchicalDataObject hierarchialDataObject = attrVal as IHierarchicalDataObject;
                    // Children are only written when streaming hierarchically. They are skipped
                    // when the object's type equals LowestObjectType or is a kind of it. With
                    // LowestObjectType null, every hierarchical object's children are written.
                    if (hierarchialDataObject != null && dataType != this.lowestObjectType)
                    {
                        // The exact-type check above only saves the IsKindOfType call. Both checks
                        // stop recursion at and below the configured type.
                        if (this.lowestObjectType == null || !dataObject.IsKindOfType(this.lowestObjectType))
                        {
                            this.WriteChildrenInformation(hierarchialDataObject, streamChildren, streamROID);
                        }
                    }
                }
                
                this.DecreaseIndentation();
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
            } 
            else 
            {
                this.b.Append("null");
            }
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
        }
        
        /// <summary>
        /// Writes an IDataObjectArray
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        /// <param name="streamChildren">Should children defined in the dataobject be streamed</param>
        /// <param name="streamRoid">Should persistent dataobjects ROIDs be streamed</param>
        private void WriteIDataObjectArray(object attrVal, bool streamChildren, bool streamROID)
        {
            IDataObjectArray dataObjectArray = (IDataObjectArray)attrVal;            
            this.IncreaseIndentation();            
            // The first element differs from the rest: it starts a fresh line after the caller's
            // "{" before being written. The later elements rely on the previous element ending
            // with an end-of-line.
            if (dataObjectArray.NrOfElements > 0)
            {
                IDataObject dataObject = dataObjectArray.get_Element(0);
                if (dataObject == null)
                {                   
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                    this.WriteIndentation();
                    b.Append(DataObjectToTextStreamer.bufferedNull);
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                }
                else 
                {
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                    this.WriteIDataObject(dataObject, streamChildren, streamROID);
                }
            }                
            // The loop starts at 1 because element 0 was handled above. Null elements are written
            // as NULL on their own indented line.
            for (int c = 1; c < dataObjectArray.NrOfElements; c++)
            {
                IDataObject dataObject = dataObjectArray.get_Element(c);
                if (dataObject == null)
                {                   
                    this.WriteIndentation();
                    b.Append(DataObjectToTextStreamer.bufferedNull);
                    b.Append(DataObjectToTextStreamer.bufferedEol);
                } 
                else 
                {
                    this.WriteIDataObject(dataObject, streamChildren, streamROID);
                }
            }           
            // Indentation is lowered before the trailing WriteIndentation, so the caller's closing
            // brace aligns with the attribute line.
            this.DecreaseIndentation();            
            // An empty array still needs a line break, so the closing brace written by the caller
            // lands on its own indented line.
            if (dataObjectArray.NrOfElements == 0)
            {
                b.Append(DataObjectToTextStreamer.bufferedEol);
            }
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an IBulkData
        /// </summary>
        /// <param name="attrVal">The value to write to</param>
        /// <Precondition>attrVal != null</Precondition>
        private void WriteIBulkData(object attrVal)
        {            
            IBulkData bulkData = (IBulkData)attrVal;
            long size = bulkData.Size;            

            // With bulk display off, only the size is written and no data is read. This keeps
            // large pixel data out of the text.
            if (!this.showBulkDataValues)
            {
                this.b.Append("... bulk value not shown (size " + size + " bytes) ...");
                return;
            }            

            byte[] buffer = null;            
            IBulkDataRandomAccess randomAccess = bulkData as IBulkDataRandomAccess;

            // read method 1: random access bulk data        
            if (randomAccess != null)            
            {   // read bulk data with random access                 
                long bytesLeftToRead = bulkData.Size;
                // Size is cast to Int32, so the buffer request follows the low 32 bits of the
                // size. GetBuffer may return a smaller buffer than asked for, and the loop then
                // reads in chunks of buffer.Length.
                buffer = GetBuffer((Int32)bytesLeftToRead);
                if (bytesLeftToRead == 0)
                {  // bulk data zero length                     
                    // A zero size still goes through WriteByteArray so the output keeps the same
                    // line and indentation layout as non-empty bulk.
                    this.WriteByteArray(buffer, 0);
                    return; 
                }

                long offsetToReadFromStart = 0;
                while (offsetToReadFromStart < bytesLeftToRead)
                {       // total number of bytes read so far                     
                    // Each segment starts at the running offset and reuses the same buffer. Only
                    // the bytes actually returned are written, so a short final segment does not
                    // repeat stale bytes from the previous one.
                    long totalBytesRead = randomAccess.GetBulkSegment(offsetToReadFromStart, buffer.Length, ref buffer, 0);
                    this.WriteByteArray(buffer, (int)totalBytesRead);
                    offsetToReadFromStart += totalBytesRead;
                }
            }
            else if (bulkData is IBulkDataStreamAccess)
            {   // read bulkdata streaming fashion 
                IBulkDataStreamAccess sequentialAccess = (IBulkDataStreamAccess)bulkData;
                long bytesLeftToRead = bulkData.Size;
                if (bytesLeftToRead == 0)
                {  // bulk data zero length                    
                    this.WriteByteArray(new byte[0], 0);
                    return; 
                }
                buffer = GetBuffer((int)bytesLeftToRead);
                long totalReadBytes = 0;
                while (totalReadBytes < bytesLeftToRead)
                {                    
                    bool endOfBulk = false;
                    // Bytes are consumed sequentially. The loop ends once the running total
                    // reaches the declared size, or when endOfBulk is reported.
                    long localBytesRead = sequentialAccess.ReadNext(1, buffer.Length, ref buffer, 0, out endOfBulk);
                    this.WriteByteArray(buffer, (int)localBytesRead);
                    totalReadBytes += localBytesRead;
                    if (endOfBulk)
                    {
                        break;
                    }
                }
            }
            else if (bulkData is IBulkDataAccess)
            {   // read with the IBulkDataAccess interface
                IBulkDataAccess randomIO = (IBulkDataAccess)bulkData;                
                // This path allocates the whole size in one array, with no halving fallback. A
                // large bulk value here needs its full size in memory.
                buffer = new byte[(int)bulkData.Size];
                long totalBytesRead = randomIO.GetBulk(bulkData.Size, ref buffer);

                this.WriteByteArray(buffer, (int)totalBytesRead);
            } 
            else 
            {   // no read method available
                // A bulk value implementing none of the three read interfaces aborts the whole
                // write with FailException. Output already appended stays in the buffer.
                throw new FailException("No IBulkData read interface available.");
            }
        }

        /// <summary>
        /// Writes an IDataAttribute
        /// </summary>
        /// <param name="dataAttribute">The attribute to write</param>
        private void WriteDataAttribute(IDataAttribute dataAttribute, bool streamChildren, bool streamROID, uint[] additionalTagsToFilter)
        {            
            // A null attribute is written as NULL without indentation, tag or braces, and the rest
            // of the object continues.
            if (dataAttribute == null)
            {                
                this.b.Append(DataObjectToTextStreamer.bufferedNull);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                return;
            }

            this.WriteIndentation();            
            
            // write tag number and associated member name
            uint tagNumber = dataAttribute.Tag;            
            // The tag is written with Tag.ToString before the name and representation, so all
            // three share one line in that order.
            if (this.writeTagNumber)
            {
                this.b.Append(Tag.ToString(tagNumber, false, true, false));            
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);                            
            }

            // perform lookup only when values in attribute names is required for streaming
            bool lookupName = true;
            // Writing names requires a dictionary. Without one, the first attribute throws
            // FailException and the whole write stops.
            if (this.writeNames == true)
            {
                if (this.dataDictionary != null)
                {
                    string attributeName = null;
                    IDataAttributeDefinition attrDefinition = DAIDictionaryUtil.GetAttributeDefinition(tagNumber, this.dataDictionary);
                    // A tag missing from the current dictionary falls back to the definition
                    // carried by a package attribute. This can still give a name for private or
                    // late-defined tags.
                    if (attrDefinition == null)
                    {
                        IPkgDataAttribute pkgDataAttribute = dataAttribute as IPkgDataAttribute;
                        if (pkgDataAttribute != null)
                        {   // use attribute definition from attribute as a backup.
                            attrDefinition = pkgDataAttribute.AttributeDefinition;
                        }
                    }
                    if (attrDefinition != null)
                    {
                        attributeName = attrDefinition.Name;
                    }

                    // When no name is found, UNKNOWN is written and lookupName stays true. With
                    // filtering on, that causes the attribute to be hidden below.
                    if (attributeName == null)
                    {                        
                        // The missing-name message is built only when the dataAttribute log event
                        // is on, avoiding tag-name lookups on every attribute.
                        if (LogEvent.dataAttribute.isOn)
                        {
                            Log.LogInfo(LogEvent.dataAttribute, "Dictionary does not contain name for tag " + DAIDictionaryUtil.GetTagName(tagNumber, null));
                        }
                        b.Append(unknown);
                    }
                    else
                    {                        
                        b.Append(attributeName);                        
                        lookupName = false;
                    }
                } else {
                    throw new FailException("Dictionary must be set beforewriting attribute names");
                }
            }

            int rep = dataAttribute.DORLELIORepresentation;            
            // The DORLELIO representation string is computed even when not written, because the default
            // branch of the switch uses it in its error message.
            string repStr = VRStringUtil.DorlelioVrString(rep);
            if (this.writingPMSrep == true)
            {      
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                this.b.Append(repStr);
            }
            
            if (this.writingDICOMrep == true)
            {
                int DICOMrep = dataAttribute.DICOMRepresentation;                
                // A DICOM representation that VRStringUtil does not recognise is written as its
                // raw integer instead of being dropped.
                if (VRStringUtil.IsValidDicomVr(DICOMrep, false, false))
                {
                    this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                    this.b.Append(VRStringUtil.DicomVrString(DICOMrep, false, false));
                } else {                            
                    this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                    this.b.Append(DICOMrep.ToString());
                }
            }

            // The value is read before the filter check but is written only if the attribute is
            // not filtered.
            IDataAttributeValue attrVal = dataAttribute.Value;

            // process filter tags and handle filtering
            if (this.filtering)
            {                
                // With filtering on, an attribute is replaced by "{Filtered}" if it is in the
                // shared filter set, if it is in the object's own sorted extra-tag list, or if no
                // dictionary name was found for it. lookupName stays true whenever names are not
                // being written, so filtering then hides every attribute. Turning filtering on
                // only shows values when IsWritingAttributeNames is also on and a dictionary
                // resolves the tag.
                if (lookupName || DataObjectStreamerConstants.GetFilterTags().Contains(tagNumber) || this.ShouldFilter(additionalTagsToFilter, tagNumber))
                {
                    this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                    this.b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                    this.b.Append(DataObjectToTextStreamer.bufferedFiltered);
                    this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
                    this.b.Append(DataObjectToTextStreamer.bufferedEol);
                    return;
                }
            }

            // -- no filtering attributes -- continue with normal processing
            if (attrVal == null)
            {                   
                this.b.Append(DataObjectToTextStreamer.bufferedSpace);
                this.b.Append(DataObjectToTextStreamer.bufferedNull);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                return;
            } 


            this.b.Append(DataObjectToTextStreamer.bufferedSpace);
            this.b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);            
           
            // Check for bulky nesting and whether the bulk data is streamed
            if ((attrVal is IFileMappedArray) && !this.showBulkDataValues)
            {
                this.b.Append("... bulky sequence value not shown (size " + ((IFileMappedArray)attrVal).Length + " bytes) ...");
                this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                return;
            }
           
            // Dispatch goes by the DORLELIO representation code, not the runtime type of the value. A
            // value whose type does not match its code fails the cast with InvalidCastException.
            switch (rep)
            {
                case DataObjectToTextStreamer.repByteArray:
                    this.WriteIByteArray(attrVal);                    
                    break;                    

                case DataObjectToTextStreamer.repInt16:
                    this.WriteIInt16((IInt16)attrVal);
                    break;

                case DataObjectToTextStreamer.repInt16Array:
                    this.WriteIInt16Array((IInt16Array)attrVal);
                    break;
                    
                case DataObjectToTextStreamer.repUInt16:
                    this.WriteIUInt16((IUInt16)attrVal);
                    break;

                case DataObjectToTextStreamer.repUInt16Array:
                    this.WriteIUInt16Array((IUInt16Array)attrVal);
                    break;                    

                case DataObjectToTextStreamer.repInt32:
                    this.WriteIInt32((IInt32)attrVal);
                    break;

                case DataObjectToTextStreamer.repInt32Array:
                    this.WriteIInt32Array((IInt32Array)attrVal);
                    break;
                
                case DataObjectToTextStreamer.repUInt32:
                    this.WriteIUInt32((IUInt32)attrVal);
                    break;

                case DataObjectToTextStreamer.repUInt32Array:
                    this.WriteIUInt32Array((IUInt32Array)attrVal);
                    break;

                case DataObjectToTextStreamer.repInt64:
                    this.WriteIInt64((IInt64)attrVal);
                    break;

                case DataObjectToTextStreamer.repInt64Array:
                    this.WriteIInt64Array((IInt64Array)attrVal);
                    break;

                case DataObjectToTextStreamer.repSingle:
                    this.WriteISingle((ISingle)attrVal);
                    break;

                case DataObjectToTextStreamer.repSingleArray:
                    this.WriteISingleArray((ISingleArray)attrVal);
                    break;

                case DataObjectToTextStreamer.repDouble:
                    this.WriteIDouble((IDouble)attrVal);
                    break;

                case DataObjectToTextStreamer.repDoubleArray:
                    this.WriteIDoubleArray((IDoubleArray)attrVal);
                    break;

                case DataObjectToTextStreamer.repString:
                    this.WriteIString((IString)attrVal);
                    break;

                case DataObjectToTextStreamer.repStringArray:
                    this.WriteIStringArray((IStringArray)attrVal);
                    break;

                case DataObjectToTextStreamer.repRoid:
                    this.WriteIDataROID((IDataROID)attrVal);
                    break;

                case DataObjectToTextStreamer.repRoidArray:
                    this.WriteIDataROIDArray((IDataROIDArray)attrVal);
                    break;

                case DataObjectToTextStreamer.repDataObject:
                    // A nested object starts on a new line one level deeper than the attribute.
                    // The closing brace of the attribute then returns to the attribute's own
                    // indentation.
                    this.b.Append(DataObjectToTextStreamer.bufferedEol);
                    this.IncreaseIndentation();
                    this.WriteIDataObject(attrVal, streamChildren, streamROID);
                    this.DecreaseIndentation();
                    this.WriteIndentation();
                    break;

                case DataObjectToTextStreamer.repDataObjectArray:
                    this.WriteIDataObjectArray(attrVal, streamChildren, streamROID);
                    break;

                case DataObjectToTextStreamer.repBulkData:
                    this.WriteIBulkData(attrVal);
                    break;

                // Package bytes are written exactly like a byte array.
                case DataObjectToTextStreamer.repPackageByte:
                    this.WriteIByteArray(attrVal);                     
                    break;                    
                
                // An unknown representation code aborts the write with FailException. Text already
                // appended remains in the buffer.
                default:
                    throw new FailException("no method to write attribute of type " + repStr);
            }
            this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);        
            this.b.Append(DataObjectToTextStreamer.bufferedEol);            
        }

        /// <summary>
        /// Method for checking whether the attribute with the input tagNumber is in the tag list
        /// </summary>
        /// <param name="tagsArray"></param>
        /// <param name="tag"></param>
        /// <returns>true if the tagNumber is  in the list</returns>
        private bool ShouldFilter(uint[] tagsArray, uint tag)
        {            
            bool result = false;
            if (tagsArray != null)
            {       // binary search
                // Array.BinarySearch returns a non-negative index only on a hit. A miss gives the
                // bitwise complement of the insertion point, which is always negative. The array
                // must already be sorted ascending, which WriteIDataObject ensures.
                int success = Array.BinarySearch(tagsArray, tag); 
                result = (success > -1);
            }
            return result;
        }

        /// <summary>
        /// Writes an unsigned array with bytes as hex
        /// </summary>
        /// <param name="bytes">The bytes to write</param>
        private void WriteByteArray(byte[] bytes, int maxLen)
        {
            this.b.Append(DataObjectToTextStreamer.bufferedEol);
            this.IncreaseIndentation();
            int totalBytes = maxLen;
            // maxLen is clamped to the array length, so a reader reporting more bytes than the
            // buffer holds writes only what the buffer contains.
            if (totalBytes > bytes.Length)
            {
                totalBytes = bytes.Length;
            }
            // Each byte takes about three characters (two digits and a space), so the builder is
            // presized to avoid regrowth.
            StringBuilder sb = new StringBuilder(3 * totalBytes);
            // Bytes are written 16 per line, separated by single spaces with no trailing space.
            // For 20 bytes this gives one line of 16 and one line of 4.
            for (int c1 = 0; c1 < totalBytes; c1 += 16)
            {                                
                // Indentation goes straight to the output buffer, but the bytes collect in sb and
                // are appended only after the loop. With more than one line, all indentation is
                // therefore emitted before the byte text.
                this.WriteIndentation();
                
                // call the writeline with however many bytes are left.
                int bytesForOneStep = ((c1 + 16) < totalBytes) ? 16 : (totalBytes - c1);
                for (int c2 = 0; c2 < (bytesForOneStep - 1) ; c2++)
                {   
                    Zentevik.EvvaVex.Private.Base.Utilities.Convert.ByteToString(bytes[c1 + c2], this.usingHexNumbers, sb);
                    sb.Append(DataObjectToTextStreamer.space);
                }
                
                // This guard skips the final element when a line has no bytes. It cannot trigger
                // inside the loop, since every iteration has at least one byte.
                if (bytesForOneStep > 0)
                {
                    Zentevik.EvvaVex.Private.Base.Utilities.Convert.ByteToString(bytes[c1 + bytesForOneStep - 1], this.usingHexNumbers, sb);
                }
                sb.Append(DataObjectToTextStreamer.eol);    
            }
             
            this.b.Append(sb.ToString());
            this.DecreaseIndentation();
            this.WriteIndentation();
        }

        /// <summary>
        /// Writes an unsigned array with bytes as hex
        /// </summary>
        /// <param name="bytes">The bytes to write</param>
        private void WriteByteArray(byte[] bytes)
        {
            this.WriteByteArray(bytes, bytes.Length);
        }

        /// <summary>
        /// Try to find the largest possible buffer that a given size
        /// </summary>
        /// <param name="size">Desired buffer size</param>
        /// <returns></returns>
        private static byte[] GetBuffer(int size)
        {
            // GetBuffer halves the request after each OutOfMemoryException and rethrows once the
            // size reaches zero. For example, asking for 1,000,000 bytes under memory pressure may
            // yield 500,000, then 250,000 and so on. Callers must use buffer.Length rather than
            // the requested size.
            byte[] buffer = null;
            bool bufferAllocated = false;
            while (!bufferAllocated)
            {
                try
                {   // keep trying to reserve buffer memory
                    buffer = new byte[size];
                    bufferAllocated = true;
                }
                catch (OutOfMemoryException)
                {
                    // Integer halving reaches zero from 1, so an unallocatable request ends in the
                    // rethrow instead of looping forever.
                    size /= 2;
                    if (size == 0) 
                    { // exception caught, but size no longer available for subdivision
                        throw;
                    }
                }                
            }
            return buffer;
        }
        
        /// <summary>
        /// Identification of new syntax flags
        /// </summary>
        /// <value>The value to set</value>
        public virtual bool IsWritingTagNumber
        {
           get 
           {
               return this.writeTagNumber;
           }

           set 
           {
               lock (this)  
               {
                   // Tag numbers are written by default. Turning this off leaves the attribute
                   // name or representation first on the line.
                   this.writeTagNumber = value;
               }
           }
        }

        /// <summary>
        /// Identification of new syntax flags
        /// </summary>
        /// <value>The value to set</value>
        public virtual bool IsWritingRepresentation
        {
            get 
            {
                return this.writingPMSrep;
            }

            set 
            {
                lock (this)  
                {
                    // This controls only the DORLELIO representation string. DICOM representation
                    // output has its own flag.
                    this.writingPMSrep = value;
                }
            }
        }

        /// <summary>
        /// Identification of new syntax flags
        /// </summary>
        /// <value>The value to set</value>
        public virtual void WriteBulkValues(bool doShowBulkValues)
        {            
            // Unlike most setters, this one and IsStreamingIBulkData change the flag without
            // taking the lock. A change made during a write may take effect partway through it.
            this.showBulkDataValues = doShowBulkValues;
        }

        /// <summary>
        /// Indicates whether the streamer will zero out filtered data
        /// </summary>
        /// <Postcondition>return may be true or false.</Postcondition>
        public bool IsFiltering
        {
            get 
            {
                // This returns the stored flag, which the Filtering setter may have left unchanged
                // when it ignored a request.
                return this.filtering;
            }
        }

        public bool Filtering
        {
            set 
            {  
                if (LogEvent.stream.IsOn)
                {
                    // When stream logging is on, the request is logged and dropped, leaving the
                    // flag unchanged, if SystemConstants.BackDoors is set or exactly one of the
                    // two forceEPHITagsFiltering events is on. With stream logging off, the value
                    // is always stored.
                    if (Zentevik.EvvaVex.Private.Base.Utilities.Config.SystemConstants.BackDoors || LogEvent.forceEPHITagsFilteringXOR1.IsOn != LogEvent.forceEPHITagsFilteringXOR2.IsOn)
                    {
                        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.stream, "Ignored setFiltering: " + value);
                        return;
                    }
                }
                this.filtering = value;
            }
        }

        /// <summary>
        /// Indicates whether streaming of Ibulk attribute valuse is true or false
        /// </summary>
        /// <value>The streamibulk flag </value>
        public virtual bool IsStreamingIBulkData
        {
            get 
            {
               return this.showBulkDataValues;
            }

            set 
            {
               this.showBulkDataValues = value;
            }
        }

        /// <summary>
        /// Indicates that hierarchial filters to be used to prevent some children objects stream
        /// </summary>
        /// <value>The type to be used as a varor below which children to be filtered.</value>
        public virtual string LowestObjectType
        {
            get 
            {
                return this.lowestObjectType;
            }

            set 
            {
                // Null disables child filtering by type.
                this.lowestObjectType = value;                
            }
        }

        /// <summary>
        /// Gets and sets a new <code>DataDictionary</code> to be used for translation from tag number to tag names
        /// </summary>       
        /// <value>The new data dictionary containing the tag/name mapping.</value>
        public virtual IDataDictionary Dictionary
        {
            get 
            {
                return this.dataDictionary;
            }

            set 
            {
                lock (this)
                {
                    // The dictionary is read only when attribute names are written. It must be set
                    // before enabling names, or the write throws.
                    this.dataDictionary = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the boolean indicating whether attribute names from dictionary (if any is set) should be part of the output
        /// </summary>
        /// <Postcondition>returns the value that indicates whether attribute names from dictionary should be part of the output</Postcondition>
        /// <value>The new name write status is to be set</value>
        public virtual bool IsWritingAttributeNames
        {
            get 
            {
                return this.writeNames;
            }

            set 
            {
                lock (this)
                {
                    this.writeNames = value;                    
                }
            }
        }

        /// <summary>
        /// Gets and sets the boolean indicating whether the byte array should be streamed in hex.
        /// </summary>
        /// <Postcondition>returns true if the byte array to be streamed in hex format.</Postcondition>
        /// <value>The new Hexflag to be written</value>
        public virtual bool IsUsingHexForBulk
        {
            get 
            {
                return this.usingHexNumbers;
            }

            set 
            {
                lock (this)
                {
                    // This affects only how Convert.ByteToString formats each byte for byte arrays
                    // and bulk data. It has no effect on numeric attributes.
                    this.usingHexNumbers = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the boolean indicating that DICOM representations should be written
        /// </summary>
        /// <Postcondition>returns true if the DICOM representations of the value to be written</Postcondition>
        /// <value>The new flag value to be written</value>
        public virtual bool IsWritingDICOMRepresentation
        {
            get 
            {
                return this.writingDICOMrep;
            }

            set 
            {
                lock (this)
                {
                    this.writingDICOMrep = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the prefix, relative or absolute path to the bulk data location
        /// </summary>
        /// <Postcondition>returns the prefix,relative or absolute path to the bulk data file location</Postcondition>
        /// <value>The new BulkDataPrefix  is to be used for assembling the IBulk data</value>
        public virtual string BulkDataPrefix
        {
            get 
            {
                // Bulk data is only written inline or summarised, so no prefix is used. The getter
                // always returns null and the setter ignores its value.
                return null;
            }

            set 
            {
            }
        }
        
        /// <summary>
        /// Writes an array of Dataobjects to a stream (also envelops the objects in the array in '{' and '}' outside each object and inside as well)
        /// </summary>
        /// <param name="outStream">the stream into which the objects are serialized into</param>
        /// <param name="dataObjects">The array of dataobjects whose state is to be serialized</param>
        /// <Precondition>outStream != null</Precondition>
        /// <Precondition>dataObjects != null</Precondition>
        public void WriteDataObjectArray(Stream outStream, IDataObjectArray dataObjects)
        {
            lock (this)
            {
                this.b.Reset();
                this.b.ByteOutputStream = new Zentevik.EvvaVex.Private.Base.Utilities.IO.StreamToByteOutputStreamConverter(outStream);
                // Indentation is zero after Reset, assuming the level returned to zero after the
                // previous write. An exception mid-write would leave the level raised.
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);

                // Array writes stream children but not ROIDs. The outer braces wrap the whole
                // array, and each element adds its own braces.
                this.WriteIDataObjectArray(dataObjects, true, false);

                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                this.b.Flush();
            }
        }

        /// <summary>
        /// Writes an array of Dataobjects to a text writer (also envelops the objects in the array in '{' and '}' outside each object and inside as well)
        /// </summary>
        /// <param name="textWriter">the writer into which the objects are serialized into</param>
        /// <param name="dataObjects">The array of dataobjects whose state is to be serialized</param>
        /// <Precondition>textWriter != null</Precondition>
        /// <Precondition>dataObjects != null</Precondition>
        public void WriteDataObjectArray(TextWriter textWriter, IDataObjectArray dataObjects)
        {
            lock (this)
            {
                this.b.Reset();
                this.b.SetTextWriter(textWriter);
                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedOpeningBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);

                this.WriteIDataObjectArray(dataObjects, true, false);

                this.WriteIndentation();
                this.b.Append(DataObjectToTextStreamer.bufferedClosingBrace);
                this.b.Append(DataObjectToTextStreamer.bufferedEol);
                this.b.Flush();
            }
        }
    }
}

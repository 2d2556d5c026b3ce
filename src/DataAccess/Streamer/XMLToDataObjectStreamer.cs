/*
 * Builds an in-memory tree of data objects from XML, read from a stream or a text reader. ParseXML
 * walks the nodes with XmlTextReader and calls StartElement, Characters, IgnorableWhitespace and
 * EndElement. Object elements create objects and attach them to a CHILDREN parent, an Array list
 * or an enclosing Attribute. At each Attribute close, the buffered text becomes a typed value,
 * with its value representation taken from the element or from the dictionary. Per-element context
 * is saved by PushState and restored by PopState, using static pools of State objects and
 * attribute arrays guarded by cacheLock. Include files are read by a fresh streamer, and EXPAND,
 * ALIAS and ALIASES change process environment variables.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;

using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit;
using System.Xml;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    /// <summary>
    /// Class that converts XML into a DataObjectRoot hierarchical model.
    /// </summary>
    public class XMLToDataObjectStreamer : IBrokerContext, IDataObjectInputStream, IDataObjectInputStreamCtl, IDataObjectInputTextReader, IDataObjectFactory, IDataObjectArrayStreamReader
    {
        #region Private/Protected Types

        /// <summary>
        /// Types of attributes that may be placed within a XML element.
        /// </summary>
        private enum AttributeKeys : int
        {
            /// <summary>
            /// Each member from enumName to enumDictionary is an index into the attrDescriptions
            /// array, which is allocated with enumLast slots, so a new key must be added before
            /// enumLast. enumInvalid is negative and cannot serve as an index. enumExpand,
            /// enumEnableExpand and enumAlias have slots, but FillAttributeDescriptions acts on
            /// them at once and never stores them in the array.
            /// </summary>
            enumName = 0,
            enumGroup,
            enumElement,
            enumDorlelioVr,
            enumDicomVr,
            enumObjectType,
            enumRoid,
            enumValue,
            enumInclude,
            enumExpand,
            enumEnableExpand,
            enumAlias,
            enumDictionary,
            enumLast,
            enumInvalid = -1
        }

        /// <summary>
        /// Snapshot of the per-element fields that PushState saves and PopState restores. The
        /// parent links form a stack whose top is parentState. Instances are recycled through the
        /// static stateCache instead of being reallocated for every element.
        /// </summary>
        private class State
        {
            /// <summary>
            /// Next-outer saved state; PopState makes this the new parentState, and it is null for
            /// the outermost saved state.
            /// </summary>
            internal State parent;
            internal Public.Interfaces.DataAccess.DataObject.IDataObject dataObject;
            internal string[] attrDescriptions;
            internal bool isAttribute;
            /// <summary>
            /// CHILDREN parent that was active when the state was saved; PopState copies it back
            /// into the streamer's parentOfChildren field.
            /// </summary>
            internal Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject parentOfChildren;
            /// <summary>
            /// Array list that was active when the state was saved. StartElement also writes a new
            /// Array list in here directly, so that PopState at the end of the Array element hands
            /// that list to the enclosing element instead of discarding it.
            /// </summary>
            internal ArrayList dataObjectArray;
            /// <summary>
            /// Entries recorded by EXPAND on the enclosing element, kept aside while a nested
            /// element records its own entries in a fresh list.
            /// </summary>
            internal ArrayList environmentRollback;
            private bool environmentExpand;

            public bool EnvironmentExpand
            {
                get { return environmentExpand; }
                set { environmentExpand = value; }
            }
        }

        #endregion Private/Protected Types

        #region Private/Protected Fields

        /// <summary>
        /// Separates the entries of EXPAND, ALIAS and ALIASES text, so "A=1;B=2" and the same two
        /// entries on separate lines both give two assignments.
        /// </summary>
        private static char[] splitEnvironmentLines = new char[] { ';', '\n' };
        /// <summary>
        /// The first '=' or '?' in an entry decides its form: "KEY=value" assigns, while
        /// "KEY?+rest" or "KEY?-rest" applies rest only under a condition on KEY.
        /// </summary>
        private static char[] splitValue = new char[] { '=', '?' };
        /// <summary>
        /// Splits an include reference such as "file.xml?+VAR?-OTHER" into the file name followed
        /// by its conditions.
        /// </summary>
        private static char[] splitInclude = new char[] { '?' };
        /// <summary>
        /// Splits INCLUDES text into one file per line; a "\r\n" pair yields an empty entry between
        /// the two characters, which the Trim and length check in EndElement skip.
        /// </summary>
        private static char[] splitOnLine = new char[] { '\r', '\n' };
        /// <summary>
        /// Accumulates the character data of the element being read. StartElement and EndElement
        /// both clear it, so it holds only text that follows the latest element start.
        /// </summary>
        private StringBuilder valueStringBuffer;
        /// <summary>
        /// Set when a whitespace node follows some text, so that the next text chunk is preceded by
        /// exactly one space.
        /// </summary>
        private bool valueAppendSpace;

        /// <summary>
        /// Object created by the latest object element, restored by PopState at each element end.
        /// When the document ends it holds the root object that ReadDataObject returns, and it is
        /// also the target of attribute values.
        /// </summary>
        private IDataObject currentDataObject;

        // Values of the attributes of the current XML element.
        private string[] attrDescriptions;

        // Is the current element an attribute of a dataObject?
        private bool isAttribute;

        /// <summary>
        /// When non-null, new object elements are added as children of this object; CHILDREN sets
        /// it, and Attribute and Array clear it.
        /// </summary>
        private IHierarchicalDataObject parentOfChildren;
        /// <summary>
        /// Starting value for parentOfChildren, copied in by Reset before each parse; set only
        /// through SetIncludeContext, so a nested include reader attaches its top-level objects to
        /// the includer's parent.
        /// </summary>
        private IHierarchicalDataObject parentOfChildrenContext;

        /// <summary>
        /// When non-null, new object elements are appended to this list instead of being added as
        /// children; it takes precedence over parentOfChildren in StartElement.
        /// </summary>
        private ArrayList dataObjectArray;
        /// <summary>
        /// Starting value for dataObjectArray, copied in by Reset; set through SetIncludeContext so
        /// that objects from an included file go into the includer's Array list.
        /// </summary>
        private ArrayList dataObjectArrayContext;

        // If using environment variables, rollback changed or discard temporal environment variables
        // when current XML context is finished.  Only applies when environmentExpand is true.
        private ArrayList environmentRollback;
        /// <summary>
        /// Starting value for environmentExpand, copied in by Reset, which lets an included file
        /// inherit the includer's expansion setting.
        /// </summary>
        private bool environmentExpandContext;

        // If true, allows environment variable expansion
        private bool environmentExpand;

        #region Output Caching
        // Cache all output parameters and return those cached objects
        // This limits number of allocations and makes life easier on garbage collection
        private readonly string[] stringArrayCache;
        /// <summary>
        /// Each array has one slot and is reused for every scalar value of its type, so each Set
        /// call for a scalar receives the same array object with only element 0 changed.
        /// </summary>
        private readonly short[] shortArrayCache;
        private readonly ushort[] ushortArrayCache;
        private readonly int[] intArrayCache;
        private readonly uint[] uintArrayCache;
        private readonly long[] longArrayCache;
        private readonly float[] floatArrayCache;
        private readonly double[] doubleArrayCache;
        private readonly Public.Interfaces.DataAccess.DataObject.IDataObject[] dataObjectArrayCache;
        #endregion

        // Set of cached state objects
        private static readonly object cacheLock = new object();
        /// <summary>
        /// Shared by all instances; it is only touched inside lock (cacheLock) because streamers on
        /// different threads dequeue and enqueue at the same time.
        /// </summary>
        private static readonly Queue stateCache = new Queue();

        // Set of cached attribute description caches
        private static readonly Queue attrDescriptionsCache = new Queue();

        /// <summary>
        /// Top of the saved-state stack. It is null until the first element is pushed and again
        /// after the outermost pushed element ends.
        /// </summary>
        private State parentState;

        /// <summary>
        /// Never null after the setter runs. When it is this instance, CreateDataObject(string,
        /// dictionary) may bypass it for unknown types, but it always goes through it for known
        /// ones.
        /// </summary>
        private IDataObjectFactory factory;
        /// <summary>
        /// Chooses the path in CreateDataObject(string): true creates through the broker, and false
        /// creates through DataItemsFactoryUtil with the dictionary. Each read entry point sets it
        /// before parsing.
        /// </summary>
        private bool createIDataObject;
        private IDataDictionary dictionary;
        /// <summary>
        /// Lazily built set of object type names that appear nested in the dictionary's attribute
        /// definitions. It is cleared when Dictionary is set, and it is shared in both directions
        /// with include readers so it is only built once per parse tree.
        /// </summary>
        private GenericSet<string> nestedDataObjects;

        /// <summary>
        /// Broker used to create objects and bulk data; its context name is what BrokerContext
        /// reports and what include readers inherit.
        /// </summary>
        private Broker broker;

        // Nesting level used when logging the tree of read data objects.
        private int showTreeLevel;

        // Controls the place where files are loaded from.
        // If the preferred search folder is filled, the system will always look at that
        // location first before looking in the assembly, allowing an override in the
        // default values that are set.
        private string preferredSearchFolder = Wall.RootGetString("XMLToDataObjectStreamer", "PreferedSearchFolder");
        #endregion Private/Protected Fields

        #region Constructor/Destructors

        /// <summary>
        /// Sets up the reusable buffers, makes this instance its own factory and binds the
        /// "DEFAULT" broker context; Dictionary stays null until it is set.
        /// </summary>
        public XMLToDataObjectStreamer()
        {
            // The buffer is reused for every element, so its capacity is only a starting size;
            // longer text grows it.
            this.valueStringBuffer = new StringBuilder(1024);

            this.stringArrayCache = new string[1];
            this.shortArrayCache = new short[1];
            this.ushortArrayCache = new ushort[1];
            this.intArrayCache = new int[1];
            this.uintArrayCache = new uint[1];
            this.longArrayCache = new long[1];
            this.floatArrayCache = new float[1];
            this.doubleArrayCache = new double[1];
            this.dataObjectArrayCache = new Public.Interfaces.DataAccess.DataObject.IDataObject[1];

            // Self-reference as default factory, so that CreateDataObject(string, dictionary) ends
            // in this class's CreateDataObject(string) unless a custom factory is set.
            this.factory = this;
#pragma warning disable 613
            this.broker = Broker.GetBroker("DEFAULT");
#pragma warning restore 613

#pragma warning disable 612
            if (LogEvent.parser.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("XMLToDataObjectStreamer()", 0);
            }
        }

        #endregion Constructor/Destructors

        #region Public Methods/Properties

        #region IDataObjectInputStreamCtl Members

        /// <summary>
        /// Allows adjusting the Dictionary used on the output data.
        /// </summary>
        public IDataDictionary Dictionary
        {
            get
            {
                // The fallback only reaches callers of this getter. Internal code reads the
                // dictionary field directly, so a null field is passed as null to object creation
                // and dictionary lookups; ReadXmlFile uses the getter, so include readers receive
                // the fallback dictionary.
                if (this.dictionary == null)
                {
                    return DAIDictionaryUtil.PIIMDictionary;
                }
                return this.dictionary;
            }
            set
            {
                lock (this)
                {
                    this.dictionary = value;
                    // The cached nested-type set was built from the old dictionary, so it is
                    // discarded and rebuilt on the next unknown type.
                    this.nestedDataObjects = null;
                }
            }
        }

        /// <summary>
        /// Allows deciding what dataObject types should be created, allowing for 
        /// instantion of custom DataObjects.
        /// </summary>
        public IDataObjectFactory DataObjectFactory
        {
            get
            {
                return this.factory;
            }
            set
            {
                lock (this)
                {
                    this.factory = value;
                    if (this.factory == null)
                    {
                        this.factory = this;	// Allow explicit setting to null to come back to default.
                    }
                }
            }
        }
        #endregion IDataObjectInputStreamCtl Members

        #region IDataObjectInputStream Members

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="input">The stream to read from.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="FailException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        public IDataObject ReadDataObject(Stream input)
        {
            // Defaults to broker-based creation, in which objects come from the broker and are
            // initialised with their type name.
            return this.ReadDataObject(input, true);
        }

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="input">The stream to read from.</param>
        /// <param name="createDataObject">If false, then only create IDataObjectTypes.  If true, use factory to create the type.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="FailException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        private IDataObject ReadDataObject(Stream input, bool createDataObject)
        {
            String currentXMLSource;
            lock (this)
            {
                // The source name appears only in log and exception messages; for a FileStream it
                // is the file path, and otherwise it is whatever ToString returns for the stream.
                if (input is FileStream)
                {
                    currentXMLSource = ((FileStream)input).Name;
                }
                else
                {
                    currentXMLSource = input.ToString();
                }

                // Must be set before parsing because CreateDataObject(string) reads it for every
                // object element. The lock keeps concurrent reads on one instance from overwriting
                // it and the parse fields.
                this.createIDataObject = createDataObject;
                return this.ReadDataObject(input, currentXMLSource);
            }
        }
        #endregion IDataObjectInputStream Members

        #region IDataObjectInputTextReader Members

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="reader">The reader provides the stream to read from.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="FailException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        public IDataObject ReadDataObject(TextReader reader)
        {
            return this.ReadDataObject(reader, true);
        }

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="reader">The reader provides the stream to read from.</param>
        /// <param name="createDataObject">If false, then only create IDataObjectTypes.  If true, use factory to create the type.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="FailException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        private IDataObject ReadDataObject(TextReader reader, bool createDataObject)
        {
            String currentXMLSource;
            lock (this)
            {
                currentXMLSource = reader.ToString();
                this.createIDataObject = createDataObject;
                return this.ReadDataObject(reader, currentXMLSource);
            }
        }

        #endregion

        #region IDataObjectInputStreamHierarchical Members

        /// <summary>
        /// Reads with dictionary-based creation and requires a hierarchical root. Any other result,
        /// including null, ends in a FailException built by Warn. The nested lock in ReadDataObject
        /// is taken by the same thread, which Monitor allows.
        /// </summary>
        public IHierarchicalDataObject ReadHierarchicalDataObject(Stream input)
        {
            lock (this)
            {
                this.createIDataObject = false;
                IDataObject dataObject = this.ReadDataObject(input, false);
                if (dataObject is IHierarchicalDataObject)
                {
                    return (IHierarchicalDataObject)dataObject;
                }
                throw this.Warn("DataObject is not a HierarchicalDataObject", null, dataObject, 0, 0, input.ToString());
            }
        }

        public IHierarchicalDataObject ReadHierarchicalDataObject(TextReader reader)
        {
            lock (this)
            {
                this.createIDataObject = false;
                IDataObject dataObject = this.ReadDataObject(reader, false);
                if (dataObject is IHierarchicalDataObject)
                {
                    return (IHierarchicalDataObject)dataObject;
                }
                throw this.Warn("DataObject is not a HierarchicalDataObject", null, dataObject, 0, 0, reader.ToString());
            }
        }

        #endregion
        #region IDataObjectInputStreamPersistent Members

        /// <summary>
        /// Also used by ReadXmlFile for PersistentDataObject includes. It requires the root object
        /// to implement IPersistentDataObject and otherwise throws the FailException returned by
        /// Warn.
        /// </summary>
        public IPersistentDataObject ReadPersistentDataObject(Stream input)
        {
            lock (this)
            {
                this.createIDataObject = false;
                IDataObject dataObject = this.ReadDataObject(input, false);
                if (dataObject is IPersistentDataObject)
                {
                    return (IPersistentDataObject)dataObject;
                }
                throw this.Warn("DataObject is not PersistentDataObject", null, dataObject, 0, 0, input.ToString());
            }
        }

        public IPersistentDataObject ReadPersistentDataObject(TextReader reader)
        {
            lock (this)
            {
                this.createIDataObject = false;
                IDataObject dataObject = this.ReadDataObject(reader, false);
                if (dataObject is IPersistentDataObject)
                {
                    return (IPersistentDataObject)dataObject;
                }
                throw this.Warn("DataObject is not PersistentDataObject", null, dataObject, 0, 0, reader.ToString());
            }
        }
        #endregion

        #region IBrokerContext Members

        ///<summary>
        /// Property which defines the context in which to broker classes.
        ///</summary>
        ///<value type="string">
        /// Is the string which separates groups of mappings of interfaces to implementation.
        /// Two mappings are default in DORLELIOBase: 'DEFAULT'=InUse (backward compatibility) and 'PUBLIC'=Public.
        /// 'SIM' is a third, being the mapping in PiimSelfTest to the simulation code.
        /// </value>
        public string BrokerContext
        {
            // Returns the name of the bound broker context; the setter rebinds the broker used for
            // later object and bulk-data creation.
            get
            {
                if (this.broker != null)
                {
                    return this.broker.ContextName;
                }
                return null;
            }
            set
            {
#pragma warning disable 613
                this.broker = Broker.GetBroker(value);
#pragma warning restore 613
            }
        }
        #endregion IBrokerContext Members

        #region IDataObjectStreamParseHandler Members

        /// <summary>
        /// Notification of the start of an element.
        /// </summary>
        /// <param name="localName">Name of element being started.</param>
        /// <param name="lineNumber">Line number in the document containing the element.</param>
        /// <param name="columnNumber">Column number in the document containing the element.</param>
        /// <param name="currentXMLSource">Name of the currently processed XML file.</param>
        public void StartElement(String localName, int lineNumber, int columnNumber, String currentXMLSource)
        {
            // Called by ParseXML after PushState and after the element's attributes are stored, so
            // GetAttributeDescription here sees this element's own attributes. The SystemException
            // handler at the end logs the failure with the current position and rethrows the
            // original exception.
            try
            {
#pragma warning disable 612
                if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
                {
                    this.LogAtLine(
                            "StartElement(" + localName + ", "
                            + this.CreateXmlElementLogString(localName) + ", "
                            + lineNumber + ", " + columnNumber + ")"
                            , lineNumber);
                }

                // Any text before this element belongs to the previous element, so it is dropped
                // here.
                this.valueStringBuffer.Length = 0;

                bool createDataObject = false;
                bool forcePersistent = false;
                // Object elements inside an Attribute are neither children nor array entries.
                // Clearing both targets makes them reach the attribute's owner through parentState
                // at EndElement instead.
                if (localName == "Attribute")
                {
                    this.isAttribute = true;
                    this.parentOfChildren = null;
                    this.dataObjectArray = null;
                }
                else if (localName == "PersistentDataObject")
                {
                    // Forces the ROID check below and makes an included file be read through
                    // ReadPersistentDataObject.
                    createDataObject = true;
                    forcePersistent = true;
                }
                else if (localName == "DataObject")
                {
                    createDataObject = true;
                }
                else if (localName == "HierarchicalDataObject")
                {
                    createDataObject = true;
                }
                else if (localName == "CHILDREN")
                {
                    // The object open just outside CHILDREN becomes the parent of the following
                    // object elements; it must implement IHierarchicalDataObject. If it does not,
                    // the cast throws a SystemException, which the handler below logs and
                    // rethrows.
                    this.parentOfChildren = (IHierarchicalDataObject)this.parentState.dataObject;
                    this.dataObjectArray = null;
                }
                else if (localName == "Array")
                {
                    // Objects inside the Array are collected here. Storing the same list in the
                    // saved state lets it survive PopState, so the enclosing Attribute can read it
                    // as a DATAOBJECT_ARRAY value.
                    this.dataObjectArray = new ArrayList();
                    if (this.parentState != null)
                    {
                        this.parentState.dataObjectArray = this.dataObjectArray;
                    }
                    this.parentOfChildren = null;
                }
                else if (localName == "INCLUDES" || localName == "ALIASES")
                {
                    // Don't allocate anything when starting alias or include .
                }
                else
                {
                    throw this.Warn("Unknown localName: " + localName, null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
                if (createDataObject == true)
                {
                    // An INCLUDE attribute on an object element replaces inline creation: the
                    // element's own ObjectType and VALUE are ignored, and the object comes from
                    // the referenced file. ParseIncludeLine returns null when a condition rules
                    // the file out, which falls through to inline creation.
                    string include = this.GetAttributeDescription(AttributeKeys.enumInclude);
                    include = this.ParseIncludeLine(include);
                    if (!string.IsNullOrEmpty(include))
                    {
                        // The nested reader receives the current parent and array as its include
                        // context, so it attaches its own top-level object there; that is why this
                        // branch does not add the result again.
                        this.currentDataObject = this.ReadXmlFile(include, forcePersistent, this.parentOfChildren,
                                                                  this.dataObjectArray, lineNumber, columnNumber, currentXMLSource);
                    }
                    else
                    {
                        // VALUE="NULL" on an object element stands for "no object", which leaves
                        // currentDataObject null. Any other value, or none, creates an object of
                        // the given ObjectType.
                        String value = this.GetAttributeDescription(AttributeKeys.enumValue);
                        // Indicates that null part of dictionary is being specified
                        if (value == null || value != "NULL")
                        {
                            String objectType = this.GetAttributeDescription(AttributeKeys.enumObjectType);
                            this.currentDataObject = this.CreateDataObject(objectType, this.dictionary);
                            if (forcePersistent)
                            {
                                // A PersistentDataObject must carry a ROID attribute and the
                                // created object must implement IPersistentDataObjectInit to
                                // receive it; otherwise a FailException stops the parse.
                                String roid = this.GetAttributeDescription(AttributeKeys.enumRoid);
                                if (roid == null)
                                {
                                    throw this.Warn("No roid specified: " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid), null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                                }
                                if (!(this.currentDataObject is IPersistentDataObjectInit))
                                {
                                    throw this.Warn("No interface to set roid " + PatientAnonymization.AnonymizePatientInfoForDeployment(roid), null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                                }
                                ((IPersistentDataObjectInit)this.currentDataObject).ROID = roid;
                            }
                        }
                        else
                        {
                            this.currentDataObject = null;
                        }
#pragma warning disable 612
                        if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
                        {
                            this.LogAtLine("Created dataObject: " + this.currentDataObject, lineNumber);
                        }

                        if (this.currentDataObject == null)
                        {
                            this.Warn("DataObject Expected", null, null, lineNumber, columnNumber, currentXMLSource);
                        }

                        // The array target wins over the CHILDREN parent. When both are null, as
                        // for the root object or an object inside an Attribute, nothing is
                        // attached here and the object is picked up later through
                        // currentDataObject or parentState.
                        if (this.dataObjectArray != null)
                        {
                            this.dataObjectArray.Add(this.currentDataObject);
                        }
                        else if (this.parentOfChildren != null)
                        {
                            // Links both directions, adding the child to the parent and setting
                            // the child's Parent. Any failure, including a null object from
                            // VALUE="NULL" or a type without IHierarchicalDataObjectModify,
                            // becomes a FailException naming the position.
                            try
                            {
                                ((IHierarchicalDataObjectModify)this.parentOfChildren).AddChild(this.currentDataObject);
                                ((IHierarchicalDataObjectModify)this.currentDataObject).Parent = this.parentOfChildren;
                            }
                            catch (Exception ex)
                            {
                                string warningMsg = "Could not add child";
                                throw this.Warn(warningMsg, ex, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                this.Warn("StartElement() Exception", ex, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                throw;
            }
        }

        /// <summary>
        /// Notification of the end of an element.
        /// </summary>
        /// <param name="localName">Name of element being ended.</param>
        /// <param name="lineNumber">Line number in the document containing the element.</param>
        /// <param name="columnNumber">Column number in the document containing the element.</param>
        /// <param name="currentXMLSource">Name of the currently processed XML file.</param>
        public void EndElement(String localName, int lineNumber, int columnNumber, String currentXMLSource)
        {
            // The outer finally runs even when the element's processing throws, so the environment
            // is restored and the state stack stays balanced with PushState on every path.
            try
            {
                try
                {
#pragma warning disable 612
                    if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
                    {
                        this.LogAtLine(
                                "EndElement(" + localName + ", "
                                + lineNumber + ", " + columnNumber + ")"
                                , lineNumber);
                    }

                    if (localName == "Attribute")
                    {
                        // The end of an Attribute element is where its buffered text, or a nested
                        // object or array, is converted and stored on the owning object.
                        this.ReadIPMSDataAttribute(lineNumber, columnNumber, currentXMLSource);
                    }
                    else if (localName == "PersistentDataObject"
                            || localName == "DataObject"
                            || localName == "HierarchicalDataObject")
                    {
                        // An object element that ended directly inside an Attribute writes itself
                        // into the saved state. PopState then restores it as currentDataObject,
                        // and ReadIPMSDataAttribute finds it there at the Attribute end.
                        if (this.dataObjectArray == null
                                && this.parentOfChildren == null
                                && this.isAttribute)
                        {
                            IDataObject dataObject = this.currentDataObject;
                            this.parentState.dataObject = dataObject;
                        }
                    }
                    else if (localName == "CHILDREN"
                            || localName == "Array")
                    {
                        // Restoration of state of things will be restored by PopState()
                        // at end of method.
                    }
                    else if (localName == "INCLUDES")
                    {
                        // Each non-empty trimmed line of the INCLUDES text names one file, which
                        // passes through ParseIncludeLine. The files are read as persistent
                        // objects exactly when a CHILDREN parent is active. When INCLUDES is the
                        // document root no state was pushed, so the last included object stays in
                        // currentDataObject as the parse result.
                        String[] includes = valueStringBuffer.ToString().Split(splitOnLine);
                        for (int i = 0; i < includes.Length; i++)
                        {
                            String include = includes[i].Trim();
                            if (include.Length > 0)
                            {
                                include = this.ParseIncludeLine(include);
                                if (!string.IsNullOrEmpty(include))
                                {
                                    currentDataObject = this.ReadXmlFile(include,
                                                                         !(this.parentOfChildren == null),
                                                                         this.parentOfChildren, this.dataObjectArray,
                                                                         lineNumber, columnNumber, currentXMLSource);
                                }
                            }
                        }
                    }
                    else if (localName == "ALIASES")
                    {
                        // ALIASES text is applied like EXPAND entries but not recorded for
                        // rollback, so its variables stay set after the element ends.
                        this.UpdateEnvironmentValues(this.valueStringBuffer.ToString(), false);
                    }
                    else
                    {
                        throw this.Warn("Unknown localName: " + localName, null, currentDataObject, lineNumber, columnNumber, currentXMLSource);
                    }
                    this.valueStringBuffer.Length = 0;
                }
                catch (SystemException ex)
                {
                    this.Warn("EndElement() RuntimeException", ex, currentDataObject, lineNumber, columnNumber, currentXMLSource);
                    throw;
                }
            }
            finally
            {
                // It is safe to call this multiple times, so catching the rollback statement
                // at this level will protect against two things: 1) checking to see if it is 
                // okay to call Rollback each time in the above code actually takes about as 
                // long as it does to just call StringBuilder with an empty setup, and the 
                // reaching the finally this code guarantees resetting the environment to 
                // what it was before if the call ended prematurely.
                try
                {
                    // Rollback must come before PopState: environmentRollback still holds this
                    // element's entries here, and PopState replaces it with the enclosing
                    // element's list.
                    this.RollbackEnvironment();
                }
                catch
                {
                    // One could log here, but the message would be unclear.  For convenience the
                    // method catches its own exceptions.
                }
                // Restores the enclosing element's context. It does nothing when no state was
                // pushed for this element, which is the case for elements seen while no object
                // existed yet.
                this.PopState();
            }
        }

        /// <summary>
        /// Notification of a set of character data.
        /// </summary>
        /// <param name="s">The actual character data.</param>
        /// <param name="lineNumber">Line number in document which as the data.</param>
        public void Characters(String s, int lineNumber)
        {
            // Text chunks split by whitespace nodes are joined with a single space, and leading
            // whitespace is dropped. For example, text "1", a whitespace node, then text "2" gives
            // "1 2", while a whitespace node before "1" adds nothing.
            if (this.valueStringBuffer.Length == 0)
            {
                this.valueAppendSpace = false;
            }
            else if (this.valueAppendSpace == true)
            {
                this.valueStringBuffer.Append(' ');
                this.valueAppendSpace = false;
            }
            this.valueStringBuffer.Append(s);
#pragma warning disable 612
            if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("Characters(" + s + ", " + lineNumber + ") = [" + this.valueStringBuffer + "]", lineNumber);
            }
        }

        /// <summary>
        /// Notification of ignorable whitesapce.
        /// </summary>
        /// <param name="lineNumber">Line number in document which contains the ignorable whitespace.</param>
        public void IgnorableWhitespace(int lineNumber)
        {
            // Only records that a separator is owed; the space itself is written by the next
            // Characters call, so whitespace after the last chunk never reaches the buffer.
            if (this.valueAppendSpace == false && this.valueStringBuffer.Length > 0)
            {
                this.valueAppendSpace = true;
            }
#pragma warning disable 612
            if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("IgnorableWhitespace(" + lineNumber + ")", lineNumber);
            }
        }
        #endregion IDataObjectStreamParseHandler Members

        #region IDataObjectStreamParse Members

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="input">The stream to read from.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="IDataObjectStreamParseException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        public IDataObjectArray ReadDataObjectArray(Stream input)
        {
            // Parses with broker-based creation and returns the collected array rather than a
            // single root object.
            return this.ReadDataObjectArray(input, true);
        }

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="input">The stream to read from.</param>
        /// <returns>The dataObject read.</returns>
        /// <param name="createDataObject">If false, then only create IDataObjectTypes.  If true, use factory to create the type.</param>
        /// <exception cref="IDataObjectStreamParseException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        private IDataObjectArray ReadDataObjectArray(Stream input, bool createDataObject)
        {
            String currentXMLSource;
            lock (this)
            {
                if (input is FileStream)
                {
                    currentXMLSource = ((FileStream)input).Name;
                }
                else
                {
                    currentXMLSource = input.ToString();
                }
                this.createIDataObject = createDataObject;
                // The result is built from dataObjectArray after parsing. It is non-null only when
                // the document's root is an Array element, or when an include context supplied a
                // list.
                return this.ReadDataObjectArray(input, currentXMLSource);
            }
        }

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="reader">The reader provides the stream to read from.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="IDataObjectStreamParseException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        public IDataObjectArray ReadDataObjectArray(TextReader reader)
        {
            return this.ReadDataObjectArray(reader, true);
        }

        /// <summary>
        /// Reads a DataObject (may be hierarchical) from the passed input stream.
        /// </summary>
        /// <param name="reader">The reader provides the stream to read from.</param>
        /// <param name="createDataObject">If false, then only create IDataObjectTypes.  If true, use factory to create the type.</param>
        /// <returns>The dataObject read.</returns>
        /// <exception cref="IDataObjectStreamParseException">if a parse error occurs (the Exception contains the
        /// actually triggered exception).</exception>
        private IDataObjectArray ReadDataObjectArray(TextReader reader, bool createDataObject)
        {
            String currentXMLSource;
            lock (this)
            {
                currentXMLSource = reader.ToString();
                this.createIDataObject = createDataObject;
                return this.ReadDataObjectArray(reader, currentXMLSource);
            }
        }
        #endregion IDataObjectStreamParse Members

        /// <summary>
        /// Optionally expands %NAME% references with PlatformUtil, then treats any remaining pair
        /// of '%' characters as an unresolved name. With expansion on, the unresolved names cause
        /// an XmlException; with expansion off, they only produce a logged warning. The result is
        /// trimmed in both cases. A single unmatched '%' is left in place without complaint.
        /// </summary>
        private string ExpandEnvironmentStringIfNeeded(string source, bool expandNeeded)
        {
            string workingSource;
            if (expandNeeded)
            {
                workingSource = PlatformUtil.ExpandEnvironmentString(source);
            }
            else
            {
                workingSource = source;
            }
            int index = workingSource.IndexOf('%');
            if (index >= 0)
            {
                int index2 = workingSource.IndexOf('%', index + 1);
                if (index2 >= 0)
                {
                    // Collects the text between successive '%' pairs. For example, "%A%\x\%B%"
                    // with A set to "c:" and B unset becomes "c:\x\%B%", and the list is just "B".
                    StringBuilder failureList = new StringBuilder(128);
                    while (index2 >= 0)
                    {
                        if (failureList.Length > 0)
                        {
                            failureList.Append(", ");
                        }
                        failureList.Append(workingSource.Substring(index + 1, index2 - index - 1));
                        index = workingSource.IndexOf('%', index2 + 1);
                        if (index >= 0)
                        {
                            index2 = workingSource.IndexOf('%', index + 1);
                        }
                        else
                        {
                            index2 = -1;
                        }
                    }
                    StringBuilder message = new StringBuilder(256);
                    if (expandNeeded)
                    {
                        message.Append("Expand enabled, could not expand ");
                    }
                    else
                    {
                        message.Append("Expand disabled, did not expand ");
                    }
                    // The unresolved names and the original text are added to the message when
                    // expansion was requested; when it was not, they are added only while
                    // expandEnvVar logging is on.
                    if (expandNeeded || LogEvent.expandEnvVar.isOn)
                    {
                        message.Append(failureList);
                        message.Append(" from ");
                        message.Append(source);
                    }
                    string failMsg = message.ToString();

                    if (expandNeeded)
                    {
#pragma warning disable 612
                        LogEvent.parser.LogFailed(failMsg);
#pragma warning restore 612
                        // XmlException derives from SystemException, so a throw during element
                        // handling is logged by StartElement or EndElement and again by ParseXML
                        // before it reaches the caller.
                        throw new XmlException(failMsg);
                    }
#pragma warning disable 612
                    LogEvent.parser.LogWarning(failMsg);
#pragma warning restore 612
                }
            }
            return workingSource.Trim();
        }

        /// <summary>
        /// Returns the file to include, or null to skip it. The reference is always expanded first,
        /// so an unresolved %NAME% throws. Conditions after '?' are tried in order and the first
        /// one that holds includes the file: "+VAR" if VAR is set, "-VAR" if it is not, "ifexists"
        /// if the resource can be opened, "a=b" if both sides match ignoring case. If no condition
        /// holds, the result is null. For example, "extra.xml?+DEBUG" with DEBUG unset yields null.
        /// </summary>
        private string ParseIncludeLine(string include)
        {
            if (include != null)
            {
                include = this.ExpandEnvironmentStringIfNeeded(include, true);

                int firstParam = include.IndexOf('?');
                // The '?' must come after at least one character, so a reference starting with '?'
                // is not parsed for conditions.
                if (firstParam > 0)
                {
                    // Parse the include line normally for FORCE_ALL_INCLUDES.
                    string[] includeList = include.Split(splitInclude);
                    include = includeList[0];

                    // FORCE_ALL_INCLUDES overrides every condition and always returns the bare
                    // file name.
                    if (PlatformUtil.GetEnvironmentString("FORCE_ALL_INCLUDES") != null)
                    {
                        return include;
                    }

                    for (int i = 1; i < includeList.Length; i++)
                    {
                        string includeCondition = includeList[i];
                        char functionType = includeCondition[0];
                        switch (functionType)
                        {
                            case '+':
                                if (PlatformUtil.GetEnvironmentString(includeList[i].Substring(1)) != null)
                                {
                                    // Found the environment variable, yes, include this file.
                                    return include;
                                }
                                // Didn't find the environment variable, so don't include this file.
                                break;
                            case '-':
                                if (PlatformUtil.GetEnvironmentString(includeList[i].Substring(1)) == null)
                                {
                                    // The variable is missing, yes, include this file.
                                    return include;
                                }
                                // The variable is there, so skip the file.
                                break;
                            default:
                                if ("ifexists".Equals(includeCondition, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The probe stream is opened only to test existence and is
                                    // closed at once; the real read reopens it through ReadXmlFile
                                    // or ParseStringArray.
                                    Stream s = this.GetResourceAsStream(include);
                                    if (s == null)
                                    {
#pragma warning disable 612
                                        LogEvent.parser.LogWarning("Include file " + include + " Not found, ignoring the line");
#pragma warning restore 612
                                        return null;
                                    }
                                    s.Close();
                                    return include;
                                }

                                // Comparison conditions usually come from expansion, so
                                // "%MODE%=fast" with MODE set to Fast becomes "Fast=fast" and
                                // matches. A condition without '=' at index 1 or later matches
                                // nothing.
                                int separatorIndex = includeCondition.IndexOf('=');
                                if (separatorIndex > 0)
                                {
                                    string first = includeCondition.Substring(0, separatorIndex);
                                    string second = includeCondition.Substring(separatorIndex + 1);
                                    if (String.Compare(first, second, true, CultureInfo.InvariantCulture) == 0)
                                    {
                                        return include;
                                    }
                                }
                                break;
                        }
                    }

                    return null;
                }
                // SKIP_MISSING_INCLUDES applies only to references without conditions; a missing
                // file is then logged and skipped instead of failing in ReadXmlFile.
                if (PlatformUtil.GetEnvironmentString("SKIP_MISSING_INCLUDES") != null)
                {
                    Stream s = this.GetResourceAsStream(include);
                    if (s == null)
                    {
#pragma warning disable 612
                        LogEvent.parser.LogWarning("Include file " + include + " not found, ignoring the line");
#pragma warning restore 612
                        return null;
                    }
                    s.Close();
                }
            }
            return include;
        }

        private IDataObject ReadDataObject(Stream stream, String currentXMLSource)
        {
            // The StreamReader detects the encoding from a byte-order mark and otherwise reads
            // UTF-8.
            return this.ReadDataObject(new StreamReader(stream), currentXMLSource);
        }

        /// <summary>
        /// The return value is taken before the finally block runs, so Reset clearing
        /// currentDataObject does not affect it. Reset also runs after a failed parse, which
        /// returns pooled arrays and states and restores the include context.
        /// </summary>
        private IDataObject ReadDataObject(TextReader textReader, String currentXMLSource)
        {
            try
            {
                this.ParseXML(textReader, currentXMLSource);
                return this.currentDataObject;
            }
            finally
            {
                this.Reset();
            }
        }

        private IDataObjectArray ReadDataObjectArray(Stream stream, String currentXMLSource)
        {
            return this.ReadDataObjectArray(new StreamReader(stream), currentXMLSource);
        }

        /// <summary>
        /// Returns null unless the parse left a list in dataObjectArray. With three collected
        /// objects the range set is 0 to 2, since SetElementsRange receives an inclusive end index.
        /// </summary>
        private IDataObjectArray ReadDataObjectArray(TextReader textReader, String currentXMLSource)
        {
            IDataObjectArray result = null;
            try
            {
                this.ParseXML(textReader, currentXMLSource);

                if (this.dataObjectArray != null)
                {
#pragma warning disable 613
                    result = DataItemsFactoryUtil.CreateIDataObjectArray(null);
#pragma warning restore 613
                    result.Init(this.dataObjectArray.Count);
                    result.SetElementsRange(0, this.dataObjectArray.Count - 1, (IDataObject[])this.dataObjectArray.ToArray(typeof(IDataObject)));
                }
            }
            finally
            {
                this.Reset();
            }
            return result;
        }

        // Parses in xml stream.
        private void ParseXML(TextReader textReader, String currentXMLSource)
        {
            // Reset first, so leftovers from an earlier parse cannot leak in and the include
            // context becomes the starting context.
            this.Reset();
            XmlTextReader reader;
            try
            {
                // The install directory, with a trailing backslash added, is the base URI that the
                // XML reader uses to resolve relative external references.
                string basePath = NativeConfiguration.InstallDir;
                if (basePath[basePath.Length - 1] != '\\')
                {
                    basePath = basePath + '\\';
                }
                reader = new XmlTextReader(basePath, textReader);
            }
            catch (ArgumentNullException e)
            {
                throw this.Warn("Error in setting up XMLReader: ", e, this.currentDataObject, 0, 0, currentXMLSource);
            }

#pragma warning disable 612
            if (LogEvent.parser.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("Start parsing document.", 0);
            }


            try
            {
                while (reader.Read() && !reader.EOF)
                {
                    XmlNodeType type = reader.NodeType;
                    switch (type)
                    {
                        case XmlNodeType.Element:
                            {
                                // PushState runs before the new attribute array is taken, so the
                                // saved state keeps the enclosing element's attributes and this
                                // element starts with a fresh or pooled, cleared array.
                                this.PushState();

                                lock (cacheLock)
                                {
                                    if (attrDescriptionsCache.Count == 0)
                                    {
                                        this.attrDescriptions = new string[(int)AttributeKeys.enumLast];
                                    }
                                    else
                                    {
                                        this.attrDescriptions = attrDescriptionsCache.Dequeue() as string[];
                                    }
                                }

                                // All attributes are stored before StartElement runs. An EXPAND or
                                // ENABLE_EXPAND anywhere on the element therefore affects how its
                                // other attributes are expanded when they are read.
                                if (reader.HasAttributes)
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        this.FillAttributeDescriptions(reader.Name, reader.Value, reader.LineNumber, reader.LinePosition, currentXMLSource);
                                    }
                                    // Moves back from the last attribute to the element, so
                                    // LocalName, line position and IsEmptyElement describe the
                                    // element itself.
                                    reader.MoveToElement();
                                }

                                this.StartElement(reader.LocalName, reader.LineNumber, reader.LinePosition, currentXMLSource);
                                // An empty element such as <Attribute .../> produces no EndElement
                                // node, so its end is handled immediately to keep PushState and
                                // PopState paired.
                                if (reader.IsEmptyElement)
                                {
                                    this.EndElement(reader.LocalName, reader.LineNumber, reader.LinePosition, currentXMLSource);
                                }
                                break;
                            }
                        case XmlNodeType.EndElement:
                            {
                                this.EndElement(reader.LocalName, reader.LineNumber, reader.LinePosition, currentXMLSource);
                                break;
                            }

                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            {
                                this.Characters(reader.Value, reader.LineNumber);
                                break;
                            }
                        // Only plain Whitespace nodes count as separators; SignificantWhitespace
                        // and other node kinds reach the default branch and add no text.
                        case XmlNodeType.Whitespace:
                            {
                                this.IgnorableWhitespace(reader.LineNumber);
                                break;
                            }
                        default:
                            {
#pragma warning disable 612
                                if (LogEvent.parser.isOn)
#pragma warning restore 612
                                {
                                    string val = "";
                                    try
                                    {
                                        // Some node kinds do not supply a value, so the log line
                                        // is written without it instead of failing the parse.
                                        val = reader.Value;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        // The value is not available for this node; log without it.
                                    }
                                    this.LogAtLine(Convert.ToString(reader.NodeType) + " reader.Name: " + reader.Name + "reader.Value: " + val,
                                                   reader.LineNumber);
                                }
                                break;
                            }
                    }
                }
            }
            catch (XmlException e)
            {
                // The message reports the reader's position at the point of failure, so the line
                // number points into the document being parsed.
                string logFailedMsg = "Error parsing xml file " + currentXMLSource + "\nLineNumber: " + reader.LineNumber
                                      + "\nReader.Name: " + reader.Name + "\nReader.Value: " + reader.Value
                                      + "\ne.Message: " + e.Message;
#pragma warning disable 612
                LogEvent.parser.LogNonRecoverableError(logFailedMsg, e);
#pragma warning restore 612
                throw;
            }
            finally
            {
                // Runs after both success and failure, so the reader is released before the error
                // propagates.
                reader.Close();
                reader.Dispose();
            }

#pragma warning disable 612
            if (LogEvent.parser.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("End of document reached.", 0);
            }

#pragma warning disable 612
            // The tree dump walks every object recursively and is produced only when parser
            // logging is on and unknown logging is off.
            if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
            {
                this.showTreeLevel = 0;
                this.ShowTree(this.currentDataObject);
            }
        }

        /// <summary>
        /// Used by the streamer to create a DataObject.
        /// </summary>
        /// <param name="dataObjectType">The DataObject type.</param>
        /// <returns>The DataObject created.</returns>
        /// <exception cref="FailException">If the dictionary could not find the attribute.</exception>
        public IDataObject CreateDataObject(String dataObjectType)
        {
            // The broker path creates an empty IDataObject and initialises it with the type name,
            // passing the dictionary as well when the object implements IPkgDataObject. The other
            // path lets DataItemsFactoryUtil build the object from the dictionary under the
            // broker's context name.
            if (this.createIDataObject)
            {
#pragma warning disable 613
                IDataObject dataObject = DataItemsFactoryUtil.CreateIDataObject(this.broker);
#pragma warning restore 613
                if (dataObject is IPkgDataObject)
                {
                    ((IPkgDataObject)dataObject).Init(dataObjectType, this.dictionary);
                }
                else
                {
                    dataObject.Init(dataObjectType);
                }
                return dataObject;
            }
#pragma warning disable 613
            return DataItemsFactoryUtil.CreateDataObject(dataObjectType, this.dictionary, this.broker.ContextName);
#pragma warning restore 613
        }

        /// <summary>
        /// Sets the context while including a file.
        /// </summary>
        /// <param name="parentOfChildren">Parent that receives the included objects as children.</param>
        /// <param name="dataObjectArray">Array that receives the included objects.</param>
        /// <param name="environmentExpand">Whether environment variables are expanded.</param>
        internal void SetIncludeContext(
                IHierarchicalDataObject parentOfChildren,
                ArrayList dataObjectArray,
                bool environmentExpand)
        {
            // Stores values that Reset copies into the working fields at the start of every parse,
            // so they apply to each later read on this instance.
            this.parentOfChildrenContext = parentOfChildren;
            this.dataObjectArrayContext = dataObjectArray;
            this.environmentExpandContext = environmentExpand;
        }

        /// <summary>
        /// Returns the current attribute array and the top saved state to the pools, then restores
        /// the include context. After a balanced parse parentState is already null, so normally
        /// only the root's attribute array is recycled.
        /// </summary>
        private void Reset()
        {
            this.valueStringBuffer.Length = 0;

            lock (cacheLock)
            {
                if (this.attrDescriptions != null)
                {
                    // Pooled arrays must come back all null, because FillAttributeDescriptions
                    // treats any non-null slot as a duplicate attribute.
                    Array.Clear(this.attrDescriptions, 0, this.attrDescriptions.Length);
                    attrDescriptionsCache.Enqueue(this.attrDescriptions);
                }
                this.attrDescriptions = null;

                if (this.parentState != null)
                {
                    stateCache.Enqueue(this.parentState);
                }
                this.parentState = null;
            }

            this.currentDataObject = null;
            this.isAttribute = false;
            this.parentOfChildren = this.parentOfChildrenContext;
            this.dataObjectArray = this.dataObjectArrayContext;
            this.environmentExpand = this.environmentExpandContext;
        }

        /// <summary>
        /// A type that the dictionary defines goes straight to the factory. For an undefined type,
        /// the cached set of nested type names decides: a nested type also goes to the factory,
        /// while any other type is logged and, with the default factory, created without a
        /// dictionary. A null dictionary skips all of these checks.
        /// </summary>
        private IDataObject CreateDataObject(String dataObjectType, IDataDictionary dictionary)
        {
            if (dictionary != null && !dictionary.HasObjectTypeDefinition(dataObjectType))
            {
                if (this.nestedDataObjects == null)
                {
                    // Scans every attribute definition once per dictionary and collects the names
                    // of object types nested under DATAOBJECT or DATAOBJECT_ARRAY attributes.
                    IList attributeList = dictionary.AllAttributeDefinitions;
                    int len = attributeList.Count;
                    this.nestedDataObjects = new GenericSet<String>(len);	// not perfect, but should be sufficient

                    for (int i = 0; i < len; i++)
                    {
                        IDataAttributeDefinition attrDef = (IDataAttributeDefinition)attributeList[i];
                        int attrPMSVR = attrDef.Representation;
                        if (attrPMSVR == DictionaryUtil.DATAOBJECT ||
                                attrPMSVR == DictionaryUtil.DATAOBJECT_ARRAY)
                        {
                            IList childList = attrDef.NestedObjectTypeDefinitions;
                            if (childList != null)
                            {
                                foreach (Object obj in childList)
                                {
                                    IDataObjectTypeDefinition odType = (IDataObjectTypeDefinition)obj;
                                    if (odType != null)
                                    {
                                        this.nestedDataObjects.Add(odType.Name);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!this.nestedDataObjects.Contains(dataObjectType))
                {
#pragma warning disable 612
                    if (LogEvent.dataObject.IsOn)
#pragma warning restore 612
                    {
#pragma warning disable 612
                        LogEvent.dataObject.LogInfo("Object type " + dataObjectType + " not found in the dictionary. It is however being read.");
#pragma warning restore 612
                    }
#pragma warning disable 613
                    // Ignore factories in this case, because they would throw the same message.
                    // Instead, just create the object directly.
                    if (this.factory == (IDataObjectFactory)this)
                    {
                        // With the default factory, the object is created without a dictionary, so
                        // the factory's own dictionary check cannot reject the type.
                        return DataItemsFactoryUtil.CreateDataObject(dataObjectType, null, this.broker);
                    }
#pragma warning restore 613
                }
            }

            return factory.CreateDataObject(dataObjectType);
        }

        /// <summary>
        /// Throws when the object already holds this tag, so each attribute may be given only once
        /// per object. The message carries no line or column because both are passed as 0.
        /// </summary>
        private void CheckPresenceAttribute(IDataObject dataObject, uint tag, String attributeName, String currentXMLSource)
        {
            if (dataObject.HasAttribute(tag))
            {
                throw this.Warn("Attribute already specified: name: " + attributeName + " tag: " + tag, null, 
                    dataObject, 0, 0, currentXMLSource);
            }
        }

        /// <summary>
        /// Resolves the attribute's tag and definition, fixes its value representations, and then
        /// stores a value that depends on the representation. A nested object is linked to the
        /// owner, an Array list becomes an object array, and a STRING_ARRAY with INCLUDE reads
        /// strings from a file. Any other value is parsed from the buffered text.
        /// </summary>
        private void ReadIPMSDataAttribute(int lineNumber, int columnNumber, String currentXMLSource)
        {
            // Check description for attribute name or tag.
            String attrName = this.GetAttributeDescription(AttributeKeys.enumName);
            // Empty Name, Group or Element attributes count as absent, so a blank Group with a
            // valid Name falls back to a lookup by name.
            if (attrName != null && attrName.Length == 0)
            {
                attrName = null;
            }

            String strGroup = this.GetAttributeDescription(AttributeKeys.enumGroup);
            if (strGroup != null && strGroup.Length == 0)
            {
                strGroup = null;
            }

            String strElement = this.GetAttributeDescription(AttributeKeys.enumElement);
            if (strElement != null && strElement.Length == 0)
            {
                strElement = null;
            }

            String include = this.GetAttributeDescription(AttributeKeys.enumInclude);
            include = this.ParseIncludeLine(include);

            // DataAttributeDefinition not known yet.
            IDataAttributeDefinition attrDef;

            // uint.MaxValue means that no tag was given and the tag must come from a lookup of the
            // name.
            uint tag_l = uint.MaxValue;
            if (strGroup != null && strElement != null)
            {
                UInt32 group, element;
                // Any "0x" in the text selects base 16, and Convert accepts the prefix. For
                // example, "0x0010" gives 16 and "16" also gives 16; other text throws a
                // FormatException.
                if (strGroup.IndexOf("0x") >= 0)
                {
                    group = Convert.ToUInt32(strGroup, 16);
                }
                else
                {
                    group = Convert.ToUInt32(strGroup);
                }
                if (strElement.IndexOf("0x") >= 0)
                {
                    element = Convert.ToUInt32(strElement, 16);
                }
                else
                {
                    element = Convert.ToUInt32(strElement);
                }
                tag_l = Tag.GetTag(group, element);
            }

            if (tag_l == uint.MaxValue)
            {
                // Without Group and Element, the name must be in the dictionary, since nothing
                // else can supply the tag.
                attrDef = DAIDictionaryUtil.GetAttributeDefinition(attrName, this.dictionary, false);
                if (attrDef == null)
                {
                    throw this.Warn("Could not determine the tag of the attribute: " + attrName,
                            null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
                tag_l = attrDef.Tag;
            }
            else
            {
                // Lookup the tag in the dictionary.
                attrDef = DAIDictionaryUtil.GetAttributeDefinition(tag_l, this.dictionary);

                // When the tag is known and the names differ, a name that belongs to another
                // dictionary entry is a conflict and stops the parse. An unknown name replaces
                // attrDef with null, so the value representation must then come from the PMSVR
                // attribute.
                if (attrDef != null)
                {
                    String dictName = attrDef.Name;
                    if (attrName == null)
                    {
                        attrName = dictName;
                    }
                    else if (String.Compare(dictName, attrName, true, CultureInfo.InvariantCulture) != 0)
                    {
                        // Check to see if the name provided in the XML file
                        // is, by chance, already there in the dictionary.
                        attrDef = DAIDictionaryUtil.GetAttributeDefinition(attrName, this.dictionary, false);
                        if (attrDef != null)
                        {
                            throw this.Warn("Conflicting tag/name combination, Expected Attribute Name " + dictName
                                    + " instead of known name " + attrName, null, this.currentDataObject,
                             				lineNumber, columnNumber, currentXMLSource);
                        }
                        else if (LogEvent.dataAttribute.IsOn)
                        {
                            this.Warn("Unknown tag/name combination, continuing, Expected Attribute Name " + dictName
                                            + " instead of unknown name " + attrName,
                                                    null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                        }
                    }
                }
            }

            // Both representations are worked out before any value is stored, so an invalid or
            // incompatible VR fails before the data object is changed.
            int dorlelioVR = this.ReadPMSVR(attrDef, this.dictionary, tag_l, lineNumber, columnNumber, currentXMLSource);
            int dicomVR = this.ReadDICOMVR(attrDef, this.dictionary, tag_l, lineNumber, columnNumber, currentXMLSource);

#pragma warning disable 612
            if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("</attr>" + DAIDictionaryUtil.GetTagName(tag_l, this.dictionary) + "=" + valueStringBuffer, lineNumber);
            }

            // Nested-object attributes get their value from the object elements inside them.
            // Inside an Array or CHILDREN context the objects were already placed there, so
            // nothing is stored. Otherwise the owner is taken from parentState. If
            // currentDataObject is still the owner, no object was nested and the attribute gets no
            // value; if not, the nested object is stored under the tag.
            if (dorlelioVR == DictionaryUtil.DATAOBJECT)
            {
                IDataObject saveDataObject = this.currentDataObject;
                if (this.dataObjectArray != null)
                {
                    return;
                }

                if (this.parentOfChildren != null)
                {
                    return;
                }

                if (this.isAttribute)
                {
                    if (this.parentState == null)
                    {
                        return;
                    }
                    // The saved state belongs to the Attribute element, so its dataObject is the
                    // object that owns this attribute; the assignment makes the owner the target
                    // again.
                    this.currentDataObject = this.parentState.dataObject;
                    this.CheckPresenceAttribute(this.currentDataObject, tag_l, attrName, currentXMLSource);

                    if (saveDataObject == currentDataObject)
                    {
                        this.SetNoValue(tag_l, dorlelioVR, dicomVR, this.currentDataObject,
                                lineNumber, columnNumber, currentXMLSource);
                        return;
                    }

                    this.dataObjectArrayCache[0] = saveDataObject;
                    ((IDataObjectWriteAccess)currentDataObject).SetDataObject(tag_l, dorlelioVR, dicomVR, this.dataObjectArrayCache);
                }
                return;
            }
            // The list restored by PopState from the closed Array element becomes the value. For
            // example, an Array holding three object elements stores three objects under the tag,
            // while an Attribute without an Array gets no value.
            if (dorlelioVR == DictionaryUtil.DATAOBJECT_ARRAY)
            {
                this.CheckPresenceAttribute(this.currentDataObject, tag_l, attrName, currentXMLSource);
                if (this.dataObjectArray != null)
                {
                    IDataObject[] dataObjects =
                            (IDataObject[])this.dataObjectArray.ToArray(typeof(IDataObject));
                    ((IDataObjectWriteAccess)this.currentDataObject).SetDataObject(tag_l, dorlelioVR, dicomVR, dataObjects);
                }
                else
                {
                    this.SetNoValue(tag_l, dorlelioVR, dicomVR, this.currentDataObject,
                            lineNumber, columnNumber, currentXMLSource);
                }
                return;
            }

            // A STRING_ARRAY with an INCLUDE takes its strings from a separate file instead of the
            // element text.
            if (dorlelioVR == DictionaryUtil.STRING_ARRAY && !String.IsNullOrEmpty(include))
            {
                this.CheckPresenceAttribute(this.currentDataObject, tag_l, attrName, currentXMLSource);
                String[] strValues = this.ParseStringArray(include, lineNumber, columnNumber, currentXMLSource);
                ((IDataObjectWriteAccess)this.currentDataObject).SetString(tag_l, dorlelioVR, dicomVR, strValues);
                return;
            }

            this.CheckPresenceAttribute(this.currentDataObject, tag_l, attrName, currentXMLSource);
            this.SetValue(tag_l, dorlelioVR, dicomVR, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
        }

        /// <summary>
        /// An explicit PMSVR attribute must name a known representation, which LookupDorlelioVR
        /// signals by returning something other than -2, and it must be compatible with the
        /// dictionary definition if there is one. Without the attribute the definition supplies the
        /// value, and with neither the parse fails.
        /// </summary>
        private int ReadPMSVR(IDataAttributeDefinition attrDef, IDataDictionary dictionary, uint tag,
                          int lineNumber, int columnNumber, String currentXMLSource)
        {
            String strDorlelioVR = this.GetAttributeDescription(AttributeKeys.enumDorlelioVr);

            int dorlelioVR;
            if (strDorlelioVR != null && strDorlelioVR.Length > 0)
            {
                dorlelioVR = DictionaryUtil.LookupDorlelioVR(strDorlelioVR);
                if (dorlelioVR == -2)
                {
                    throw this.Warn("Invalid PMSVR " + strDorlelioVR + " for attribute " +
                            DAIDictionaryUtil.GetTagName(tag, dictionary),
                            null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
                if (attrDef != null)
                {
                    int expectedVR = attrDef.Representation;
                    if (!this.CheckPMSVR(dorlelioVR, expectedVR))
                    {
                        throw this.Warn(
                                "Expected PMSVR " + expectedVR + "[" + DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings[expectedVR] +
                                        "] instead of " + dorlelioVR + "[" + strDorlelioVR + "]"
                                        + " for attribute " + DAIDictionaryUtil.GetTagName(tag, dictionary),
                                null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                    }
                }
            }
            else
            {
                if (attrDef != null)
                {
                    dorlelioVR = attrDef.Representation;
                }
                else
                {
                    throw this.Warn("No PMSVR for attribute " + DAIDictionaryUtil.GetTagName(tag, dictionary),
                            null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
            }
            return dorlelioVR;
        }

        /// <summary>
        /// Equal codes always pass. An expected code of -1 or 1003 accepts anything, and 1000, 1001
        /// and 1002 each accept two listed codes. For example, expected 1000 accepts a given 2 or 0
        /// and rejects 1.
        /// </summary>
        private bool CheckPMSVR(int dorlelioVR, int expectedVR)
        {
            // General checks..
            if (dorlelioVR == expectedVR)
            {
                return true;
            }

            // But there are some specials, not caught by the above..
            switch (expectedVR)
            {
                case -1:
                    return true;
                case 1000:
                    return (dorlelioVR == 2 ||
                            dorlelioVR == 0
                    );
                case 1001:
                    return (dorlelioVR == 3 ||
                            dorlelioVR == 1
                    );
                case 1002:
                    return (dorlelioVR == 4 ||
                            dorlelioVR == 2
                    );
                case 1003:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike ReadPMSVR, a missing DICOMVR (or the text "-1") is not an error: it falls back to
        /// the definition, or to -1 without one. An explicit value must be valid and compatible
        /// with the definition.
        /// </summary>
        private int ReadDICOMVR(IDataAttributeDefinition attrDef, IDataDictionary dictionary,
                                uint tag, int lineNumber, int columnNumber, String currentXMLSource)
        {

            String strDicomVR = this.GetAttributeDescription(AttributeKeys.enumDicomVr);
            int dicomVR = -1;

            if (!String.IsNullOrEmpty(strDicomVR) && !strDicomVR.Equals("-1"))
            {
                dicomVR = DictionaryUtil.LookupDicomVR(strDicomVR);

                if (dicomVR == -2)
                {
                    throw this.Warn("Invalid DICOMVR " + strDicomVR + " for attribute "
                            + DAIDictionaryUtil.GetTagName(tag, dictionary),
                            null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
                if (attrDef != null)
                {
                    int expectedVR = attrDef.DICOMRepresentation;
                    if (!this.CheckDICOMVR(dicomVR, expectedVR))
                    {
                        throw this.Warn("Expected DICOMVR " + expectedVR + "["
                                + DicomValueRepresentationStrings.dicomVRStrings[expectedVR] +
                                "] instead of " + dicomVR + "[" + strDicomVR + "]"
                                + " for attribute " + DAIDictionaryUtil.GetTagName(tag, dictionary),
                                null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                    }
                }
            }
            else if (attrDef != null)
            {
                dicomVR = attrDef.DICOMRepresentation;
            }
            return dicomVR;
        }

        /// <summary>
        /// Follows the same rules as CheckPMSVR, with its own accepted codes. For example, expected
        /// 1002 accepts 24, 18 or 13, and expected 1001 accepts only 24 or 18.
        /// </summary>
        private bool CheckDICOMVR(int dicomVR, int expectedVR)
        {
            // General checks..
            if (dicomVR == expectedVR)
            {
                return true;
            }

            // But there are some specials, not caught by the above..
            switch (expectedVR)
            {
                case -1:
                    return true;
                case 1000:
                    return (dicomVR == 13 ||
                            dicomVR == 12
                    );
                case 1001:
                    return (dicomVR == 24 ||
                            dicomVR == 18
                    );
                case 1002:
                    return (dicomVR == 24 ||
                            dicomVR == 18 ||
                            dicomVR == 13
                    );
                case 1003:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the tag as present without a value. A FailException from the object is only logged
        /// through Warn; the returned exception is not thrown, so the parse continues.
        /// </summary>
        private void SetNoValue(uint tag, int dorlelioVR, int dicomVR, IDataObject dataObject,
                                int lineNumber, int columnNumber, String currentXMLSource)
        {
#pragma warning disable 612
            if (LogEvent.parser.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("setAttributeNoValueValue(" + DAIDictionaryUtil.GetTagName(tag, dictionary) + ")=["
                        + valueStringBuffer + "]", lineNumber);
            }
            try
            {
                ((IDataObjectAttributeModify)dataObject)
                        .SetAttributeNoValue(tag, dorlelioVR, dicomVR);
            }
            catch (FailException e)
            {
                this.Warn("Error in setting NoValue: " + DAIDictionaryUtil.GetTagName(tag, dictionary) +
                        e.Message, e, dataObject, lineNumber, columnNumber, currentXMLSource);
            }
        }

        /// <summary>
        /// Parses the buffered text according to the PMSVR and stores it on the object. Scalar
        /// types with empty text always get no value. Array types with empty text get no value only
        /// with VALUE="NULL"; otherwise the empty text is parsed normally. Any exception, including
        /// an unknown PMSVR, is caught at the end: the tag gets no value, a warning is logged and
        /// parsing goes on.
        /// </summary>
        private void SetValue(uint tag, int dorlelioVR, int dicomVR, IDataObject dataObject,
                int lineNumber, int columnNumber, String currentXMLSource)
        {
            Byte[] byteValues;
            short[] shortValues;
            ushort[] ushortValues;
            int[] intValues;
            uint[] uintValues;
            long[] longValues;
            float[] floatValues;
            double[] doubleValues;
            String[] strValues, patStrValue;
            String include;
            Broker dataItemBroker;

#pragma warning disable 612
            if (LogEvent.parser.isOn && !LogEvent.unknown.isOn)
#pragma warning restore 612
            {
                this.LogAtLine("setValue(" + DAIDictionaryUtil.GetTagName(tag, dictionary) + ")=["
                        + valueStringBuffer + "]", lineNumber);
            }

            // The text is expanded only when environmentExpand is on, but unresolved %NAME% pairs
            // are reported either way. The result is trimmed before parsing.
            String str = this.ExpandEnvironmentStringIfNeeded(valueStringBuffer.ToString(), this.environmentExpand);
            SimpleStringParser dorlelioStr = new SimpleStringParser(str);
            String strValue = this.GetAttributeDescription(AttributeKeys.enumValue);

            // Indicates that a null value should really be used
            bool useNull = (strValue != null && strValue.Equals("NULL"));

            try
            {
                switch (dorlelioVR)
                {
                    case DictionaryUtil.BYTE:
                        {
                            // For bytes, empty text without VALUE="NULL" is still parsed by
                            // GetByteArray, so the result comes from the parser rather than from
                            // SetNoValue.
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            byteValues = dorlelioStr.GetByteArray();
                            ((IDataObjectWriteAccess)dataObject).SetByte(tag, dorlelioVR, dicomVR, byteValues);
                        }
                        break;
                    case DictionaryUtil.SINT16:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            // A scalar is written into slot 0 of the reused one-element array, and
                            // that array is passed as the attribute value.
                            this.shortArrayCache[0] = dorlelioStr.GetInt16();
                            ((IDataObjectWriteAccess)dataObject).SetInt16(tag, dorlelioVR, dicomVR, this.shortArrayCache);
                        }
                        break;
                    case DictionaryUtil.SINT16_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            shortValues = dorlelioStr.GetInt16Array();
                            ((IDataObjectWriteAccess)dataObject).SetInt16(tag, dorlelioVR, dicomVR, shortValues);
                        }
                        break;
                    case DictionaryUtil.UINT16:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR,
                                        dataObject, lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.ushortArrayCache[0] = dorlelioStr.GetUInt16();
                            ((IDataObjectWriteAccess)dataObject).SetUInt16(tag, dorlelioVR, dicomVR, this.ushortArrayCache);
                        }
                        break;
                    case DictionaryUtil.UINT16_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            ushortValues = dorlelioStr.GetUInt16Array();
                            ((IDataObjectWriteAccess)dataObject).SetUInt16(tag, dorlelioVR, dicomVR, ushortValues);
                        }
                        break;
                    case DictionaryUtil.SINT32:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.intArrayCache[0] = dorlelioStr.GetInt32();
                            ((IDataObjectWriteAccess)dataObject).SetInt32(tag, dorlelioVR, dicomVR, this.intArrayCache);
                        }
                        break;
                    case DictionaryUtil.SINT32_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            intValues = dorlelioStr.GetInt32Array();
                            ((IDataObjectWriteAccess)dataObject).SetInt32(tag, dorlelioVR, dicomVR, intValues);
                        }
                        break;
                    case DictionaryUtil.UINT32:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.uintArrayCache[0] = dorlelioStr.GetUInt32();
                            ((IDataObjectWriteAccess)dataObject).SetUInt32(tag, dorlelioVR, dicomVR, this.uintArrayCache);
                        }
                        break;
                    case DictionaryUtil.UINT32_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            uintValues = dorlelioStr.GetUInt32Array();
                            ((IDataObjectWriteAccess)dataObject).SetUInt32(tag, dorlelioVR, dicomVR, uintValues);
                        }
                        break;
                    case DictionaryUtil.SINT64:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.longArrayCache[0] = dorlelioStr.GetInt64();
                            ((IDataObjectWriteAccess)dataObject).SetInt64(tag, dorlelioVR, dicomVR, this.longArrayCache);
                        }
                        break;
                    case DictionaryUtil.SINT64_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            longValues = dorlelioStr.GetInt64Array();
                            ((IDataObjectWriteAccess)dataObject).SetInt64(tag, dorlelioVR, dicomVR, longValues);
                        }
                        break;
                    case DictionaryUtil.FLOAT32:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.floatArrayCache[0] = dorlelioStr.GetSingle();
                            ((IDataObjectWriteAccess)dataObject).SetSingle(tag, dorlelioVR, dicomVR, this.floatArrayCache);
                        }
                        break;
                    case DictionaryUtil.FLOAT32_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            floatValues = dorlelioStr.GetSingleArray();
                            ((IDataObjectWriteAccess)dataObject).SetSingle(tag, dorlelioVR, dicomVR, floatValues);
                        }
                        break;
                    case DictionaryUtil.FLOAT64:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.doubleArrayCache[0] = dorlelioStr.GetDouble();
                            ((IDataObjectWriteAccess)dataObject).SetDouble(tag, dorlelioVR, dicomVR, this.doubleArrayCache);
                        }
                        break;
                    case DictionaryUtil.FLOAT64_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            doubleValues = dorlelioStr.GetDoubleArray();
                            ((IDataObjectWriteAccess)dataObject).SetDouble(tag, dorlelioVR, dicomVR, doubleValues);
                        }
                        break;
                    case DictionaryUtil.STRING:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.stringArrayCache[0] = dorlelioStr.GetString();
                            ((IDataObjectWriteAccess)dataObject).SetString(tag, dorlelioVR, dicomVR, this.stringArrayCache);
                        }
                        break;
                    case DictionaryUtil.STRING_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            // Array text is split into elements by SimpleStringParser; an empty
                            // result is only turned into no value when VALUE="NULL".
                            strValues = dorlelioStr.GetStringArray(true);
                            ((IDataObjectWriteAccess)dataObject).SetString(tag, dorlelioVR, dicomVR, strValues);
                        }
                        break;
                    case DictionaryUtil.DATAROID:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                        lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            this.stringArrayCache[0] = dorlelioStr.GetString();
                            ((IDataObjectWriteAccess)dataObject).SetDataROID(tag, dorlelioVR, dicomVR, this.stringArrayCache);
                        }
                        break;
                    case DictionaryUtil.DATAROID_ARRAY:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                /* Force the string to represent not set */
                                if (useNull)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                            }
                            patStrValue = dorlelioStr.GetStringArray(true);
                            ((IDataObjectWriteAccess)dataObject).SetDataROID(tag, dorlelioVR, dicomVR, patStrValue);
                        }
                        break;
                    case DictionaryUtil.BULK_DATA:
                        {
                            // With an INCLUDE attribute, the whole file from offset 0 to its
                            // length becomes the bulk data, read through a broker from the
                            // "DEFAULT" context; the element text is ignored. Without it, the text
                            // is converted to bytes into a memory bulk object from this instance's
                            // broker, and empty text gives no value.
                            include = this.GetAttributeDescription(AttributeKeys.enumInclude);
                            IBulkData bulkData = null;
                            if (include != null)
                            {
                                RandomAccessFileByteInputStream input = new RandomAccessFileByteInputStream(include);
                                dataItemBroker = Broker.GetBroker("DEFAULT");
                                IBulkDataRandom source = (IBulkDataRandom)dataItemBroker.CreateInstance("IBulkDataRandom");
                                // The length is cast to int, so the whole file is described by a
                                // single range starting at 0.
                                source.Init(0, (int)input.Length, input);
                                input.Close();
                                bulkData = source;
                            }
                            if (bulkData == null)
                            {
                                if (dorlelioStr.Length() == 0)
                                {
                                    this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject,
                                            lineNumber, columnNumber, currentXMLSource);
                                    return;
                                }
                                byteValues = dorlelioStr.GetBulkByteArray();

                                bulkData = (IBulkData)broker.CreateInstance("IBulkData");
                                ((IBulkDataMemory)bulkData).Init(byteValues);
                            }

                            ((IDataObjectWriteAccess)dataObject).SetBulkData(tag, dorlelioVR, dicomVR, new IBulkData[] { bulkData });
                        }
                        break;
                    case DictionaryUtil.SIGNED8:
                        {
                            if (dorlelioStr.Length() == 0)
                            {
                                this.SetNoValue(tag, dorlelioVR, dicomVR,
                                        dataObject, lineNumber, columnNumber, currentXMLSource);
                                return;
                            }
                            byteValues = dorlelioStr.GetByteArray();
                            ((IDataObjectWriteAccess)dataObject).SetByte(tag, dorlelioVR, dicomVR, byteValues);
                        }
                        break;
                    default:
                        {
                            // This FailException is caught by the handler below, so an unknown
                            // PMSVR leaves the tag without a value instead of stopping the parse.
                            throw this.Warn("Unknown PMSVR: " + dorlelioVR, null,
                                    dataObject, lineNumber, columnNumber, currentXMLSource);
                        }
                }
            }
            catch (Exception e)
            {
                // The tag is marked as having no value before the warning, so the object still
                // records the attribute even though its text could not be used.
                this.SetNoValue(tag, dorlelioVR, dicomVR, dataObject, lineNumber, columnNumber, currentXMLSource);

                StringBuilder msg = ComposeMessage("Skipping [" + DAIDictionaryUtil.GetTagName(tag, this.dictionary) + "]: " +
                                                   valueStringBuffer, e, dataObject, lineNumber, columnNumber, currentXMLSource);
#pragma warning disable 612
                LogEvent.dataAttribute.LogWarning(msg.ToString(), e);
#pragma warning restore 612
            }
        }

        /// <summary>
        /// Maps XML attribute names, compared case-sensitively, to keys. Namespace declarations are
        /// skipped and any other unknown name stops the parse. ENABLE_EXPAND, EXPAND and ALIAS take
        /// effect at once, while the others are stored raw for GetAttributeDescription to expand on
        /// read.
        /// </summary>
        private void FillAttributeDescriptions(String attributeName, String value,
                                               int lineNumber, int columnNumber,
                                               String currentXMLSource)
        {
            AttributeKeys attributeKey;

            switch (attributeName)
            {
                case "Name":
                    attributeKey = AttributeKeys.enumName;
                    break;
                case "Group":
                    attributeKey = AttributeKeys.enumGroup;
                    break;
                case "Element":
                    attributeKey = AttributeKeys.enumElement;
                    break;
                case "PMSVR":
                    attributeKey = AttributeKeys.enumDorlelioVr;
                    break;
                case "DICOMVR":
                    attributeKey = AttributeKeys.enumDicomVr;
                    break;
                case "ObjectType":
                    attributeKey = AttributeKeys.enumObjectType;
                    break;
                case "Dictionary":
                    attributeKey = AttributeKeys.enumDictionary;
                    break;
                case "ROID":
                    attributeKey = AttributeKeys.enumRoid;
                    break;
                case "VALUE":
                    attributeKey = AttributeKeys.enumValue;
                    break;
                case "INCLUDE":
                    attributeKey = AttributeKeys.enumInclude;
                    break;
                case "EXPAND":
                    attributeKey = AttributeKeys.enumExpand;
                    break;
                case "ENABLE_EXPAND":
                    attributeKey = AttributeKeys.enumEnableExpand;
                    break;
                case "ALIAS":
                    attributeKey = AttributeKeys.enumAlias;
                    break;
                default:
                    if (attributeName == "xmlns" || attributeName.StartsWith("xmlns:"))
                    {
                        LogEvent.dataAttribute.LogDebug(string.Format("Ignoring namespace declaration {0}={1}", attributeName, value));
                        return;
                    }
                    // The message names the attribute and the value's type rather than the value
                    // itself.
                    throw Warn("Unknown description " + attributeName + ", " + value.GetType(),
                               null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
            }

            if (attributeKey == AttributeKeys.enumEnableExpand)
            {
                string s1 = value;
                if (s1 != null)
                {
                    // ENABLE_EXPAND="TRUE" in any case, or an empty value, turns expansion on;
                    // every other value turns it off. The setting then holds for this element and,
                    // through PushState, for its children until PopState restores the enclosing
                    // value.
                    if (String.Compare(s1, "TRUE", true, CultureInfo.InvariantCulture) == 0
                        || s1.Length == 0)
                    {
                        this.environmentExpand = true;
                    }
                    else
                    {
                        this.environmentExpand = false;
                    }
                }
            }
            else if (attributeKey == AttributeKeys.enumExpand)
            {
                string s2 = value;
                if (s2 != null)
                {
                    // EXPAND turns expansion on and applies its entries with rollback recording,
                    // so they are undone when this element ends.
                    this.environmentExpand = true;
                    this.UpdateEnvironmentValues(s2, true);
                }
            }
            else if (attributeKey == AttributeKeys.enumAlias)
            {
                string s3 = value;
                if (s3 != null)
                {
                    // ALIAS also turns expansion on, but its entries are not recorded, so they
                    // outlive the element.
                    this.environmentExpand = true;
                    this.UpdateEnvironmentValues(s3, false);
                }
            }
            else
            {
                // Pooled arrays start cleared, so a non-null slot means the same key was already
                // stored for this element.
                if (this.attrDescriptions[(int)attributeKey] != null)
                {
                    throw this.Warn("Duplicate value: " + attributeName + ", " + value.GetType(),
                                    null, this.currentDataObject, lineNumber, columnNumber, currentXMLSource);
                }
                this.attrDescriptions[(int)attributeKey] = value;
            }
        }

        /// <summary>
        /// Returns null when the key was not given or no element is open. Otherwise the value is
        /// expanded when environmentExpand is on and is always trimmed, so " 5 " comes back as "5".
        /// </summary>
        private String GetAttributeDescription(AttributeKeys enumKey)
        {
            String result = null;
            if (this.attrDescriptions != null)
            {
                result = this.attrDescriptions[(int)enumKey];
                if (result != null)
                {
                    result = this.ExpandEnvironmentStringIfNeeded(result, this.environmentExpand);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a debug string from the element name and its stored attributes, followed by the
        /// current object. For example, an Attribute with Name="Foo" gives "Attribute[enumName=Foo,
        /// ]" once the final space is replaced by ']'.
        /// </summary>
        private String CreateXmlElementLogString(String localName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(localName);
            sb.Append("[");
            for (int i = 0; i < this.attrDescriptions.Length; i++)
            {
                if (this.attrDescriptions[i] != null)
                {
                    sb.Append(Enum.GetName(typeof(AttributeKeys), i));
                    sb.Append("=");
                    sb.Append(this.attrDescriptions[i]);
                    sb.Append(", ");
                }
            }
            sb[sb.Length - 1] = ']';
            sb.Append(SystemConstants.eol);
            sb.Append(this.currentDataObject);
            return sb.ToString();
        }

        /// <summary>
        /// Logs each object and then recurses into the children of hierarchical objects;
        /// showTreeLevel counts the depth and returns to its previous value after each subtree.
        /// </summary>
        private void ShowTree(IDataObject dataObject)
        {
            var text = DAIStreamUtil.StreamDataObject(dataObject);
            Log.LogInfo(LogEvent.parser, text);
            if (dataObject is IHierarchicalDataObject)
            {
                this.showTreeLevel++;
                IList children = ((IHierarchicalDataObject)dataObject).Children;
                foreach (object child in children)
                {
                    Log.LogInfo(LogEvent.parser, "Level: " + this.showTreeLevel);
                    this.ShowTree((IDataObject)child);
                }
                this.showTreeLevel--;
            }
        }

        /// <summary>
        /// Saves context only when an object exists. Elements that start while currentDataObject is
        /// null, such as a root Array or INCLUDES, push nothing, and the matching PopState returns
        /// early. The new element starts with a null rollback list so that it records only its own
        /// EXPAND entries.
        /// </summary>
        private void PushState()
        {
            if (this.currentDataObject != null)
            {
                State state;

                lock (cacheLock)
                {
                    if (stateCache.Count == 0)
                    {
                        state = new State();
                    }
                    else
                    {
                        state = stateCache.Dequeue() as State;
                    }
                }

                state.dataObject = this.currentDataObject;
                state.attrDescriptions = this.attrDescriptions;
                state.isAttribute = this.isAttribute;
                state.parentOfChildren = this.parentOfChildren;
                state.dataObjectArray = this.dataObjectArray;
                state.parent = this.parentState;
                state.environmentRollback = this.environmentRollback;
                state.EnvironmentExpand = this.environmentExpand;
                this.environmentRollback = null;
                this.parentState = state;
            }
        }

        /// <summary>
        /// Clears the finished element's attribute array and returns it to the pool, restores every
        /// saved field and recycles the State object. currentDataObject returns to the object that
        /// was current when the state was pushed, unless EndElement replaced it in the saved state.
        /// </summary>
        private void PopState()
        {
            if (this.parentState == null)
            {
                return;
            }
            this.currentDataObject = this.parentState.dataObject;
            Array.Clear(this.attrDescriptions, 0, this.attrDescriptions.Length);
            lock (cacheLock)
            {
                attrDescriptionsCache.Enqueue(this.attrDescriptions);
                this.attrDescriptions = this.parentState.attrDescriptions;
                this.isAttribute = this.parentState.isAttribute;
                this.parentOfChildren = this.parentState.parentOfChildren;
                this.dataObjectArray = this.parentState.dataObjectArray;
                this.environmentRollback = this.parentState.environmentRollback;
                this.environmentExpand = this.parentState.EnvironmentExpand;
                stateCache.Enqueue(this.parentState);
                this.parentState = this.parentState.parent;
            }
        }

        /// <summary>
        /// Splits the text into entries and applies each in turn. The rollback list is created or
        /// grown first, to at least three spare slots or one per entry, so that the Add calls in
        /// UpdateEnvironmentValue never find it null.
        /// </summary>
        private void UpdateEnvironmentValues(string environment, bool isEnvironment)
        {
            if (String.IsNullOrEmpty(environment)) return;
            String[] envs = environment.Split(splitEnvironmentLines);

            if (envs != null && envs.Length > 0)
            {

                if (this.environmentRollback == null)
                {
                    this.environmentRollback = new ArrayList(Math.Max(3, envs.Length));
                }
                else
                {
                    int needs = this.environmentRollback.Count + Math.Max(3, envs.Length);
                    if (this.environmentRollback.Capacity < needs)
                    {
                        this.environmentRollback.Capacity = needs;
                    }
                }
                for (int i = 0; i < envs.Length; i++)
                {
                    this.UpdateEnvironmentValue(envs[i].Trim(), isEnvironment);
                }
            }
        }

        /// <summary>
        /// Applies one entry. Comments and empty entries are skipped. "KEY" or "KEY=" unsets KEY,
        /// "KEY=value" sets it to the expanded value, and "KEY=.EXE:prog.exe args" sets it to the
        /// program's trimmed output. "KEY?+rest" applies rest only if KEY is set, and "KEY?-rest"
        /// only if KEY is unset or blank. For example, "DEBUG?+LEVEL=3" sets LEVEL only while DEBUG
        /// exists.
        /// </summary>
        private void UpdateEnvironmentValue(string env, bool isEnvironment)
        {
            // Ignore commented lines
            if (env.StartsWith("#") || env.StartsWith("//") || env.Length == 0)
            {
                return;
            }
            string key, value;
            int index = env.IndexOfAny(splitValue);
            if (index >= 0)
            {
                if (env[index] == '?')
                {
                    // This is adding a default if its null/empty, only if it is null or empty.
                    // Usually for environment variables.
                    bool plus = env[index + 1] == '+';
                    bool minus = env[index + 1] == '-';
                    // The key is always expanded, so "%PREFIX%_MODE?+..." tests a variable whose
                    // name comes from another variable. The two characters '?' and '+' or '-' are
                    // skipped before the remainder is re-applied recursively.
                    key = this.ExpandEnvironmentStringIfNeeded(env.Substring(0, index), true);

                    value = PlatformUtil.GetEnvironmentString(key);
                    if (value != null)
                    {
                        value = value.Trim();
                    }

                    env = env.Substring(index + 2).Trim();
                    if ((plus && value != null) || ((minus) && (value == null || value.Length == 0)))
                    {
                        // Recurse and get the next section, the value was/was not existant
                        // depending on how +/-.
                        this.UpdateEnvironmentValue(env, isEnvironment);
                    }
                    return;
                }
                key = this.ExpandEnvironmentStringIfNeeded(env.Substring(0, index), true);
                value = env.Substring(index + 1).Trim();
                if (value.Length == 0)
                {
                    value = null;
                }
                else if (value.StartsWith(".EXE:"))
                {
                    // The command is split after the first ".exe" (case-sensitive). For example,
                    // "tool.exe -x" runs tool.exe with the argument text " -x", and a value
                    // without ".exe" fails. All output lines are concatenated without separators
                    // until the stream ends; the process is killed if it has not exited, and the
                    // result is trimmed.
                    value = value.Substring(5);
                    try
                    {
                        index = value.IndexOf(".exe");
                        if (index >= 0)
                        {
                            System.Diagnostics.Process process = new System.Diagnostics.Process();
                            process.StartInfo.RedirectStandardOutput = true;
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.FileName = value.Substring(0, index + 4);
                            process.StartInfo.Arguments = value.Substring(index + 4);
                            process.Start();
                            StringBuilder output = new StringBuilder(128);
                            String line;
                            do
                            {
                                line = process.StandardOutput.ReadLine();
                                if (line != null)
                                {
                                    output.Append(line);
                                }
                            } while (line != null);
                            if (!process.HasExited)
                            {
                                process.Kill();
                            }
                            value = output.ToString().Trim();
                        }
                        else
                        {
                            throw new FailException(value + " may not be an executable [.exe]");
                        }
                    }
                    catch (Exception ex)
                    {
#pragma warning disable 612
                        if (LogEvent.parser.isOn)
#pragma warning restore 612
                        {
                            // The exception text is written to the log only when
                            // PatientAnonymization.LogPatientInfo allows it; otherwise a fixed
                            // notice replaces it. The exception is rethrown in both cases.
                            bool logPatientInfo = PatientAnonymization.LogPatientInfo;
                            StringBuilder failMsg = new StringBuilder(30);
                            failMsg.Append("Execution of " + value + " Failed.  ");
                            if (logPatientInfo)
                            {
                                failMsg.Append("Reason [");
                                failMsg.Append(ex.Message);
                                failMsg.Append("]");
                            }
                            else
                            {
                                failMsg.Append("Exception message may contain");
                                failMsg.Append(" ePHI information in it; message filtered");
                            }
#pragma warning disable 612
                            LogEvent.parser.LogFailed(failMsg.ToString(), ex);
#pragma warning restore 612
                        }
                        throw;
                    }
                }
                else
                {
                    value = this.ExpandEnvironmentStringIfNeeded(value, true);
                }
            }
            else
            {
                key = env;
                value = null;
            }

            // Only real changes are applied. For environment entries the key and old value are
            // recorded, and the old value may be null. Rollback replays the records in reverse, so
            // setting A from unset to 1 and then to 2 records (A, null) and (A, 1), and undoing
            // them sets A to 1 and then unsets it.
            string old = PlatformUtil.GetEnvironmentString(key);
            if (old != value)
            {
                if (isEnvironment)
                {
                    this.environmentRollback.Add(new string[] { key, old });
                }
                PlatformUtil.SetEnvironmentString(key, value);
            }
        }

        /// <summary>
        /// Restores the recorded values newest-first and drops the list. A second call with nothing
        /// recorded returns immediately.
        /// </summary>
        private void RollbackEnvironment()
        {
            if (this.environmentRollback == null) return;
            for (int i = this.environmentRollback.Count - 1; i >= 0; i--)
            {
                string[] arg = (string[])this.environmentRollback[i];
                PlatformUtil.SetEnvironmentString(arg[0], arg[1]);
            }
            this.environmentRollback = null;
        }

        /// <summary>
        /// Logs the composed message as a warning and returns the FailException instead of throwing
        /// it; each caller decides whether to throw, and some only log.
        /// </summary>
        private FailException Warn(String msg, Exception t, IDataObject dataObject,
                int lineNumber, int columnNumber, String currentXMLSource)
        {
            StringBuilder warnMsg = ComposeMessage(msg, t, dataObject, lineNumber, columnNumber, currentXMLSource);
            msg = warnMsg.ToString();
#pragma warning disable 612
            LogEvent.parser.LogWarning(msg);
#pragma warning restore 612
            return new FailException(msg, t);
        }

        /// <summary>
        /// Builds the message, then the source with "(line) :" and " Column: n" when those are
        /// positive, then the inner exception's message, then a dump of the data object. The stack
        /// trace is added only while parser logging is on.
        /// </summary>
        private StringBuilder ComposeMessage(String msg, Exception t, IDataObject dataObject,
                int lineNumber, int columnNumber, String currentXMLSource)
        {
            StringBuilder sb = new StringBuilder(msg);
            if (currentXMLSource != null)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(currentXMLSource);
            }
            if (lineNumber > 0)
            {
                sb.Append("(");
                sb.Append(lineNumber);
                sb.Append(") :");
            }
            if (columnNumber > 0)
            {
                sb.Append(" Column: ");
                sb.Append(columnNumber);
            }
            if (t != null)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(t.Message);
            }
            if (dataObject != null)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(DAIStreamUtil.StreamDataObject(dataObject));
            }

#pragma warning disable 612
            if (LogEvent.parser.isOn)
#pragma warning restore 612
            {
                sb.Append(SystemConstants.eol);
                ExceptionHelper.GetStackTraceFromException(ref sb, null, t);
            }
            return sb;
        }

        /// <summary>
        /// Prefixes the message with its position when that is positive, as in "12: text". The text
        /// is written to the parser event only when dataObject logging is on.
        /// </summary>
        private void LogAtLine(String str, int lineNumber)
        {
            StringBuilder s = new StringBuilder();
            if (lineNumber > 0)
            {
                s.Append(lineNumber);
                s.Append(": ");
            }
            s.Append(str);
#pragma warning disable 612
            if (LogEvent.dataObject.IsOn)
#pragma warning restore 612
            {
                Log.LogInfo(LogEvent.parser, s.ToString());
            }
        }

        /// <summary>
        /// Reads a resource with a stream by the file name.
        /// </summary>
        private IDataObject ReadXmlFile(string xmlFile, bool isPDO, 
            IHierarchicalDataObject parentOfChildren, ArrayList dataObjectArray,
            int lineNumber, int columnNumber, String currentXMLSource)
        {
            // Parses the included file with a new streamer so that its element stack and pooled
            // arrays stay separate from this parse. The new streamer copies the dictionary,
            // factory and broker context, shares the nested-type cache in both directions and
            // receives the current parent and array as its include context. Any failure, including
            // a missing file or a non-persistent result, is rethrown as a FailException naming the
            // file.
            Stream s = null;
            IDataObject result;
            try
            {
                s = GetResourceAsStream(xmlFile);
                if (s == null)
                {
                    throw this.Warn(xmlFile + " not found via ResourceUtil",
                            null, null, lineNumber, columnNumber, currentXMLSource);
                }
                XMLToDataObjectStreamer reader = new XMLToDataObjectStreamer();
                reader.Dictionary = this.Dictionary;
                reader.DataObjectFactory = this.DataObjectFactory;
                reader.BrokerContext = this.BrokerContext;
                // The cache is passed in and copied back after the read, so a set built while
                // reading the include is not built a second time here.
                reader.nestedDataObjects = this.nestedDataObjects;
                reader.SetIncludeContext(parentOfChildren, dataObjectArray, this.environmentExpand);
                if (isPDO)
                {
                    result = reader.ReadPersistentDataObject(s);
                }
                else
                {
                    result = reader.ReadDataObject(s);
                }
                this.nestedDataObjects = reader.nestedDataObjects;
            }
            catch (Exception e)
            {
                throw Warn("Could not load dataObject from: " + xmlFile, e, this.currentDataObject,
                    0, 0, currentXMLSource);
            }
            finally
            {
                // The stream is closed even after a failure, and an error while closing is only
                // logged so that it cannot replace the original exception.
                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch (Exception e)
                    {
                        this.Warn("reader close error", e, this.currentDataObject, 0, 0, currentXMLSource);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A file in the configured preferred folder overrides the resource of the same name.
        /// Otherwise the name is looked up as a resource of this assembly through ResourceUtil;
        /// callers treat a null result as "not found".
        /// </summary>
        private Stream GetResourceAsStream(string fileName)
        {
            if (!string.IsNullOrEmpty(preferredSearchFolder))
            {
                var filePath = Path.Combine(preferredSearchFolder, fileName);
                if (File.Exists(filePath))
                {
                    return File.OpenRead(filePath);
                }
            }

            return ResourceUtil.GetResourceAsStream(fileName, GetType().Assembly);
        }

        /// <summary>
        /// Parses a include file which is a simple string array.
        /// </summary>
        /// <param name="includeFileName">file name.</param>
        /// <param name="lineNumber">Current line number for error reporting.</param>
        /// <param name="columnNumber">Current column for error reporting.</param>
        /// <param name="currentXMLSource">Current source for error reporting.</param>
        /// <returns>array of strings.</returns>
        private String[] ParseStringArray(string includeFileName, int lineNumber, int columnNumber,
                                          String currentXMLSource)
        {
            // The referenced file must start with a StringArray element as its first node; the
            // element's text is split into strings, and a file that starts with anything else,
            // including an XML declaration, yields null. Setting XmlResolver to null keeps the
            // reader from loading external resources.
            String[] result = null;
            Stream s = GetResourceAsStream(includeFileName);
            if (s == null)
            {
                throw this.Warn(includeFileName + " not found via ResourceUtil", null, null, lineNumber, columnNumber, currentXMLSource);
            }
            XmlTextReader myReader = new XmlTextReader(s);
            myReader.XmlResolver = null;
            myReader.WhitespaceHandling = WhitespaceHandling.Significant;
            //parse the file, expecting that it is a string array within 
            //a StringArray node.
            if (myReader.Read())
            {
                if ((myReader.NodeType == XmlNodeType.Element) && (myReader.Name.Equals("StringArray")))
                {
                    string nodeContent = myReader.ReadString();
                    SimpleStringParser tokenizer = new SimpleStringParser(nodeContent);
                    result = tokenizer.GetStringArray();
                }
            }
            return result;
        }
        #endregion Public Methods/Properties
    }
}

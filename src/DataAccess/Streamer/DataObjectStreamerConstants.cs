/*
 * Holds the fixed strings that streamers of data objects write as tag names, attribute names and
 * delimiters, in both a brace-delimited text form and an XML form, plus a lazily built set of
 * unsigned tag values used for filtering. The class has no instance state; all constants are
 * compile-time values, and the only shared state is the cached filter set, which GetFilterTags
 * creates on its first call and reuses afterwards.
 */
#region using

using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

#endregion


namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    /// <summary>
    /// Constants that are used by the DataObject streamers.
    /// </summary>
    public sealed class DataObjectStreamerConstants
    {
        // Constants that are used in the DataObject tags and attributes
        // Top-node that will be used in the stream
        public const string dataObject = "DataObject";
        /// <summary>
        /// Alongside dataObject, these three give the top-node names, one per kind of data object;
        /// the upper-case CHILDREN, INCLUDES and ALIASES that follow name nested sections, not top
        /// nodes.
        /// </summary>
        public const string hierarchicalDataObject = "HierarchicalDataObject";
        public const string persistentDataObject = "PersistentDataObject";
        public const string children = "CHILDREN";
        public const string includes = "INCLUDES";
        public const string aliases = "ALIASES";
        /// <summary>
        /// Attribute is the element name for one attribute, and the entries after it name the
        /// fields written for that attribute, such as Name, Group, Element and the two
        /// value-representation names.
        /// </summary>
        public const string attribute = "Attribute";
        public const string attributeName = "Name";
        public const string attributeGroup = "Group";
        public const string attributeElement = "Element";
        public const string attributeDicomVr = "DICOMVR";
        public const string attributeDorlelioVr = "PMSVR";
        public const string dictionary = "Dictionary";
        public const string objectType = "ObjectType";
        public const string roid = "ROID";
        public const string attributeValue = "VALUE";
        public const string attributeInclude = "INCLUDE";
        public const string attributeExpand = "EXPAND";
        public const string attributeAlias = "ALIAS";
        public const string attributeEnableExpand = "ENABLE_EXPAND";
        public const string defaultRoid = "Unknown roid";
        public const string filtered = "Filtered";
        public const string array = "Array";
        public const string items = "items";

        // Strings constants
        public const string space = " ";
        public const string quote = "\"";
        public const string nullString = "NULL";

        /// <summary>
        /// These are the character codes of the text-form braces: 123 is '{' and 125 is '}', the
        /// same characters as openingBrace and closingBrace below, kept as ints for comparing
        /// against code values.
        /// </summary>
        public const int openingBraceDelimiter = 123;
        public const int closingBraceDelimiter = 125;

        // These are the delimiters that are used in the stream.
        public const string indent = "    ";
        public const string openingBrace = "{";
        public const string closingBrace = "}";
        public const string xmlOpeningBrace = "<";
        public const string xmlClosingBrace = ">";
        /// <summary>
        /// In XML, "&lt;/" starts an end tag such as &lt;/Attribute&gt;, and "/&gt;" ends an empty
        /// element such as &lt;Attribute/&gt;, so these two are not a matching pair but two
        /// separate ways to close an element.
        /// </summary>
        public const string xmlOpeningBraceDelimiter = "</";
        public const string xmlClosingBraceDelimiter = "/>";
        public const string equalsString = "=";
        /// <summary>
        /// All 32 bits set, which equals uint.MaxValue.
        /// </summary>
        public const uint noTagProvided = 0xffffffff;

        /// <summary>
        /// Stays null until the first GetFilterTags call and then keeps the same set for the life
        /// of the process.
        /// </summary>
        private static GenericSet<uint> theFilterTags;

        /// <summary>
        /// Builds the set only when the cached field is null, filling a local set first and
        /// assigning the field only after the last Add, so the field is either still null or points
        /// at the fully populated set.
        /// </summary>
        public static GenericSet<UInt32> GetFilterTags()
        {
            if (theFilterTags == null)
            {
                // The number passed here is only the constructor argument of GenericSet; the list
                // of Add calls below is what decides the set's contents.
                GenericSet<UInt32> theTags = new GenericSet<uint>(74);
                theTags.Add(0x00100010);
                theTags.Add(0x00100050);
                theTags.Add(0x00101001);
                theTags.Add(0x00101005);
                theTags.Add(0x00101040);
                theTags.Add(0x00101060);
                theTags.Add(0x00102154);
                theTags.Add(0x00080014);
                theTags.Add(0x00080018);
                theTags.Add(0x00080050);
                theTags.Add(0x00080080);
                theTags.Add(0x00080081);
                theTags.Add(0x00080090);
                theTags.Add(0x00080092);
                theTags.Add(0x00080094);
                theTags.Add(0x00081010);
                theTags.Add(0x00081030);
                theTags.Add(0x0008103E);
                theTags.Add(0x00081040);
                theTags.Add(0x00081048);
                theTags.Add(0x00081050);
                theTags.Add(0x00081060);
                theTags.Add(0x00081070);
                theTags.Add(0x00081080);
                theTags.Add(0x00081155);
                theTags.Add(0x00082111);
                theTags.Add(0x00100020);
                theTags.Add(0x00100030);
                theTags.Add(0x00100032);
                theTags.Add(0x00100040);
                theTags.Add(0x00101000);
                theTags.Add(0x00101001);
                theTags.Add(0x00101010);
                theTags.Add(0x00101020);
                theTags.Add(0x00101030);
                theTags.Add(0x00101090);
                theTags.Add(0x00102160);
                theTags.Add(0x00102180);
                theTags.Add(0x001021B0);
                theTags.Add(0x00104000);
                theTags.Add(0x00181000);
                theTags.Add(0x00181030);
                theTags.Add(0x0020000D);
                theTags.Add(0x0020000E);
                theTags.Add(0x00200010);
                theTags.Add(0x00200052);
                theTags.Add(0x00200200);
                theTags.Add(0x00204000);
                theTags.Add(0x00400275);
                theTags.Add(0x0040A124);
                theTags.Add(0x0040A730);
                theTags.Add(0x00880140);
                theTags.Add(0x30060024);
                theTags.Add(0x300600C2);
                theTags.Add(0x001021C0);
                theTags.Add(0x00401400);
                theTags.Add(0x30012100);
                theTags.Add(0x3001800D);
                theTags.Add(0x30012007);
                theTags.Add(0x30012004);
                theTags.Add(0x30011491);
                theTags.Add(0x30011492);
                theTags.Add(0x3001146E);
                theTags.Add(0x300114B6);
                theTags.Add(0x3001140A);
                theTags.Add(0x30011024);
                theTags.Add(0x30012023);
                theTags.Add(0x30012016);
                theTags.Add(0x30018612);
                theTags.Add(0x30018613);
                theTags.Add(0x30016019);
                theTags.Add(0x30016020);
                theTags.Add(0x30016015);
                theTags.Add(0x30016014);
                theTags.Add(0x40016609);
                theTags.Add(0x40016607);
                theTags.Add(0x300114DD);
                theTags.Add(0x00080058);
                theTags.Add(0x300114DC);
                theFilterTags = theTags;
            }
            // Every call after the first returns the same instance, so a caller that adds or
            // removes tags changes the filter seen by all later callers.
            return theFilterTags;
        }
    }
}

/*
 * Holds one data dictionary attribute definition: its tag, name, DICOM and Dorlelio representation
 * codes, multiplicity bounds and, for sequence-like definitions, a list of nested object type
 * definitions. Tag and name can be set only once, and Fixate locks the other setters, so an
 * instance is filled first, has RepairReferences run while still unfixated, and only then is
 * fixated. After that, CreateSharedInstance hands back one shared instance per equal definition
 * from a static set. Equality compares tag, name, representations and multiplicities, and for
 * sequence-like definitions also the nested object type instances. When two definitions with the
 * same tag differ, a report of the differences can be logged once per distinct text, preceded by
 * the current source file names.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels {
    #region Using directives

    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    using Zentevik.EvvaVex.Public.Interfaces;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;

    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Private.Interfaces.Utilities;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
    using Zentevik.EvvaVex.Private.Base.Utilities.Config;

    #endregion

    /// <summary> Modifiable implementation of the IDataAttributeDefinition interface.
    ///
    ///</summary>

    [DebuggerDisplay("DataAttributeDefinition Name={name}, Tag={tag}")]
    public class DataAttributeDefinition : MarshalByRefObject, IDataAttributeDefinitionModify, IAlreadyLogged {
        #region construction and destruction

        /// <summary> Standard constructor.
        /// </summary>
        public DataAttributeDefinition ()
        {
        }

        #endregion

        #region static attributes

        /// <summary>
        /// Shared comparer that sorts copies of both nested lists before they are compared element
        /// by element, so the order in which nested types were added does not matter.
        /// </summary>
        private static IComparer otCompare = new DataObjectTypeDefinition.ObjectTypeCompareByName ();

        /// <summary>
        /// Name of the dictionary data file being read. It is logged together with the index file
        /// before the first consistency report and then cleared by LogCurrentDictionarySource.
        /// </summary>
        private static string currentDataFile = null;

        /// <summary>
        /// Name of the dictionary index file being read. Unlike the data file name, it is never
        /// cleared by the logging code.
        /// </summary>
        private static string currentIndexFile = null;

        /// <summary>
        /// Process-wide set of fixated definitions that CreateSharedInstance interns into. It is
        /// static, so all instances share it.
        /// </summary>
        private static GenericSet<DataAttributeDefinition> dataAttributeDefinitionTable =
            new GenericSet<DataAttributeDefinition>(5000);

        /// <summary>
        /// Texts of consistency reports already written, so an identical report is logged only once
        /// per process.
        /// </summary>
        private static GenericSet<string> loggedStrings = new GenericSet<string>(100);

        #endregion

        #region CurrentDataFile, CurrentIndexFile

        /// <summary>
        /// Setting this announces a new data file. The next consistency report is then preceded by
        /// a "Reading:" line.
        /// </summary>
        internal static string CurrentDataFile {
            get {
                return currentDataFile;
            }
            set {
                currentDataFile = value;
            }
        }

        internal static string CurrentIndexFile {
            get {
                return currentIndexFile;
            }
            set {
                currentIndexFile = value;
            }
        }

        #endregion

        #region LogCurrentDictionarySource

        /// <summary>
        /// Writes the "Reading: index / data" line only when both names are set. It clears only the
        /// data file name, so the line appears once per newly set data file while the index name
        /// stays.
        /// </summary>
        private static void LogCurrentDictionarySource (
            BaseLogEvent logEvent)
        {
            if (null != currentDataFile && null != currentIndexFile) {
                Log.LogInfoAlways (
                    logEvent,
                    "Reading: " + currentIndexFile + " / " + currentDataFile);
                currentDataFile = null;
            }
        }

        #endregion

        #region Comparison and hashing

        /// <summary>
        /// Returns true only when tag, name (ordinal), DICOM representation, Dorlelio
        /// representation, and min and max multiplicity all match. Any difference returns false,
        /// and the rest of the work only decides whether to log it. For an unfixated
        /// DataAttributeDefinition, reading the representation getters validates the codes and can
        /// throw FailException.
        /// </summary>
        internal static bool EqualsExcludingObjectTypes(
            IDataAttributeDefinition def1,
            IDataAttributeDefinition def2)
        {
            // e first means "at least one of the two was newly marked as logged". It is later
            // reused to mean "some difference is incompatible".
            bool e;

            // Same reference, including both null, is equal before any property is read.
            if (ReferenceEquals(def1, def2))
                return true;

            if (null == def1 || null == def2)
                return false;

            // Different tags return false silently; only definitions sharing a tag are reported.
            uint tag = def1.Tag;
            if (tag != def2.Tag)
                return false;

            string name1 = def1.Name;
            string name2 = def2.Name;
            int nameDiff = String.CompareOrdinal(name1, name2);

            int dvr1 = def1.DICOMRepresentation;
            int dvr2 = def2.DICOMRepresentation;

            int pvr1 = def1.Representation;
            int pvr2 = def2.Representation;

            int min1 = def1.MinMultiplicity;
            int min2 = def2.MinMultiplicity;

            int max1 = def1.MaxMultiplicity;
            int max2 = def2.MaxMultiplicity;

            if (nameDiff != 0 || dvr1 != dvr2 || pvr1 != pvr2 || min1 != min2 || max1 != max2) {
                e = false;
                // Reporting needs vigilant mode or the consistency event switched on. Each
                // definition implementing IAlreadyLogged is marked the first time it takes part in
                // a difference. If neither side was newly marked, the method returns false without
                // a report, so each definition triggers at most one report.
                if (SystemConstants.VigilantMode || LogEvent.dataDictionaryConsistency.isOn) {
                    IAlreadyLogged d1Logged = def1 as IAlreadyLogged;
                    IAlreadyLogged d2Logged = def2 as IAlreadyLogged;
                    if (null != d1Logged && !(d1Logged).AlreadyLogged) {
                        e = true;
                        d1Logged.AlreadyLogged = true;
                    }

                    if (null != d2Logged && !(d2Logged).AlreadyLogged) {
                        e = true;
                        d2Logged.AlreadyLogged = true;
                    }
                }

                if (!e)
                    return false;

                e = false;
                // r is the first nonzero difference, checked in the order name, DICOM code,
                // Dorlelio code, min, max. Example: names equal, dvr1 = 3, dvr2 = 5 gives r = -2,
                // so the pair is swapped.
                int r = nameDiff;
                if (r == 0)
                {
                    r = dvr1 - dvr2;
                    if (r == 0)
                    {
                        r = pvr1 - pvr2;
                        if (r == 0)
                        {
                            r = min1 - min2;
                            if (r == 0)
                                r = max1 - max2;
                        }
                    }
                }

                // After the swap, def1 is always the larger one by that ordering, so the report
                // text is the same whatever the argument order. This lets loggedStrings recognise
                // the same conflict seen from either side. nameDiff keeps its old sign, but below
                // only whether it is nonzero is used.
                if (r < 0) {
                    IDataAttributeDefinition def0 = def1;
                    def1 = def2;
                    def2 = def0;

                    name1 = def1.Name;
                    name2 = def2.Name;
                    dvr1 = def1.DICOMRepresentation;
                    dvr2 = def2.DICOMRepresentation;
                    pvr1 = def1.Representation;
                    pvr2 = def2.Representation;
                    min1 = def1.MinMultiplicity;
                    min2 = def2.MinMultiplicity;
                    max1 = def1.MaxMultiplicity;
                    max2 = def2.MaxMultiplicity;
                }

                StringBuilder str = new StringBuilder (260);

                str.Append ("DataAttributesDefinitions with same tag differ:");
                str.Append (SystemConstants.eol);

                str.Append ("Tag: ");
                str.Append ((new Tag (tag)).ToString ());
                str.Append (SystemConstants.eol);

                str.Append ("Name: ");
                // A name difference counts as incompatible only if the names still differ after
                // normalisation.
                if (nameDiff != 0) {
                    str.Append (name1);
                    str.Append (" <==> ");
                    str.Append (name2);
                    str.Append (SystemConstants.eol);
                    if (!CompatibleNames (name1, name2))
                        e = true;
                } else {
                    str.Append (name1);
                    str.Append (SystemConstants.eol);
                }

                if (dvr1 != dvr2) {
                    str.Append ("DicomRepresentation: ");
                    str.Append (VRStringUtil.DicomVrDefinitionString (dvr1));
                    str.Append (" <==> ");
                    str.Append (VRStringUtil.DicomVrDefinitionString (dvr2));
                    str.Append (SystemConstants.eol);

                    // Differing DICOM codes are incompatible unless CompatibleDicomVr pairs them.
                    if (!CompatibleDicomVr (dvr1, dvr2))
                        e = true;
                }

                if (pvr1 != pvr2) {
                    str.Append ("DorlelioRepresentation: ");
                    str.Append (VRStringUtil.DorlelioVrDefinitionString (pvr1));
                    str.Append (" <==> ");
                    str.Append (VRStringUtil.DorlelioVrDefinitionString (pvr2));
                    str.Append (SystemConstants.eol);

                    // Differing Dorlelio codes are incompatible unless CompatibleDorlelioVr pairs
                    // them.
                    if (!CompatibleDorlelioVr (pvr1, pvr2))
                        e = true;
                }

                // Any multiplicity difference is always incompatible.
                if (min1 != min2) {
                    str.Append ("MinMultiplicity: ");
                    str.Append (min1);
                    str.Append (" <==> ");
                    str.Append (min2);
                    str.Append (SystemConstants.eol);
                    e = true;
                }

                if (max1 != max2) {
                    str.Append ("MaxMultiplicity: ");
                    str.Append (max1);
                    str.Append (" <==> ");
                    str.Append (max2);
                    str.Append (SystemConstants.eol);
                    e = true;
                }

                // Incompatible differences are logged whenever this point is reached. Compatible
                // ones are logged only with the consistency event on. A text already in
                // loggedStrings is skipped, and the first new report is preceded by the source
                // file line.
                if (e || LogEvent.dataDictionaryConsistency.isOn) {
                    string s = str.ToString ();
                    if (!loggedStrings.Contains(s)) {
                        loggedStrings.Add (s);

                        LogCurrentDictionarySource (LogEvent.dataDictionaryConsistency);
                        Log.LogInfoAlways (LogEvent.dataDictionaryConsistency, s);
                    }
                }
                // Still false even when every difference is compatible: compatibility affects only
                // logging, never the result.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Full equality: for sequence-like definitions (DORLELIO representation 19 or 20, or DICOM
        /// representation 17), the nested object type lists must also contain the same instances.
        /// </summary>
        internal static bool Equals(
            IDataAttributeDefinition def1,
            IDataAttributeDefinition def2)
        {
            // The cheap field comparison runs first, and the nested lists are compared only when
            // it succeeds.
            bool e = EqualsExcludingObjectTypes(def1, def2);
            if (e) {
                // The kind is decided from def1 alone. Equality just established that def2 has the
                // same representation codes.
                int pr1 = def1.Representation;
                if (
                    19 == pr1 ||
                    20 == pr1 ||
                    17 == def1.DICOMRepresentation) {
                    e = NestedObjectTypesEqualInstances (def1, def2);
                }
            }

            return e;
        }

        /// <summary> Compares the nested object type definitions of the two attribute definitions.
        /// The definitions are compared by name, order is irrelevant, which means that two lists containing
        /// the same object type definitions but stored in a different order are regarded as equal lists.
        /// </summary>
        /// <param name="def1">First attribute definition to compare</param>
        /// <param name="def2">Second attribute definition to compare</param>
        /// <returns>True if the nested object type definitions have the same name, false otherwise</returns>
        /// <exception cref="FailException"></exception>
        internal static bool NestedObjectTypesEqualNames (
            IDataAttributeDefinition def1,
            IDataAttributeDefinition def2)
        {
            // Nested object types and include lists.
            IList nestedObjectTypeList1 = def1.NestedObjectTypeDefinitions;
            IList nestedObjectTypeList2 = def2.NestedObjectTypeDefinitions;
            // Two null lists are equal, a null and a non-null list are not, and differing counts
            // are unequal. A null list and an empty list therefore differ.
            if (null == nestedObjectTypeList1) {
                return null == nestedObjectTypeList2;
            }

            if (null == nestedObjectTypeList2)
                return false;

            if (nestedObjectTypeList1.Count != nestedObjectTypeList2.Count)
                return false;

            // Sort nested object type list to make equal object type lists that are stored in a different order equal.
            IDataObjectTypeDefinition[] nodts1 =
                new IDataObjectTypeDefinition [nestedObjectTypeList1.Count];
            IDataObjectTypeDefinition[] nodts2 =
                new IDataObjectTypeDefinition [nestedObjectTypeList2.Count];
            // The lists are copied into arrays so that sorting does not reorder the stored lists.
            nestedObjectTypeList1.CopyTo (nodts1, 0);
            nestedObjectTypeList2.CopyTo (nodts2, 0);
            Array.Sort (nodts1, otCompare);
            Array.Sort (nodts2, otCompare);

            // Positions are compared after sorting, so duplicates count. For example, names [A, A,
            // B] and [A, B, B] have equal counts but differ at the second place.
            for (int i = 0; i < nodts1.Length; ++i) {
                if (String.CompareOrdinal (
                        nodts1[i].Name,
                        nodts2[i].Name) != 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same checks and sorting as NestedObjectTypesEqualNames, but entries must be the very
        /// same objects. Two distinct definitions with the same name are unequal, so only lists
        /// resolved to identical objects, as RepairReferences does from one dictionary, compare
        /// equal.
        /// </summary>
        private static bool NestedObjectTypesEqualInstances (
            IDataAttributeDefinition def1,
            IDataAttributeDefinition def2)
        {
            // Nested object types and include lists.
            IList nestedObjectTypeList1 = def1.NestedObjectTypeDefinitions;
            IList nestedObjectTypeList2 = def2.NestedObjectTypeDefinitions;
            if (null == nestedObjectTypeList1) {
                return null == nestedObjectTypeList2;
            }

            if (null == nestedObjectTypeList2)
                return false;

            if (nestedObjectTypeList1.Count != nestedObjectTypeList2.Count)
                return false;

            // Sort nested object type list to make equal object type lists that are stored in a different order equal.
            IDataObjectTypeDefinition[] nodts1 =
                new IDataObjectTypeDefinition [nestedObjectTypeList1.Count];
            IDataObjectTypeDefinition[] nodts2 =
                new IDataObjectTypeDefinition [nestedObjectTypeList2.Count];
            nestedObjectTypeList1.CopyTo (nodts1, 0);
            nestedObjectTypeList2.CopyTo (nodts2, 0);
            Array.Sort (nodts1, otCompare);
            Array.Sort (nodts2, otCompare);

            for (int i = 0; i < nodts1.Length; ++i) {
                if (!ReferenceEquals (
                        nodts1[i],
                        nodts2[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Names are compatible when their normalised forms match ordinally.
        /// </summary>
        private static bool CompatibleNames (
            string name1,
            string name2)
        {
            string n1 = Normalize (name1);
            string n2 = Normalize (name2);
            return String.CompareOrdinal (n1, n2) == 0;
        }

        // Removes PIIM_ and DICOM_ prefixes and under scores.
        private static string Normalize (string name)
        {
            // Uppercasing comes first so the prefixes match in any case. The two prefixes are
            // stripped in this order, so "PIIM_DICOM_X" loses both. Example: "Dicom_Patient_Name"
            // becomes "DICOM_PATIENT_NAME", then "PATIENT_NAME", then "PATIENTNAME", matching
            // "PatientName".
            string result = name.ToUpperInvariant ();
            if (result.StartsWith ("PIIM_"))
                result = result.Substring (5);
            if (result.StartsWith ("DICOM_"))
                result = result.Substring (6);
            result = result.Replace ("_", String.Empty);
            return result;
        }

        /// <summary>
        /// Symmetric compatibility of DICOM codes. Equal codes, or -1 (the fields' initial value)
        /// on either side, always match. Otherwise only the listed pairings match. Example: (1002,
        /// 1001) is true, while (1000, 1001) reaches the first branch and returns false because
        /// 1001 is neither 13 nor 12.
        /// </summary>
        private static bool CompatibleDicomVr (
            int dicomVr1,
            int dicomVr2)
        {
            if (dicomVr1 == dicomVr2)
                return true;

            if (dicomVr1 == -1 || dicomVr2 == -1) {
                return true;
            }

            // Combinations that are treated equal:

            if (dicomVr1 == 1000) {
                return dicomVr2 == 13 || dicomVr2 == 12;
            }

            if (dicomVr2 == 1000) {
                return dicomVr1 == 13 || dicomVr1 == 12;
            }

            if (dicomVr1 == 1001) {
                return dicomVr2 == 24 || dicomVr2 == 18;
            }

            if (dicomVr2 == 1001) {
                return dicomVr1 == 24 || dicomVr1 == 18;
            }

            if (dicomVr1 == 1002) {
                return dicomVr2 == 24 || dicomVr2 == 18 ||
                       dicomVr2 == 13 || dicomVr2 == 1001;
            }

            if (dicomVr2 == 1002) {
                return dicomVr1 == 24 || dicomVr1 == 18 ||
                       dicomVr1 == 13 || dicomVr1 == 1001;
            }

            return false;
        }

        /// <summary>
        /// Symmetric compatibility of Dorlelio codes. -1 on either side matches, 1001 pairs with 1
        /// or 3, 1002 with 2 or 4, and 1000 with 2 or 0. Example: (2, 1000) passes the earlier
        /// branches and is accepted by the final check. (1001, 1002) returns false in the first
        /// branch.
        /// </summary>
        private static bool CompatibleDorlelioVr (
            int dorlelioVr1,
            int dorlelioVr2)
        {
            if (dorlelioVr1 == dorlelioVr2)
                return true;

            if (dorlelioVr1 == -1 || dorlelioVr2 == -1) {
                return true;
            }

            if (dorlelioVr1 == 1001) {
                return dorlelioVr2 == 1 ||
                       dorlelioVr2 == 3;
            }

            if (dorlelioVr2 == 1001) {
                return dorlelioVr1 == 1 ||
                       dorlelioVr1 == 3;
            }

            if (dorlelioVr1 == 1002) {
                return dorlelioVr2 == 2 ||
                       dorlelioVr2 == 4;
            }

            if (dorlelioVr2 == 1002) {
                return dorlelioVr1 == 2 ||
                       dorlelioVr1 == 4;
            }

            if (dorlelioVr1 == 1000) {
                return dorlelioVr2 == 2 ||
                       dorlelioVr2 == 0;
            }

            return dorlelioVr2 == 1000 &&
                   (dorlelioVr1 == 2 ||
                    dorlelioVr1 == 0);
        }

        /// <summary>
        /// The hash is the tag alone. This is consistent with both equality methods, since equal
        /// definitions always share a tag.
        /// </summary>
        internal static int GetHashCode (
            IDataAttributeDefinition def)
        {
            return (int)def.Tag;
        }

        #endregion

        #region General Members of class Object

        /// <summary>
        /// Anything not implementing IDataAttributeDefinition, including null, is unequal.
        /// Otherwise the full static comparison, with nested instances, is used.
        /// </summary>
        public override bool Equals (
            object o)
        {
            IDataAttributeDefinition p = o as IDataAttributeDefinition;
            if (null == p)
                return false;
            return Equals (this, p);
        }

        /// <summary>
        /// Reads the tag field directly, matching the static GetHashCode.
        /// </summary>
        public override int GetHashCode ()
        {
            return (int)this.tag;
        }

        #endregion

        #region CreateSharedInstance

        /// <summary>
        /// Interns this definition. If the static set already contains a matching entry, that entry
        /// is returned; otherwise this instance is added and returned. Callers must use the return
        /// value. Unfixated instances throw FailException.
        /// </summary>
        internal DataAttributeDefinition CreateSharedInstance ()
        {
            if (fixated) {
                DataAttributeDefinition enteredAttributeDef;
                if (!dataAttributeDefinitionTable.TryGetContained(this, out enteredAttributeDef)) {
                    dataAttributeDefinitionTable.Add(this);
                    enteredAttributeDef = this;
                }
                return enteredAttributeDef;
            }
            throw new FailException(
                "Cannot share non fixated DataAttributeDefinition");
        }

        #endregion

        #region DefaultVRForImplicitVR and DefaultDORLELIORepresentation

        /// <summary>
        /// Passes the raw field, not the validating property, so no VR check happens here.
        /// </summary>
        public int DefaultVRForImplicitVR()
        {
            return DictionaryUtil.DefaultVRForImplicitVR(
                       this.Tag,
                       dicomRepresentation);
        }

        public int DefaultDORLELIORepresentation()
        {
            // Passes true only when max multiplicity is exactly 1. The -1 that stands for "n"
            // passes false.
            return DictionaryUtil.DefaultDORLELIORepresentation(
                       dicomRepresentation,
                       (maxMultiplicity == 1));
        }

        #endregion

        #region Implementation of IDataAttributeDefinition

        /// <summary>
        /// -1 is the initial "not set" value, which CompatibleDicomVr and CompatibleDorlelioVr
        /// accept against any code.
        /// </summary>
        private int dicomRepresentation = -1;
        private int dorlelioRepresentation = -1;
        private int minMultiplicity;
        private int maxMultiplicity;
        private string name;
        private uint tag;
        private OrderedCollection nestedObjectTypeDefinitions;
        /// <summary>
        /// Once true, it is never reset. The representation, multiplicity and nested type setters
        /// then throw.
        /// </summary>
        private bool fixated = false;
        /// <summary>
        /// Backing field for AlreadyLogged, which EqualsExcludingObjectTypes sets so a definition
        /// triggers at most one report.
        /// </summary>
        private bool logged = false;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name {
            get {
                return this.name;
            }
            set {
                // Null means unset, so assigning null keeps the name settable. Fixation does not
                // guard this setter.
                if (this.name != null) {
                    throw new FailException(
                        "Setting name can only be done once " + this.ToString () + ".");
                }
                this.name = value;
            }
        }

        /// <summary>
        /// Initialise tag, assumes tag value not yet supplied. Check first.
        /// </summary>
        /// <value>The tag.</value>
        public virtual uint Tag {
            get {
                return this.tag;
            }
            set {
                // A tag of 0 means unset, so assigning 0 leaves the tag settable again.
                if (this.tag != 0) {
                    throw new FailException(
                        "Setting tag cvan only be done once " + this.ToString () + ".");
                }
                this.tag = value;
            }
        }

        /// <summary>
        /// Gets or sets the DICOM value representation.
        /// </summary>
        /// <value>The DICOM representation.</value>
        public virtual int DICOMRepresentation {
            get {
                // While unfixated, reading validates the stored code and can throw FailException.
                // Fixated instances return it unchecked.
                if (false == fixated)
                    this.EnsureValidDicomVR(this.dicomRepresentation);
                return this.dicomRepresentation;
            }
            set {
                if (true == fixated) {
                    throw new FailException(
                              "Setting DICOM Representation illegal for fixated attribute "
                              + this.ToString () + ".");
                }
                EnsureValidDicomVR (value);
                this.dicomRepresentation = value;
            }
        }

        /// <summary>
        /// Gets or sets the Dorlelio value representation.
        /// </summary>
        /// <value>The representation.</value>
        public virtual int Representation {
            get {
                // Same validate-while-unfixated rule as the DICOM getter.
                if (false == fixated)
                    this.EnsureValidDorlelioVR(this.dorlelioRepresentation);
                return this.dorlelioRepresentation;
            }
            set
            {
                if (true == fixated) {
                    throw new FailException(
                              "Setting DORLELIO Representation illegal for fixated attribute "
                              + this.ToString () + ".");
                }
                EnsureValidDorlelioVR (value);
                this.dorlelioRepresentation = value;
            }
        }

        /// <summary>
        /// Gets or sets the min multiplicity.
        /// </summary>
        /// <value>The min multiplicity.</value>
        public virtual int MinMultiplicity {
            get {
                return this.minMultiplicity;
            }
            set {
                if (true == fixated) {
                    throw new FailException(
                              "Setting Min Multiplicity illegal for fixated attribute "
                              + this.ToString () + ".");
                }
                this.minMultiplicity = value;
            }
        }

        /// <summary>
        /// Gets or sets the max multiplicity.
        /// </summary>
        /// <value>The max multiplicity.</value>
        public virtual int MaxMultiplicity {
            get {
                return this.maxMultiplicity;
            }
            set {
                if (true == fixated) {
                    throw new FailException(
                              "Setting Max Multiplicity illegal for fixated attribute "
                              + this.ToString () + ".");
                }
                this.maxMultiplicity = value;
            }
        }

        /// <summary>
        ///   Asks for presence of nested object type definitions.
        /// </summary>
        /// <returns> The indication of presence. </returns>
        public bool HasNestedObjectTypeDefinitions()
        {
            // True only for a created, non-empty list.
            if (null != nestedObjectTypeDefinitions) {
                int size = this.nestedObjectTypeDefinitions.Count;
                if (size > 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets or sets the nested object type definitions.
        /// </summary>
        /// <value>The nested object type definitions.</value>
        public virtual IList NestedObjectTypeDefinitions {
            get {
                // Reading nested types is allowed only for DORLELIO representation 19 or 20. A
                // definition with only DICOM representation 17 throws here, even though it is
                // treated as a sequence elsewhere. Returns null when none were added.
                int repres = this.Representation;
                if (19 != repres && 20 != repres) {
                    StringBuilder str = new StringBuilder ();
                    str.Append ("Attribute containment of nested data objects not ");
                    str.Append ("supported by data attribute:");
                    str.Append (SystemConstants.eol);
                    str.Append (this.ToString ());
                    throw new FailException (str.ToString ());
                }
                return this.nestedObjectTypeDefinitions;
            }
        }

        /// <summary>
        /// Adds a nested object type definition.
        /// The nested object type definitions are admitted in sequence attributes.
        /// </summary>
        /// <param name="objectTypeDef">The object type def.</param>
        public void AddNestedObjectTypeDefinition(IDataObjectTypeDefinition objectTypeDef)
        {
            if (true == fixated) {
                throw new FailException(
                          "Adding nested object type definition illegal for fixated attribute "
                          + this.ToString () + ".");
            }

            // The list is created on the first add, so a definition never given nested types keeps
            // null rather than an empty list.
            if (null == nestedObjectTypeDefinitions) {
                this.nestedObjectTypeDefinitions = new OrderedCollection ();
            }
            this.nestedObjectTypeDefinitions.Add(objectTypeDef);
        }

        #endregion

        #region fixation and copy

        /// <summary>
        /// One-way. There is no method that unfixates.
        /// </summary>
        public void Fixate()
        {
            fixated = true;
        }

        #endregion

        #region EnsureValidDorlelioVR, EnsureValidDicomVR

        /// <summary> Checks whether a VR is valid.
        ///
        ///</summary> <param name="dorlelioVr">Proposed representation of a DORLELIO VR</param>
        /// <exception cref="FailException">The given definition appears to be invalid</exception>
        private void EnsureValidDorlelioVR(int dorlelioVr)
        {
            // The message names the tag and the rejected code as formatted by VRStringUtil.
            if (!VRStringUtil.IsValidPmsvR(dorlelioVr, true)) {
                throw new FailException (
                          "Definition for Tag " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString (tag) + ": "
                          + VRStringUtil.DorlelioVrDefinitionString (dorlelioVr));
            }
        }

        /// <summary> Checks whether a VR is valid.
        ///
        ///</summary> <param name="dicomVr">Proposed representation of a DICOM VR</param>
        /// <exception cref="FailException">The given definition appears to be invalid</exception>
        private void EnsureValidDicomVR(int dicomVr)
        {
            if (!VRStringUtil.IsValidDicomVr(dicomVr, true)) {
                throw new FailException (
                          "Definition for Tag " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString (tag) + ": "
                          + VRStringUtil.DicomVrDefinitionString (dicomVr));
            }
        }

        #endregion

        #region public methods

        public virtual string GetMinMultiplicityString()
        {
            // -1 is shown as "n".
            if (minMultiplicity == -1) {
                return "n";
            }
            else {
                return minMultiplicity.ToString();
            }
        }

        public virtual string GetMaxMultiplicityString()
        {
            if (maxMultiplicity == -1) {
                return "n";
            }
            else {
                return maxMultiplicity.ToString();
            }
        }

        /// <summary>
        /// The copy is a new, unfixated instance, even when the source is fixated, so it must be
        /// fixated again before sharing. The representation setters revalidate the codes, and the
        /// nested entries are added by reference into the copy's own list.
        /// </summary>
        public IDataAttributeDefinitionModify Copy()
        {
            DataAttributeDefinition copy = new DataAttributeDefinition();
            copy.Tag = this.tag;
            copy.Name = this.name;
            copy.DICOMRepresentation = this.dicomRepresentation;
            copy.Representation = this.dorlelioRepresentation;
            copy.MinMultiplicity = this.minMultiplicity;
            copy.MaxMultiplicity = this.maxMultiplicity;

            if (this.nestedObjectTypeDefinitions != null) {
                int nodc = this.nestedObjectTypeDefinitions.Count;
                for (int i = 0; i < nodc; i++) {
                    IDataObjectTypeDefinition ot = (IDataObjectTypeDefinition)this.nestedObjectTypeDefinitions[i];
                    copy.AddNestedObjectTypeDefinition(ot);
                }
            }
            return copy;
        }

        /// <summary>
        /// After data is read from a data file some references may not be resolved because
        /// the data file is processed in a serial fashion, references may not be resolved because
        /// the actual pointed-to are defined later on in the data file (not: forward references).
        /// The Nested Object Type Refs need to be resolved after the complete data has been read.
        /// </summary>
        /// <param name="nameToDataObjTypeDef"></param>
        public void RepairReferences(IDictionary<string, IDataObjectTypeDefinition> nameToDataObjTypeDef)
        {
            // Repair nestedObjectTypeDefinitions ref list
            if (nestedObjectTypeDefinitions != null) {
                // A definition without nested types returns without checks. A fixated one with
                // nested types throws.
                if (fixated) {
                    throw new FailException("Modifying nested object type definition illegal for fixated attribute "
                                            + ToString() + ".");
                }

                // The placeholder list is kept in a local while a fresh list is built, so entries
                // are read from one list and added to another, preserving their order.
                IOrderedCollection nestedObjectTypeRefs = nestedObjectTypeDefinitions;
                nestedObjectTypeDefinitions = new OrderedCollection();
                int nestedObjectTypeRefCount = nestedObjectTypeRefs.Count;
                for (int nestedObjectTypeRefIndex = 0; nestedObjectTypeRefIndex < nestedObjectTypeRefCount; nestedObjectTypeRefIndex++) {
                    IDataObjectTypeDefinition nestedObjectTypeRef = (IDataObjectTypeDefinition) nestedObjectTypeRefs[nestedObjectTypeRefIndex];
                    string lookUp = nestedObjectTypeRef.Name;
                    IDataObjectTypeDefinition nestedObjectType;
                    // Each placeholder is replaced by the dictionary entry with the same name. If
                    // a name is missing, FailException is thrown, leaving the list holding only
                    // the entries resolved before it.
                    if (nameToDataObjTypeDef.TryGetValue(lookUp, out nestedObjectType)) {
                        nestedObjectTypeDefinitions.Add(nestedObjectType);
                    } else {
                        throw new FailException("Error repairing references, nested object type definition" + nestedObjectTypeRef.Name + " not present in dictionary.");
                    }
                }
            }
        }

        #endregion public methods

        #region Object overrides

        public override string ToString()
        {
            // Used in the FailException messages of this class.
            return base.ToString() + " Tag: " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag) + " Name: " + name;
        }

        #endregion

        #region IAlreadyLogged Members

        /// <summary>
        /// Part of IAlreadyLogged and read by EqualsExcludingObjectTypes before reporting.
        /// </summary>
        public bool AlreadyLogged
        {
            get {
                return logged;
            }
            set {
                logged = value;
            }
        }

        #endregion
    }
}

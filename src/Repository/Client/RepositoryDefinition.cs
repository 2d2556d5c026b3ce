/*
 * Supplies one repository's identity and its default query layout. A RepositoryDefinition wraps a
 * configuration data object and reads the repository ID, type and display name from it lazily,
 * caching each non-null result in a field. The column and row maps are not read from that object.
 * On first use, CreateMaps builds a static name-to-tag table from the data dictionary. It then
 * walks a fixed list of 30 TypeDefinitions, turning each one's attribute names into tags
 * (columnTagsMap) and each one's child type names into a set (rowTypesMap). Row types chain the
 * levels: Root lists Patient, Patient lists Study, Study lists Series, and most instance-level
 * types list themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;

using Zentevik.EvvaVex.Private.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    ///<summary>
    /// This class represent the default values that is used unless other values are retrieved from the server.
    /// It does that by containing all the defualt metadata for a DORLELIO repository.
    /// </summary>
    public class RepositoryDefinition : IRepositoryDefinition
    {
        /// <summary>
        /// The configuration data object this definition wraps. The ID, type and display name are
        /// read from it on demand, while the column and row maps never consult it.
        /// </summary>
        private IDataObject definition;

        /// <summary>
        /// Cached repository ID. Null means either not read yet or the data object held no value,
        /// so the lookup reruns until it yields a non-null string.
        /// </summary>
        private string repositoryID = null;

        /// <summary>
        /// Cached copy of the data object's Type, filled on first RepositoryType access.
        /// </summary>
        private string repositoryType = null;

        /// <summary>Human readable name from config, if not found from config the repository ID is used.</summary>
        private string repositoryHumanReadableName = null;

        /// <summary>Object type keyed map of lists of tags to retrieve in C-find ("ColumnTags")
        ///
        /// <P>"ColumnTags" is used to build the call for finding the defined attribute for that type</p></summary>
        private Dictionary<string, IList<uint>> columnTagsMap = null;

        /// <summary>Object type keyed map of RowTypes.
        ///
        /// <p>"RowTypes" are used in the call to find all the defined row-or relations defined in the table.
        /// Typically we are always interested in all the children class e.g. the Series object need to also retrieve all the Image</p></summary>
        private Dictionary<string, ISet> rowTypesMap = null;

        /// <summary>Attribute name to tag mapping, shared by all definitions.</summary>
        private static IDictionary<string, uint> stringToTagMap;


        /// <summary>
        /// Only stores the data object and reads or checks nothing. A null or incomplete object
        /// surfaces only when a property that reads it is first used.
        /// </summary>
        public RepositoryDefinition(IDataObject definitionObject)
        {
            this.definition = definitionObject;
        }

        #region IRepositoryDefinition Members

        public virtual IDataObject Definition
        {
            get
            {
                return definition;
            }
        }


        /// <summary>
        /// RepositoryClientFactory keys its ordinal lookup dictionary by this value, and there a
        /// later definition with the same ID replaces an earlier one.
        /// </summary>
        public virtual string RepositoryID
        {
            get
            {
                if (this.repositoryID == null)
                {
                    // Asks DAIUtil for the string stored under this tag constant in the wrapped
                    // object. Only a non-null answer stays cached.
                    this.repositoryID = DAIUtil.GetStringValue(definition, 0x30011059u);
                }
                return this.repositoryID;
            }
        }



        /// <summary>
        /// Same caching rule as RepositoryID: a null Type is fetched from the data object again on
        /// every call.
        /// </summary>
        public virtual string RepositoryType
        {
            get
            {
                if (this.repositoryType == null)
                {
                    this.repositoryType = definition.Type;
                }
                return this.repositoryType;
            }
        }

        /// <summary>
        /// The configured value under this tag is treated as a resource key and replaced by its
        /// localized text when the resource manager knows it; otherwise the raw configured text is
        /// kept. For example, a configured key K with no matching resource stays K. When nothing is
        /// configured, the repository ID is used instead.
        /// </summary>
        public virtual string RepositoryHumanReadableName
        {
            get
            {
                if (this.repositoryHumanReadableName == null)
                {

                    this.repositoryHumanReadableName = DAIUtil.GetStringValue(this.definition, 0x30011057u);
                    if (this.repositoryHumanReadableName != null)
                    {
                        // The resource manager comes from the default broker's instance cache.
                        // Because the name is then cached in the field, this normally happens once
                        // per definition.
                        IBroker broker = Broker.GetBroker("DEFAULT");
                        IResourceManager resourceManager = (IResourceManager) broker.CreateInstanceFromCache("ResourceManager");
                        string resource = resourceManager.GetString(this.repositoryHumanReadableName);
                        // A null from GetString means no resource exists for that key, so the
                        // configured text itself remains the name.
                        if (resource != null)
                        {
                            this.repositoryHumanReadableName = resource;
                        }
                    }
                    else
                    {
                        // Falls back to the ID. If the ID is also null, the field stays null and
                        // the whole resolution reruns on the next access.
                        this.repositoryHumanReadableName = this.RepositoryID;
                    }

                }
                return this.repositoryHumanReadableName;
            }
        }

        /// <summary>
        /// Returns the attribute tags queried for objectType, building both maps on the first call.
        /// Unknown types, and Root, which has no column tags, yield null rather than an empty list.
        /// A null objectType makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public virtual IList<uint> GetColumnTags(string objectType)
        {
            if (columnTagsMap == null) CreateMaps();
            IList<uint> tmp;
            // TryGetValue leaves tmp null when the key is missing, which is the null result
            // callers receive.
            columnTagsMap.TryGetValue(objectType, out tmp);
            return tmp;
        }


        /// <summary>
        /// Hands out the live columnTagsMap itself, so a caller that changes it affects every later
        /// GetColumnTags on this definition.
        /// </summary>
        public virtual IDictionary<string, IList<uint>> ColumnConfiguration
        {
            get
            {
                if (columnTagsMap == null) CreateMaps();
                return columnTagsMap;
            }
        }

        /// <summary>
        /// Child object types for objectType, built lazily like GetColumnTags; missing types give
        /// null. For example, "Series" returns PresentationState and Image, while "Image" returns a
        /// set holding only "Image".
        /// </summary>
        public virtual ISet GetRowTypes(string objectType)
        {
            if (rowTypesMap == null) CreateMaps();
            ISet tmp;
            rowTypesMap.TryGetValue(objectType, out tmp);
            return tmp;
        }


        /// <summary>
        /// Returns the live rowTypesMap. Both maps are filled together by CreateMaps, so either
        /// null check triggers the same build.
        /// </summary>
        public virtual IDictionary<string, ISet> RowConfiguration
        {
            get
            {
                if (rowTypesMap == null) CreateMaps();
                return rowTypesMap;
            }
        }


        #endregion

        #region privateMethods

        /// <summary>
        /// Converts attribute names to tags in array order through the static stringToTagMap. Names
        /// shared across types, such as DICOM_STUDY_ID in Study and Series, resolve to the same tag
        /// in both lists.
        /// </summary>
        private IList<uint> StringArrayToTagList(string[] stringArray)
        {
            IList<uint> result = new List<uint>();
            for (int i = 0; i < stringArray.Length; i++)
            {
                string str = stringArray[i];
                // The indexer throws KeyNotFoundException for a name absent from the data
                // dictionary, so every column name in the default definitions must be a known
                // attribute name or CreateMaps fails.
                result.Add(stringToTagMap[str]);
            }
            return result;
        }

        /// <summary>
        /// Copies the row type names into a Set whose capacity is derived from the array length.
        /// </summary>
        private static Set StringArrayToSet(string[] stringArray)
        {
            // Capacity is 1.5 times the length, truncated to int: MRSeries's 7 names give 10, 2
            // names give 3, and 1 name gives 1.
            Set result = new Set((int)(stringArray.Length * 1.5));
            for (int i = 0; i < stringArray.Length; i++)
            {
                result.Add(stringArray[i]);
            }
            return result;
        }

        /// <summary>
        ///Given a <code>TypeDefinition</code>, add entries to columnTagsMap, using the setter
        ///and add entries to rowTypesMap.
        /// </summary>
        private void AdDataObjectToMaps(RepositoryDefinition.TypeDefinition typeDefinition)
        {
            // Each map is created on first need, so the first entry processed allocates both. Root
            // has no column tags but still creates columnTagsMap here, which is why
            // ColumnConfiguration is non-null once CreateMaps has run.
            if (columnTagsMap == null)
            {
                // The default list holds 30 types including Root, so all entries fit without
                // growing. Keys use the default case-sensitive string comparer.
                columnTagsMap = new Dictionary<string, IList<uint>>(31);  //1 possible root + 30 predefined DORLELIO objects
            }
            // Types with null ColumnTags, such as Root, get no entry, which is why
            // GetColumnTags("Root") returns null.
            if(typeDefinition.ColumnTags != null)
            {
                // Add rather than the indexer, so a second entry with the same ObjectType throws
                // ArgumentException. The 30 defaults are all distinct, and CreateMaps runs only
                // while the maps are still null.
                columnTagsMap.Add(typeDefinition.ObjectType, StringArrayToTagList(typeDefinition.ColumnTags));
            }

            if (rowTypesMap == null)
            {
                rowTypesMap = new Dictionary<string, ISet>(31);  //1 possible root + 30 predefined DORLELIO objects
            }
            if(typeDefinition.RowTypes != null)
            {
                // Same Add rule for row types. Every default type has RowTypes, so all 30 names
                // become keys of rowTypesMap.
                rowTypesMap.Add(typeDefinition.ObjectType, StringArrayToSet(typeDefinition.RowTypes));
            }
        }

        /// <summary>
        /// Creates 2 Dictionaries within, columnTagsMap and rowTypesMap.
        /// </summary>
        private void CreateMaps()
        {
            // stringToTagMap is static, so the name-to-tag table is built once from the data
            // dictionary and shared by every RepositoryDefinition. Later instances skip straight
            // to their own maps.
            if (stringToTagMap == null)
            {
                stringToTagMap = new Dictionary<string, uint>();

                // The cast below requires this dictionary to implement IMultiDataDictionary;
                // otherwise an InvalidCastException ends the build.
                IDataDictionary primaryDictionary = DAIDictionaryUtil.PIIMDICOMDictionary;

                //Aha - set to the secondary (?!) in case the key is not found in the primary
                ((IMultiDataDictionary)primaryDictionary).AlwaysUseSecondary = true;
                IDataAttributeDefinition attributeDefinition;

                // Every attribute definition contributes its Name as key. Assigning through the
                // indexer means a repeated name keeps the tag of the last definition seen instead
                // of throwing.
                IList attributeDefinitions = primaryDictionary.AllAttributeDefinitions;
                int count = attributeDefinitions.Count;
                for (int i = 0; i < count; i++)
                {
                    attributeDefinition = (IDataAttributeDefinition)attributeDefinitions[i];
                    string name = attributeDefinition.Name;
                    stringToTagMap[name] = attributeDefinition.Tag;
                }
            }

            // The per-instance maps come only from this fixed default list, never from the wrapped
            // data object. A fresh list with new arrays is built for each instance.
            List<TypeDefinition> defaultConfigRepDef = CreateDefaultDORLELIOConfiguration();
            int defCOunt = defaultConfigRepDef.Count;
            for (int i = 0; i < defCOunt; i++)
            {
                AdDataObjectToMaps(defaultConfigRepDef[i]);
            }

        }
        #endregion//privateMethods

        #region defaultDefinitions

        /// <summary>
        /// Root is the top of the hierarchy: it has no columns of its own and only Patient as its
        /// row type.
        /// </summary>
        private static TypeDefinition CreateDORLELIORootObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Root";
            typeDefinition.ColumnTags = null;
            typeDefinition.RowTypes = new string[1] { "Patient" };
            return typeDefinition;
        }
        /// <summary>
        /// Patient's two column names resolve to tags through stringToTagMap. Its single child
        /// continues the chain Root, Patient, Study, Series.
        /// </summary>
        private static TypeDefinition CreateDORLELIOPatientObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Patient";
            typeDefinition.ColumnTags = new string[2] { "DICOM_PATIENT_NAME", "DICOM_PATIENT_ID" };
            // Patient lists Study as its row type.
            typeDefinition.RowTypes = new string[1] { "Study" };
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOStudyObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Study";
            typeDefinition.ColumnTags = new string[4] { "DICOM_STUDY_ID", "DICOM_STUDY_DATE", "DICOM_STUDY_TIME", "DICOM_STUDY_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "Series" };
            return typeDefinition;
        }
        /// <summary>
        /// Series branches to two child types, PresentationState and Image, and each of them lists
        /// itself as its row type.
        /// </summary>
        private static TypeDefinition CreateDORLELIOSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Series";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[2] { "PresentationState", "Image" };
            return typeDefinition;
        }

        /// <summary>
        /// MRSeries shares the five series columns. Of its seven row types, MRImage,
        /// EnhancedSpectroscopy, RawData and EncapsulatedPDF have their own entries;
        /// EnhancedMRImage, RawInsideMR and EncapsulatedPDFInsideMR have none, so GetRowTypes on
        /// those names returns null.
        /// </summary>
        private static TypeDefinition CreatePMSMRSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MRSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[7] { "MRImage", "EnhancedMRImage", "EnhancedSpectroscopy", "RawData", "RawInsideMR", "EncapsulatedPDF", "EncapsulatedPDFInsideMR" };
            return typeDefinition;
        }

        /// <summary>
        /// GeneralSeries reuses the series columns and points at Foreign, which lists itself.
        /// </summary>
        private static TypeDefinition CreateDORLELIOGeneralSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "GeneralSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[1] { "Foreign" };
            return typeDefinition;
        }

        /// <summary>
        /// RTSeries lists four RT object types, each with its own entry below that lists itself.
        /// </summary>
        private static TypeDefinition CreatePMSRTSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[4] { "RTDose", "RTPlan", "RTStructureSet", "RTBeamsTreatmentRecord" };
            return typeDefinition;
        }

        /// <summary>
        /// Common instance-level pattern: instance number and SOP instance UID columns, with the
        /// type's own name as its only row type. RTDose, RTPlan, RTStructureSet,
        /// RTBeamsTreatmentRecord, SpatialRegistration, Image, MRImage and Foreign follow the same
        /// shape.
        /// </summary>
        private static TypeDefinition CreateDORLELIORawDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RawData";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "RawData" };
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTDoseObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTDose";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "RTDose" };
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTPlanObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTPlan";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "RTPlan" };
            return typeDefinition;
        }

        private static TypeDefinition CreatePMSRTStructureSetObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTStructureSet";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "RTStructureSet" };
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTBeamsTreatmentRecordObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTBeamsTreatmentRecord";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "RTBeamsTreatmentRecord" };
            return typeDefinition;
        }

        /// <summary>
        /// The series-level counterpart of SpatialRegistration, reusing the five common series
        /// columns.
        /// </summary>
        private static TypeDefinition CreateDORLELIOSpatialRegistrationSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpatialRegistrationSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[1] { "SpatialRegistration" };
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOSpatialRegistrationObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpatialRegistration";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "SpatialRegistration" };
            return typeDefinition;
        }


        /// <summary>
        /// PresentationState uses a content label and a creation date as columns instead of
        /// instance number and SOP instance UID.
        /// </summary>
        private static TypeDefinition CreateDORLELIOPresentationStateObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "PresentationState";
            typeDefinition.ColumnTags = new string[2] { "DICOM_CONTENT_LABEL", "DICOM_PRESENTATION_CREATION_DATE" };
            typeDefinition.RowTypes = new string[1] { "PresentationState" };
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Image";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "Image" };
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSMRImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MRImage";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "MRImage" };
            return typeDefinition;
        }

        /// <summary>
        /// MFImage descends to Frame rather than listing itself, so its children are looked up
        /// under the Frame entry.
        /// </summary>
        private static TypeDefinition CreatePMSMFImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MFImage";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "Frame" };
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOForeignObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Foreign";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "Foreign" };
            return typeDefinition;
        }

        /// <summary>
        /// Frame's column uses a PIIM-prefixed name, which still goes through stringToTagMap, so
        /// the data dictionary must define it too.
        /// </summary>
        private static TypeDefinition CreateDORLELIOFrameObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Frame";
            typeDefinition.ColumnTags = new string[1] { "PIIM_FRAME_NUMBER" };
            typeDefinition.RowTypes = new string[1] { "Frame" };
            return typeDefinition;
        }
        /// <summary>
        /// Starts a three-level chain: EnhancedSpectroscopy lists SpectroscopyFrame, which lists
        /// Voxel, which lists itself.
        /// </summary>
        private static TypeDefinition CreateDORLELIOEnhancedSpectroscopyObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EnhancedSpectroscopy";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "SpectroscopyFrame" };
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOSpectroscopyFrameObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpectroscopyFrame";
            typeDefinition.ColumnTags = new string[1] { "PIIM_FRAME_NUMBER" };
            typeDefinition.RowTypes = new string[1] { "Voxel" };
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOVoxelObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Voxel";
            typeDefinition.ColumnTags = new string[1] { "PIIM_VOXEL_NUMBER" };
            typeDefinition.RowTypes = new string[1] { "Voxel" };
            return typeDefinition;

        }

        /// <summary>
        /// Builds the 30 default types. Both maps are keyed by ObjectType, so reordering entries
        /// does not change lookups, but each ObjectType may appear only once because the maps use
        /// Add. The capacity of 30 matches the number of entries added.
        /// </summary>
        private static List<TypeDefinition> CreateDefaultDORLELIOConfiguration()
        {
            List<TypeDefinition> listOfDefinitions = new List<TypeDefinition>(30);
            listOfDefinitions.Add(CreateDORLELIORootObject());                       //Root
            listOfDefinitions.Add(CreateDORLELIOPatientObject());                    //Patient
            listOfDefinitions.Add(CreateDORLELIOStudyObject());                      //Study
            listOfDefinitions.Add(CreateDORLELIOSeriesObject());                     //Series
            listOfDefinitions.Add(CreatePMSMRSeriesObject());                   //MRSeries
            listOfDefinitions.Add(CreateDORLELIOGeneralSeriesObject());              //GeneralSeries
            listOfDefinitions.Add(CreatePMSRTSeriesObject());                   //RTSeries
            listOfDefinitions.Add(CreateDORLELIOPresentationStateObject());          //PresentationState
            listOfDefinitions.Add(CreateDORLELIOImageObject());                      //Image
            listOfDefinitions.Add(CreatePMSMRImageObject());                    //MRImage
            listOfDefinitions.Add(CreatePMSMFImageObject());                    //MFImage
            listOfDefinitions.Add(CreateDORLELIOFrameObject());                      //Frame
            listOfDefinitions.Add(CreateDORLELIOEnhancedSpectroscopyObject());       //EnhancedSpectroscopy
            listOfDefinitions.Add(CreateDORLELIOSpectroscopyFrameObject());          //SpectroscopyFrame
            listOfDefinitions.Add(CreateDORLELIOVoxelObject());                      //Voxel
            listOfDefinitions.Add(CreatePMSRTDoseObject());                     //RTDose
            listOfDefinitions.Add(CreatePMSRTPlanObject());                     //RTPlan
            listOfDefinitions.Add(CreatePMSRTStructureSetObject());             //RTStructureSet
            listOfDefinitions.Add(CreatePMSRTBeamsTreatmentRecordObject());     //RTBeamsTreatmentRecord
            listOfDefinitions.Add(CreateDORLELIORawDataObject());                    //MR RawData
            listOfDefinitions.Add(CreateDORLELIOEncapsulatedPdfDataObject());        //MR Encapsulated PDF
            listOfDefinitions.Add(CreatePiimEmbeddedDocumentDataObject());      //Embedded Document
            listOfDefinitions.Add(CreatePiimVolumeSetDataObject());             //VolumeSet
            listOfDefinitions.Add(CreateDORLELIOSpatialRegistrationObject());        //SpatialRegistration
            listOfDefinitions.Add(CreateDORLELIOForeignObject());                    //OtherObjects
            listOfDefinitions.Add(CreateDORLELIOEncapsulatedPdfSeriesObject());		//Encapsulated Pdf Series
            listOfDefinitions.Add(CreateDORLELIOEmbeddedDocumentSeriesObject());     //Embedded Document Series
            listOfDefinitions.Add(CreateDORLELIOVolumeSetSeriesObject());            //VolumeSet Series
            listOfDefinitions.Add(CreateDORLELIOSpatialRegistrationSeriesObject());  //SpatialRegistration Series
            listOfDefinitions.Add(CreateDORLELIOVolumeDefinition());              //PIIM - VolumeDefinition
            return listOfDefinitions;
        }

        /// <summary>
        /// VolumeDefinition ends the chain VolumeSeries, VolumeSet, VolumeDefinition and lists
        /// itself. Its PIIM column names must exist in the data dictionary.
        /// </summary>
        private static TypeDefinition CreateDORLELIOVolumeDefinition()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "VolumeDefinition";
            typeDefinition.ColumnTags = new string[2] { "PIIM_VOLUME_DEFINITION_NUMBER","PIIM_VOLUME_SLICES" };
            typeDefinition.RowTypes = new string[1] { "VolumeDefinition" };
            return typeDefinition;
        }


        private static TypeDefinition CreateDORLELIOVolumeSetSeriesObject() //PIIM - VolumeSet
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            // The key is "VolumeSeries", so GetColumnTags and GetRowTypes find this entry only
            // under that exact, case-sensitive string.
            typeDefinition.ObjectType = "VolumeSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[1] { "VolumeSet" };
            return typeDefinition;
        }

        /// <summary>
        /// Series level for EmbeddedDocument, with the same five series columns as the other series
        /// types.
        /// </summary>
        private static TypeDefinition CreateDORLELIOEmbeddedDocumentSeriesObject() //PIIM - EmbeddedDocument
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EmbeddedDocumentSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[1] { "EmbeddedDocument" };
            return typeDefinition;
        }

        /// <summary>
        /// Series level for EncapsulatedPDF; MRSeries also lists EncapsulatedPDF directly as a row
        /// type.
        /// </summary>
        private static TypeDefinition CreateDORLELIOEncapsulatedPdfSeriesObject() //PIIM - Encapsulated PDF
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EncapsulatedPDFSeries";
            typeDefinition.ColumnTags = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.RowTypes = new string[1] { "EncapsulatedPDF" };
            return typeDefinition;
        }

        /// <summary>
        /// VolumeSet uses creation date and SOP instance UID as columns and points down to
        /// VolumeDefinition.
        /// </summary>
        private static TypeDefinition CreatePiimVolumeSetDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "VolumeSet";
            typeDefinition.ColumnTags = new string[2] { "DICOM_INSTANCE_CREATION_DATE", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.RowTypes = new string[1] { "VolumeDefinition" };
            return typeDefinition;
        }


        /// <summary>
        /// EmbeddedDocument and EncapsulatedPDF share the same four columns, adding document title
        /// and MIME type to the usual instance columns, and both list themselves.
        /// </summary>
        private static TypeDefinition CreatePiimEmbeddedDocumentDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EmbeddedDocument";
            typeDefinition.ColumnTags = new string[4] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID", "DICOM_DOCUMENT_TITLE", "DICOM_MIME_TYPE_OF_ENCAPSULATED_DOCUMENT" };
            typeDefinition.RowTypes = new string[1] { "EmbeddedDocument" };
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOEncapsulatedPdfDataObject()	//PIIM - Encapsulated PDF
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EncapsulatedPDF";
            typeDefinition.ColumnTags = new string[4] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID", "DICOM_DOCUMENT_TITLE", "DICOM_MIME_TYPE_OF_ENCAPSULATED_DOCUMENT" };
            typeDefinition.RowTypes = new string[1] { "EncapsulatedPDF" };
            return typeDefinition;
        }



        /// <summary>
        /// Holder for one default entry. ObjectType becomes the map key, ColumnTags names are
        /// converted to tags, and RowTypes names are copied into a set. A null array simply
        /// produces no entry in that map.
        /// </summary>
        private class TypeDefinition
        {
            /// <summary>
            /// Must be unique across the default list, because both maps insert with Add.
            /// </summary>
            internal string ObjectType;

            /// <summary>Hack to make externals unable to access it</summary>
            internal string[] ColumnTags;

            /// <summary>Hack to make externals unable to access it</summary>
            internal string[] RowTypes;
        }

        #endregion //defaultDefinitions

    }
}

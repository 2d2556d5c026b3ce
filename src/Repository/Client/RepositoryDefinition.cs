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
        /// Definition data object from configuration; the other properties read their values from
        /// it lazily.
        /// </summary>
        private IDataObject definition;

        private string repositoryID = null;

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


        public virtual string RepositoryID
        {
            get
            {
                if (this.repositoryID == null)
                {
                    // Read once and cached; when the attribute is absent the result is null and it
                    // is read again on the next call.
                    this.repositoryID = DAIUtil.GetStringValue(definition, 0x30011059u);
                }
                return this.repositoryID;
            }
        }



        public virtual string RepositoryType
        {
            get
            {
                if (this.repositoryType == null)
                {
                    // The repository type is the data object's type, not an attribute value.
                    this.repositoryType = definition.Type;
                }
                return this.repositoryType;
            }
        }

        public virtual string RepositoryHumanReadableName
        {
            get
            {
                if (this.repositoryHumanReadableName == null)
                {

                    // The configured name is used as a resource key; when the resource manager has
                    // a string for it, that localized string replaces it.
                    this.repositoryHumanReadableName = DAIUtil.GetStringValue(this.definition, 0x30011057u);
                    if (this.repositoryHumanReadableName != null)
                    {
                        IBroker broker = Broker.GetBroker("DEFAULT");
                        IResourceManager resourceManager = (IResourceManager) broker.CreateInstanceFromCache("ResourceManager");
                        string resource = resourceManager.GetString(this.repositoryHumanReadableName);
                        if (resource != null)
                        {
                            this.repositoryHumanReadableName = resource;
                        }
                    }
                    else
                    {
                        // No configured name falls back to the repository ID, which may itself be
                        // null.
                        this.repositoryHumanReadableName = this.RepositoryID;
                    }

                }
                return this.repositoryHumanReadableName;
            }
        }

        public virtual IList<uint> GetColumnTags(string objectType)
        {
            if (columnTagsMap == null) CreateMaps();
            IList<uint> tmp;
            // TryGetValue leaves tmp null for an object type with no column tags, such as Root;
            // callers get null, not an empty list.
            columnTagsMap.TryGetValue(objectType, out tmp);
            return tmp;
        }


        public virtual IDictionary<string, IList<uint>> ColumnConfiguration
        {
            get
            {
                if (columnTagsMap == null) CreateMaps();
                return columnTagsMap;
            }
        }

        public virtual ISet GetRowTypes(string objectType)
        {
            if (rowTypesMap == null) CreateMaps();
            ISet tmp;
            // An object type absent from the default hierarchy gives null.
            rowTypesMap.TryGetValue(objectType, out tmp);
            return tmp;
        }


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
        /// Every name must exist in stringToTagMap; an unknown attribute name throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        private IList<uint> StringArrayToTagList(string[] stringArray)
        {
            IList<uint> result = new List<uint>();
            for (int i = 0; i < stringArray.Length; i++)
            {
                string str = stringArray[i];
                result.Add(stringToTagMap[str]);
            }
            return result;
        }

        private static Set StringArrayToSet(string[] stringArray)
        {
            // Capacity is 1.5 times the item count, e.g. 7 row types give an initial capacity of
            // 10.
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
            // Both maps are created on first use with room for the 30 default object types plus
            // one spare.
            if (columnTagsMap == null)
            {
                columnTagsMap = new Dictionary<string, IList<uint>>(31);  //1 possible root + 30 predefined DORLELIO objects
            }
            if(typeDefinition.ColumnTags != null)
            {
                // Add throws on a duplicate object type, so each default type must appear only
                // once in the default configuration.
                columnTagsMap.Add(typeDefinition.ObjectType, StringArrayToTagList(typeDefinition.ColumnTags));
            }

            if (rowTypesMap == null)
            {
                rowTypesMap = new Dictionary<string, ISet>(31);  //1 possible root + 30 predefined DORLELIO objects
            }
            if(typeDefinition.RowTypes != null)
            {
                rowTypesMap.Add(typeDefinition.ObjectType, StringArrayToSet(typeDefinition.RowTypes));
            }
        }

        /// <summary>
        /// Creates 2 Dictionaries within, columnTagsMap and rowTypesMap.
        /// </summary>
        private void CreateMaps()
        {
            // The name-to-tag map is static and filled once for all definitions; without a lock,
            // two threads may both build it and the later assignment wins.
            if (stringToTagMap == null)
            {
                // The map is assigned to the static field before it is filled, so another thread
                // can see it while still incomplete.
                stringToTagMap = new Dictionary<string, uint>();

                IDataDictionary primaryDictionary = DAIDictionaryUtil.PIIMDICOMDictionary;

                //Aha - set to the secondary (?!) in case the key is not found in the primary
                ((IMultiDataDictionary)primaryDictionary).AlwaysUseSecondary = true;
                // Turning on the secondary dictionary lets names that exist only there be included
                // in AllAttributeDefinitions.
                IDataAttributeDefinition attributeDefinition;

                IList attributeDefinitions = primaryDictionary.AllAttributeDefinitions;
                int count = attributeDefinitions.Count;
                for (int i = 0; i < count; i++)
                {
                    attributeDefinition = (IDataAttributeDefinition)attributeDefinitions[i];
                    string name = attributeDefinition.Name;
                    // The indexer is used so a name appearing twice keeps the last tag instead of
                    // throwing.
                    stringToTagMap[name] = attributeDefinition.Tag;
                }
            }

            // Callers trigger this when a map is null; both maps are filled together, so after one
            // pass neither is null.
            List<TypeDefinition> defaultConfigRepDef = CreateDefaultDORLELIOConfiguration();
            int defCOunt = defaultConfigRepDef.Count;
            for (int i = 0; i < defCOunt; i++)
            {
                AdDataObjectToMaps(defaultConfigRepDef[i]);
            }

        }
        #endregion//privateMethods

        #region defaultDefinitions

        private static TypeDefinition CreateDORLELIORootObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Root";
            typeDefinition.ColumnTags = null;
            // Root has no columns of its own; it only names Patient as its child type.
            string[] st1 = new string[1] { "Patient" };
            typeDefinition.RowTypes = st1;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOPatientObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Patient";
            string[] st1 = new string[2] { "DICOM_PATIENT_NAME", "DICOM_PATIENT_ID" };
            typeDefinition.ColumnTags = st1;
            // Patient lists Study as its row type.
            string[] st2 = new string[1] { "Study" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOStudyObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Study";
            string[] st1 = new string[4] { "DICOM_STUDY_ID", "DICOM_STUDY_DATE", "DICOM_STUDY_TIME", "DICOM_STUDY_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "Series" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Series";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            // A series lists both presentation states and images as children.
            string[] st2 = new string[2] { "PresentationState", "Image" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreatePMSMRSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MRSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[7] { "MRImage", "EnhancedMRImage", "EnhancedSpectroscopy", "RawData", "RawInsideMR", "EncapsulatedPDF", "EncapsulatedPDFInsideMR" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOGeneralSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "GeneralSeries";
            string[] st4 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st4;
            string[] st5 = new string[1] { "Foreign" };
            typeDefinition.RowTypes = st5;
            return typeDefinition;
        }

        private static TypeDefinition CreatePMSRTSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[4] { "RTDose", "RTPlan", "RTStructureSet", "RTBeamsTreatmentRecord" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIORawDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RawData";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            // Leaf types name themselves as row type, so asking for children of a leaf returns the
            // same type.
            string[] st2 = new string[1] { "RawData" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTDoseObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTDose";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "RTDose" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTPlanObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTPlan";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "RTPlan" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreatePMSRTStructureSetObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTStructureSet";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "RTStructureSet" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSRTBeamsTreatmentRecordObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "RTBeamsTreatmentRecord";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "RTBeamsTreatmentRecord" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOSpatialRegistrationSeriesObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpatialRegistrationSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "SpatialRegistration" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOSpatialRegistrationObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpatialRegistration";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "SpatialRegistration" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }


        private static TypeDefinition CreateDORLELIOPresentationStateObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "PresentationState";
            string[] st1 = new string[2] { "DICOM_CONTENT_LABEL", "DICOM_PRESENTATION_CREATION_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "PresentationState" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Image";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "Image" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreatePMSMRImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MRImage";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "MRImage" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreatePMSMFImageObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "MFImage";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            // Multiframe images are the only image type here whose children are Frame objects.
            string[] st2 = new string[1] { "Frame" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOForeignObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Foreign";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "Foreign" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOFrameObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Frame";
            string[] st1 = new string[1] { "PIIM_FRAME_NUMBER" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "Frame" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOEnhancedSpectroscopyObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EnhancedSpectroscopy";
            string[] st1 = new string[2] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "SpectroscopyFrame" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOSpectroscopyFrameObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "SpectroscopyFrame";
            string[] st1 = new string[1] { "PIIM_FRAME_NUMBER" };
            typeDefinition.ColumnTags = st1;
            // Spectroscopy goes three levels deep: EnhancedSpectroscopy to SpectroscopyFrame to
            // Voxel.
            string[] st2 = new string[1] { "Voxel" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }
        private static TypeDefinition CreateDORLELIOVoxelObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "Voxel";
            string[] st1 = new string[1] { "PIIM_VOXEL_NUMBER" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "Voxel" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;

        }

        private static List<TypeDefinition> CreateDefaultDORLELIOConfiguration()
        {
            // The list holds 30 definitions, which matches this capacity; an added type grows the
            // list and also exceeds the 31-entry map capacity only after one more.
            List<TypeDefinition> listOfDefinitions = new List<TypeDefinition>(30);
            listOfDefinitions.Add(CreateDORLELIORootObject());                       //Root
            // Order matters only for duplicates: map insertion uses Add, so listing the same
            // object type twice throws during CreateMaps.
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

        private static TypeDefinition CreateDORLELIOVolumeDefinition()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "VolumeDefinition";
            string[] st1 = new string[2] { "PIIM_VOLUME_DEFINITION_NUMBER","PIIM_VOLUME_SLICES" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "VolumeDefinition" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }


        private static TypeDefinition CreateDORLELIOVolumeSetSeriesObject() //PIIM - VolumeSet
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            // Object type is VolumeSeries, and this is the name other types must use to refer to
            // it.
            typeDefinition.ObjectType = "VolumeSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "VolumeSet" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOEmbeddedDocumentSeriesObject() //PIIM - EmbeddedDocument
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EmbeddedDocumentSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "EmbeddedDocument" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOEncapsulatedPdfSeriesObject() //PIIM - Encapsulated PDF
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EncapsulatedPDFSeries";
            string[] st1 = new string[5] { "DICOM_SERIES_NUMBER", "DICOM_MODALITY", "DICOM_SERIES_INSTANCE_UID", "DICOM_STUDY_ID", "DICOM_STUDY_DATE" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "EncapsulatedPDF" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreatePiimVolumeSetDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "VolumeSet";
            string[] st1 = new string[2] { "DICOM_INSTANCE_CREATION_DATE", "DICOM_SOP_INSTANCE_UID" };
            typeDefinition.ColumnTags = st1;
            // A volume set's children are VolumeDefinition objects, which in turn list themselves
            // as row type.
            string[] st2 = new string[1] { "VolumeDefinition" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }


        private static TypeDefinition CreatePiimEmbeddedDocumentDataObject()
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EmbeddedDocument";
            string[] st1 = new string[4] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID", "DICOM_DOCUMENT_TITLE", "DICOM_MIME_TYPE_OF_ENCAPSULATED_DOCUMENT" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "EmbeddedDocument" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }

        private static TypeDefinition CreateDORLELIOEncapsulatedPdfDataObject()	//PIIM - Encapsulated PDF
        {
            TypeDefinition typeDefinition = new TypeDefinition();
            typeDefinition.ObjectType = "EncapsulatedPDF";
            string[] st1 = new string[4] { "DICOM_INSTANCE_NUMBER", "DICOM_SOP_INSTANCE_UID", "DICOM_DOCUMENT_TITLE", "DICOM_MIME_TYPE_OF_ENCAPSULATED_DOCUMENT" };
            typeDefinition.ColumnTags = st1;
            string[] st2 = new string[1] { "EncapsulatedPDF" };
            typeDefinition.RowTypes = st2;
            return typeDefinition;
        }



        /// <summary>
        /// Plain holder for one default object type: its name, the attribute names to read as
        /// columns, and the child object types; a null array leaves that type out of the matching
        /// map.
        /// </summary>
        private class TypeDefinition
        {
            internal string ObjectType;

            /// <summary>Hack to make externals unable to access it</summary>
            internal string[] ColumnTags;

            /// <summary>Hack to make externals unable to access it</summary>
            internal string[] RowTypes;
        }

        #endregion //defaultDefinitions

    }
}

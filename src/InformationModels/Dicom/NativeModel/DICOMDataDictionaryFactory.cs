/*
 * Builds the data dictionaries that DICOM media and network services read, starting from one
 * template dictionary that is built and fixated once for the whole type and then copied into each
 * instance. InitMedia or InitNetwork must run first: both copy the template into this instance's
 * DICOM dictionary. InitMedia then builds the media dictionary at once, while the network path
 * waits until SupportedSOPs is set and then adds object types for each SOP class plus the
 * configured queryable attributes. Static state (the template, its flag, the media, find and move
 * object-type name lists, and preferredProfile) is shared by all instances and guarded by locks on
 * the type. Each instance keeps its own copied, configured and wrapped dictionaries and the name
 * maps that ConvertName fills and WrapUp reads. Callers read the result through Dictionary,
 * DICOMDictionary or RootModelDictionary, which wrap a dictionary once with the predefined SOP
 * mappings and any target dictionary given to SetACPImportContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.InformationModels.Dicom;

using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.NativeModel.Network;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

using Tag = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom.NativeModel
{
    /// <summary>
    /// Class created to handle the creation of the DICOM Data Dictionary
    /// </summary>
    public sealed class DICOMDataDictionaryFactory : IDICOMDataDictionaryFactory
                                                   , IGetDataDictionary
                                                  #region Users of this class
                                                   , IDICOMGetDataDictionary
                                                   , IDICOMNetworkDataDictionaryFactory
                                                   , ISetUsageContext
                                                  #endregion
    {
        #region Class members

        #region Recognition code creators:

        /// <summary>
        /// Private creator strings used only as values in the default reservation map that
        /// RecognitionCodeReservations builds; most groups get the general creator, and each
        /// modality group gets its own.
        /// </summary>
        private const string ZentevikCTImaging     = "Zentevik CT Imaging";
        private const string ZentevikDOTImaging    = "Zentevik DOT Imaging";
        private const string ZentevikEVImaging     = "Zentevik EV Imaging";
        private const string ZentevikImaging       = "Zentevik Imaging";
        private const string ZentevikMRImaging     = "Zentevik MR Imaging";
        private const string ZentevikNMImaging     = "Zentevik NM Imaging";
        private const string ZentevikPETImaging    = "Zentevik PET Imaging";
        private const string ZentevikPETPrivate    = "Zentevik PET Private Group";
        private const string ZentevikRADImaging    = "Zentevik RAD Imaging";
        private const string ZentevikRTImaging     = "Zentevik RT Imaging";
        private const string ZentevikUSImaging     = "Zentevik US Imaging";
        private const string ZentevikXRayImaging   = "Zentevik X-ray Imaging";

        #endregion

        #region Tags

        /// <summary>
        /// Private tags read from configuration data objects: the media and profile tags by
        /// DICOMDirDefinition and GetDICOMDirObjectTypes, the three recognition code tags by
        /// RecognitionCodeReservations when it scans configured reservations.
        /// </summary>
        private const uint SupportedMediaTag          = 0x3001107B;
        private const uint MediaProfileTag            = 0x30011075;
        private const uint MediaObjectTypeTag         = 0x3001107D;
        private const uint ProfileTag                 = 0x30011023;
        private const uint DirObjectTypeTag           = 0x3001107E;
        private const uint RecognitionCodeCreatorTag  = 0x30011484;
        private const uint RecognitionCodeElementTag  = 0x30011485;
        private const uint RecognitionCodeGroupTag    = 0x30011486;

        #endregion

        /// <summary>
        /// Stores if undefined extra attributes should be ignored (when added as ApplicationAttributes, but which are unfortunately not defined in the dictionary)
        /// </summary>
        private static bool ignoreUndefinedExtraAttributes = Wall.RootGetBoolean( "DICOMDataDictionary", "IgnoreUndefinedExtraAttributes", false );

        #region static filenames

        /// <summary>
        /// Relative path of the dictionary index handed to InitDICOM when the shared template is
        /// built; it is read only during that one-time initialization.
        /// </summary>
        private const string DICOMDictionaryIndexFile = "InformationModels/Dicom/DICOMDataDictionaryIndex.apf";
        private static readonly string[] recognitionCodeDefs = {"Dicom/DICOMServiceSessionRecognitionCodes.apf", // Configured for ACPersistency (3rd party dictionary initialization)
                                                                  "Dicom/DICOMRecognitionCodeDefinition.apf"}; // Static default

        #endregion

        /// <summary>
        /// Broker used to create the DataDictionary and IMultiDataDictionary instances; the mapping
        /// objects, type definitions and attribute type definitions are created through the
        /// "DEFAULT" broker instead.
        /// </summary>
        private static readonly IBroker brokerContext = Broker.GetBroker("DICOM");
        /// <summary>
        /// Shared template built once by InitializeTemplateDicomDictionary and fixated; each
        /// instance works on a Copy of it, so per-instance additions do not reach other instances
        /// through this object.
        /// </summary>
        private static IDataDictionary templateDicomDictionary = null;
        /// <summary>
        /// Set to true only after the template and all three static name lists are built; if any
        /// step throws, it stays false and the next initialization attempt rebuilds everything.
        /// </summary>
        private static bool templateInitialized = false;

        /// <summary>
        /// Sequence of supported objecttypes
        /// </summary>
        private static IOrderedCollection mediaObjectTypes = null;
        /// <summary>
        /// Used in between method calls.
        /// Used to store the preferred profile within DirDefinition
        /// when no search is done within the supportedMedia.
        /// </summary>
        private static string preferredProfile = null;

        /// <summary>
        /// Caches all finder rootmodel objecttypes.
        /// </summary>
        private static IOrderedCollection findRootModelObjectTypes = null;
        /// <summary>
        /// Caches all mover rootmodel objecttypes.
        /// </summary>
        private static IOrderedCollection moveRootModelObjectTypes = null;

        /// <summary>
        /// Queryable object-type configuration stored by InitNetwork and applied by the
        /// SupportedSOPs setter through AddAdditionalAttributes; a lazy InitNetwork(null, null)
        /// from a property getter overwrites it with null.
        /// </summary>
        private IDataObject[] queryableDefinition;
        /// <summary>
        /// Supported media configuration stored by InitMedia before the dictionary build, because
        /// FillMediaDictionary reaches it through DICOMDirDefinition to pick the directory
        /// definition and profile.
        /// </summary>
        private IDataObject[] supportedMedia;
        private IList supportedSOPs;
        /// <summary>
        /// Per-instance dictionary built from scratch by InitializeFromDICOMDictionary and then
        /// filled with media or SOP-derived object types; it stays null on the network path until
        /// SupportedSOPs is set with a DICOM dictionary present.
        /// </summary>
        private IDataDictionaryModify configuredDictionary;
        /// <summary>
        /// Wrapped views are created lazily on first property access and then cached for the life
        /// of the instance, so later changes to exportTargetDictionary or to the underlying field
        /// are not reflected in an already cached wrapper.
        /// </summary>
        private IDataDictionary wrappedConfiguredDictionary;
        /// <summary>
        /// This instance's copy of the template; both Init methods reset it to null to force a
        /// fresh copy, and it stays null if building or copying the template throws.
        /// </summary>
        private IDataDictionary dicomDictionary;
        private IDataDictionary wrappedDicomDictionary;
        /// <summary>
        /// Target dictionary from SetACPImportContext, added as a secondary dictionary by
        /// WrapDictionary; it only affects wrappers created after it is set.
        /// </summary>
        private IDataDictionary exportTargetDictionary;
        /// <summary>
        /// Two-way link between converted media definitions and the originals they came from,
        /// filled by Put during ConvertName and read by WrapUp to rebuild parent and child links;
        /// entries are never removed, so the first registration for a name wins across repeated
        /// media builds.
        /// </summary>
        private Dictionary<string, IPkgDataObjectTypeDefinition> newNameToOrigDef = new Dictionary<string, IPkgDataObjectTypeDefinition>();
        private Dictionary<string, IPkgDataObjectTypeDefinition> origNameToNewDef = new Dictionary<string, IPkgDataObjectTypeDefinition>();

        #region for network usage

        /// <summary>
        /// Platform line separator used to lay out multi-line log messages of object type
        /// definitions.
        /// </summary>
        private static readonly string newLine = SystemConstants.eol;

        #endregion

        #endregion

        #region constructors

        /// <summary>
        /// Does no work; instances need InitMedia or InitNetwork before the id properties and
        /// Dictionary are usable, while DICOMDictionary and RootModelDictionary call
        /// InitNetwork(null, null) themselves when no DICOM dictionary exists yet.
        /// </summary>
        public DICOMDataDictionaryFactory()
        {
        }

        #endregion

        #region IDICOMDataDictionaryFactory Members

        /// <summary>
        /// Media path: the whole rebuild runs under the type lock, which InitializeDICOMDictionary
        /// and the template build take again on the same thread, and Monitor locks are re-entrant
        /// so this does not block.
        /// </summary>
        public void InitMedia(IDataObject[] theSupportedMedia, IDataObject[] theRecognitionCodesFromConfig)
        {
            lock (typeof( DICOMDataDictionaryFactory ))
            {
                this.supportedMedia = theSupportedMedia;

                // Clearing the copy forces InitializeDICOMDictionary to take a new copy of the
                // template; the following steps need that copy, because
                // InitializeFromDICOMDictionary reads its definitions and FillMediaDictionary
                // fills the dictionary it returns.
                this.dicomDictionary = null;
                this.InitializeDICOMDictionary(theRecognitionCodesFromConfig);
                this.configuredDictionary = this.InitializeFromDICOMDictionary();
                this.FillMediaDictionary();
            }
        }

        /// <summary>
        /// Network path: only the DICOM copy is made here; the configured network dictionary is
        /// built later, when SupportedSOPs is assigned, which then reads the queryable definition
        /// stored here.
        /// </summary>
        public void InitNetwork(IDataObject[] theQueryableDefinition, IDataObject[] theRecognitionCodesFromConfig)
        {
            lock (typeof(DICOMDataDictionaryFactory))
            {
                this.queryableDefinition = theQueryableDefinition;
                this.dicomDictionary = null;
                this.InitializeDICOMDictionary(theRecognitionCodesFromConfig);
            }
        }

        /// <summary>
        /// Builds the shared template once with double-checked locking: the recognition code files,
        /// the filtered configuration codes and the default reservations go to InitDICOM, then the
        /// object mapping is set and the dictionary is fixated. Because C# evaluates arguments left
        /// to right, the ref call to RecognitionCodeReservations replaces the configuration array
        /// before the last argument is read, so InitDICOM receives only the codes that were not
        /// overruling. On later calls, when the template is a DICOMDataDictionary, the
        /// configuration is filtered the same way, the returned reservations are discarded and the
        /// remaining codes are added to the shared template.
        /// </summary>
        private void InitializeTemplateDicomDictionary(IDataObject[] theRecognitionCodesFromConfig)
        {
            if( !templateInitialized )
            {
                lock( typeof( DICOMDataDictionaryFactory ) )
                {
                    // Rechecked under the lock so that two threads that both saw the flag as false
                    // build the template only once.
                    if (!templateInitialized)
                    {
                        // create a dataDictionary
                        templateDicomDictionary = (IDataDictionary)brokerContext.CreateInstance("DataDictionary");

                        // Note: Configured Dicom data dictionary should give a way to overrule information from the standard ( DICOMRecognitionCodeDefinition.apf )
                        ((IDICOMDataDictionaryModify)templateDicomDictionary).InitDICOM(null // Don't use the configured dictionary
                            , DICOMDictionaryIndexFile
                            , recognitionCodeDefs
                            // note: overriding code reservations are handled in RecognitionCodeReservations(ref theRecognitionCodesFromConfig)
                            , this.RecognitionCodeReservations(ref theRecognitionCodesFromConfig)
                            // note: if overriding code reservations are present, other code definitions are passed (by reference) for later merging.
                            , theRecognitionCodesFromConfig);
                        
                        ((IObjectMapping)templateDicomDictionary).ObjectMapping = ObjectMapping();
                        ((IDataDictionaryModify)templateDicomDictionary).Fixate();

                        // These name lists are taken from the template's object mapping, so they
                        // must be built after ObjectMapping has been assigned; FillMediaDictionary
                        // and its helpers read them through static methods that fail if they are
                        // still null.
                        this.InitializeFindRootModelObjectTypes();
                        this.InitializeMoveRootModelObjectTypes();

                        InitializeMediaObjectTypes();
                        // Set last so a failure anywhere above leaves the flag false and lets the
                        // next call retry the full build rather than use a half-built template.
                        templateInitialized = true;
                    }
                }
            }
            else if( templateDicomDictionary is DICOMDataDictionary )
            {
                // To stay backward compatible the Dataobject recognition codes array is handled as an extra option besides configured recognition codes and the standard recognition code definitions, when the dicomDICTIONARY is created
                this.RecognitionCodeReservations( ref theRecognitionCodesFromConfig );
                // Note: do not overwrite Code reservations with old third party (src independency) config. We now support a configured data dicttionary with the complete DICOM dictionary
                ((DICOMDataDictionary)templateDicomDictionary).AddAdditionalRecognitionCodes( theRecognitionCodesFromConfig );
            }
        }

        /// <summary>
        /// Makes this instance's DICOM dictionary by ensuring the template exists and copying it.
        /// Any exception, including one from the template build, is only logged as a warning, so
        /// callers must cope with dicomDictionary still being null afterwards; the id properties
        /// then throw and the SupportedSOPs setter ignores its value.
        /// </summary>
        private void InitializeDICOMDictionary(IDataObject[] theRecognitionCodesFromConfig)
        {
            if (dicomDictionary == null)
            {
                lock (typeof(DICOMDataDictionaryFactory))
                {
                    if (dicomDictionary == null)
                    {
                        try
                        {
                            this.InitializeTemplateDicomDictionary(theRecognitionCodesFromConfig);

                            // Each instance gets its own copy so that later per-instance changes
                            // do not alter the fixated template shared by other instances.
                            dicomDictionary = ((IDataDictionaryModify)templateDicomDictionary).Copy();
                        }
                        catch (Exception e)
                        {
                            // Only the message and exception are logged; the field stays null and
                            // the next Init call tries again.
                            Log.LogWarning(LogEvent.dicomDictionaryFactory, e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the static list of media object type names that IsMediaObjectType checks by exact,
        /// case-sensitive comparison; it holds 20 names and is built only once, during template
        /// initialization.
        /// </summary>
        private void InitializeMediaObjectTypes()
        {
            if (mediaObjectTypes == null)
            {
                lock (typeof(DICOMDataDictionaryFactory))
                {
                    if (mediaObjectTypes == null)
                    {
                        // ORDER OF THESE OBJECTTYPES IS OF IMPORTANCE !!!
                        // Override to avoid DIOC conversion when sending to Medium.
                        IOrderedCollection mot = Factory.CreateIOrderedCollection(); // mot stands for mediaObjectTypes

                        // see DICOM PS 3.10 9.1
                        mot.Add("MediaPATIENT");
                        mot.Add("MediaSTUDY");
                        mot.Add("MediaSERIES");
                        mot.Add("MediaIMAGE");

                        // see DICOM PS 3.10 9.1
                        mot.Add("MediaIMAGEStdGen");
                        mot.Add("MediaIMAGEStdCTMR");
                        mot.Add("MediaIMAGEStdXABC");

                        // SOP Classes defined in section 9.? of PS 3.3 ( part of storable SOP ) :
                        // SOP Class UIDs / MediaIOC Values
                        // see table "DICOMDirectory RecordType Constraints in DICOM PS 3.4 Appendix F"
                        mot.Add("MediaPRESENTATION"); // 1.2.840.10008.5.1.4.1.1.11.x Grayscale/Color Softcopy Presentation State Storage 
                        mot.Add("MediaPRIVATE");      // Private Objects ( Explicit standard declaration of Clinical Trial Protocol storage: 1.2.840.10008.5.1.4.1.1.11.1 )
                        mot.Add("MediaSRDOCUMENT"); // 1.2.840.10008.5.1.4.1.1.88.x Structured Reporting SOPCLasses / 1.2.840.10008.5.1.4.1.1.67 Liquid Crystal Display Render Image Storage - Trial
                        mot.Add("MediaKOSDOCUMENT");  // 1.2.840.10008.5.1.4.1.1.88.59 Key Object Selection Document Storage
                        mot.Add("MediaWAVEFORM"); // 1.2.840.10008.5.1.4.1.1.9.x General Waveform SOPCLasses
                        mot.Add("MediaRAWDATA");  // 1.2.840.10008.5.1.4.1.1.66       Raw Data Storage
                        mot.Add("MediaENCAPDOC"); // 1.2.840.10008.5.1.4.1.1.104.x    Encapsulated Document Storage
                        mot.Add("MediaRTTREATRECORD"); // 1.2.840.10008.5.1.4.1.1.481.x Radiotherapy Treatment Delivery Record Storage
                        mot.Add("MediaRTDOSE");   // 1.2.840.10008.5.1.4.1.1.481.2 Radiotherapy Dose Storage
                        mot.Add("MediaRTPLAN");   // 1.2.840.10008.5.1.4.1.1.481.5 Radiotherapy Plan Storage
                        mot.Add("MediaRTSTRUCTURESET"); // 1.2.840.10008.5.1.4.1.1.481.3 Radiotherapy Structure Set Storage
                        mot.Add("MediaSPECTROSCOPY"); // 1.2.840.10008.5.1.4.1.1.4.2 MR Spectroscopy Storage
                        mot.Add("MediaREGISTRATION"); // 1.2.840.10008.5.1.4.1.1.66.1    Spatial Registration Storage

                        // Published only after every name has been added, so a thread that passes
                        // the unlocked null check sees the complete list.
                        mediaObjectTypes = mot;
                    }
                }
            }
        }

        #endregion

        #region SupportedSOPs property

        /// <summary>
        /// Gets or sets the supported SOP class UIDs.
        /// </summary>
        public IList SupportedSOPs
        {
            get
            {
                return supportedSOPs;
            }
            // The setter drives the network build: store the SOPs, rebuild the configured
            // dictionary from the DICOM copy, add the object types for each SOP, and then add the
            // configured queryable attributes to every object type now present.
            set
            {
                // When creating a dictionary for a recognitionservice with a client implementation that has not yet specified a dicom_dictionary.
                // Do nothing for now.
                if (dicomDictionary == null)
                {
                    // With no DICOM dictionary the value is dropped, not stored, so the getter
                    // keeps returning the previous list and a later InitNetwork does not replay
                    // it; the SOPs must be assigned again after initialization.
                    return;
                }

                supportedSOPs = value;
                // A new configured dictionary is built on each assignment, so object types from an
                // earlier SOP list do not carry over; note that a wrapper cached by Dictionary
                // keeps the dictionary that existed when it was first read.
                configuredDictionary = this.InitializeFromDICOMDictionary();
                FillNetworkDictionary();
                // Runs after FillNetworkDictionary because AddAdditionalAttributes works over the
                // object types already present in the dictionary; with a null queryable definition
                // it does nothing.
                AddAdditionalAttributes(configuredDictionary, queryableDefinition);
            }
        }

        #endregion

        #region IGetDataDictionary, IDICOMGetDataDictionary Members

        #region DataDictionaryIdIssuer property

        /// <summary>
        /// The three id properties read straight from this instance's DICOM copy and, unlike
        /// DICOMDictionary, do not initialize lazily, so they need an Init call first.
        /// </summary>
        public string DataDictionaryIdIssuer
        {
            get
            {
                // Return value from INFORMATION_MODEL = DICOM level = dicomDictionary.
                return dicomDictionary.DataDictionaryIdIssuer;
            }
        }

        #endregion

        #region DataDictionaryIdModality property

        public string DataDictionaryIdModality
        {
            get
            {
                // Return value from INFORMATION_MODEL = DICOM level = dicomDictionary.
                return dicomDictionary.DataDictionaryIdModality;
            }
        }

        #endregion

        #region DataDictionaryIdVersion property

        public string DataDictionaryIdVersion
        {
            get
            {
                // Return value from INFORMATION_MODEL = DICOM level = dicomDictionary.
                return dicomDictionary.DataDictionaryIdVersion;
            }
        }

        #endregion

        /// <summary>
        /// Prefers the configured dictionary when one has been built, wrapping it once and caching
        /// the wrapper; otherwise it falls back to the wrapped DICOM copy, which may trigger
        /// InitNetwork(null, null).
        /// </summary>
        public IDataDictionary Dictionary
        {
            get
            {
                if (configuredDictionary != null)
                {
                    if (wrappedConfiguredDictionary == null)
                    {
                        lock (this)
                        {
                            if (wrappedConfiguredDictionary == null)
                            {
                                wrappedConfiguredDictionary = WrapDictionary(configuredDictionary);
                            }
                        }
                    }

                    return wrappedConfiguredDictionary;
                }
                else
                {
                    return DICOMDictionary;
                }
            }
        }

        /// <summary>
        /// Lazily initializes through InitNetwork(null, null) when no DICOM copy exists, which also
        /// resets the stored queryable definition to null; the wrapper is then built once and
        /// cached under the instance lock.
        /// </summary>
        public IDataDictionary DICOMDictionary
        {
            get
            {
                if (dicomDictionary == null)
                {
                    lock (this)
                    {
                        if (dicomDictionary == null)
                        {
                            // The instance lock is held while InitNetwork takes the type lock; if
                            // initialization fails and only logs, dicomDictionary stays null and
                            // the wrapper below is built around null.
                            InitNetwork(null, null);
                        }
                    }
                }

                if (wrappedDicomDictionary == null)
                {
                    lock (this)
                    {
                        if (wrappedDicomDictionary == null)
                        {
                            wrappedDicomDictionary = WrapDictionary(dicomDictionary);
                        }
                    }
                }

                return wrappedDicomDictionary;
            }
        }

        /// <summary>
        /// Ensures a DICOM copy exists, as DICOMDictionary does, but then returns the cached
        /// wrapper of the configured dictionary, sharing that cache with Dictionary; the first
        /// caller of either property fixes which wrapper both return.
        /// </summary>
        public IDataDictionary RootModelDictionary
        {
            get
            {
                if (dicomDictionary == null)
                {
                    lock (this)
                    {
                        if (dicomDictionary == null)
                        {
                            InitNetwork(null, null);
                        }
                    }
                }

                if (wrappedConfiguredDictionary == null)
                {
                    lock (this)
                    {
                        if (wrappedConfiguredDictionary == null)
                        {
                            wrappedConfiguredDictionary = WrapDictionary(configuredDictionary);
                        }
                    }
                }

                return wrappedConfiguredDictionary;
            }
        }

        #endregion

        #region ISetUsageContext Members

        /// <summary>
        /// Only the target dictionary is kept; it becomes the secondary dictionary of any wrapper
        /// created afterwards, so it must be set before Dictionary, DICOMDictionary or
        /// RootModelDictionary is first read.
        /// </summary>
        public void SetACPImportContext(IDataDictionary targetDataDictionary, IDataObject targetConfigData)
        {
            exportTargetDictionary = targetDataDictionary;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Defines the mapping of SOP class UIDs to object types.
        /// </summary>
        private IDataObjectArray ObjectMapping()
        {
            // Builds the SOP class to object type table that is set on the template: several
            // object types share one UID, so GetObjectTypesForSOP on one UID returns all the
            // object types registered for it.
            IDataObject mapping;

            IDataObjectArray mappings = (IDataObjectArray)Broker.GetBroker( "DEFAULT" ).CreateInstance( "IDataObjectArray" );
            // Room is reserved for 50 entries but 22 are filled here (nine find, nine move, one
            // worklist and three MPPS); the slots past those keep whatever Init left in them.
            mappings.Init( 50 );

            int n = 0;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.1", "FindPatientRoot_PATIENT" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.1", "FindPatientRoot_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.1", "FindPatientRoot_SERIES" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.1", "FindPatientRoot_IMAGE" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.1", "FindStudyRoot_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.1", "FindStudyRoot_SERIES" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.1", "FindStudyRoot_IMAGE" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.3.1", "FindPatientStudyOnly_PATIENT" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.3.1", "FindPatientStudyOnly_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.2", "MovePatientRoot_PATIENT" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.2", "MovePatientRoot_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.2", "MovePatientRoot_SERIES" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.1.2", "MovePatientRoot_IMAGE" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.2", "MoveStudyRoot_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.2", "MoveStudyRoot_SERIES" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.2.2", "MoveStudyRoot_IMAGE" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.3.2", "MovePatientStudyOnly_PATIENT" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.1.2.3.2", "MovePatientStudyOnly_STUDY" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.5.1.4.31", "FindWorklist" );
            mappings[n++] = mapping;

            // Three object types share this UID, so a lookup by this SOP class yields all three of
            // them in the order listed here.
            mapping = CreateMapping( "1.2.840.10008.3.1.2.3.3", "MppsCreate" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.3.1.2.3.3", "MppsSetInProgress" );
            mappings[n++] = mapping;

            mapping = CreateMapping( "1.2.840.10008.3.1.2.3.3", "MppsSetFinal" );
            mappings[n++] = mapping;

            return mappings;
        }

        /// <summary>
        /// Creates a single SOP class UID to object type mapping.
        /// </summary>
        /// <param name="sopClassUIDValue"></param>
        /// <param name="objectTypeValue"></param>
        private IDataObject CreateMapping( string sopClassUIDValue, string objectTypeValue )
        {
            // Local constants for the two configuration tags of a mapping object; each mapping
            // gets one string value for the SOP class UID and one for the object type name.
            const uint CHARSET_DICOM_UID_OBJECT = 0x30011034; //Tag.SOP_CLASS_UID
            const uint CHARSET_OBJECT_TYPE_OBJECT = 0x30011035; //Tag.OBJECT_TYPE
            IDataObject mapping = (IDataObject)Broker.GetBroker( "DEFAULT" ).CreateInstance( "IDataObject" );
            mapping.Init( "DICOMToDORLELIOMapping" );
            ((IDataObjectWriteAccess)mapping).SetString( CHARSET_DICOM_UID_OBJECT, 15, -1, new string[] { sopClassUIDValue } );
            ((IDataObjectWriteAccess)mapping).SetString( CHARSET_OBJECT_TYPE_OBJECT, 15, -1, new string[] { objectTypeValue } );

            return mapping;
        }


        /// <summary>
        /// Defines the private creator reservations per recognition group,
        /// merged with overruling recognition codes from the configuration.
        /// </summary>
        /// <param name="recognitionCodesFromConfig"></param>
        public IDictionary<int, string> RecognitionCodeReservations(ref IDataObject[] recognitionCodesFromConfig)
        {
            
            // Returns the default map from recognition group to private creator, with 48 entries,
            // and folds configured overrides into it. Configuration entries whose creator starts
            // with one of the two recognized prefixes may overwrite a map entry. Entries with any
            // other non-empty creator are handed back through the ref array for later merging, and
            // all remaining entries are dropped.
            const int RECOGNITION_GROUP_GENERAL_RESERVED_LOW       = 0x1001;
            // Mapping Enhanched MR Storage is conform "Zentevik MR Imaging DICOM Conformance Statement (P50) / MRAW.1104"
            const int RECOGNITION_GROUP_ENHANCED_MR_IMAGE_STORAGE  = 0x1003;
            const int RECOGNITION_GROUP_SECONDARY_CAPTURE_IMAGE    = 0x1005;
            const int RECOGNITION_GROUP_GENERAL_DATA               = 0x1009;
            const int RECOGNITION_GROUP_GENERAL_IMAGE              = 0x1007;
            const int RECOGNITION_GROUP_GENERAL_MOVE               = 0x100B;
            const int RECOGNITION_GROUP_GENERAL_STUDIES            = 0x100D;
            const int RECOGNITION_GROUP_GENERAL_BSRICHTEXTSR       = 0x100F;
            const int RECOGNITION_GROUP_GENERAL_BSENHANCEDSR       = 0x1011;
            const int RECOGNITION_GROUP_GENERAL_BSPROCESSINGSR     = 0x1013;
            const int RECOGNITION_GROUP_GENERAL_BSKEYOBJSELDOC     = 0x1015;
            const int RECOGNITION_GROUP_GENERAL_RESERVED_HIGH      = 0x1017;
            const int RECOGNITION_GROUP_SERVICES                   = 0x2001;
            const int RECOGNITION_GROUP_XRAY                       = 0x2003;
            const int RECOGNITION_GROUP_MR                         = 0x2005;
            const int RECOGNITION_GROUP_EV                         = 0x2007;
            const int RECOGNITION_GROUP_CT                         = 0x2009;
            const int RECOGNITION_GROUP_RAD                        = 0x200B;
            const int RECOGNITION_GROUP_US                         = 0x200D;
            const int RECOGNITION_GROUP_NM                         = 0x200F;
            const int RECOGNITION_GROUP_PET                        = 0x2011;
            const int RECOGNITION_GROUP_RT                         = 0x2013;
            const int RECOGNITION_GROUP_DOT                        = 0x2015;
            const int RECOGNITION_GROUP_SERVICES_RISDWNL           = 0x3001;
            const int RECOGNITION_GROUP_COLOR_RISDWNL              = 0x3003;
            const int RECOGNITION_GROUP_XRAY_RISDWNL               = 0x3005;
            const int RECOGNITION_GROUP_MR_RISDWNL                 = 0x3007;
            const int RECOGNITION_GROUP_EV_RISDWNL                 = 0x3009;
            const int RECOGNITION_GROUP_CT_RISDWNL                 = 0x300B;
            const int RECOGNITION_GROUP_RAD_RISDWNL                = 0x300D;
            const int RECOGNITION_GROUP_US_RISDWNL                 = 0x300F;
            const int RECOGNITION_GROUP_NM_RISDWNL                 = 0x3011;
            const int RECOGNITION_GROUP_PET_RISDWNL                = 0x3013;
            const int RECOGNITION_GROUP_RT_RISDWNL                 = 0x3015;
            const int RECOGNITION_GROUP_DOT_RISDWNL                = 0x3017;
            const int RECOGNITION_GROUP_SERVICES_CFIND             = 0x4001;
            const int RECOGNITION_GROUP_COLOR_MWLFIND              = 0x4003;
            const int RECOGNITION_GROUP_XRAY_MWLFIND               = 0x4005;
            const int RECOGNITION_GROUP_MR_MWLFIND                 = 0x4007;
            const int RECOGNITION_GROUP_EV_MWLFIND                 = 0x4009;
            const int RECOGNITION_GROUP_CT_MWLFIND                 = 0x400B;
            const int RECOGNITION_GROUP_RAD_MWLFIND                = 0x400D;
            const int RECOGNITION_GROUP_US_MWLFIND                 = 0x400F;
            const int RECOGNITION_GROUP_NM_MWLFIND                 = 0x4011;
            const int RECOGNITION_GROUP_PET_MWLFIND                = 0x4013;
            const int RECOGNITION_GROUP_RT_MWLFIND                 = 0x4015;
            const int RECOGNITION_GROUP_DOT_MWLFIND                = 0x4017;
            // Zentevik allocated
            const int RECOGNITION_GROUP_PET_PRIVATE                = 0x7053;

            // The capacity of 20 is only a starting size; the map grows to hold all 48 defaults
            // plus any new overriding keys.
            Dictionary<int, string> reservations = new Dictionary<int, string>( 20 );

            reservations[RECOGNITION_GROUP_GENERAL_RESERVED_LOW]      = ZentevikImaging;
            reservations[RECOGNITION_GROUP_ENHANCED_MR_IMAGE_STORAGE] = ZentevikImaging;
            reservations[RECOGNITION_GROUP_SECONDARY_CAPTURE_IMAGE]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_IMAGE]             = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_DATA]              = ZentevikImaging;

            reservations[RECOGNITION_GROUP_GENERAL_MOVE]      = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_STUDIES]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_BSRICHTEXTSR]     = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_BSENHANCEDSR]    = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_BSPROCESSINGSR]    = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_BSKEYOBJSELDOC]    = ZentevikImaging;
            reservations[RECOGNITION_GROUP_GENERAL_RESERVED_HIGH]     = ZentevikImaging;

            reservations[RECOGNITION_GROUP_SERVICES]  = ZentevikImaging;
            reservations[RECOGNITION_GROUP_XRAY]      = ZentevikXRayImaging;
            reservations[RECOGNITION_GROUP_MR]        = ZentevikMRImaging;
            reservations[RECOGNITION_GROUP_EV]        = ZentevikEVImaging;
            reservations[RECOGNITION_GROUP_CT]        = ZentevikCTImaging;
            reservations[RECOGNITION_GROUP_RAD]       = ZentevikRADImaging;
            reservations[RECOGNITION_GROUP_US]        = ZentevikUSImaging;
            reservations[RECOGNITION_GROUP_NM]        = ZentevikNMImaging;
            reservations[RECOGNITION_GROUP_PET]       = ZentevikPETImaging;
            reservations[RECOGNITION_GROUP_RT]        = ZentevikRTImaging;
            reservations[RECOGNITION_GROUP_DOT]       = ZentevikDOTImaging;

            reservations[RECOGNITION_GROUP_SERVICES_RISDWNL] = ZentevikImaging;
            reservations[RECOGNITION_GROUP_COLOR_RISDWNL]    = ZentevikImaging;
            reservations[RECOGNITION_GROUP_XRAY_RISDWNL]     = ZentevikImaging;
            reservations[RECOGNITION_GROUP_MR_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_EV_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_CT_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_RAD_RISDWNL]      = ZentevikImaging;
            reservations[RECOGNITION_GROUP_US_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_NM_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_PET_RISDWNL]      = ZentevikImaging;
            reservations[RECOGNITION_GROUP_RT_RISDWNL]       = ZentevikImaging;
            reservations[RECOGNITION_GROUP_DOT_RISDWNL]       = ZentevikImaging;

            reservations[RECOGNITION_GROUP_SERVICES_CFIND] = ZentevikImaging;
            reservations[RECOGNITION_GROUP_COLOR_MWLFIND] = ZentevikImaging;
            reservations[RECOGNITION_GROUP_XRAY_MWLFIND] = ZentevikImaging;
            reservations[RECOGNITION_GROUP_MR_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_EV_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_CT_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_RAD_MWLFIND]  = ZentevikImaging;                     
            reservations[RECOGNITION_GROUP_US_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_NM_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_PET_MWLFIND]  = ZentevikImaging;
            reservations[RECOGNITION_GROUP_RT_MWLFIND]   = ZentevikImaging;
            reservations[RECOGNITION_GROUP_DOT_MWLFIND]  = ZentevikImaging;
            
            reservations[RECOGNITION_GROUP_PET_PRIVATE]               = ZentevikPETPrivate;

            // A null array skips this block, leaves the ref argument null and returns the defaults
            // unchanged.
            if (recognitionCodesFromConfig != null)
            {
                int len = recognitionCodesFromConfig.Length;

                IDataObject reservation;
                String[] creator;
                ushort[] element;
                ushort[] group;
                int nonOverruledReservationsCount = 0;
                IDataObject[] nonOverruledReservations = new IDataObject[len];

                for (int i = 0; i < len; ++i)
                {
                    reservation = recognitionCodesFromConfig[i];
                    creator = ((IDataObjectReadAccess)reservation).GetString(RecognitionCodeCreatorTag);
                    // Entries with a null or empty creator are dropped: they neither override a
                    // reservation nor go into the returned array.
                    if (creator != null && creator[0].CompareTo("") != 0)
                    {
                        // locale aware
                        string lowerCreator = creator[0].ToLower(CultureInfo.InvariantCulture);
                        // Creators starting with "zentevik" or "dorlelio", compared after invariant
                        // lower-casing, are treated as overruling reservations. Every other
                        // creator is kept for the later merge instead.
                        if (lowerCreator.StartsWith("zentevik") || lowerCreator.StartsWith("dorlelio"))
                        {
                            element = ((IDataObjectReadAccess)reservation).GetUInt16(RecognitionCodeElementTag);
                            // Only an odd element value can override; an entry with a recognized
                            // prefix and an even or absent element is dropped without logging.
                            if (element != null && (element[0] % 2) == 1)
                            {
                                // Overruling code
                                group = ((IDataObjectReadAccess)reservation).GetUInt16(RecognitionCodeGroupTag);
                                // An override is applied only when no group value is configured,
                                // and the element value itself is used as the map key; an entry
                                // that does carry a group value is dropped silently.
                                if (group == null)
                                {
                                    if (reservations.ContainsKey( element[0] ) )
                                    {
                                        string msg = "Recognition code already defined for group " + element[0] + "overruling with : " + creator[0];
                                        if (LogEvent.dicomDictionaryFactory.isOn)
                                        {
                                            Log.LogInfo( LogEvent.dicomDictionaryFactory, msg );
                                        }
                                    }
                                    // The last matching entry wins. For example, an entry with
                                    // element 0x2005, no group and a recognized-prefix creator
                                    // replaces the default creator for key 0x2005 and logs that it
                                    // was already defined.
                                    reservations[element[0]] = creator[0];

                                }
                            }
                        }
                        else
                        {
                            // Add code to be used later on ACP side!
                            nonOverruledReservations[nonOverruledReservationsCount] = reservation;
                            ++nonOverruledReservationsCount;
                        }
                    }
                }

                // The caller's array is replaced by one of the original length, holding the kept
                // entries packed from index 0 and null after them; for three inputs where only the
                // second is kept, the result is [second, null, null].
                recognitionCodesFromConfig = nonOverruledReservations;
            }
            return reservations;
        }


        /// <summary>
        /// Wraps a dictionary in a multi-dictionary whose fallback SOP mappings come from the
        /// predefined hash, adding the import target, when one is set, as a secondary source.
        /// </summary>
        private IDataDictionary WrapDictionary(IDataDictionary primary)
        {
            IMultiDataDictionary wd = (IMultiDataDictionary)brokerContext.CreateInstance("IMultiDataDictionary");
            wd.Init(primary);

            // Set our Predefined Mappings, which map a SOP to an Object Type if no Mapping is configured.
            wd.PrimaryPredefinedMappings = DICOMSOPConstants.sopToDICOMObjectHash;

            // Read at wrap time, so a target set later does not appear in wrappers that are
            // already cached.
            if (exportTargetDictionary != null)
            {
                wd.AddSecondaryDataDictionary(exportTargetDictionary);
            }

            return (IDataDictionary)wd;
        }

        #region DICOMDirDefinition & GetApplicationProfile & GetDICOMDirObjectTypes

        /// <summary>
        /// Chooses the directory definition for the media build. For each supported media entry it
        /// reads that entry's profile into the static preferredProfile and looks for an object type
        /// with the same Profile value, stopping at the first match; if there is none, it takes
        /// that entry's first object type. A read that throws NotPresentException is logged, and
        /// whatever definition had been chosen so far is returned.
        /// </summary>
        private IDataObject DICOMDirDefinition
        {
            get
            {
                IDataObject dirDefinition = null;
                try
                {
                    if (supportedMedia == null)
                    {

                        if (LogEvent.dicomDictionaryFactory.isOn)
                        {
                            Log.LogInfo(LogEvent.dicomDictionaryFactory, "No SupportedMedia " + Tag.ToString(SupportedMediaTag) + " present in DICOMDirDefinition");
                        }
                        
                        // This early return happens before preferredProfile is reset, so the
                        // static value from an earlier call stays in place for other instances.
                        return null;
                    }
                    // Allways reset preferredProfile to null for each "Dictionary" call.
                    preferredProfile = null;

                    bool found = false;
                    IDataObject md;
                    // The found flag is set only by a real profile match, so after a fallback the
                    // loop moves on and a later media entry can replace the choice. For example,
                    // if entry one has profile STD-GEN but no STD-GEN object type, and entry two
                    // has a STD-CTMR object type for profile STD-CTMR, the result is that
                    // entry-two object type.
                    for (int i = 0, len = supportedMedia.Length; i < len && !found; ++i)
                    {
                        md = supportedMedia[i];
                        // Overwritten for every media entry examined, so after the loop it holds
                        // the profile of the last entry read, which may be null.
                        preferredProfile = DAIUtil.GetStringValue(md, MediaProfileTag); // stay backward compatible no other config profile handling.
                        if (preferredProfile != null)
                        {
                            if (LogEvent.dicomDictionaryFactory.isOn)
                            {
                                Log.LogInfo(LogEvent.dicomDictionaryFactory, "Preferred Profile: " + preferredProfile);
                            }

                            // BACKWARD COMPATIBILITY, JUST PRINT A WARNING HERE
                            if (!preferredProfile.Equals("STD-GEN") && !preferredProfile.Equals("STD-CTMR") && !preferredProfile.Equals("STD-XABC"))
                            {
                                Log.LogWarning(LogEvent.dicomDictionaryFactory, "Unexpected value for Profile: " + preferredProfile + " Known values are: STD-GEN and STD-CTMR and STD-XABC");
                            }
                        }

                        IDataObject[] objtyp = DAIUtil.GetDataObjectArrayValue(md, MediaObjectTypeTag);
                        if (objtyp != null)
                        {
                            // Matching is exact and case-sensitive; with a null preferred profile,
                            // Equals never succeeds, so every object type is skipped and the
                            // fallback applies.
                            for (int j = 0, len2 = objtyp.Length; j < len2 && !found; ++j)
                            {
                                dirDefinition = objtyp[j];
                                string profval = DAIUtil.GetStringValue(dirDefinition, ProfileTag);
                                if (profval != null && profval.Equals(preferredProfile)) // stay backward compatible no other config profile handling.
                                {
                                    found = true; // stop the loop
                                }
                                else
                                {
                                    dirDefinition = null;
                                }
                            }

                            // in case of a preferred profile (part of ACP: only once the role in action is defined by the calling service itself )
                            // So in ACP is the check done :
                            // dd.SetACPImportContext( createTargetConfigurationData(serviceConfiguration, objectTypeConfigData, acpConfigSCP ), ApplicationEntityConfig );
                            // -> The result of the above call is that the next call on Dictionary returns the data dictionary created based on the preferred profile
                            // otherwise uhm well. First one seems as good as any other
                            if (dirDefinition == null)
                            {
                                // The first configured object type is the fallback when nothing
                                // matched the profile of this media entry.
                                dirDefinition = objtyp[0];
                            }
                        }
                    }
                }
                catch (NotPresentException e)
                {
                    Log.LogWarning(LogEvent.dicomDictionaryFactory, e.Message, e);
                }

                // Warns only when a profile was configured and no definition was chosen at all,
                // for example when the last read threw before any object type was examined.
                if (preferredProfile != null && dirDefinition == null)
                {
                    Log.LogWarning(LogEvent.dicomDictionaryFactory, "No Supported Profile found for " + preferredProfile);
                }

                return dirDefinition;
            }
        }

        /// <summary>
        /// Get the application profile
        /// </summary>
        /// <param name="dirDefinition"></param>
        private string GetApplicationProfile(IDataObject dirDefinition)
        {
            // A null definition gives a null profile, which later makes ConvertName map only the
            // plain image type and skip the three profile-specific image variants.
            if (dirDefinition == null)
            {
                return null;
            }

            string appProfile = DAIUtil.GetStringValue(dirDefinition, ProfileTag);
            if (appProfile != null)
            {
                // BACKWARD COMPATIBILITY, JUST PRINT A WARNING HERE
                if (!appProfile.Equals("STD-GEN") && !appProfile.Equals("STD-CTMR") && !appProfile.Equals("STD-XABC"))
                {
                    Log.LogWarning(LogEvent.dicomDictionaryFactory, "Unexpected value for Profile: " + appProfile + " Known values are: STD-GEN and STD-CTMR and STD-XABC");
                }
                // Unknown profile strings are only warned about and still returned; ConvertName
                // then maps none of the three profile-specific image types, and plain image types
                // stay unmapped as well because a profile is present.
                return appProfile;
            }
            return null;
        }

        /// <summary>
        /// Get the dicom dircefinition
        /// </summary>
        /// <param name="dirDefinition"></param>
        private IDataObject[] GetDICOMDirObjectTypes(IDataObject dirDefinition)
        {
            // Returns the configured directory object types, with their configured attributes, of
            // the chosen definition, or null when the definition or its array is absent;
            // FillMediaDictionary only applies them when a profile is present too.
            IDataObject[] objtyp = null;

            if (dirDefinition == null)
            {
                return null;
            }

            objtyp = DAIUtil.GetDataObjectArrayValue(dirDefinition, DirObjectTypeTag);

            if (objtyp == null)
            {
                return null;
            }

            return objtyp;
        }

        #endregion

        #region private ObjectType,.. conversion methods for netwerking

        /// <summary>
        /// Adds to the configured dictionary the object types behind each supported SOP class, in
        /// list order; a null list leaves the dictionary with only the attribute, module, nested
        /// and aggregated definitions copied earlier.
        /// </summary>
        private void FillNetworkDictionary()
        {
            if (supportedSOPs == null)
            {
                // no sops set.
                return;
            }

            for (int i = 0, len = supportedSOPs.Count; i < len; ++i)
            {
                string sop = (string)supportedSOPs[i];
                AddSOPClassUID(sop, configuredDictionary);
            }
        }

        /// <summary>
        /// Write-only helper that copies the issuer, modality and version ids from this instance's
        /// DICOM copy onto the given dictionary; it needs that copy to be present.
        /// </summary>
        private IDataDictionaryModify DictionaryId
        {
            set
            {
                value.DataDictionaryIdIssuer = dicomDictionary.DataDictionaryIdIssuer;
                value.DataDictionaryIdModality = dicomDictionary.DataDictionaryIdModality;
                value.DataDictionaryIdVersion = dicomDictionary.DataDictionaryIdVersion;
            }
        }

        #endregion

        /// <summary>
        /// Resolves a SOP class first through the DICOM copy's object mapping; when that gives
        /// nothing, the predefined SOP-to-object-type hash is used and its single object type is
        /// added.
        /// </summary>
        private void AddSOPClassUID(string sopClassUID, IDataDictionaryModify dictionary)
        {
            if (sopClassUID == null)
            {
                return;
            }

            IList objectTypes = ((IObjectMapping)dicomDictionary).GetObjectTypesForSOP(sopClassUID);

            if (objectTypes == null || objectTypes.Count == 0)
            {
                // The hash supplies a single name; if that name is not defined in either
                // dictionary, AddObjectTypeToDictionary adds nothing and nothing is logged.
                AddObjectTypeToDictionary((string)DICOMSOPConstants.sopToDICOMObjectHash[sopClassUID], dictionary);
            }
            else
            {
                try
                {
                    // If adding one name throws OutAlreadyPresentException, it is logged as
                    // non-recoverable and not rethrown, and any names after it in the list are not
                    // added.
                    AddObjectTypesStringsToDictionary(objectTypes, dictionary);
                }
                catch (OutAlreadyPresentException e)
                {
                    Log.LogNonRecoverableError(LogEvent.dicomDictionaryFactory, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Adds an object type by name only when the target dictionary does not already define it,
        /// taking the definition from this instance's DICOM copy; a name found in neither
        /// dictionary is ignored.
        /// </summary>
        private void AddObjectTypeToDictionary(string objectType, IDataDictionaryModify dataDictionary)
        {
            IDataObjectTypeDefinition otdef = DAIDictionaryUtil.GetObjectTypeDefinition(objectType, dataDictionary);

            if (otdef == null)
            {
                lock (this)
                {
                    if (otdef == null)
                    {
                        // if a dataDictionary (where we copy from) is not locked this can cause havoc.
                        otdef = DAIDictionaryUtil.GetObjectTypeDefinition(objectType, dicomDictionary);
                        // The definition comes from the instance copy, not the shared template,
                        // and is added with the copy flag set, as the existing note explains.
                        if (otdef != null)
                        {
                            // We cannot add the original object because this dictionary could be a template for more dictionaries
                            dataDictionary.AddObjectTypeDefinitionIfNotPresent(otdef, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds attribute definitions by tag, skipping any tag that is already present, so the
        /// first definition seen for a tag is the one kept; a null list does nothing.
        /// </summary>
        private static void AddAttributeDefCltn(IList attributeDefCltn, IDataDictionaryModify dataDictionary)
        {
            if (attributeDefCltn == null)
            {
                return;
            }

            for (int i = 0; i < attributeDefCltn.Count; ++i)
            {
                IDataAttributeDefinition attdef = (IDataAttributeDefinition)attributeDefCltn[i];
                uint tag = attdef.Tag;
                if (!dataDictionary.HasAttributeDefinition(tag))
                {
                    dataDictionary.AddAttributeDefinition(attdef);
                }
            }
        }

        /// <summary>
        /// Adds each definition in the collection with the copy flag set, skipping those already
        /// present; a null collection or dictionary does nothing.
        /// </summary>
        private static void AddObjectTypesToDictionary(IList objectTypeCltn, IDataDictionaryModify dictionary)
        {
            if (objectTypeCltn == null || dictionary == null)
            {
                return;
            }

            for (int i = 0, len = objectTypeCltn.Count; i < len; ++i)
            {
                IPkgDataObjectTypeDefinition dod = (IPkgDataObjectTypeDefinition)objectTypeCltn[i];

                // We cannot add the original object because this dataDictionary will be a template for more services
                dictionary.AddObjectTypeDefinitionIfNotPresent(dod, true);
            }
        }

        /// <summary>
        /// The collection holds IString names, as returned by GetObjectTypesForSOP; each one is
        /// resolved and added through AddObjectTypeToDictionary.
        /// </summary>
        private void AddObjectTypesStringsToDictionary(IList objectTypeCltn, IDataDictionaryModify dictionary)
        {
            if (objectTypeCltn == null || dictionary == null)
            {
                return;
            }

            for (int i = 0, len = objectTypeCltn.Count; i < len; ++i)
            {
                IString val = (IString)objectTypeCltn[i];
                string storeVal = val.Value;

                AddObjectTypeToDictionary(storeVal, dictionary);
            }
        }

        /// <summary>
        /// Builds a new, empty configured dictionary from the DICOM copy: ids, object mapping,
        /// attribute definitions, recognition reservations, module definitions, nested definitions
        /// and non-nested aggregated definitions. The copy's top-level object types are not added
        /// here; FillMediaDictionary or FillNetworkDictionary adds them afterwards, so this method
        /// must run before either of those.
        /// </summary>
        private IDataDictionaryModify InitializeFromDICOMDictionary()
        {
            IDataDictionaryModify dictionary = (IDataDictionaryModify)brokerContext.CreateInstance("DataDictionary");

            // Uses the write-only DictionaryId property to copy the three id strings from the
            // DICOM copy.
            DictionaryId = dictionary;
            //Configuration from INFORMATION_MODELS dir.
            IDataObjectArray map = ((IObjectMapping)dicomDictionary).ObjectMapping;
            ((IObjectMapping)dictionary).ObjectMapping = map;
            // INFORMATION_MODELS level -> DICOM LEVEL.
            IList attdefCltn = dicomDictionary.AllAttributeDefinitions;
            try
            {
                // A duplicate attribute is skipped by tag inside AddAttributeDefCltn; an
                // OutAlreadyPresentException that still escapes is logged and stops the remaining
                // attributes without failing the build.
                AddAttributeDefCltn(attdefCltn, dictionary);
            }
            catch (OutAlreadyPresentException e)
            {
                Log.LogNonRecoverableError(LogEvent.dicomDictionaryFactory, e.Message, e);
            }

            // The new dictionary is cast to IDICOMDataDictionary without a check, relying on the
            // broker's DataDictionary implementing it whenever the copy does.
            if( dicomDictionary is IDICOMDataDictionary )
            {
                // Used in DICOM tag certification tests
                ((IDICOMDataDictionary)dictionary).RecognitionCodeReservations = ((IDICOMDataDictionary)dicomDictionary).RecognitionCodeReservations;
            }

            // Module definitions are copied in order; unlike the attribute step, a duplicate here
            // is logged and rethrown as FailException, which aborts InitMedia or the SupportedSOPs
            // setter.
            if( dicomDictionary is IDataDictionaryModule )
            {
                IList<IDataModuleDefinition> moduleDefs = ( (IDataDictionaryModule)dicomDictionary ).ModuleDefinitions;
                for ( int j = 0, len2 = moduleDefs.Count; j < len2; ++j )
                {
                    IDataModuleDefinition moddef = moduleDefs[j];
                    try
                    {
                        dictionary.AddModuleDefinition( moddef );
                    }
                    catch ( OutAlreadyPresentException e )
                    {
                        Log.LogNonRecoverableError( LogEvent.dicomDictionaryFactory, e.Message, e );
                        // Wrapping keeps the original exception as the inner exception while
                        // turning it into the failure type the callers expect.
                        throw new FailException( e.Message, e );
                    }
                }
            }
            

            // Both dictionaries must expose nested definitions; otherwise this step is skipped
            // without notice and nested types are left to be resolved through the DICOM copy.
            if (dicomDictionary is IGetNestedObjectTypeDefinition && dictionary is IGetNestedObjectTypeDefinition)
            {
                IList nesteddefCltn = ((IGetNestedObjectTypeDefinition)dicomDictionary).AllNestedObjectTypeDefinitions;
                for (int j = 0, len = nesteddefCltn.Count; j < len; ++j)
                {
                    IDataObjectTypeDefinition nesteddef = (IDataObjectTypeDefinition)nesteddefCltn[j];

                    // Nested objecttypes will not be in the objectType collection of a datadictionary, even if we add them here.
                    // But it will prevent a few conversions for multi layer nested sequences.
                    // In other words it does not prevent any conversion for objects in the defined objecttypes,
                    // which are always examined for nested objecttypes, while the conversion of the dicom level data dictionary
                    // dataset ( == message object ) to the local storage has not taken place.
                    // StorageConversion -> (16 endoding) service InformationModel EventID::Store ->
                    // 1) getContext, 2) convert dataset/channel Context == clientContext, before calling application handler ->
                    // 3) The storage will check if local storage version information is present for conversion contexts -> no
                    // channelContext nesteddefinitions will be present -> only the top level dataset (16 object) will be
                    // conditionally converted.
                    // The conditionally conversion of the INFORMATION_MODELS data dictionary can convert the adjacent nested object.
                    // Although the StorageConversion framework provides no such conversions it is a convenient statement IMO..
                    dictionary.AddObjectTypeDefinitionIfNotPresent(nesteddef, true);
                }
            }

            // Aggregated definitions are copied only when they are not nested; nested ones were
            // handled in the previous step when supported.
            if (dicomDictionary is IGetAggregatedObjectTypeDefinition && dictionary is IGetAggregatedObjectTypeDefinition)
            {
                IList aggregateddefCltn = ((IGetAggregatedObjectTypeDefinition)dicomDictionary).AllAggregatedObjectTypeDefinitions;
                for (int j = 0, len = aggregateddefCltn.Count; j < len; ++j)
                {
                    IDataObjectTypeDefinition aggregateddef = (IDataObjectTypeDefinition)aggregateddefCltn[j];

                    // Nested objecttypes are part of our digested INFORMATION_MODELS dictionary, therefore
                    // try adding them to the dictionary. Only the nested objecttype is excluded.
                    if (!((IPkgDataObjectTypeDefinition)aggregateddef).IsNested)
                    {
                        dictionary.AddObjectTypeDefinitionIfNotPresent(aggregateddef, true);
                    }
                }
            }

            // Callers store the result in configuredDictionary, replacing any earlier one.
            return dictionary;
        }


        /// <summary>
        /// Adds configured attributes to the given dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary to add the attributes to.</param>
        /// <param name="objectTypeDefinitions">Attributedefinitons per Object</param>
        private static void AddAdditionalAttributes(IDataDictionaryModify dictionary, IDataObject[] objectTypeDefinitions)
        {
            // Applies the queryable configuration to every object type of the network dictionary,
            // in two passes over the same list: configured attributes first, then inherited
            // attributes from the super chain. The order matters: an attribute configured on a
            // supertype in the first pass is copied down to its subtypes in the second.
            if (objectTypeDefinitions == null)
            {
                return;
            }

            if (LogEvent.dicomDictionaryFactory.isOn)
            {
                // objectTypeDefinitions can not null
                int n = objectTypeDefinitions.Length;
                Log.LogInfo(LogEvent.dicomDictionaryFactory, "# Queriable Definitions: " + n);
                for (int i = 0; i < n; ++i)
                {
                    Log.LogInfo(LogEvent.dicomDictionaryFactory, "\t" + i + " " + objectTypeDefinitions[i]);
                }
            }

            IList dods = ((IDataDictionary)dictionary).AllObjectTypeDefinitions;
            int len = dods.Count;

            // Each object type is compared by upper-cased name with each configured entry; only
            // matching entries add their attributes.
            for (int i = 0; i < len; ++i)
            {
                // Add all configured additional Attributes to network objecttypes!
                AddConfiguredAttributes(dictionary, (IPkgDataObjectTypeDefinition)dods[i], objectTypeDefinitions);
            }

            // The second pass only adds tags an object type lacks, so attributes the first pass
            // placed directly on a subtype take precedence over inherited ones.
            for (int i = 0; i < len; ++i)
            {
                UpdateWithSuperDef((IPkgDataObjectTypeDefinition)dods[i]);
            }

            // print the new dictionary
            if (LogEvent.dicomDictionaryFactory.isOn && !LogEvent.unknown.isOn)
            {
                for (int i = 0; i < dods.Count; ++i)
                {
                    Log.LogInfo(LogEvent.dicomDictionaryFactory, "Network object type definition:" + newLine + dods[i]);

                }
            }
        }


        #region media stuff

        /// <summary>
        /// Fills the dictionary from the DICOMDirDefinition
        /// </summary>
        private void FillMediaDictionary()
        {
            // Builds the media dictionary: choose the directory definition and profile, sort the
            // DICOM copy's object types into media types (converted by ConvertName) and others
            // (copied as they are), rebuild the hierarchy among the converted types, add both
            // groups to the configured dictionary, and then add configured attributes to the media
            // types. Find and move root model types and the six abstract names are left out.
            IDataObject dirDefinition = DICOMDirDefinition;
            string applicationProfile = this.GetApplicationProfile(dirDefinition);

            if (LogEvent.dicomDictionaryFactory.isOn)
            {
                Log.LogInfo(LogEvent.dicomDictionaryFactory, "Application profile: " + applicationProfile);
            }

            // Get all object types
            IList objDefCollection = dicomDictionary.AllObjectTypeDefinitions;

            // Create our group or orderedcollection
            IOrderedCollection convertedObjectTypes = Factory.CreateIOrderedCollection(); // for SOPs.
            // This local hides the static list of media type names: inside this method the name
            // means the converted definitions, while IsMediaObjectType still reads the static
            // list.
            IOrderedCollection mediaObjectTypes     = Factory.CreateIOrderedCollection(); // for Media.
            
            int len = objDefCollection.Count;
            for (int i = 0; i < len; ++i)
            {
                IPkgDataObjectTypeDefinition def = (IPkgDataObjectTypeDefinition)objDefCollection[i];
                // The three checks use different rules: the find and move lists and the media list
                // compare exactly, while the abstract check ignores case.
                string objectTypeName = def.Name;

                // Do not export the persisted findrootmodelobjecttypes.
                if (!IsFindRootModelObjectType(objectTypeName) 
                    && !IsMoveRootModelObjectType(objectTypeName) // Do not export the persisted moverootmodelobjecttypes.
                    && !IsAbstractObjectType(objectTypeName))// Do not export the abstract objecttypes
                {
                    // Media types are replaced by their converted definitions; AddAllUnique keeps
                    // a definition returned for two different media types only once.
                    if (IsMediaObjectType(objectTypeName))
                    {
                        // these definitions need to be converted differently from non media objecttypes.
                         mediaObjectTypes.AddAllUnique(ConvertName(def, applicationProfile).GetEnumerator());
                    }
                    else
                    {

                        // Non-media types keep their original definitions, deduplicated by
                        // Contains before they are added.
                        if (!convertedObjectTypes.Contains(def))
                        {
                            // add non media objecttypes.
                            convertedObjectTypes.Add(def);
                        }
                    }
                }
            }

            // Must run after every ConvertName call, because it reads the name maps that
            // ConvertName fills through Put, and before the definitions are added so that their
            // parent and child links are already set.
            WrapUp(mediaObjectTypes);

            IDataObject[] dirObjectTypes = GetDICOMDirObjectTypes(dirDefinition);

            // Add rootlevel objectTypes
            AddObjectTypesToDictionary(mediaObjectTypes, configuredDictionary);
            // Add SOPClassUids derived ObjectTypes
            AddObjectTypesToDictionary(convertedObjectTypes, configuredDictionary);

            // all object types !!!
            if (applicationProfile != null && dirObjectTypes != null && dirObjectTypes.Length > 0)
            {
                // Configured attributes are applied only to the converted media types, and only
                // when both a profile and directory object types exist; non-media types receive no
                // configured attributes here.
                len = mediaObjectTypes.Count;
                for (int i = 0; i < len; ++i)
                {
                    AddConfiguredAttributes(configuredDictionary, (IPkgDataObjectTypeDefinition)mediaObjectTypes[i], dirObjectTypes);
                }
            }
            // print the new dictionary
            if (LogEvent.dicomDictionaryFactory.isOn)
            {
                for (int i = 0; i < mediaObjectTypes.Count; ++i)
                {
                    Log.LogInfo(LogEvent.dicomDictionaryFactory, "Converted object type:" + newLine + mediaObjectTypes[i]);
                }
            }
        }

        #endregion

        #region AddConfiguredAttributes / WrapUp

        /// <summary>
        /// For each configured entry whose upper-cased ObjectType equals the upper-cased definition
        /// name, the entry's configured tags are added as Additional attribute types when the
        /// definition lacks them. An entry without an ObjectType or without configured attributes
        /// is skipped. NotPresentException is logged per entry, so the remaining entries still
        /// apply, but an undefined tag throws FailException out of the method unless
        /// ignoreUndefinedExtraAttributes is set.
        /// </summary>
        private static void AddConfiguredAttributes(IDataDictionary dictionary, IPkgDataObjectTypeDefinition objectTypeDef, IDataObject[] dirObjectTypes)
        {
            string objectType = objectTypeDef.Name.ToUpper(CultureInfo.InvariantCulture);

            // The name is already upper-cased, so a case-insensitive comparison is used to
            // recognise the study-root study type.
            bool objectTypeIsStudy = string.Compare(objectType, "FindStudyRoot_STUDY", true) == 0;

            // add configured service attributes
            for (int i = 0, len = dirObjectTypes == null ? 0 : dirObjectTypes.Length; i < len; ++i)
            {
                IDataObject objtyp = dirObjectTypes[i];

                try
                {
                    // Configured dcmInformationModel->Dictionary->(supported)ObjectType->ObjectType ( name ) value.
                    string val = DAIUtil.GetStringValue(objtyp, Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Configuration_Tag.DICOM_DATA_DICTIONARY_OBJECT_TYPE);
                    if (val == null)
                    {
                        Log.LogWarning(LogEvent.dicomDictionaryFactory, "Configured Attributes does not contain ObjectType");
                        continue;
                    }
                    string type = val.ToUpper(CultureInfo.InvariantCulture);

                    // the Filming study object
                    bool objectTypeEquals = type.Equals(objectType);
                    if (!objectTypeEquals)
                    {
                        // For the study-root study type, an entry configured for Patient (any
                        // case) matches as well, so its attributes are added to that study type
                        // too.
                        if (objectTypeIsStudy)
                        {
                            // if the service sets studyRoot for storage queries denormalisation also occurs on the true study query
                            objectTypeEquals = string.Compare(type, "Patient", true) == 0;
                        }
                    }
                    if (objectTypeEquals)
                    {
                        // Configured dcmInformationModel->Dictionary->(supported)ObjectType->ConfiguredAttributes.
                        bool b = false;
                        int[] elementscanCltn = DAIUtil.GetInt32ArrayValue(objtyp, Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Configuration_Tag.DICOM_DATA_DICTIONARY_CONFIGURED_ATTRIBUTES, ref b);
                        // The flag reports whether the value was found; when it is false the entry
                        // is skipped, and a found but null array adds nothing.
                        if (!b)
                        {
                            if (LogEvent.dicomDictionaryFactory.isOn)
                            {
                                Log.LogInfo(LogEvent.dicomDictionaryFactory, "Configured ObjectType " + type + " does not have any ConfiguredAttributes");
                            }
                            continue;
                        }

                        int cltnlen = 0;
                        if (elementscanCltn != null)
                        {
                            cltnlen = elementscanCltn.Length;
                        }

                        for (int j = 0; j < cltnlen; ++j)
                        {
                            // Configuration holds tags as int; in C#'s default unchecked context
                            // the cast keeps the bit pattern, so 0x80000000 read as -2147483648
                            // becomes 0x80000000 again.
                            uint tag = (uint)elementscanCltn[j];

                            if (!((IDataObjectTypeDefinition)objectTypeDef).HasAttributeDefinition(tag))
                            {
                                if (LogEvent.dicomDictionaryFactory.isOn)
                                {
                                    Log.LogInfo(LogEvent.dicomDictionaryFactory, "New attribute " + Tag.ToString(tag));
                                }

                                IDataAttributeDefinition attdef = dictionary[tag];

                                // The attribute must already be defined in the given dictionary;
                                // only its use in this object type is new.
                                if (attdef == null)
                                {
                                    if ( !ignoreUndefinedExtraAttributes )
                                    {
                                        throw new FailException( "Trying to add undefined attribute with tag " +
                                                                 Tag.ToString( tag ) + " to dictionary " +
                                                                 DictionaryUtil.GetIDString( dictionary ) );
                                    }
                                    // Skip the unknown attribute, because we are told to ignore undefined extra attributes.
                                    continue;
                                }
                                IDataAttributeTypeDefinition tdef = (IDataAttributeTypeDefinition)Broker.GetBroker("DEFAULT").CreateInstance("DataAttributeTypeDefinition");
                                // Marked with the Additional usage so these configured attributes
                                // can be told apart from the attributes that come from the
                                // standard definitions.
                                tdef.Init(attdef, true, (int)DataUsage.Additional);

                                objectTypeDef.AddTypeDefinition(tdef);
                            }

                            // Logging
                            else if (LogEvent.dicomDictionaryFactory.isOn)
                            {
                                Log.LogWarning(LogEvent.dicomDictionaryFactory,
                                    newLine + "Attribute " + Tag.ToString(tag) + " already present in "
                                    + dictionary + " " + type + "; configuration value ignored");
                            }
                        }
                    }
                }
                catch (NotPresentException e)
                {
                    Log.LogWarning(LogEvent.dicomDictionaryFactory, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Copies every attribute type of each ancestor into the definition when its tag is still
        /// missing, walking from the direct super upwards. Nearer ancestors win: if both super B
        /// and its super A define tag T and the type lacks T, B's entry is added and A's is
        /// skipped, and the type's own entries are never replaced.
        /// </summary>
        private static void UpdateWithSuperDef(IPkgDataObjectTypeDefinition objectTypeDef)
        {
            IDataObjectTypeDefinition superDef = objectTypeDef.Super;

            while (superDef != null)
            {
                // PkgDataObjectType stores resets DataAttributeRelation collection,
                // We need the DataAtrributeType Collection
                IList typedefCltn = ((IPkgDataObjectTypeDefinition)superDef).TypeDefinitions;

                // Network level.

                for (int i = 0, len = typedefCltn.Count; i < len; ++i)
                {
                    // it is possible that subdefinitions overwrite superdefinitions!!!
                    IDataAttributeTypeDefinition typedef = (IDataAttributeTypeDefinition)typedefCltn[i];
                    uint tag = typedef.Tag;
                    // Tags added from a nearer ancestor earlier in the walk count as present here,
                    // which gives that ancestor its precedence.
                    if (!((IDataObjectTypeDefinition)objectTypeDef).HasAttributeDefinition(tag))
                    {
                        // note that the datatypedefinition must be a clone !!!
                        objectTypeDef.AddTypeDefinition(typedef);
                        // No output here, the DICOM dictionary should contain every attribute for each supported objecttype.
                        // If a DORLELIO extension is not added, then it should be like the original, and nor relevant for a service communication situation.
                    }
                    // We do not need any informational output, because objecttypes are cloned from the DICOM level INFORMATION_MODELS network uses.
                }


                // The walk ends at the first ancestor whose Super is null.
                superDef = superDef.Super;
            }
        }

        /// <summary>
        /// Rebuilds parent and child links among converted definitions by mirroring each original's
        /// hierarchy through the two name maps. Definitions without a recorded original are only
        /// logged and keep their links unchanged.
        /// </summary>
        private void WrapUp(IOrderedCollection convertedObjectTypes)
        {
            for (int i = 0, len = convertedObjectTypes.Count; i < len; ++i)
            {
                // Group object types ...
                IPkgDataObjectTypeDefinition convertedDef = (IPkgDataObjectTypeDefinition)convertedObjectTypes[i];

                // Get the original objecttypedefinition from which it was created.
                IPkgDataObjectTypeDefinition orgDef;
                if (this.newNameToOrigDef.TryGetValue(convertedDef.Name, out orgDef))
                {
                    // reconstruct the original hierarchy.
                    IDataObjectTypeDefinition parentDef = orgDef.Parent;

                    if (parentDef != null)
                    {
                    IPkgDataObjectTypeDefinition convertedParentDef;
                        // When the original's parent was not converted, TryGetValue yields null,
                        // so the converted definition's Parent is set to null rather than left
                        // unchanged.
                        origNameToNewDef.TryGetValue(parentDef.Name, out convertedParentDef);
                        convertedDef.Parent = convertedParentDef;
                    }

                    // Rebuilt the hierarchy in terms of children definitions.
                    IList child_defs = orgDef.Children;
                    if (child_defs != null)
                    {
                        int childrenCount = child_defs.Count;
                        // Only children that were converted are linked, each at most once, keeping
                        // the original child order; the new list replaces any earlier Children
                        // value.
                        IOrderedCollection children = new OrderedCollection(childrenCount);
                        for (int i2 = 0; i2 < childrenCount; ++i2)
                        {
                            IPkgDataObjectTypeDefinition origChild = (IPkgDataObjectTypeDefinition)child_defs[i2];
                            string origName = origChild.Name;
                            // Get the child from the list of converted types, but only when it is present in the supported ... 
                            IPkgDataObjectTypeDefinition convertedChild;
                            if (origNameToNewDef.TryGetValue(origName, out convertedChild) && !children.Contains(convertedChild))
                            {
                                children.Add(convertedChild);
                            }
                        }
                        convertedDef.Children = children;
                    }
                }
                else
                {
                    if (LogEvent.dicomDictionaryFactory.isOn)
                    {
                        Log.LogInfo(LogEvent.dicomDictionaryFactory, "No original definition found for: " + convertedDef.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Converts name.
        /// </summary>
        /// <param name="def">The def.</param>
        /// <param name="applicationProfile">The application profile.</param>
        private IOrderedCollection ConvertName(IPkgDataObjectTypeDefinition def, string applicationProfile)
        {
            // Converts a media definition by walking it and its supers and naming one new
            // definition after each level whose upper-cased name is in the fixed list. Because the
            // same object is renamed at every mapped level, it ends up with the name of the
            // highest mapped level, and the returned collection holds at most that one definition,
            // or is empty when no level maps.
            IOrderedCollection convertedObjectTypes = Factory.CreateIOrderedCollection();

            IPkgDataObjectTypeDefinition original = def;
            IPkgDataObjectTypeDefinition newObjectTypeDef = (IPkgDataObjectTypeDefinition)Broker.GetBroker( "DEFAULT" ).CreateInstance( "DataObjectTypeDefinition" );

            // The match is on each level's name, so a type whose own name is not listed maps
            // through a super that is; for example, if a type's Super is named Study, the first
            // pass maps nothing and the second names the new definition STUDY.
            while (def != null)
            {
                bool isMapped = false;
                string objectTypeName = def.Name;

                objectTypeName = objectTypeName.ToUpper(CultureInfo.InvariantCulture);

                if (objectTypeName.Equals("PATIENT"))
                {
                    newObjectTypeDef.Name = "PATIENT";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("STUDY"))
                {
                    newObjectTypeDef.Name = "STUDY";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("SERIES"))
                {
                    newObjectTypeDef.Name = "SERIES";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("IMAGE"))
                {
                    // The image level is mapped by the name of the original type, not by the level
                    // name. Without a profile, all image types except the three profile variants
                    // become Image. With profile STD-CTMR, only the STD-CTMR variant becomes
                    // IMAGE, while the other two variants and a plain image type stay unmapped.
                    if (applicationProfile == null)
                    {
                        // organsiation when no application profile is avaiable.
                        if (!original.Name.Equals("MediaIMAGEStdGen")
                            && !original.Name.Equals("MediaIMAGEStdCTMR")
                            && !original.Name.Equals("MediaIMAGEStdXABC"))
                        {
                            newObjectTypeDef.Name = "Image";
                            isMapped = true;
                        }
                    }
                    else
                    {
                        // organisation when there IS an application profile avaiable.
                        if ((original.Name.Equals("MediaIMAGEStdGen") && applicationProfile.Equals("STD-GEN"))
                             || (original.Name.Equals("MediaIMAGEStdCTMR") && applicationProfile.Equals("STD-CTMR"))
                             || (original.Name.Equals("MediaIMAGEStdXABC") && applicationProfile.Equals("STD-XABC")))
                        {
                            // Upper-case here, unlike the mixed-case name given when no profile is
                            // present, so the resulting type name depends on whether a profile was
                            // configured.
                            newObjectTypeDef.Name = "IMAGE";
                            isMapped = true;
                        }
                    }
                }
                else if (objectTypeName.Equals("PRESENTATION"))
                {
                    newObjectTypeDef.Name = "PRESENTATION";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("SR DOCUMENT"))
                {
                    newObjectTypeDef.Name = "SR DOCUMENT";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("KEY OBJECT DOC"))
                {
                    newObjectTypeDef.Name = "KEY OBJECT DOC";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("WAVEFORM"))
                {
                    newObjectTypeDef.Name = "WAVEFORM";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("RAW DATA"))
                {
                    newObjectTypeDef.Name = "RAW DATA";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("ENCAP DOC"))
                {
                    newObjectTypeDef.Name = "ENCAP DOC";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("RT TREAT RECORD"))
                {
                    newObjectTypeDef.Name = "RT TREAT RECORD";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("RT DOSE"))
                {
                    newObjectTypeDef.Name = "RT DOSE";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("RT PLAN"))
                {
                    newObjectTypeDef.Name = "RT PLAN";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("RT STRUCTURE SET"))
                {
                    newObjectTypeDef.Name = "RT STRUCTURE SET";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("SPECTROSCOPY"))
                {
                    newObjectTypeDef.Name = "SPECTROSCOPY";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("REGISTRATION"))
                {
                    newObjectTypeDef.Name = "REGISTRATION";
                    isMapped = true;
                }
                else if (objectTypeName.Equals("PRIVATE"))
                {
                    newObjectTypeDef.Name = "PRIVATE";
                    isMapped = true;
                }

                if (isMapped)
                {
                    // Check for the optional Media Module interfaces.
                    if (newObjectTypeDef is IDataObjectTypeModule && original is IDataObjectTypeModule)
                    {
                        // The original's aggregated object types and modules are copied with their
                        // usages. This repeats at every mapped level, and duplicates raise
                        // OutAlreadyPresentException, which is logged and not rethrown.
                        IDataObjectTypeModule mcmNew = (IDataObjectTypeModule)newObjectTypeDef;
                        IDataObjectTypeModule mcmOld = (IDataObjectTypeModule)original;

                        //AggregatedObjectTypeDefinitions
                        IList aotCltn = mcmOld.AggregatedObjectTypes;
                        int lenAot = aotCltn.Count;
                        for (int it_aot = 0; it_aot < lenAot; it_aot++)
                        {
                            IPkgDataObjectTypeDefinition moddef = (IPkgDataObjectTypeDefinition)aotCltn[it_aot];

                            string usage = mcmOld.GetAggregatedObjectTypeUsage(moddef.Name);
                            try
                            {
                                mcmNew.AddAggregatedObjectType(moddef, usage);
                            }
                            catch (OutAlreadyPresentException e)
                            {
                                Log.LogNonRecoverableError(LogEvent.dicomDictionaryFactory, e.Message, e);
                            }
                        }
                        //ModuleDefinitions
                        IList moddefCltn = mcmOld.Modules;
                        lenAot = moddefCltn.Count;
                        for (int it_mod = 0; it_mod < lenAot; it_mod++)
                        {
                            IDataModuleDefinition moddef = (IDataModuleDefinition)moddefCltn[it_mod];

                            string usage = mcmOld.GetModuleUsage(moddef.Name);
                            try
                            {
                                mcmNew.AddModuleDefinition(moddef, usage);
                            }
                            catch (OutAlreadyPresentException e)
                            {
                                Log.LogNonRecoverableError(LogEvent.dicomDictionaryFactory, e.Message, e);
                            }
                        }
                    }

                    // The same object is checked each time, so it is added only on the first
                    // mapped level.
                    if (!convertedObjectTypes.Contains(newObjectTypeDef))
                    {
                        convertedObjectTypes.Add(newObjectTypeDef);
                    }

                    // Rebuilding hierarchy
                    Put(newObjectTypeDef, original);

                    if (LogEvent.dicomDictionaryFactory.isOn)
                    {
                        Log.LogInfo(LogEvent.dicomDictionaryFactory, "Added mapping " + newObjectTypeDef.Name + " -> " + original.Name);
                    }
                }

                // Moves to the supertype; the loop ends when a level has no Super.
                def = (IPkgDataObjectTypeDefinition)def.Super;
            }

            return convertedObjectTypes;
        }


        /// <summary>
        /// is used to map SOPClassUid defined objecttypes to Media objecttype, or vice versa.
        /// However, in first instance is used to reconstruct the original hierarchy.
        /// </summary>
        /// <param name="newDef"></param>
        /// <param name="origDef"></param>
        private bool Put(IPkgDataObjectTypeDefinition newDef, IPkgDataObjectTypeDefinition origDef)
        {
            // Records the pair in both maps unless either name is already present, and returns
            // whether it was recorded. Since ConvertName passes the same original at every mapped
            // level, only the first mapped level gets recorded, and entries from earlier media
            // builds are never overwritten.
            if (origDef == null || newDef == null)
            {
                return false;
            }

            string newName = newDef.Name;
            string origName = origDef.Name;

            // Either side being known rejects the pair, which keeps the two maps one-to-one.
            if (newNameToOrigDef.ContainsKey(newName) || origNameToNewDef.ContainsKey(origName))
            {
                return false;
            }
            else
            {
                newNameToOrigDef[newName] = origDef;
                origNameToNewDef[origName] = newDef;

                return true;
            }
        }

        #endregion

        #region private use of constants instead of looking in dictionary objects

        /// <summary>
        /// Exact, case-sensitive check against the find root model names taken from the template
        /// mapping; the list is null until template initialization has run.
        /// </summary>
        private static bool IsFindRootModelObjectType(string objectType)
        {
            for (int i = 0, len = findRootModelObjectTypes.Count; i < len; ++i)
            {
                IString up = (IString)findRootModelObjectTypes[i];
                if (objectType.Equals(up.Value))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsMoveRootModelObjectType(string objectType)
        {
            for (int i = 0, len = moveRootModelObjectTypes.Count; i < len; ++i)
            {
                IString up = (IString)moveRootModelObjectTypes[i];
                if (objectType.Equals(up.Value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ignores case and checks six fixed names; matching types are left out of the media build.
        /// </summary>
        private static bool IsAbstractObjectType(string objectType)
        {
            if (string.Compare(objectType, "Patient", true) == 0)
            {
                return true;
            }

            if (string.Compare(objectType, "Study", true) == 0)
            {
                return true;
            }

            if (string.Compare(objectType, "Series", true) == 0)
            {
                return true;
            }

            if (string.Compare(objectType, "Image", true) == 0)
            {
                return true;
            }

            if (string.Compare(objectType, "Presentation", true) == 0)
            {
                return true;
            }
            
            if (string.Compare(objectType, "Private", true) == 0)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive check against the 20 static media type names; a type called
        /// mediapatient, for example, would not count as a media type.
        /// </summary>
        private static bool IsMediaObjectType(string objectType)
        {
            for (int i = 0, len = mediaObjectTypes.Count; i < len; ++i)
            {
                string val = (string)mediaObjectTypes[i];
                if (val.Equals(objectType))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region private CachedObjectTypeDefinition Initialization

        /// <summary>
        /// Collects the object type names mapped in the template to the three SOP UIDs that
        /// ObjectMapping pairs with the Find types; the list is replaced, not appended to, on each
        /// call.
        /// </summary>
        private void InitializeFindRootModelObjectTypes()
        {
            findRootModelObjectTypes = Factory.CreateIOrderedCollection();

            IList defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.1.1");
            findRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());

            defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.2.1");
            findRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());

            defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.3.1");
            findRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());
        }

        /// <summary>
        /// Same as the find list, but for the three SOP UIDs that ObjectMapping pairs with the Move
        /// types; FillMediaDictionary leaves these types out.
        /// </summary>
        private void InitializeMoveRootModelObjectTypes()
        {
            moveRootModelObjectTypes = Factory.CreateIOrderedCollection();


            IList defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.1.2");
            moveRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());

            defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.2.2");
            moveRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());

            defsCltn = ((IObjectMapping)templateDicomDictionary).GetObjectTypesForSOP("1.2.840.10008.5.1.4.1.2.3.2");
            moveRootModelObjectTypes.AddAll(defsCltn.GetEnumerator());
        }

        #endregion

        #endregion
    }
}

#region Using Directives
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Timers;
using System.Threading;

using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.Log;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.SysLog;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Services;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using Zentevik.EvvaVex.Public.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Public.InformationModels;

using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    /// <summary>
    /// Provide functionality to generate the audit trail messages.
    /// </summary>
    public class AuditTrailComponent : 
       MarshalByRefObject, 
       IAuditTrail,
       IDataObjectFactory,
       IGetDataDictionary,
       IDisposable
    {
        #region Members

        private const int maxAuditRecordLength = 32768;

        /// Tag of the Syslog facility in an Audit Trail Record.
        private const uint facilityTag = 805396544u;
        /// Tag of the Network Entity Id in an Audit Trail Record.
        private const uint networkEntityIDTag = 805396536u;
        /// Tag of the Event TimeStamp in an Audit Trail Record.
        private const uint eventTimeStampTag = 805396535u;
        /// Tag of the full message in an Audit Trail Record.
        private const uint auditFullMessageTag = 805396537u;
        /// Configuration tag of the Syslog Server protocol.
        private const uint syslogServerProtocolTag = 805376169u;
        /// Configuration tag of the Syslog Server port.
        private const uint syslogServerPortTag = 805376182u;
        /// Configuration tag of the Syslog Server IP address.
        private const uint syslogServerIPAddressTag = 805376181u;
        /// Configuration tag of the Syslog Server host name.
        private const uint syslogServerHostNameTag = 805376180u;
        /// Configuration tag of the Audit Trail facility.
        private const uint auditTrailFacilityTag = 805376178u;
        /// Configuration tag of the Local Buffer directory.
        private const uint localBufferDirectoryTag = 805376177u;

        /// IHE Audit Trail Record Format.
        private static readonly string aimIHE = "IHEYr4";

        /// ConnectionThread which is responsible for checking the status of the Central Audit Record
        /// Repository.
        private static ConnectionThread connectionThread = null;
        /// Local Buffer Admin.
        private static LocalBufferAdministration localBufferAdmin = null;
        /// TreadLock Object, used to synchronize the access to the attributes.
        private static object threadLock = new Object();
        /// Status of Central Audit Repository.
        private static bool centralAuditRepAvailable = false;
        /// Time to block the ConnectionThread.
        private static int timeOut = Wall.RootGetInt("AuditTrailComponent", "Timeout", 300000);

        ///Cache the AuditTrailDataDictionary.
        private static IDataDictionary auditTrailDictionary = DAIDictionaryUtil.AuditDictionary;
        /// Audit Trail Configuration Record.
        private static IDataObject auditTrailConfig = null;
        /// Reference to Broker.
        private static readonly Broker brokerContext = Broker.GetBroker("DEFAULT");
        /// SyslogClient instance.
        private static ISyslog syslogClient = null;
        /// Hostname of the local Node.
        private static string localHostName = null;
        /// IPAddress of the Central Repository.
        private static string centralRepIP = null;
        /// Whether InitaliseAuditTrailComponent is Complete.
        private static bool initialised = false;
        /// TimeStamp.
        private static string timeStampFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        /// IDataObjectVerifier.
        private static IDataObjectVerifier auditRecordVerifier = null;

        /// Default Facility
        private static readonly int defaultFacility = 16;
        /// Default Severity
        private static readonly int defaultSeverity = 6;

        /// The IDataObject that serves as context for the component.
        private IDataObject defaultContext;

        /// Has the AuditTrailComponent been disposed.
        private bool disposed;

        /// Facility passed to Syslog.
        private int facility = defaultFacility;

        /// Culture to be used when reading time values.
        private CultureInfo culture = new CultureInfo("en-US");

        /// <summary>
        /// Generator of Basic Security Syslog Messages
        /// </summary>
        private static BasicSecurityMessageGenerator bsdGenerator = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public AuditTrailComponent()
        {
            // Setup is shared through static fields, so only the first instance created while
            // auditing is enabled does the work. The flag is checked without a lock.
            if (!initialised && AuditTrailUtil.IsAuditEnabled)
            {
                InitializeAuditTrailComponent();
            }
            if (initialised)
            {
                facility = AuditTrailUtil.GetIntValue(auditTrailConfig, auditTrailFacilityTag, DAIDictionaryUtil.AuditDictionary, defaultFacility);
            }
        }
        #endregion

        #region IAuditTrail Members

        #region Context

        /// <summary>
        /// Context property, Get Default Context.
        /// </summary>
        public virtual IDataObjectReadAccess Context
        {
            get
            {
                // Construct AuditRecord with only Network Node Settings.
                if (defaultContext == null)
                {
                    // Created lazily. This default holds only what the factory puts into a new
                    // object, and it is the fallback for every attribute missing from a record.
                    defaultContext = DataItemsFactoryUtil.CreateDataObject(aimIHE, auditTrailDictionary, brokerContext);
                }
                return defaultContext;
            }
            set
            {
                defaultContext = (IDataObject)value;
                // The context's facility replaces the current one. When the context has none, the
                // current value is kept.
                facility = AuditTrailUtil.GetIntValue(defaultContext, facilityTag, DAIDictionaryUtil.AuditDictionary, facility);
            }
        }
        #endregion

        #region Audit

        /// <summary>
        /// Audit the given Audit Event.
        /// </summary>
        public virtual void Audit(IDataObjectReadAccess auditRecord)
        {
            if (!AuditTrailUtil.IsAuditEnabled) return;
            if (auditRecord == null) return;

            // Initialisation can also happen here because auditing may have been disabled when the
            // constructor ran.
            if (!initialised)
            {
                InitializeAuditTrailComponent();
            }

            string syslogMessage;

            // Runs outside the try below, so an InConstraintException for a wrong record type or
            // an unknown attribute reaches the caller directly.
            IDataObject ihedataobject = ConstructIHEDataObject((IDataObject)auditRecord);

            try
            {
                // The audit type picks the format: an ATNA message by default, or the basic
                // security syslog text when BSD is selected.
                if (!AuditTrailUtil.IsAuditTypeBSD)
                {
                    syslogMessage = ATNAMessageFactory.CreateATNAMessages(ihedataobject);
                }
                else
                {
                    syslogMessage = bsdGenerator.WriteAuditRecord(ihedataobject);
                }

                // Records longer than 32768 characters are rejected with an InConstraintException
                // before they are logged, sent or buffered, so nothing is stored for them.
                if (syslogMessage.Length > maxAuditRecordLength)
                {
                    // recording this audit would violate MaxLen constraint of dictionary
                    const string errorMessage = "The length of the AuditTrailRecord generated exceeds 32KB";

                    // Emit log record when audit log has a problem
                    ThrowInConstraintException(errorMessage);
                }

                if (LogEvent.auditTrail.isOn)
                {
                    Log.LogInfo(LogEvent.auditTrail, "Audit Record: " + syslogMessage);
                }

                // A facility on the record wins over the component facility, which comes from the
                // configuration or the context setter.
                int syslogFacility = AuditTrailUtil.GetIntValue((IDataObject)auditRecord, facilityTag, DAIDictionaryUtil.AuditDictionary, facility);

                // Syslog facilities 16 to 23 are local0 to local7, the range kept for local use.
                // Any other value, including one set on the record or the context, falls back to
                // 16 (local0).
                if (syslogFacility < 16 || syslogFacility > 23)
                {
                    if (LogEvent.auditTrail.IsOn)
                    {
                        Log.LogInfo(LogEvent.auditTrail, "Value Of Facility is out of Range for Audit Trail. Using the Default Value" + AuditTrailComponent.defaultFacility);
                    }
                    syslogFacility = AuditTrailComponent.defaultFacility;
                }

                // One lock covers both the status check and the send or store. A record cannot be
                // sent while the connection thread is switching the status, and buffered records
                // are not mixed with new sends.
                lock (threadLock)
                {
                    // An empty message is neither sent nor buffered.
                    if (!string.IsNullOrEmpty(syslogMessage))
                    {
                        if (centralAuditRepAvailable)
                        {
                            try
                            {
                                SendAuditRecord(syslogMessage, syslogFacility);
                            }
                            catch (FailException fe)
                            {
                                // When sending the AuditTrailRecord to CentralAudit Repository Fails due SysLogError.
                                // AuditTrail Records would be sent to local buffer. 
                                // When this repository becomes active ConnectionThread will resend the Buffered records. 

                                LogWriterInt.Service.Warning(LogEvent.auditTrail.OriginatorId, LogEvent.auditTrail.EventId, EventType.Warning, "FailException Received while sending the Audit Trail Record to SyslogServer. Storing the Record in LocalBuffer. " + fe.Message, "");
                                // The record that failed is buffered before the status is cleared,
                                // so it is kept and can be resent later. Clearing the status then
                                // sends later records straight to the buffer until the connection
                                // thread sees the repository again.
                                localBufferAdmin.StoreAuditTrailRecord(syslogMessage, syslogFacility);
                                centralAuditRepAvailable = false;
                                localBufferAdmin.CentralRepStatus = false;
                                // Wakes the connection thread from its timed wait so it re-checks
                                // the repository now rather than after the timeout.
                                Monitor.PulseAll(threadLock);
                            }
                        }
                        else
                        {
                            // If CentralRepository is not available send the AuditRecord to local
                            // record to be stored in Buffer.
                            // When this repository becomes active ConnectionThread will resend the Buffered records.

                            localBufferAdmin.StoreAuditTrailRecord(syslogMessage, syslogFacility);
                        }
                    }
                }
            }
            catch (FailException fe)
            {
                string errorMessage = "FailException received by Audit Trail Component " + fe.Message;

                // Emit log record when audit log has a problem
                ThrowInConstraintException(errorMessage);

            }
        }

        #endregion

        #region IsAuditEnabled

        /// <summary>
        /// Property to get the status of Auditing.
        /// </summary>
        public virtual bool IsAuditEnabled
        {
            get
            {
                return AuditTrailUtil.IsAuditEnabled;
            }
        }
        #endregion

        #region DataDictionaryId-...

        /// <summary>
        /// Provide a brief description of the meta-model.
        /// </summary>
        public virtual string DataDictionaryIdVersion
        {
            get { return auditTrailDictionary.DataDictionaryIdVersion; }
        }
        /// <summary>
        /// Provide an identification for the issuer.
        /// </summary>
        public virtual string DataDictionaryIdIssuer
        {
            get { return auditTrailDictionary.DataDictionaryIdIssuer; }
        }
        /// <summary>
        /// Provide a description of the modality.
        /// </summary>
        public virtual string DataDictionaryIdModality
        {
            get { return auditTrailDictionary.DataDictionaryIdModality; }
        }
        #endregion

        #region Dictionary
        /// <summary>
        /// Read access to the DataDictionary associated to the DataItem. 
        /// In case the DataDictionary is not available, nor if it is not applicable, null is returned. 
        /// </summary>
        public virtual IDataDictionary Dictionary
        {
            get { return auditTrailDictionary; }
        }
        #endregion

        #endregion

        #region IDataObjectFactory Members

        #region CreateDataObject
        /// <summary>
        /// Creates a data object of the specified type.
        /// </summary>
        /// <param name="type">Object type</param>
        /// <returns>An empty data object of this type.</returns>
        public virtual IDataObject CreateDataObject(string type)
        {
            return DataItemsFactoryUtil.CreateDataObject(type, auditTrailDictionary, brokerContext);
        }
        #endregion
        #endregion

        #region Private Methods

        #region InitializeAuditTrailComponent

        /// <summary>
        /// Initialise Audit Trail Component.
        /// </summary>
        private void InitializeAuditTrailComponent()
        {
            lock (threadLock)
            if (!initialised)
            {
                // Read the configuration Settings 
                InitConfig();

                // Initialise the Syslog Client, if the Configuration contains the IP Address
                // of the Central Audit Record Repository.
                InitSyslogClient();
                // Runs after InitSyslogClient because the buffer gets the syslog client, which may
                // still be null, for resending records.
                InitLocalBuffer();

                bsdGenerator = new BasicSecurityMessageGenerator();

                // Start the Thread responsible for handling the connectivity of Central Audit Record Repository.
                connectionThread = new ConnectionThread();
                // Started last, once the syslog client and the local buffer exist, because its
                // first pass reads both.
                connectionThread.Start();

                // Set only after every step has succeeded. If a step throws, the next constructor
                // or Audit call runs the whole setup again.
                initialised = true;
            }
        }
        #endregion

        #region Initialise Config,Syslog and LocalBuffer

        /// <summary>
        /// Read the configuration settings for the Audit Trail Component.
        /// </summary>
        private void InitConfig()
        {
            auditTrailConfig = AuditTrailUtil.AuditTrailConfig;

            localHostName = AuditTrailUtil.LocalNodeHostName;
            // LogError always throws a FailException, so a missing local host name stops
            // initialisation here.
            if (localHostName == null)
            {
                string errorMessage = "Configuration does not contain the HostName and IPAddress of the LocalDICOMNetworkRepository";
                // Throws, so initialisation stops before the syslog client is created.
                LogError(errorMessage);
            }
        }

        /// <summary>
        /// Initialise the Syslog Client.
        /// </summary>
        private void InitSyslogClient()
        {
            string protocol = AuditTrailUtil.GetStringValue(auditTrailConfig, syslogServerProtocolTag, "UDP");
            string syslogComponentName = "SYSLOG_UDP";
            // The protocol match ignores case. An unrecognised value is logged and treated as UDP.
            if (string.Compare(protocol, "TCP", true) == 0) syslogComponentName = "SYSLOG_TCP";
            else if (string.Compare(protocol, "UDP", true) != 0) Log.LogWarning(LogEvent.auditTrail, "Invalid Configuration Entry for Network Protocol. Using UDP");

            // 514 is the standard syslog port.
            int port = AuditTrailUtil.GetIntValue(auditTrailConfig, syslogServerPortTag, DAIDictionaryUtil.ConfigDictionary, 514);

            string sipaddress = AuditTrailUtil.GetStringValue(auditTrailConfig, syslogServerIPAddressTag, null);

            // A blank address counts as not set, so the host name can be used instead.
            if (sipaddress != null && sipaddress.Trim().Length == 0)
            {
                Log.LogWarning(LogEvent.auditTrail, "IPAddress of Central Audit Repository is Empty. Setting it to Null");
                sipaddress = null;
            }

            string shostname = AuditTrailUtil.GetStringValue(auditTrailConfig, syslogServerHostNameTag, null);

            if (shostname != null && shostname.Trim().Length == 0)
            {
                Log.LogWarning(LogEvent.auditTrail, "IPHostName of Central Audit Repository is Empty. Setting it to Null");
                shostname = null;
            }

            // The IP address is preferred over the host name. Both are passed to Init below,
            // whichever one is set.
            if (sipaddress != null)
            {
                centralRepIP = sipaddress;
            }
            else if (shostname != null)
            {
                centralRepIP = shostname;
            }
            else
            {
                Log.LogWarning(LogEvent.auditTrail, "Logging all the AuditTrailRecords to LocalBuffer, as the Configuration does not contain the IP Address and HostName of Central Audit Record Repository.");
                // With no repository address, syslogClient stays null, so the connection thread
                // always reports the repository as unavailable.
                return;
            }

            try
            {
                syslogClient = (ISyslog)Broker.GetBroker(syslogComponentName).CreateInstance("ISyslog");
                syslogClient.Init(sipaddress, shostname, port, localHostName);
                // The instance facility starts from the configuration here. Setting Context may
                // later replace it per instance.
                facility = AuditTrailUtil.GetIntValue(auditTrailConfig,
                    auditTrailFacilityTag,
                    DAIDictionaryUtil.AuditDictionary,
                    defaultFacility);
                syslogClient.Facility = facility;
                // Severity 6 is syslog "informational".
                syslogClient.Severity = defaultSeverity;
            }
            catch (Exception ce)
            {
                // A failure here is only logged. Any client created before the failure stays
                // assigned, and the connection thread then decides availability from its IsAlive.
                LogWriterInt.Service.Warning(LogEvent.auditTrail.OriginatorId, LogEvent.auditTrail.EventId, EventType.Warning, "Unable to initialise the SyslogClient " + ce.Message + " Logging all the AuditTrailRecords to LocalBuffer.", "");
            }
        }

        /// <summary>
        /// Initialise the LocalBuffer used to store the AuditTrailRecords.
        /// </summary>
        private void InitLocalBuffer()
        {
            string bufferdir = AuditTrailUtil.GetStringValue(auditTrailConfig, localBufferDirectoryTag, null);

            if (bufferdir == null)
            {
                // log information
                string errorMessage = "Configuration does not contain the LocalBuffer Directory";
                // Throws, so the local buffer is not created when no directory is configured.
                LogError(errorMessage);
            }

            localBufferAdmin = new LocalBufferAdministration(bufferdir, syslogClient);
        }
        #endregion

        #region ConstructIHEDataObject

        /// <summary>
        /// Constructs the IHE Data Object from the given Audit Trail Record.
        /// If the given Audit Trail Record does not contain a required DataItem,
        /// it would be retrieved from the Default Context.
        /// </summary>
        /// <param name="auditRecord">AuditTrailRecord.</param>
        /// <returns>IDataObject after substituting the default settings.</returns>
        private IDataObject ConstructIHEDataObject(IDataObject auditRecord)
        {
            string auditRecType = auditRecord.Type;
            // The type comparison ignores case, so "iheyr4" is accepted as well.
            if (string.Compare(auditRecType, aimIHE, true, CultureInfo.InvariantCulture) != 0)
            {
                // Emit log record when audit log has a problem
                ThrowInConstraintException("ObjectType of Audit Trail Record received is invalid: " + auditRecType);
            }

            IDataObject iheDataObject = null;
            try
            {
                iheDataObject = CreateDataObject(aimIHE);
            }
            catch (FailException)
            {
                // Emit log record when audit log has a problem
                string errorMessage = "FailException received while creating DataObject " + aimIHE;
                ThrowInConstraintException(errorMessage);

            }

            string networkEntityID = AuditTrailUtil.GetStringValue(auditRecord, networkEntityIDTag, null);
            string eventTimeStamp = AuditTrailUtil.GetStringValue(auditRecord, eventTimeStampTag, null);

            // When the NetworkEntity Id of the Audit Trail Record that needs to be 
            // processed is not set, it will be fetched from the Default Context.
            if (networkEntityID == null)
            {
                // Falls back first to the default context and then to the local host name.
                networkEntityID = AuditTrailUtil.GetStringValue(defaultContext, networkEntityIDTag, localHostName);
            }
            DataItemsFactoryUtil.SetIString(iheDataObject, networkEntityIDTag, networkEntityID);


            // A missing timestamp, or one not in the "yyyy-MM-dd'T'HH:mm:ss'Z'" format (for
            // example 2020-01-31T09:05:00Z), is replaced by the current UTC time.
            if ((eventTimeStamp == null) || !VerifyTimeStampFormat(eventTimeStamp))
            {
                eventTimeStamp = CurrentTimeStamp;
            }
            DataItemsFactoryUtil.SetIString(iheDataObject, eventTimeStampTag, eventTimeStamp);

            // Populate for other attributes
            uint[] attrTags = auditRecord.AttributeTags;

            for (int i = 0; i < attrTags.Length; i++)
            {
                uint tag = attrTags[i];

                // These four tags are skipped. The entity id and timestamp were already set above,
                // the facility goes only to syslog, and the full message is not copied into the
                // record.
                if ((attrTags[i] == networkEntityIDTag) ||
                    (attrTags[i] == eventTimeStampTag) ||
                    (attrTags[i] == facilityTag) ||
                    (attrTags[i] == auditFullMessageTag))
                {
                    continue;
                }

                IDataAttributeDefinition attrDef = auditTrailDictionary.get_AttributeDefinition(tag);
                if (attrDef != null)
                {
                    IDataAttributeValue attrValue = CreateAttributeValue(attrDef, auditRecord, defaultContext);

                    try
                    {
                        // A null value means neither the record nor the default context had the
                        // attribute, so it is left out.
                        if (attrValue != null)
                        {
                            iheDataObject.SetAttributeValue(tag, attrDef.Representation, attrDef.DICOMRepresentation, attrValue);
                        }
                    }
                    catch (FailException fe)
                    {                           
                        // Emit log record when audit log has a problem
                        Log.LogWarning(LogEvent.auditTrail, "FailException received while adding the Attribute :" + tag, fe);                                  
                    }
                }
                else
                {
                    // One attribute unknown to the audit dictionary rejects the whole record.
                    ThrowInConstraintException("Attribute " + tag + " Unknown in Audit Trail Dictionary");
                }
            }
            return iheDataObject;
        }
        #endregion

        #region SendAuditRecord
        /// <summary>
        ///   Sends the audit record to the Central Audit Record Repository via Syslog
        /// </summary>
        /// <param name="syslogMessage">Syslog message to be sent to the Central Audit Record Repository</param>
        /// <param name="syslogFacility">Syslog facility to be sent to the Central Audit Record Repository</param>
        private void SendAuditRecord(string syslogMessage, int syslogFacility)
        {           
            // Sends from one instance are serialised on that instance only. Audit also holds
            // threadLock around this call.
            lock (this)
            {
                syslogClient.Log(syslogFacility, syslogMessage);
                if (LogEvent.auditTrail.isOn)
                {
                    Log.LogInfo(LogEvent.auditTrail, "Successfully Written the Audit Record to Central Audit Record Repository");
                }
            }
        }
        #endregion

        #region GetIDataObject

        /// <summary>
        /// Get the Attribute Value of DataObject for the Attribute Tag.
        /// </summary>
        /// <param name="dataObject">IDataObject</param>
        /// <param name="tag">tag of Value to be extracted.</param>
        /// <returns>Attribute Value.</returns>
        private IDataAttributeValue GetAttributeValue(IDataObject dataObject, uint tag)
        {
            if (dataObject != null)
            {
                return dataObject.GetAttributeValue(tag);
            }
            return null;
        }
        /// <summary>
        /// Get the Attribute Value of DataObject for the Attribute Tag.
        /// </summary>
        /// <param name="dataObject">IDataObject</param>
        /// <param name="tag">tag of Value to be extracted.</param>
        /// <returns>Attribute Value.</returns>
        private IDataObject GetIDataObject(IDataObject dataObject, uint tag)
        {
            IDataAttributeValue attributeValue = GetAttributeValue(dataObject, tag);
            if (attributeValue == null)
            {
                return null;
            }

            // A value that is not an IDataObject rejects the record with an InConstraintException.
            if (!(attributeValue is IDataObject))
            {
                string errorMessage = "Interface IDataObject is not implemented by IAttributeValue for the tag:" + tag;
                ThrowInConstraintException(errorMessage);
            }

            return (IDataObject)attributeValue;
        }
        #endregion

        #region CurrentTimeStamp
        /// <summary>
        /// Return the Current TimeStamp.
        /// </summary>
        private string CurrentTimeStamp
        {
            get
            {
                DateTime currDateTime;
                string curTimeStamp;
                // The lock is per instance, so it does not serialise calls across instances.
                lock (this)
                {
                    // UTC matches the literal 'Z' in the format.
                    currDateTime = DateTime.UtcNow;
                    curTimeStamp = currDateTime.ToString(timeStampFormat, culture);
                }
                return curTimeStamp;
            }
        }
        #endregion

        #region CreateAttributeValue

        /// <summary>
        /// Create an Attribute Value for the given Attribute Definition.
        /// </summary>
        /// <param name="attrDef">Attribute Definition.</param>
        /// <param name="auditObject">Audit Trail Object.</param>
        /// <param name="defaultObject">Default Audit Trail Object.</param>
        /// <returns>DataAttribute Value.</returns>
        private IDataAttributeValue CreateAttributeValue(IDataAttributeDefinition attrDef, IDataObject auditObject, IDataObject defaultObject)
        {
            uint tag = attrDef.Tag;
            int represent = attrDef.Representation;

            IDataAttributeValue attrValue = null;

            // Object-valued attributes are rebuilt attribute by attribute, each taken from the
            // record or else from the default, instead of copying either object whole.
            if (represent == DataAttributeRepresentations.DAObject)
            {
                IDataObject auditDataObject;
                IDataObject defDataObject;

                auditDataObject = GetIDataObject(auditObject, tag);
                defDataObject = GetIDataObject(defaultObject, tag);
                // When the default has no nested object for this tag, the whole default object is
                // used as the source for the nested attributes.
                if (defDataObject == null)
                {
                    defDataObject = defaultObject;
                }


                IList nestedDAOList = attrDef.NestedObjectTypeDefinitions;

                IDataObjectTypeDefinition dataObjTypeDefinition = null;
                if (nestedDAOList != null && nestedDAOList.Count > 0)
                {
                    // Only the first nested type definition is used.
                    dataObjTypeDefinition = (IDataObjectTypeDefinition)nestedDAOList[0];
                    IDataObject constDataObj = ConstructDataObject(dataObjTypeDefinition, auditDataObject, defDataObject);

                    if (constDataObj != null)
                    {
                        attrValue = (IDataAttributeValue)constDataObj;
                    }
                }
            }
            else
            {
                // A simple value from the record is used as it is. Only a missing value is taken
                // from the default.
                attrValue = GetAttributeValue(auditObject, tag);
                if (attrValue == null)
                {
                    attrValue = GetAttributeValue(defaultObject, tag);
                }
            }


            return attrValue;
        }
        #endregion

        #region ConstructDataObject

        /// <summary>
        /// Construct a Audit Trail DataObject.
        /// </summary>
        /// <param name="objectTypeDefn">DataObjectTypeDefinition.</param>
        /// <param name="auditRecord">AuditTrail Object.</param>
        /// <param name="defaultObject">Default Audit Trail Object.</param>
        /// <returns>Audit Trail Object.</returns>
        private IDataObject ConstructDataObject(
            IDataObjectTypeDefinition objectTypeDefn,
           IDataObject auditRecord,
           IDataObject defaultObject)
        {
            IDataObject dataObject = null;
            string nestedDAOName = objectTypeDefn.Name;

            try
            {
                IList attrDefList = objectTypeDefn.AttributeDefinitions;

                for (int i = 0; i < attrDefList.Count; i++)
                {
                    IDataAttributeDefinition attrDef = (IDataAttributeDefinition)attrDefList[i];

                    IDataAttributeValue attrValue = CreateAttributeValue(attrDef, auditRecord, defaultObject);
                    // The nested object is created only when the first attribute has a value. If
                    // no attribute has one, this returns null and the parent attribute is left
                    // out.
                    if ((dataObject == null) && (attrValue != null))
                    {
                        dataObject = CreateDataObject(nestedDAOName);
                    }

                    try
                    {       
                             if (attrValue != null)
                            {
                                dataObject.SetAttributeValue(attrDef.Tag, attrDef.Representation, attrDef.DICOMRepresentation, attrValue);
                            }
                            
                    }
                    catch (FailException fe)
                    {
                        // Emit log record when audit log has a problem
                        Log.LogWarning(LogEvent.auditTrail, "FailException received while adding the Attribute " + attrDef.Name, fe);
                    }
                }
            }
            catch (FailException fe)
            {
                // Emit log record when audit log has a problem
                Log.LogWarning(LogEvent.auditTrail, "FailException received while creating DataObject " + nestedDAOName, fe);

            }
            return dataObject;
        }
        #endregion

        #region VerifyDataObject
        /// <summary>
        /// Verify the IDataObject.
        /// </summary>
        /// <param name="dataObject">IDataObject.</param>
        private void VerifyDataObject(IDataObject dataObject)
        {
            lock (this)
            {
                if (auditRecordVerifier == null)
                {
                    auditRecordVerifier = (IDataObjectVerifier)Broker.GetBroker("DEFAULT").CreateInstance("IDataObjectVerifier");

                    auditRecordVerifier.LogLevel = DataObjectVerificationLogLevels.Brief;

                    auditRecordVerifier.InformationModelVerifyMode = InformationModelVerificationModes.Verify;

                    auditRecordVerifier.DataDictionary = auditTrailDictionary;

                    auditRecordVerifier.SetAcceptanceTolerance(false, true, true, false, true, true, false);

                    auditRecordVerifier.RepairInvalidDataObjects = true;

                    auditRecordVerifier.RejectInvalidDataObjects = true;

                    auditRecordVerifier.DataObjectCheckLevel = DataObjectVerificationModes.Insert;
                }

                if (!auditRecordVerifier.VerifyDataObject(dataObject))
                {
                    ThrowInConstraintException("Validation of Audit Trail Record against Audit Trail Dictionary Failed");
                }
            }
        }
        #endregion

        #region VerifyTimeStampFormat
        /// <summary>
        /// Verifies if the given TimeStamp is in the correct format as given in the DICOM Specification
        /// Part 5 Section 6.4.7
        /// </summary>
        /// <param name="timeStamp">TimeStamp String.</param>
        /// <returns>True if it is in correct format.</returns>
        private bool VerifyTimeStampFormat(string timeStamp)
        {
            try
            {
                // Parsing uses en-US, which keeps the check independent of the workstation's
                // culture.
                DateTime.ParseExact(timeStamp, timeStampFormat, culture);
            }
            catch (Exception e)
            {
                // Emit log record when audit log has a problem
                Log.LogWarning(LogEvent.auditTrail, "Invalid TimeStamp Sent" + timeStamp, e);
                // Any parse failure only makes the caller use the current time. The record is not
                // rejected.
                return false;
            }
            return true;
        }
        #endregion

        #region Log Error and Throw Constraint Exceptions

        /// <summary>
        /// Log Unrecoverable Error.
        /// </summary>
        /// <param name="message"> Message associated with the log.</param>
        private void LogError(string message)
        {
            // Emit log record when audit log has a problem
            Log.LogUserRecoverableError(LogEvent.auditTrail, message);
            // The caller never continues past this call.
            throw new FailException(message);
        }
        /// <summary>
        /// Log and throw the given InConstraintException.
        /// </summary>
        /// <param name="message"> Message associated with the Log.</param>
        private void ThrowInConstraintException(string message)
        {
            // Emit log record when audit log has a problem
            Log.LogUserRecoverableError(LogEvent.auditTrail, message);
            // Every caller relies on this throwing, so the code after it never runs.
            throw new InConstraintException(message);
        }
        #endregion

        #endregion

        #region Destructor/Dispose Methods
        
        /// <summary>
        /// Destructor for the AuditTrailComponent.
        /// </summary>
        ~AuditTrailComponent()
        {
            Dispose(true);
        }
    
        /// <summary>
        /// Clean up any remaining heap allocated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up any remaining heap allocated resources.
        /// </summary>
        /// <param name="disposing">Indicates whether we're doing an explicit or implicit dispose.</param>
        private void Dispose(bool disposing)
        {
            // Will be called with Dispose()
            if (!disposing)
            {
                // Dispose managed resources.
                if (!this.disposed)
                {
                    if (localBufferAdmin != null)
                    {
                        localBufferAdmin.Dispose();
                    }
                }
            }

            // Set the disposed flag to true.
            this.disposed = true;
        }
        #endregion

        #region ConnectionThread Class
        /// <summary>
        /// ConnectionThread which is responsible for checking the connection with the CentralAuditRepository
        /// and handling notification of the Syslog flushing this Audit Record when the connection becomes active.
        /// </summary>
        public class ConnectionThread
        {
            #region Attributes

            /// Thread that checks the connection with the Central Audit Record Repository.
            private Thread pingThread;

            /// Flag Indicating if the then current status of AuditRepository 
            /// is available, to synchronize the Central Audit Record Repository.
            private bool previousStatus;
            #endregion

            #region Constructor

            /// <summary>
            /// Default Constructor.
            /// </summary>
            internal ConnectionThread()
            {
                // The thread name includes the local host name, so InitConfig must run before
                // this.
                pingThread = ThreadUtil.CreateThread(new ThreadStart(this.Run));
                pingThread.Name = "ConnectionThread :" + AuditTrailComponent.localHostName;
                // As a background thread it stops with the process, so no shutdown signal is
                // needed.
                pingThread.IsBackground = true;
            }

            #endregion

            #region Start Thread  
            /// <summary>
            /// Start the ping thread.
            /// </summary>
            public void Start()
            {
                pingThread.Start();
            }
            #endregion

            #region Run
            /// <summary>
            /// This thread running Connection Check Thread for the Central Audit Record Repository.
            /// </summary>
            public virtual void Run()
            {
                // This loop never ends. Because the thread is a background thread, it does not
                // keep the process alive.
                while (true)
                {
                    bool centralRepUpnow;
                    // The status check and the update of centralAuditRepAvailable happen under the
                    // same lock Audit uses. A record therefore never reads a half-updated status
                    // between the send and buffer branches.
                    lock (AuditTrailComponent.threadLock)
                    {
                        // While auditing is disabled the status is left as it is, but the thread
                        // keeps waiting and checking again.
                        if (AuditTrailUtil.IsAuditEnabled)
                        {
                            // With no syslog client (no repository address configured, or the
                            // client failed to start), the repository always counts as unavailable
                            // and every record goes to the local buffer.
                            centralRepUpnow = AuditTrailComponent.syslogClient != null && AuditTrailComponent.syslogClient.IsAlive;
                            // Comparing against both the shared flag and this thread's own last
                            // status means a change is logged and passed on even when Audit has
                            // already set the shared flag to false after a failed send.
                            if ((AuditTrailComponent.centralAuditRepAvailable != centralRepUpnow) || (this.previousStatus != centralRepUpnow))
                            {
                                Log.LogInfoAlways(LogEvent.auditTrail, string.Format("Central Repository is {0} available", (centralRepUpnow) ? "now" : "NOT"));

                                this.previousStatus = centralRepUpnow;
                                AuditTrailComponent.centralAuditRepAvailable = centralRepUpnow;
                                // The local buffer gets the same status so it knows when it may
                                // resend buffered records through the syslog client it was given.
                                localBufferAdmin.CentralRepStatus = centralRepUpnow;                                                               
                            }
                        }
                        try
                        {
                            // Waiting on threadLock releases it, so Audit can run while this
                            // thread sleeps. Audit's PulseAll after a failed send wakes it early
                            // to re-check the link instead of waiting out the full timeout (300000
                            // ms, five minutes, by default).
                            Monitor.Wait(AuditTrailComponent.threadLock, AuditTrailComponent.timeOut);
                        }
                        catch (ThreadInterruptedException te)
                        {
                            Log.LogWarning(LogEvent.auditTrail, "Exception received by Connection Thread while Waiting for Timeout. Ignoring the Exception", te);
                        }
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}

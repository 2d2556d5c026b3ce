namespace Zentevik.EvvaVex.Private.Base.Audit
{
    using System;
    using System.Xml.Serialization;
    using System.IO;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
    using Zentevik.EvvaVex.Private.Base.Utilities;
    using Microsoft.Xml.Serialization.GeneratedAssembly;
    using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
    using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
    using Zentevik.EvvaVex.Public.InformationModels.Audit;

    /// <summary>
    /// Generates the xml messages for the
    /// different audit messages such as
    /// <see cref="IHEYr4AuditLogUsed"/>,
    /// <see cref="IHEYr4DicomInstancesDeleted"/> etc.
    /// </summary>
    public class BasicSecurityMessageGenerator : IWriteAuditRecord
    {
        #region constructor
        /// <summary>
        /// Instantiates BasicSecurityMessageGenerator
        /// object.
        /// </summary>
        public BasicSecurityMessageGenerator()
        {
        }
        #endregion

        #region interface methods
        /// <summary>
        /// This method writes the audit record to the audit
        /// log as a Basic Security Audit which conforms to
        /// the requirements of IHE Yr4.It takes in a 
        /// AvroAuditTrailComponent.AuditTrailObject describing
        /// the audited record ,one of its contained 
        /// AvroAuditTrailComponent.DataObject's contains the OutformationValue
        /// to be audited and returns the audit record in the form of
        /// an XML coded string.
        /// </summary>
        /// <param name="auditRecord">Audited record</param>
        /// <returns>
        /// The audit record written to the log in the form of a string 
        /// </returns>
        [SuppressMessage("Microsoft.Modularity", "CA1502", Justification = "Readability of code is more important")]
        [SuppressMessage("Microsoft.Mobility", "CA1403", Justification = "Readability of code is more important")]
        public virtual string WriteAuditRecord(IDataObject auditRecord)
        {
            string returnString;
            // Serialization is done under a lock on this instance, so calls through the same
            // generator are handled one at a time. Every Write* helper is static and builds its
            // own IHEYr4 object, so the lock shares no state between them.
            lock (this)
            {
                // auditObjType is read here but is never used for dispatch; only the type of the
                // contained IHE object selects the message.
                string auditObjType = auditRecord.Type;
                IDataObject dataObject = null;
                // The returned tag is ignored. If no attribute tag of the record is in
                // BasicSecurityObjectToTagMap.IheObjTagList, dataObject stays null and reading its
                // Type below throws a NullReferenceException, not the InConstraintException.
                GetIHEYr4TagAndDataObject(auditRecord, out dataObject);
                string dataObjType = dataObject.Type;
                // The case labels must match IDataObject.Type exactly, since the switch compares
                // strings ordinally. A type that appears in the tag map but has no case here falls
                // into default.
                switch (dataObjType)
                {
                    case "ActorConfigObject":
                        returnString = WriteActorConfigMessage(dataObject, auditRecord);
                        break;
                    case "ActorStartStopObject":
                        returnString = WriteActorStartStopMessage(dataObject, auditRecord);
                        break;
                    case "AuditLogUsedObject":
                        returnString = WriteAuditLogUsedMessage(dataObject, auditRecord);
                        break;
                    case "BeginStoringInstancesObject":
                        returnString = WriteBeginStoringInstancesMessage(dataObject, auditRecord);
                        break;
                    case "DicomInstancesDeletedObject":
                        returnString = WriteDicomInstancesDeletedMessage(dataObject, auditRecord);
                        break;
                    case "DicomInstancesUsedObject":
                        returnString = WriteDicomInstancesUsedMessage(dataObject, auditRecord);
                        break;
                    case "DicomQueryObject":
                        returnString = WriteDicomQueryMessage(dataObject, auditRecord);
                        break;
                    case "ExportObject":
                        returnString = WriteExportMessage(dataObject, auditRecord);
                        break;
                    case "ImportObject":
                        returnString = WriteImportMessage(dataObject, auditRecord);
                        break;
                    case "InstancesSentObject":
                        returnString = WriteInstancesSentMessage(dataObject, auditRecord);
                        break;
                    case "InstancesStoredObject":
                        returnString = WriteInstancesStoredMessage(dataObject, auditRecord);
                        break;
                    case "NetworkEntryObject":
                        returnString = WriteNetworkEntryMessage(dataObject, auditRecord);
                        break;
                    case "OrderRecordObject":
                        returnString = WriteOrderRecordMessage(dataObject, auditRecord);
                        break;
                    case "PatientRecordObject":
                        returnString = WritePatientRecordMessage(dataObject, auditRecord);
                        break;
                    case "ProcedureRecordObject":
                        returnString = WriteProcedureRecordMessage(dataObject, auditRecord);
                        break;
                    case "SecurityAlertObject":
                        returnString = WriteSecurityAlertMessage(dataObject, auditRecord);
                        break;
                    case "StudyDeletedObject":
                        returnString = WriteStudyDeletedMessage(dataObject, auditRecord);
                        break;
                    case "UserAuthenticatedObject":
                        returnString = WriteUserAuthenticatedMessage(dataObject, auditRecord);
                        break;
                    // An unknown type is logged as a failure and then thrown. The assignment to
                    // returnString is never returned.
                    default:
                        returnString = string.Empty;
                        string message = "Unknown message type: " + dataObjType + ". Unable to generate Basic Security Message.";
                        Log.LogFailed(LogEvent.auditTrail, message);
                        throw new InConstraintException(message);
                }
            }
            return returnString;
        }
        #endregion

        #region private helper methods for creating audit records of type Basic Security Audit

        /// <summary>
        /// Maps the action text case-insensitively against the enum names; for example "delete"
        /// gives Delete. Any unrecognized text gives Query, the default.
        /// </summary>
        private static IHEYr4UserAuthenticatedAction GetUserAuthenticatedAction(string objectAction)
        {
            IHEYr4UserAuthenticatedAction action = IHEYr4UserAuthenticatedAction.Query;

            if (objectAction != null)
            {
                if (objectAction.Equals(IHEYr4UserAuthenticatedAction.Create.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4UserAuthenticatedAction.Create;
                }
                else if (objectAction.Equals(IHEYr4UserAuthenticatedAction.Delete.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4UserAuthenticatedAction.Delete;
                }
                else if (objectAction.Equals(IHEYr4UserAuthenticatedAction.Query.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4UserAuthenticatedAction.Query;
                }
            }

            return action;
        }
        /// <summary>
        /// This method returns the UserAuthenticated audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to UserAuthenticatedObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteUserAuthenticatedMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.UserAuthenticated;
            //IHEYr4UserAuthenticated object
            IHEYr4UserAuthenticated iheYr4UserAuthenticatedObj = new IHEYr4UserAuthenticated();

            // LocalUsername may be null when the tag is absent; it is assigned unconditionally.
            iheYr4UserAuthenticatedObj.LocalUsername = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016007);
            string uaAction = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016008);
            // When the action text is empty, Action is not assigned and keeps the enum's default
            // value from the generated class.
            if (!string.IsNullOrEmpty(uaAction))
                iheYr4UserAuthenticatedObj.Action = GetUserAuthenticatedAction(uaAction);

            iheYr4.Item = iheYr4UserAuthenticatedObj;


            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// This method returns the StudyDeleted audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to StudyDeletedObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteStudyDeletedMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //IHE Yr 4 object. This will be the root node
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.StudyDeleted;

            InstancesAction sdActionObj = GetInstancesActionObject(iheYr4DataObject);
            iheYr4.Item = sdActionObj;
            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// This method returns the SecurityAlert audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to SecurityAlertObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteSecurityAlertMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.SecurityAlert;
            //IHEYr4SecurityAlert object
            IHEYr4SecurityAlert iheYr4SAObject = new IHEYr4SecurityAlert();
            // Tag 0x30016026 is also read as Description by the actor config message.
            iheYr4SAObject.AlertType = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016028);
            iheYr4SAObject.Description = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016026);
            iheYr4SAObject.User = GetUserType(iheYr4DataObject);
            iheYr4.Item = iheYr4SAObject;
            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// Same mapping rule as the other action helpers: Query, Create, Read or Update by
        /// case-insensitive name, and anything else becomes Query.
        /// </summary>
        private static IHEYr4ProcedureRecordObjectAction GetProcedureRecordObjectAction(string objectAction)
        {
            IHEYr4ProcedureRecordObjectAction action = IHEYr4ProcedureRecordObjectAction.Query;

            if (objectAction != null)
            {
                if (objectAction.Equals(IHEYr4ProcedureRecordObjectAction.Query.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4ProcedureRecordObjectAction.Query;
                }
                else if (objectAction.Equals(IHEYr4ProcedureRecordObjectAction.Create.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4ProcedureRecordObjectAction.Create;
                }
                else if (objectAction.Equals(IHEYr4ProcedureRecordObjectAction.Read.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4ProcedureRecordObjectAction.Read;
                }
                else if (objectAction.Equals(IHEYr4ProcedureRecordObjectAction.Update.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4ProcedureRecordObjectAction.Update;
                }
            }

            return action;
        }

        /// <summary>
        /// This method returns the ProcedureRecord audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to ProcedureRecordObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteProcedureRecordMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.ProcedureRecord;
            //IHEYr4ProcedureRecord object
            IHEYr4ProcedureRecord iheYr4PRObject = new IHEYr4ProcedureRecord();
            iheYr4PRObject.User = GetUserType(iheYr4DataObject);

            iheYr4PRObject.Patient = GetPatientType(iheYr4DataObject);

            string action = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016013);
            if (!string.IsNullOrEmpty(action))
                iheYr4PRObject.ObjectAction = GetProcedureRecordObjectAction(action);

            iheYr4.Item = iheYr4PRObject;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// This method returns the PatientRecord audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to PatientRecordObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WritePatientRecordMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.PatientRecord;
            IHEYr4PatientRecord iheYr4PRObject = new IHEYr4PatientRecord();

            iheYr4PRObject.User = GetUserType(iheYr4DataObject);
            //code to extract user type field

            //code to get the patient details of the related study
            iheYr4PRObject.Patient = GetPatientType(iheYr4DataObject);

            //action
            string prAction = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016013);

            if (!string.IsNullOrEmpty(prAction))
                iheYr4PRObject.ObjectAction = GetPatientRecordObjectAction(prAction);


            iheYr4.Item = iheYr4PRObject;

            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// Unrecognized action text gives Query, just as for procedure and order records.
        /// </summary>
        private static IHEYr4PatientRecordObjectAction GetPatientRecordObjectAction(string objectAction)
        {
            IHEYr4PatientRecordObjectAction action = IHEYr4PatientRecordObjectAction.Query;

            if (objectAction != null)
            {
                if (objectAction.Equals(IHEYr4PatientRecordObjectAction.Query.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4PatientRecordObjectAction.Query;
                }
                else if (objectAction.Equals(IHEYr4PatientRecordObjectAction.Create.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4PatientRecordObjectAction.Create;
                }
                else if (objectAction.Equals(IHEYr4PatientRecordObjectAction.Read.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4PatientRecordObjectAction.Read;
                }
                else if (objectAction.Equals(IHEYr4PatientRecordObjectAction.Update.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4PatientRecordObjectAction.Update;
                }
            }

            return action;
        }

        /// <summary>
        /// This method returns the OrderRecord audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to OrderRecordObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteOrderRecordMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.OrderRecord;
            //IHEYr4OrderRecord object
            IHEYr4OrderRecord iheYr4ORObject = new IHEYr4OrderRecord();
            iheYr4ORObject.User = GetUserType(iheYr4DataObject);
            //code to extract user type field

            //code to get the patient details of the related study
            iheYr4ORObject.Patient = GetPatientType(iheYr4DataObject);
            //code to get the specific order activity for this order

            string orAction = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016013);

            if (!string.IsNullOrEmpty(orAction))
                iheYr4ORObject.ObjectAction = GetOrderRecordObjectAction(orAction);

            iheYr4.Item = iheYr4ORObject;

            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// Unrecognized action text gives Query.
        /// </summary>
        private static IHEYr4OrderRecordObjectAction GetOrderRecordObjectAction(string objectAction)
        {
            IHEYr4OrderRecordObjectAction action = IHEYr4OrderRecordObjectAction.Query;

            if (objectAction != null)
            {
                if (objectAction.Equals(IHEYr4OrderRecordObjectAction.Query.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4OrderRecordObjectAction.Query;
                }
                else if (objectAction.Equals(IHEYr4OrderRecordObjectAction.Create.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4OrderRecordObjectAction.Create;
                }
                else if (objectAction.Equals(IHEYr4OrderRecordObjectAction.Read.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4OrderRecordObjectAction.Read;
                }
                else if (objectAction.Equals(IHEYr4OrderRecordObjectAction.Update.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = IHEYr4OrderRecordObjectAction.Update;
                }
            }

            return action;
        }
        /// <summary>
        /// This method returns the NetworkEntry audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to NetworkEntryObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteNetworkEntryMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.NetworkEntry;
            //IHEYr4NetworkEntry object
            IHEYr4NetworkEntry iheYr4NEObject = new IHEYr4NetworkEntry();
            string neAction = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016025);
            if (!string.IsNullOrEmpty(neAction))
            {
                // Only "Stop", matched case-insensitively, gives Stop. Any other non-empty text,
                // such as "Restart", is recorded as Start.
                IHEYr4NetworkEntryMachineAction machineAction = IHEYr4NetworkEntryMachineAction.Start;
                if (neAction.Equals(IHEYr4NetworkEntryMachineAction.Start.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    machineAction = IHEYr4NetworkEntryMachineAction.Start;
                }
                else if (neAction.Equals(IHEYr4NetworkEntryMachineAction.Stop.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    machineAction = IHEYr4NetworkEntryMachineAction.Stop;
                }
                iheYr4NEObject.MachineAction = machineAction;
            }

            iheYr4.Item = iheYr4NEObject;

            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// This method returns the InstancesStored audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to InstancesStoredObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteInstancesStoredMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.InstancesStored;
            //IHEYr4InstancesStored object
            IHEYr4InstancesStored iheYr4ISObject = new IHEYr4InstancesStored();
            //information on the remote node
            IDataObject rNodeObject = DAIUtil.GetDataObjectValue(iheYr4DataObject, 0x30016022);
            if (rNodeObject != null)
            {
                iheYr4ISObject.RemoteNode = GetRemoteNodeType(rNodeObject);
            }

            iheYr4ISObject.InstanceActionDescription = GetInstancesActionObject(iheYr4DataObject);


            iheYr4.Item = iheYr4ISObject;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// This method returns the InstancesSent audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to InstancesSentObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteInstancesSentMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.InstancesSent;
            //IHEYr4InstancesSent object
            IHEYr4InstancesSent objIHEYr4InstancesSent = new IHEYr4InstancesSent();
            //information on the remote node
            IDataObject rNodeObject = DAIUtil.GetDataObjectValue(iheYr4DataObject, 0x30016023);
            if (rNodeObject != null)
            {
                objIHEYr4InstancesSent.RNode = GetRemoteNodeType(rNodeObject);
            }

            objIHEYr4InstancesSent.InstanceActionDescription = GetInstancesActionObject(iheYr4DataObject);

            iheYr4.Item = objIHEYr4InstancesSent;

            return StreamTheObject(iheYr4);
        }
        /// <summary>
        /// This method returns the DicomQuery audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to DicomQueryObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteDicomQueryMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.DicomQuery;
            //IHEYr4DicomQuery object
            IHEYr4DicomQuery iheYr4DQObject = new IHEYr4DicomQuery();
            //information on the remote node
            IDataObject queryRequestor = DAIUtil.GetDataObjectValue(iheYr4DataObject, 0x30016005);
            if (queryRequestor != null)
            {
                iheYr4DQObject.Requestor = GetRemoteNodeType(queryRequestor);
            }
            //mSOP class UID
            string[] strCUID = DAIUtil.GetStringArrayValue(iheYr4DataObject, 0x30016006);
            // Only the first SOP class UID is kept; any further entries in the array are dropped.
            // A null or empty array leaves CUID unset.
            if (strCUID != null && strCUID.Length > 0)
                iheYr4DQObject.CUID = strCUID[0];

            iheYr4DQObject.SyntaxUID = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016059);

            //mandatory as per IHE Yr 4
            string queryKeys = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016004);
            byte[] queryKeysBase64 = null;
            // Keys is written as bytes either way. A string that already decodes as Base64 is
            // stored as its decoded bytes, so the serializer encodes it once more instead of
            // twice. Any other string is stored as its raw text bytes.
            if (!string.IsNullOrEmpty(queryKeys))
            {
                try
                {
                    //Check if the queryKeys is already in Base64 encoded or not.
                    //if Base64 encoded decode in order have to back to original as per IHE Yr 4 and add to the IheYr4 Object
                    queryKeysBase64 = System.Convert.FromBase64String(queryKeys);
                }
                catch (FormatException)
                {
                    //This QueryKeys is not a Base64 encoded string and 
                    //hence make the string to base64 and add to the IheYr4 Object
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // StreamWriter writes UTF-8 without a byte order mark, so plain-text keys
                        // become their UTF-8 bytes. For example, "PID" gives the 3 bytes 0x50 0x49
                        // 0x44.
                        using (StreamWriter streamWriter = new StreamWriter(memStream))
                        {
                            streamWriter.Write(queryKeys);
                            streamWriter.Flush();
                            // The bytes are read after Flush and before the writer is disposed.
                            // Disposing the writer first would close the MemoryStream, although
                            // ToArray still works on a closed MemoryStream.
                            queryKeysBase64 = memStream.ToArray();
                        }
                    }
                }
            }

            // An empty or missing key string leaves Keys unset.
            if (queryKeysBase64 != null)
                iheYr4DQObject.Keys = queryKeysBase64;

            //done with Dicom Query data object

            iheYr4.Item = iheYr4DQObject;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// This method returns the DicomInstancesUsed audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to DicomInstancesUsedObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteDicomInstancesUsedMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.DicomInstancesUsed;

            //IHEYr4DicomInstancesUsed object
            InstancesAction objIHEYr4DicomInstancesUsed = GetInstancesActionObject(iheYr4DataObject);

            iheYr4.Item = objIHEYr4DicomInstancesUsed;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// This method returns the DicomInstancesDeleted audit record as
        /// an XML encoded string.
        /// </summary>
        /// <param name="iheYr4DataObject">the data object received with the request corresponding to DicomInstancesDeletedObject</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp related information</param>
        /// <returns>XML encoded string specifying the audit record</returns>
        private static string WriteDicomInstancesDeletedMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();
            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.DicomInstancesDeleted;

            //IHEYr4DicomInstancesDeleted object
            InstancesAction objIHEYr4DicomInstancesDeleted = GetInstancesActionObject(iheYr4DataObject);

            iheYr4.Item = objIHEYr4DicomInstancesDeleted;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// Patient fields are read from the nested object under 0x30016018 when it is present, and
        /// otherwise directly from the given object. Either way a PatientType is always returned,
        /// with ID and name possibly null.
        /// </summary>
        private static PatientType GetPatientType(IDataObject iheDO)
        {
            PatientType patientTypeObj = new PatientType();
            //information related to the patient
            IDataObject patientObject = DAIUtil.GetDataObjectValue(iheDO, 0x30016018);
            // Falls back to the enclosing object when there is no nested patient object, so flat
            // records still supply patient ID and name.
            if (patientObject == null)
                patientObject = iheDO;
            patientTypeObj.PatientID = DAIUtil.GetStringValue(patientObject, 0x30016020);
            patientTypeObj.PatientName = DAIUtil.GetStringValue(patientObject, 0x30016019);
            return patientTypeObj;
        }
        /// <summary>
        /// Unrecognized action text gives Query.
        /// </summary>
        private static InstancesActionObjectAction GetInstancesActionObjectAction(string objectAction)
        {
            InstancesActionObjectAction action = InstancesActionObjectAction.Query;

            if (objectAction != null)
            {
                if (objectAction.Equals(InstancesActionObjectAction.Query.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = InstancesActionObjectAction.Query;
                }
                else if (objectAction.Equals(InstancesActionObjectAction.Create.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = InstancesActionObjectAction.Create;
                }
                else if (objectAction.Equals(InstancesActionObjectAction.Read.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = InstancesActionObjectAction.Read;
                }
                else if (objectAction.Equals(InstancesActionObjectAction.Update.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    action = InstancesActionObjectAction.Update;
                }
            }

            return action;
        }

        /// <summary>
        /// Instance details are read from the nested object under 0x30016021 if present, and
        /// otherwise from the top-level object itself, using the same tags. User and action are
        /// always read from the top-level object, not from the nested one.
        /// </summary>
        private static InstancesAction GetInstancesActionObject(IDataObject iheDO)
        {
            InstancesAction objInstancesAction = new InstancesAction();
            IDataObject iheInstancesActionObj = DAIUtil.GetDataObjectValue(iheDO, 0x30016021);
            if (iheInstancesActionObj != null)
            {
                objInstancesAction.MPPSUID = DAIUtil.GetStringArrayValue(iheInstancesActionObj, 0x30016017);
                objInstancesAction.AccessionNumber = DAIUtil.GetStringValue(iheInstancesActionObj, 0x30016014);
                // Unlike the query message, which keeps only the first SOP class UID, this keeps
                // the whole array.
                objInstancesAction.CUID = DAIUtil.GetStringArrayValue(iheInstancesActionObj, 0x30016006);
                objInstancesAction.NumberOfInstances = DAIUtil.GetStringValue(iheInstancesActionObj, 0x30016016);
                objInstancesAction.SUID = DAIUtil.GetStringArrayValue(iheInstancesActionObj, 0x30016015);
                objInstancesAction.Patient = GetPatientType(iheInstancesActionObj);
            }
            else
            {
                objInstancesAction.MPPSUID = DAIUtil.GetStringArrayValue(iheDO, 0x30016017);
                objInstancesAction.AccessionNumber = DAIUtil.GetStringValue(iheDO, 0x30016014);
                objInstancesAction.CUID = DAIUtil.GetStringArrayValue(iheDO, 0x30016006);
                objInstancesAction.NumberOfInstances = DAIUtil.GetStringValue(iheDO, 0x30016016);
                objInstancesAction.SUID = DAIUtil.GetStringArrayValue(iheDO, 0x30016015);
                objInstancesAction.Patient = GetPatientType(iheDO);
            }


            UserType userType = GetUserType(iheDO);
            // Assigns User only when a user name or a user node was found, so an empty User
            // element is not serialized. The cast to object forces a reference comparison against
            // null.
            if (userType.Item != null)
            {
                objInstancesAction.User = userType;
            }

            string action = DAIUtil.GetStringValue(iheDO, 0x30016013);
            if (!string.IsNullOrEmpty(action))
                objInstancesAction.ObjectAction = GetInstancesActionObjectAction(action);

            return objInstancesAction;
        }

        /// <summary>
        /// Based upon the information received with an audit reuqest with 
        /// action type: BeginStoringInstances writes the audit record to be
        /// logged and returns it to the calling function
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteBeginStoringInstancesMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();         //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.BeginStoringInstances;
            IHEYr4BeginStoringInstances iheYr4BSIObject = new IHEYr4BeginStoringInstances();
            //information on the remote node
            IDataObject rNodeObject = DAIUtil.GetDataObjectValue(iheYr4DataObject, 0x30016023);
            if (rNodeObject != null)
            {
                iheYr4BSIObject.RNode = GetRemoteNodeType(rNodeObject);
            }
            iheYr4BSIObject.InstanceActionDescription = GetInstancesActionObject(iheYr4DataObject);
            iheYr4.Item = iheYr4BSIObject;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// Set the host and timestamp for the audit record to be  generated/serialized.
        /// </summary>
        /// <param name="auditRecord">the audited Record</param>
        /// <param name="iheyr4Obj">data object - out parameter</param>
        private static void PopulateHostAndTimeStamp(IDataObject auditRecord, ref IHEYr4 iheyr4Obj)
        {
            iheyr4Obj.Host = DAIUtil.GetStringValue(auditRecord, 0x30016038);
            string timeStamp = DAIUtil.GetStringValue(auditRecord, 0x30016037);
            if (!string.IsNullOrEmpty(timeStamp))
            {
                try
                {
                    // DateTime.Parse uses the current culture, so the same timestamp string can
                    // parse differently or fail on machines with different regional settings.
                    iheyr4Obj.TimeStamp = DateTime.Parse(timeStamp);
                }
                catch (Exception ex)
                {
                    iheyr4Obj.TimeStamp = DateTime.Now;
                    string exceptionMeassage = "Exception received by Basic Security Audit TrailComponent " + ex.Message;
                    Log.LogInfo(LogEvent.auditTrailXMLConverter, "Basic Security Record: " + exceptionMeassage, ex);
                }
            }
            else
                iheyr4Obj.TimeStamp = System.DateTime.Now;
        }

        /// <summary>
        /// Based upon the information received with an audit reuqest with 
        /// action type: AuditLogUsed writes the audit record to be
        /// logged and returns it to the calling function
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteAuditLogUsedMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();         //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.AuditLogUsed;
            IHEYr4AuditLogUsed iheYr4AuditLogUsedObj = new IHEYr4AuditLogUsed();
            // Usage is assigned even when it is null.
            iheYr4AuditLogUsedObj.Usage = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016036);
            iheYr4AuditLogUsedObj.User = GetUserType(iheYr4DataObject);
            iheYr4.Item = iheYr4AuditLogUsedObj;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// Gets the appropriate Xml Tag associated with the valid IHE YR 4 informational object 
        /// type from the passed audit trail object
        /// </summary>
        /// <param name="auditTrailRecord">Parameter type: AuditTrailObject. This is used to construct the audit record to be written</param>
        /// <param name="iheDataObj">the data object out parameter type:IDateObject</param>
        /// <returns>the tag associated with the iheObject or 0 if not found else</returns>
        private static uint GetIHEYr4TagAndDataObject(
                               IDataObject auditTrailRecord, out IDataObject iheDataObj)
        {
            uint[] insObjectTagArr = auditTrailRecord.AttributeTags;
            IDataObject dataObject = null;
            bool insObjTagFound = false;
            // When nothing matches, insObjTag keeps the last tag scanned rather than 0, or 0 for
            // an empty tag array. The iheDataObj output, which is null in that case, is the only
            // reliable signal of a miss.
            uint insObjTag = 0;
            for (int i = 0; i < insObjectTagArr.Length; i++)
            {
                insObjTag = insObjectTagArr[i];
                if (BasicSecurityObjectToTagMap.IheObjTagList.Contains(insObjTag))
                {
                    insObjTagFound = true;
                    break;
                }
            }
            if (insObjTagFound)
            {
                //get the IHE object out of the audit object
                dataObject = DAIUtil.GetDataObjectValue(auditTrailRecord, insObjTag);
            }
            iheDataObj = dataObject;
            return insObjTag;
        }

        /// <summary>
        /// Based upon the information received with an audit reuqest with 
        /// action type: ActorConfig writes the audit record to be
        /// logged and returns it to the calling function
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and timestamp information</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteActorConfigMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();         //IHEYr4 object

            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.ActorConfig;
            IHEYr4ActorConfig iheYr4ACObject = new IHEYr4ActorConfig();
            iheYr4ACObject.ConfigType = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016027);
            iheYr4ACObject.Description = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016026);
            iheYr4ACObject.User = GetUserType(iheYr4DataObject);
            iheYr4.Item = iheYr4ACObject;

            return StreamTheObject(iheYr4);
        }

        /// <summary>
        /// Based upon the information received with an audit request with 
        /// action type: ActorStatrtStop writes the audit record to be
        /// logged and returns it to the calling function
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name and time stamp</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteActorStartStopMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4 = new IHEYr4();         //IHEYr4 object

            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4);
            iheYr4.ItemElementName = ItemChoiceType.ActorStartStop;

            IHEYr4ActorStartStop actorStartStopObject = new IHEYr4ActorStartStop();
            // Item is attached before its fields are filled in. That works because the same
            // instance is filled afterwards by reference.
            iheYr4.Item = actorStartStopObject;
            //set the name of the actor requested to audit
            actorStartStopObject.ActorName =
               DAIUtil.GetStringValue(iheYr4DataObject, 0x30016009);
            // Unlike the other actions, this value is not checked for null or empty before Equals
            // is called. If tag 0x30016010 is absent and the lookup returns null, this throws. Any
            // text other than "Start", including an empty string, is recorded as Stop.
            IHEYr4ActorStartStopApplicationAction action = IHEYr4ActorStartStopApplicationAction.Start;
            string startStopStr = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016010);
            if (startStopStr.Equals("Start", StringComparison.InvariantCultureIgnoreCase))
            {
                action = IHEYr4ActorStartStopApplicationAction.Start;
            }
            else
                action = IHEYr4ActorStartStopApplicationAction.Stop;
            actorStartStopObject.ApplicationAction = action;
            actorStartStopObject.User = GetUserType(iheYr4DataObject);
            return StreamTheObject(iheYr4);
        }



        /// <summary>
        /// Based upon the information received with a Basic Security Audit request with action type:
        /// Export, populates the Export element (derived from MediaDescriptionType) of the
        /// IHEYr4 object and returns its stream
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteExportMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4Obj = new IHEYr4();         //IHEYr4 object

            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4Obj);
            iheYr4Obj.ItemElementName = ItemChoiceType.Export;

            IHEYr4Export iheYr4ExportObj = new IHEYr4Export();
            iheYr4Obj.Item = iheYr4ExportObj;

            //set the user involved in the media export action
            iheYr4ExportObj.User = GetUserType(iheYr4DataObject);
            //set the media id
            string valStr = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016029);
            // An empty media ID is left unset here, while the import message assigns it without
            // this check.
            if (!string.IsNullOrEmpty(valStr))
            {
                iheYr4ExportObj.MediaID = valStr;
            }
            //meida type
            iheYr4ExportObj.MediaType = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016030);

            PrinterType destinationObject = GetPrinterType(iheYr4DataObject);
            // The destination is attached only when either a printer name or a node was found.
            if (destinationObject.Item != null)
            {
                iheYr4ExportObj.Destination = destinationObject;
            }

            // The array size comes from the element count under 0x30016018. GetPatients reads the
            // same attribute, so both give the same count and the loop indexes stay in range. With
            // no patient list the count is 0, the loop is skipped, and Patient is an empty array
            // rather than null.
            int nrOfPatients = GetNumberOfPatient(iheYr4DataObject);
            MediaDescriptionTypePatient[] arrayOfMediaDescriptionTypePatient = new MediaDescriptionTypePatient[nrOfPatients];
            IDataObject[] patientIDos = GetPatients(iheYr4DataObject);

            string[] suid = null;
            string patientDemographicTag = string.Empty;
            string patientID = string.Empty;

            for (int i = 0; i < nrOfPatients; i++)
            {
                GetPatientDetails(patientIDos[i], out patientDemographicTag, out patientID, out suid);

                arrayOfMediaDescriptionTypePatient[i] = new MediaDescriptionTypePatient();
                arrayOfMediaDescriptionTypePatient[i].PatientID = patientID;
                arrayOfMediaDescriptionTypePatient[i].PatientName = patientDemographicTag;

                arrayOfMediaDescriptionTypePatient[i].SUID = suid;
            }

            iheYr4ExportObj.Patient = arrayOfMediaDescriptionTypePatient;
            return StreamTheObject(iheYr4Obj);
        }

        /// <summary>
        /// Returns a PrinterType whose Item is a non-empty printer name string, or a RemoteNodeType
        /// when no name is given but a node is, or null. The name takes precedence over the node.
        /// </summary>
        private static PrinterType GetPrinterType(IDataObject iHEDO)
        {
            PrinterType printerTypeObj = new PrinterType();
            //if present populate the file name
            //pass null to distroy the choice
            object printerChoiceElement = null;
            //destination printer related information
            IDataObject toPrinterIDO = DAIUtil.GetDataObjectValue(iHEDO, 0x30016031);
            if (toPrinterIDO != null)
            {
                //get the printer name
                string printerNameStr = DAIUtil.GetStringValue(toPrinterIDO, 0x30016032);
                if (string.IsNullOrEmpty(printerNameStr))
                {
                    IDataObject nodeIDO = DAIUtil.GetDataObjectValue(toPrinterIDO, 0x30016033);
                    if (nodeIDO != null)
                    {
                        printerChoiceElement = GetRemoteNodeType(nodeIDO);
                    }
                }
                else
                {
                    printerChoiceElement = printerNameStr;
                }
            }
            printerTypeObj.Item = printerChoiceElement;
            return printerTypeObj;
        }

        /// <summary>
        /// Each of the AE title, host name and IP address is set only when it is non-empty, so
        /// absent values produce no element. With none present, an empty RemoteNodeType is returned
        /// rather than null.
        /// </summary>
        private static RemoteNodeType GetRemoteNodeType(IDataObject remoteNodeObject)
        {

            RemoteNodeType remoteNodeObj = new RemoteNodeType();
            //node name
            string remoteNodeStr = DAIUtil.GetStringValue(remoteNodeObject, 0x30016001);
            if (!string.IsNullOrEmpty(remoteNodeStr))
                remoteNodeObj.AET = remoteNodeStr;
            //host name
            remoteNodeStr = DAIUtil.GetStringValue(remoteNodeObject, 0x30016002);
            if (!string.IsNullOrEmpty(remoteNodeStr))
                remoteNodeObj.Hname = remoteNodeStr;
            //IP address
            remoteNodeStr = DAIUtil.GetStringValue(remoteNodeObject, 0x30016003);
            if (!string.IsNullOrEmpty(remoteNodeStr))
                remoteNodeObj.IP = remoteNodeStr;
            return remoteNodeObj;
        }

        /// <summary>
        /// Based upon the information received with a Basic Security Audit request with action type:
        /// Import, populates the Import element (derived from MediaDescriptionType) of the 
        /// IHEYr4 object and returns its stream
        /// </summary>
        /// <param name="iheYr4DataObject">data object received with the request</param>
        /// <param name="auditRecord">the auditTrailobject corresponding to component name</param>
        /// <returns>XML encoded record to be audited</returns>
        private static string WriteImportMessage(IDataObject iheYr4DataObject, IDataObject auditRecord)
        {
            IHEYr4 iheYr4Obj = new IHEYr4();       //IHEYr4 object

            //the host and timestamp
            PopulateHostAndTimeStamp(auditRecord, ref iheYr4Obj);
            iheYr4Obj.ItemElementName = ItemChoiceType.Import;

            IHEYr4Import iheYr4ImportObj = new IHEYr4Import();
            iheYr4Obj.Item = iheYr4ImportObj;

            //set the user involved in the media export action
            iheYr4ImportObj.User = GetUserType(iheYr4DataObject);
            //set the media id
            iheYr4ImportObj.MediaID = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016029);
            //media type
            iheYr4ImportObj.MediaType = DAIUtil.GetStringValue(iheYr4DataObject, 0x30016030);

            PrinterType destinationObject = GetPrinterType(iheYr4DataObject);
            if (destinationObject.Item != null)
            {
                iheYr4ImportObj.Destination = destinationObject;
            }


            //set the number of patients
            int nrOfPatients = 0;

            // Patients are handled the same way as in export: the count and the entries both come
            // from 0x30016018, and with no list the result is an empty array.
            nrOfPatients = GetNumberOfPatient(iheYr4DataObject);

            //instantiate the patient array
            MediaDescriptionTypePatient[] arrayOfMediaDescriptionTypePatient = new MediaDescriptionTypePatient[nrOfPatients];

            IDataObject[] patientIDos = null;

            patientIDos = GetPatients(iheYr4DataObject);


            string[] suid = null;
            string patientDemographicTag = string.Empty;
            string patientID = string.Empty;

            for (int i = 0; i < nrOfPatients; i++)
            {
                GetPatientDetails(patientIDos[i], out patientDemographicTag, out patientID, out suid);

                arrayOfMediaDescriptionTypePatient[i] = new MediaDescriptionTypePatient();
                arrayOfMediaDescriptionTypePatient[i].PatientID = patientID;
                arrayOfMediaDescriptionTypePatient[i].PatientName = patientDemographicTag;
                arrayOfMediaDescriptionTypePatient[i].SUID = suid;
            }

            iheYr4ImportObj.Patient = arrayOfMediaDescriptionTypePatient;

            return StreamTheObject(iheYr4Obj);
        }

        /// <summary>
        /// Utility method to get all patients information from Export/Media Export Audit
        /// </summary>
        /// <param name="iheYr4DataObject">Audit Record in the form of a IDataObject</param>
        /// <returns></returns>
        private static IDataObject[] GetPatients(IDataObject iheYr4DataObject)
        {
            // Returns null when the patient list attribute is absent. The callers never reach the
            // array in that case, because their count is then 0.
            IDataObject[] patientIDos = null;

            IDataAttributeValue patientListIDAV = iheYr4DataObject.GetAttributeValue(0x30016018);
            int nrOfPatients = 0;
            if (patientListIDAV != null)
            {
                nrOfPatients = patientListIDAV.NrOfElements;

                patientIDos = new IDataObject[nrOfPatients];
                for (int i = 0; i < nrOfPatients; i++)
                {
                    // The attribute value is assumed to be an IDataObjectArray. Any other
                    // attribute kind under 0x30016018 makes this cast throw InvalidCastException.
                    patientIDos[i] = ((IDataObjectArray)patientListIDAV)[i];
                }
            }
            return patientIDos;
        }

        /// <summary>
        /// Utility method to get the specific Patient details from passed in patient parameter
        /// </summary>
        /// <param name="patient">Patient Demographic Information</param>
        /// <param name="patientName">out parameter - Patient Name</param>
        /// <param name="patientID">out parameter - Patient ID</param>
        /// <param name="suid">out parameter - StudyInstance UID</param>
        private static void GetPatientDetails(IDataObject patient,
                                                out string patientName,
                                                out string patientID,
                                                out string[] suid)
        {
            suid = DAIUtil.GetStringArrayValue(patient, 0x30016015);
            patientID = DAIUtil.GetStringValue(patient, 0x30016020);
            patientName = DAIUtil.GetStringValue(patient, 0x30016019);
        }

        /// <summary>
        /// Counts entries under 0x30016018, giving 0 when the attribute is absent. This tag is also
        /// used by GetPatientType, which reads it there as a single data object.
        /// </summary>
        private static int GetNumberOfPatient(IDataObject iheYr4DataObject)
        {
            //Declare patient count
            int nrOfPatients = 0;

            IDataAttributeValue patientListIDAV = iheYr4DataObject.GetAttributeValue(0x30016018);
            if (patientListIDAV != null)
            {
                nrOfPatients = patientListIDAV.NrOfElements;
            }
            return nrOfPatients;
        }

        /// <summary>
        /// Generates the xml message from the objectTobeStreamed
        /// which specifies the audit record for the request.
        /// </summary>
        /// <param name="objectTobeStreamed">IHEYr4Object specifying the audit record</param>
        /// <returns>xml message with content describing the audit record for the request</returns>
        private static string StreamTheObject(IHEYr4 objectTobeStreamed)
        {
            // Serializes the finished IHEYr4 tree to an XML string. A null argument yields an
            // empty string, because nothing is written to the writer before it is read back.
            TextWriter io = new StringWriter();
            // The serializer writes through an XmlWriter that neither indents nor writes raw line
            // breaks (those in values become character references), so the result is one line.
            io.NewLine = ""; //Result of above serialization did not contain new lines feed.            
            if (objectTobeStreamed != null)
            {
                XmlSerializer serializer = new IHEYr4Serializer();
                serializer.Serialize(System.Xml.XmlWriter.Create(io, new System.Xml.XmlWriterSettings { NewLineHandling = System.Xml.NewLineHandling.Entitize }), objectTobeStreamed);
                io.Flush();
                io.Close();
            }
            // The StringWriter is read back through a StringReader after Close;
            // StringWriter.ToString still returns the buffered text once the writer is closed.
            TextReader tr = new StringReader(io.ToString());
            return tr.ReadToEnd();
        }

        /// <summary>
        /// Based upon a passed in audit object creates a user type
        /// map which is then used for audit generation
        /// </summary>
        /// <param name="iheDataObj">Audit object</param>
        /// <returns>
        /// UserType object for auditing
        /// </returns>
        private static UserType GetUserType(IDataObject iheDataObj)
        {
            UserType userTypeObject = new UserType();
            //information related to the user
            IDataObject userIDO = DAIUtil.GetDataObjectValue(iheDataObj, 0x30016011);
            if (userIDO != null)
            {
                //mandatory: user name
                string userName = DAIUtil.GetStringValue(userIDO, 0x30016012);
                if (string.IsNullOrEmpty(userName))
                {
                    //try getting the node information
                    IDataObject userNodeIDO = DAIUtil.GetDataObjectValue(userIDO, 0x30016022);
                    if (userNodeIDO != null)
                    {
                        //the node information
                        userTypeObject.Item = GetRemoteNodeType(userNodeIDO);
                    }
                }
                else
                {
                    userTypeObject.Item = userName;
                }
            }
            return userTypeObject;
        }
        #endregion
    }
}

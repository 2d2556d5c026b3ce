/*
 * Turns an internal audit trail record into a single-line ATNA AuditMessage XML string.
 * CreateATNAMessages finds the trail object embedded in the record and its ATNA message type
 * through the basic-security maps, then sends it to one builder per supported type. Unsupported
 * types are logged and yield an empty string. Each builder assembles sections from shared writers:
 * event identification, active participants chosen by source/destination and user/process flags,
 * audit source identification, and for most types participant objects for studies, SOP classes,
 * patients, queries or alerts. All methods are static and pass the record and the trail object's
 * tag between them instead of sharing state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.InformationModels.Audit;
using System.Xml;
using Zentevik.EvvaVex.Private.Base.Utilities;

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    /// <summary>
    /// Holds no instance state and no mutable static state. Every writer fetches the trail object
    /// from the record again with the same tag, so within one builder the writers can run in any
    /// order without affecting each other.
    /// </summary>
    public class ATNAMessageFactory
    {
        /// <summary>
        /// Tag of the user ID held by the source identification object.
        /// </summary>
        private const uint UserIdTag = 805396498u;

        /// <summary>
        /// Tag of the AE title held by a node identification object.
        /// </summary>
        private const uint AETitleTag = 805396481u;

        /// <summary>
        /// Create string valued message from audit data object.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <returns>message string</returns>
        public static string CreateATNAMessages(IDataObject auditTrailRecord)
        {
            // Stays null for unsupported types. Serialization is then skipped and the caller gets
            // an empty string rather than an exception.
            AuditMessage message = null;
            uint auditTrailMessageTagType;
            // The out tag is the attribute under which the record holds its trail object. Every
            // builder and writer below uses it to fetch that same object again.
            string auditTrailMsgType = ConvertIHEMessageTypeToATNAMessageType(auditTrailRecord, out auditTrailMessageTagType);
            // Case labels must match the ATNA type strings produced by IheYr4ToATNAMsgMap
            // character for character. A mapped type with no case here falls to default and
            // produces no message.
            switch (auditTrailMsgType)
            {
                case "Import":
                    message = CreateDataImportMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "Export":
                    message = CreateDataExportMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "Begin Transferring DICOM Instances":
                    message = CreateBeginTransferringDICOMInstancesMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "DICOM Study Deleted":
                    message = CreateDICOMStudyDeletedMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "DICOM Instances Accessed":
                    message = CreateDICOMInstancesAccessedMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "DICOM Instances Transferred":
                    message = CreateDICOMInstancesTransferredMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "Query":
                    message = CreateQueryMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "Application Activity":
                    message = CreateApplicationActivityMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "Security Alert":
                    message = CreateSecurityAlertMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                case "User Authentication":
                    message = CreateUserAuthenticationMessage(auditTrailRecord, auditTrailMessageTagType);
                    break;
                default:
                    message = null; // Any other messages are not logged using ATNA audit trail
                    string messageInfo = "ATNA Audit Trail " + auditTrailMsgType + " message not supported";
                    Log.LogInfo(LogEvent.auditRecordforATNA, "ATNA Audit Record: " + messageInfo);
                    break;
            }

            // The whole document is buffered in memory and read only after serialization has
            // completed.
            StringWriter topstr = new StringWriter();
            // The serializer writes through an XmlWriter that neither indents nor writes raw line
            // breaks (those in values become character references), so the message is one line.
            topstr.NewLine = "";
            // Returned as it is when message is null, so unsupported types produce an empty
            // string.
            string mssge = "";

            if (message != null)
            {
                // Uses the AuditMessageSerializer class directly instead of building an
                // XmlSerializer for the type at run time. The element order follows the
                // AuditMessage type, so the order in which the builders assign sections does not
                // change the output.
                global::Microsoft.Xml.Serialization.GeneratedAssembly.AuditMessageSerializer topser = new global::Microsoft.Xml.Serialization.GeneratedAssembly.AuditMessageSerializer();
                topser.Serialize(XmlWriter.Create(topstr, new XmlWriterSettings { NewLineHandling = NewLineHandling.Entitize }), message);
                // StringWriter keeps its buffer after Close, so ToString still returns everything
                // the XmlWriter wrote.
                topstr.Flush();
                topstr.Close();
                mssge = topstr.ToString();
            }
            return mssge;
        }

        /// <summary>
        /// Create message for application activity.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateApplicationActivityMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            // Fills the action code, outcome, time and EventID. The event type code is added
            // separately below, because only some message types carry one.
            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            // This is the trail object the event writer already read, fetched again by tag to get
            // the start/stop value.
            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            CodedValueType[] eventTypeCodeArray = new CodedValueType[1];
            eventTypeCodeArray[0] = new CodedValueType();
            string appMsgType = DAIUtil.GetStringValue(localobj, AppTrailAttributes.AppEventType);
            // Only "Start" and "Stop" set a code and display name. Any other value leaves both
            // null, while codeSystem is still set to DCM below.
            switch (appMsgType)
            {
                case "Start":
                    eventTypeCodeArray[0].code = ATNADICOMCodeConstants.ATNAConstIDMap["Application Start"];
                    eventTypeCodeArray[0].displayName = "Application Start";
                    break;
                case "Stop":
                    eventTypeCodeArray[0].code = ATNADICOMCodeConstants.ATNAConstIDMap["Application Stop"];
                    eventTypeCodeArray[0].displayName = "Application Stop";
                    break;
            }
            eventTypeCodeArray[0].codeSystem = "DCM";
            message.EventIdentification.EventTypeCode = eventTypeCodeArray;
            #endregion

            #region ActiveParticipantinformation

            // Slot 0 is the source side in user mode and slot 1 the destination side in process
            // mode. For ActorStartStopObject and ActorConfigObject trails, their roles come out as
            // Application Launcher and Application.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, true);
            message.ActiveParticipant = activeParticipant;
            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            // The audit source entry depends only on the record and local configuration, not on
            // the tag, so every builder gets the same kind of entry.
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion
            return message;
        }


        /// <summary>
        /// Create message for admin import.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateDataImportMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);
            #endregion

            #region ActiveParticipantinformation

            // Slots are source user, destination user and destination process. For an ImportObject
            // trail the source gets role Source Media with UserIsRequestor false, and both
            // destination entries get role Destination with UserIsRequestor true.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[3];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            activeParticipant[2] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, true);
            message.ActiveParticipant = activeParticipant;
            #endregion

            #region ParticipantObjectIdentificationInformation

            // Passing true selects the multi-patient branch. For each deleted-patient entry it
            // emits one object per study UID, followed by one patient object.
            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, true);
            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            return message; 
        }

        /// <summary>
        /// Create message for admin export.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateDataExportMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation
            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);
            #endregion

            #region ActiveParticipantinformation

            // Slots are source user, source process and destination user. For an ExportObject
            // trail the destination gets role Destination Media, with UserID and AlternativeUserID
            // taken from the media ID and device serial number when those are present.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[3];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            activeParticipant[2] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region ParticipantObjectIdentificationInformation
            // Same multi-patient branch as the import message, so every exported patient gets its
            // own study and patient entries.
            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, true);
            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            return message;
        }

        /// <summary>
        /// Create Message for DICOM Instances Transferred.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateDICOMInstancesTransferredMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation
            // For this type the action code is R when the trail is InstancesSentObject and C when
            // it is InstancesStoredObject, whatever the action-code map holds.
            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            #endregion

            #region ActiveParticipantinformation

            // Slot 0 is the source process and slot 1 the destination user. The destination
            // identity may come from the destination hospital entity, the destination IP details
            // or source media, in that order.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            #region ParticipantObjectIdentificationInformation
            // Passing false selects the single-list branch. Study UIDs, descriptions and the one
            // patient entry all come from the first deleted-patient entry.
            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, false);
            #endregion
            return message;
        }

        /// <summary>
        /// Create message for user authentication.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateUserAuthenticationMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            // Read directly because this builder fills its single participant by hand instead of
            // calling WriteActiveParticipantinformation.
            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            CodedValueType[] eventTypeCodeArray = new CodedValueType[1];
            eventTypeCodeArray[0] = new CodedValueType();
            string status = string.Empty;
            status = DAIUtil.GetStringValue(localobj, UserAuthTrailAttributes.UserActionCode);
            // "Failure" shares the Login code, so a failed attempt is recorded as a login event
            // and the failure is marked in the user ID below. Any other value leaves code and
            // displayName null.
            switch (status)
            {
                case "Failure":
                case "Login":
                    eventTypeCodeArray[0].code = "110122";
                    eventTypeCodeArray[0].displayName = "Login";
                    break;
                case "Logout":
                    eventTypeCodeArray[0].code = "110123";
                    eventTypeCodeArray[0].displayName = "Logout";
                    break;
            }
            eventTypeCodeArray[0].codeSystem = "DCM";
            message.EventIdentification.EventTypeCode = eventTypeCodeArray;

            #endregion

            #region ActiveParticipantinformation
            // Exactly one participant: the user who logged in or out. This message has no
            // destination participant and no participant objects.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[1];
            activeParticipant[0] = new AuditMessageActiveParticipant();
            string userid = DAIUtil.GetStringValue(localobj, UserAuthTrailAttributes.UserID);
            // Example: status "Failure" with user ID "admin" gives UserID "Failure : admin". Login
            // and Logout keep the plain user ID.
            if (status.Equals("Failure"))
            {
                userid = "Failure : " + userid;
            }
            activeParticipant[0].UserID = userid;
            activeParticipant[0].UserIsRequestor = true;
            // The record's OriginAddress takes precedence. The host name lookup is used only when
            // it is null or empty.
            string alternativeUserId = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.OriginAddress);
            if (string.IsNullOrEmpty(alternativeUserId))
            {
                activeParticipant[0].NetworkAccessPointID = ATNAMessageUtils.GetHostName(auditTrailRecord, true, tag);
            }
            else
            {
                activeParticipant[0].NetworkAccessPointID = alternativeUserId;
            }
            // In the DICOM audit message schema, access point type code 1 means a machine name and
            // 2 an IP address. This writer and the participant writer use 2 only when the value
            // comes from an explicit IP attribute.
            activeParticipant[0].NetworkAccessPointTypeCode = 1;
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            return message;
        }

        /// <summary>
        /// Create message for security alert.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateSecurityAlertMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            CodedValueType[] eventTypeCodeArray = new CodedValueType[1];
            eventTypeCodeArray[0] = new CodedValueType();

            /* IHE actor type i.e, Service or Application does not need mapping to ATNA format.
             * So setting dummy value to this string and ignoring it but de-serialization of 
             * AlertMessageType string from the attribute should not be broken.
             */
            string actortype = DAIUtil.GetStringValue(localobj, AlertMessageType.SubjectActor);
            string alertSubject = DAIUtil.GetStringValue(localobj, AlertMessageType.SubjectType);
            // For ActorConfigObject trails, or when SubjectType is empty, the subject is read from
            // AlertSubject instead. This keeps records that only carry that attribute mappable.
            if(localobj.Type.Equals("ActorConfigObject") || String.IsNullOrEmpty(alertSubject))
            {
                alertSubject = DAIUtil.GetStringValue(localobj, AlertMessageType.AlertSubject);
            }
            
            // "VirusAlert" and "Security" both map to Security Configuration. "Database", "Other"
            // and "Logging" map to Software Configuration. "Networking" maps to Network
            // Configuration. An unlisted subject, including an empty one, also gets Software
            // Configuration but is logged as a warning.
            switch (alertSubject)
            {
                case "NodeAuthenticationFailure" :
                    eventTypeCodeArray[0].code = "110126";
                    eventTypeCodeArray[0].displayName = "Node Authentication";
                    break;
                case "VirusAlert":
                case "Security" :
                    eventTypeCodeArray[0].code = "110129";
                    eventTypeCodeArray[0].displayName = "Security Configuration";
                    break;
                case "Database":
                case "Other":
                case "Logging":
                    eventTypeCodeArray[0].code = "110131";
                    eventTypeCodeArray[0].displayName = "Software Configuration";
                    break;
                case "Networking":
                    eventTypeCodeArray[0].code = "110128";
                    eventTypeCodeArray[0].displayName = "Network Configuration";
                    break;
                default:
                    eventTypeCodeArray[0].code = "110131";
                    eventTypeCodeArray[0].displayName = "Software Configuration";
                    Log.LogWarning(LogEvent.auditRecordforATNA, "Security Alert type " + alertSubject + 
                                                            " not configured yet. Setting value of SoftwareConfiguration");
                    break;
            }
            eventTypeCodeArray[0].codeSystem = "DCM";
            message.EventIdentification.EventTypeCode = eventTypeCodeArray;
            #endregion

            #region ActiveParticipantinformation

            // Both participants describe the source side, slot 0 in user mode and slot 1 in
            // process mode. No destination participant is written.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            message.ActiveParticipant = activeParticipant;
            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            #region ParticipantObjectIdentificationInformation

            // A single participant object describing the alerting node, built directly rather than
            // through WriteParticipantObjectRecord.
            ParticipantObjectIdentificationType[] auditParticipantObjectIdentification = new ParticipantObjectIdentificationType[1];
            auditParticipantObjectIdentification [0] = WriteSecurityAlertInformation(auditTrailRecord, tag);
            message.ParticipantObjectIdentification = auditParticipantObjectIdentification;
            #endregion
           
            return message;
        }

        /// <summary>
        /// Create Message for DICOM Query.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateQueryMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            #endregion

            #region ActiveParticipantinformation
            // Slot 0 is the source process and slot 1 the destination user. For a DicomQueryObject
            // trail, the destination carries the query initiator's user name and IP.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation
            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            #region ParticipantObjectIdentificationInformation
            ParticipantObjectIdentificationType[] auditParticipantObjectIdentification = new ParticipantObjectIdentificationType[1];
            // For a Query type, the record writer returns one entry per SOP class UID in the trail
            // object, each carrying the transfer syntax and the query text. A missing UID list
            // gives an empty array.
            auditParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, false);
            message.ParticipantObjectIdentification = auditParticipantObjectIdentification;
            #endregion

            return message;
        }
        /// <summary>
        /// Create Message for DICOM Instances Accessed.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateDICOMInstancesAccessedMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);
            #endregion

            #region ActiveParticipantinformation

            // Slots are source user, source process and destination user.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[3];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            activeParticipant[2] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;

            #endregion

            #region ParticipantObjectIdentificationInformation
            // Single-list branch: study UIDs of the first deleted-patient entry, if any, plus one
            // final patient slot.
            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, false);
            #endregion

            return message;
        }

        /// <summary>
        /// Create Message for Connectathon Begin Transferring DICOM Instances.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateBeginTransferringDICOMInstancesMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);
            #endregion

            #region ActiveParticipantinformation

            // Slot 0 is the source process and slot 1 the destination user. For a
            // BeginStoringInstancesObject trail, the destination UserID prefers the destination
            // user name, then its IP.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, false, false);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;
            #endregion

            #region ParticipantObjectIdentificationinformation

            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, false);
            #endregion

            return message;
        }

        /// <summary>
        /// Create Message for DICOM Study Deleted.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>AuditMessage Object</returns>
        private static AuditMessage CreateDICOMStudyDeletedMessage(IDataObject auditTrailRecord, uint tag)
        {
            AuditMessage message = new AuditMessage();
 
            #region Assert Values
            IDataAttributeValue dataAttributeValue;
            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            if (localobj != null)
            {
                dataAttributeValue = DAIUtil.GetAttributeValue(localobj, DeleteTrailAttributes.DeletedPatients); 
                if (dataAttributeValue != null)
                {
                    /* Nr Of Elements in PatientNameArray and patientIDArray 
                     * will be equal. Because a single transaction will become 
                     * a single delete transcation or remain one transaction 
                     * in case of multiple studies deleted during one transaction.
                     */
                     int nrOfElements = dataAttributeValue.NrOfElements;
                }
            }
            #endregion

            #region MessageGeneration

            #region EventIdentificationInformation

            message.EventIdentification = WriteEventIdentificationInformation(auditTrailRecord, tag);

            #endregion

            #region ActiveParticipantinformation

            // Both participants describe the source side, user then process. The message has no
            // destination participant.
            AuditMessageActiveParticipant[] activeParticipant = new AuditMessageActiveParticipant[2];
            activeParticipant[0] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, false);
            activeParticipant[1] = WriteActiveParticipantinformation(auditTrailRecord, tag, true, true);
            message.ActiveParticipant = activeParticipant;

            #endregion

            #region AuditSourceIdentificationInformation

            AuditSourceIdentificationType[] auditSourceIdentification = new AuditSourceIdentificationType[1];
            auditSourceIdentification = WriteAuditSourceIdentificationRecord(auditTrailRecord);
            message.AuditSourceIdentification = auditSourceIdentification;

            #endregion

            #region ParticipantObjectIdentificationInformation

            // Each study UID of the first deleted-patient entry becomes a participant object,
            // followed by that patient's ID and name.
            message.ParticipantObjectIdentification = WriteParticipantObjectRecord(auditTrailRecord, tag, false);
            #endregion

            #endregion

            return message;
        }

        /// <summary>
        /// Conversion from Auditrecord message to ATNA message type
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns></returns>
        private static string ConvertIHEMessageTypeToATNAMessageType(IDataObject auditTrailRecord, out uint tag)
        {
            // Tags are scanned in the record's own order and the first one listed in IheObjTagList
            // wins. A record holding two trail objects therefore reports only the earlier one.
            uint[] tags = auditTrailRecord.AttributeTags;
            IDataObject trailObj = null;
            uint trailTag = 0;
            bool foundTypeTag = false;
            for (int i = 0; i < tags.Length; i++)
            {
                // trailTag is assigned before the check. When nothing matches, the out tag ends up
                // as the last scanned tag, or 0 for a record with no attributes. The caller then
                // gets an empty type and does not use the tag.
                trailTag = tags[i];
                if (BasicSecurityObjectToTagMap.IheObjTagList.Contains(trailTag))
                {
                    foundTypeTag = true;
                    break;
                }
            }
            if (foundTypeTag)
            {
                trailObj = DAIUtil.GetDataObjectValue(auditTrailRecord, trailTag);
            }
            tag = trailTag;
            string trailName = "";
            if (trailObj != null)
            {
                trailName = trailObj.Type;
            }
            string auditTrailMsgType = "";
            // A type absent from the map, including the case of no trail object, yields an empty
            // string, which no case in CreateATNAMessages matches.
            if (BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap.ContainsKey(trailName))
            {
                auditTrailMsgType = BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap[trailName];
            }
            return auditTrailMsgType;
        }

        /// <summary>
        /// Write ParticipantObject Record.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <param name="isMultiplePatient">Boolean flag indicating whether there are multiple patients involved in the audit event</param>
        /// <returns>ParticipantObjectIdentificationType array</returns>
        private static ParticipantObjectIdentificationType[] WriteParticipantObjectRecord(IDataObject auditTrailRecord, uint tag, bool isMultiplePatient)
        {
            int nrOfElements = 0;
            string[] patientNames = null;
            string[] patientIDs = null;
            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            // msgtype becomes the mapped ATNA name when the trail type is in the map, otherwise
            // the raw trail type. The branches below compare it to "Query" and "Security Alert".
            string msgtype = localobj.Type;
            if (BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap.ContainsKey(msgtype))
            {
                msgtype = BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap[msgtype];
            }
            
            IDataAttributeValue dataAttributeValue = null;
            IDataObject[] patientArray = null;

            int arrayLength = 0;
            string[][] instanceUIDArray = null;
            ParticipantObjectIdentificationType[] participantObjectIdentification = null;

            // Single-list branch, used by every shown builder except Import and Export. It
            // produces a flat list of study or SOP class entries, plus at most one trailing entry.
            if (!isMultiplePatient)
            {
                // DeletedPatients is read even for non-delete trails. When it is absent,
                // nrOfElements stays 0, the per-patient arrays have length 0 and the gathering
                // loop does not run.
                dataAttributeValue = DAIUtil.GetAttributeValue(localobj, DeleteTrailAttributes.DeletedPatients);
                if (dataAttributeValue != null)
                {
                    nrOfElements = dataAttributeValue.NrOfElements;
                    patientArray = new IDataObject[nrOfElements];
                    for (int i = 0; i < nrOfElements; i++)
                    {
                        // The attribute value is cast to IDataObjectArray to index its elements,
                        // and NrOfElements bounds the copy.
                        patientArray[i] = ((IDataObjectArray)dataAttributeValue)[i];
                    }
                }
                
                instanceUIDArray = new string[nrOfElements][];
                patientIDs = new string[nrOfElements];
                patientNames = new string[nrOfElements];
                string[] tempStrArray = null;
                IDataObject[][] sopClassArray = new IDataObject[nrOfElements][];

                for (int i = 0; i < nrOfElements; i++)
                {
                    tempStrArray = null;
                    //Get DeleteTrailAttributes.StudyInstanceUIDs
                    if (patientArray[i].HasAttribute(DeleteTrailAttributes.DeletedStudyUIDs))
                    {
                        // A patient's own DeletedStudyUIDs takes precedence over the trail-level
                        // list, which is then shared by every patient lacking its own. When
                        // neither exists, the slot stays null.
                        tempStrArray = DAIUtil.GetStringArrayValue(patientArray[i], DeleteTrailAttributes.DeletedStudyUIDs);
                    }
                    else if (localobj.HasAttribute(DeleteTrailAttributes.DeletedStudyUIDs))
                    {
                        tempStrArray = DAIUtil.GetStringArrayValue(localobj, DeleteTrailAttributes.DeletedStudyUIDs);
                    }
                    if (tempStrArray != null)
                    {
                        instanceUIDArray[i] = tempStrArray;
                    }

                    // Get Patient ID
                    patientIDs[i] = DAIUtil.GetStringValue(patientArray[i], DeleteTrailAttributes.DeletedPatientUID);
                    
                    // Get Patient Name
                    patientNames[i] = DAIUtil.GetStringValue(patientArray[i], DeleteTrailAttributes.DeletedPatientName);

                    // Per-study SOP class info is preferred over SOPClassUIDsInfo. Index i of the
                    // resulting object array lines up with study i of the same patient.
                    if (patientArray[i].HasAttribute(DeleteTrailAttributes.PerStudySOPClassUIDsInfo))
                    {
                        sopClassArray[i] = DAIUtil.GetDataObjectArrayValue(patientArray[i], DeleteTrailAttributes.PerStudySOPClassUIDsInfo);
                    }
                    else
                    {
                        sopClassArray[i] = DAIUtil.GetDataObjectArrayValue(patientArray[i], DeleteTrailAttributes.SOPClassUIDsInfo);
                    }
                }
                
                string queryStringValue = "";
                string dicomTSUID = "";
                string[] sopClassUIDList = null;
                int sopListLen = 0;
                // These query attributes are read whatever the type, but only the Query path below
                // uses them.
                dicomTSUID = DAIUtil.GetStringValue(localobj, QueryTrailAttributes.DicomTSUID);
                sopClassUIDList = DAIUtil.GetStringArrayValue(localobj, QueryTrailAttributes.SOPClassUIDList);
                queryStringValue = DAIUtil.GetStringValue(localobj, QueryTrailAttributes.DBQuery);
                if (sopClassUIDList != null)
                {
                    sopListLen = sopClassUIDList.Length;
                }
                else
                {
                    sopListLen = 0;
                }
                
                int lengthNeeded = 0;
                // lengthNeeded is the total study UID count over all patients, skipping null
                // lists. Example: patients with 2 and 1 UIDs give 3.
                if (instanceUIDArray != null)
                {
                    arrayLength = instanceUIDArray.Length;
                    for (int i = 0; i < arrayLength; i++)
                    {
                        string[] internalArray = null;
                        internalArray = instanceUIDArray[i];
                        if (internalArray != null)
                        {
                            int internalarrayLength = instanceUIDArray[i].Length;
                            lengthNeeded += internalarrayLength;
                        }
                    }
                }
                // Query gets one slot per SOP class UID and no trailing slot. Other types get one
                // extra slot at index lengthNeeded for the patient or alert entry. Example: 3
                // study UIDs give an array of 4.
                if (msgtype.Equals("Query"))
                {
                    participantObjectIdentification = new ParticipantObjectIdentificationType[sopListLen];
                    lengthNeeded = sopListLen;
                }
                else
                {
                    participantObjectIdentification = new ParticipantObjectIdentificationType[lengthNeeded + 1];
                }

                #region Participantobject
                for (int i = 0; i < lengthNeeded; i++)
                {
                    participantObjectIdentification[i] = new ParticipantObjectIdentificationType();
                    participantObjectIdentification[i].ParticipantObjectTypeCodeSpecified = true;
                    if (!msgtype.Equals("Query"))
                    {
                        // Non-query IDs are read from the first patient's UID list at position i,
                        // so this loop needs that list to hold at least lengthNeeded entries.
                        participantObjectIdentification[i].ParticipantObjectID = instanceUIDArray[0][i];
                    }
                    else
                    {
                        participantObjectIdentification[i].ParticipantObjectID = sopClassUIDList[i];
                    }

                    // Every entry here is a system object in the report role with life cycle
                    // OriginationCreation. The multi-patient branch uses ImportCopy instead.
                    participantObjectIdentification[i].ParticipantObjectTypeCode = (byte)ATNADICOMCodeConstants.ParticipantType.System;
                    participantObjectIdentification[i].ParticipantObjectTypeCodeRoleSpecified = true;
                    participantObjectIdentification[i].ParticipantObjectTypeCodeRole = (byte)ATNADICOMCodeConstants.ParticipantTypeCodeRole.Report;
                    participantObjectIdentification[i].ParticipantObjectDataLifeCycleSpecified = true;
                    participantObjectIdentification[i].ParticipantObjectDataLifeCycle = (byte)LifeCycletype.OriginationCreation;

                    ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode instanceType = new ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode();
                    
                    if (!msgtype.Equals("Query"))
                    {
                        if (!String.IsNullOrEmpty(instanceUIDArray[0][i]))
                        {
                            instanceType.displayName = "Study Instance UID";
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(sopClassUIDList[i]))
                        {
                            instanceType.displayName = "SOP Class UID";
                        }
                    }

                    // The code comes from ATNAConstIDMap, keyed by the display name just chosen.
                    // An unmapped name leaves code unset while codeSystemName is still DCM.
                    if (ATNADICOMCodeConstants.ATNAConstIDMap.ContainsKey(instanceType.displayName))
                    {
                        instanceType.code = ATNADICOMCodeConstants.ATNAConstIDMap[instanceType.displayName];
                    }
                    instanceType.codeSystemName = "DCM";
                    participantObjectIdentification[i].ParticipantObjectIDTypeCode = instanceType;
                    
                    if (msgtype.Equals("Query"))
                    {
                        TypeValuePairType[] typevaluepair = new TypeValuePairType[1];
                        typevaluepair[0] = new TypeValuePairType();
                        typevaluepair[0].type ="TransferSyntax";
                        Byte[] transferSyntaxBytes = null;
                        // The transfer syntax UID may arrive Base64-encoded or as plain text. An
                        // empty value leaves transferSyntaxBytes null, so the entry's Item is
                        // null.
                        if (!String.IsNullOrEmpty(dicomTSUID))
                        {
                            // A dotted UID is not valid Base64 and lands in the catch. A value
                            // made only of Base64 characters with a valid length is decoded
                            // instead, even if it was meant as plain text.
                            try
                            {
                                //If a test is added where base64 strings are set to trail objects it will hit this piece
                                transferSyntaxBytes = System.Convert.FromBase64String(dicomTSUID);
                            }
                            catch (FormatException)
                            {
                                //If exception is raised this string is not base64. So encode it.
                                using (MemoryStream ms3 = new MemoryStream())
                                {
                                    // StreamWriter without an encoding argument writes UTF-8
                                    // without a byte order mark, so the bytes are exactly the
                                    // UTF-8 form of the text.
                                    using (StreamWriter tw3 = new StreamWriter(ms3))
                                    {
                                        tw3.Write(dicomTSUID);
                                        tw3.Flush();
                                        // ToArray is read after Flush and before the writer is
                                        // disposed, so every written byte is present.
                                        transferSyntaxBytes = ms3.ToArray();
                                    }
                                }
                            }
                        }
                        participantObjectIdentification[i].Item = transferSyntaxBytes;

                        // The DB query text is stored as UTF-8 bytes in the detail value, by the
                        // same path as the transfer syntax fallback. An empty query gives an empty
                        // byte array.
                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            using (StreamWriter tw2 = new StreamWriter(ms2))
                            {
                                tw2.Write(queryStringValue);
                                tw2.Flush();
                                typevaluepair[0].value = ms2.ToArray();
                            }
                        }
                        participantObjectIdentification[i].ParticipantObjectDetail = typevaluepair;
                    }

                    #region PartcipantobjectDescription
                    ParticipantObjectDescriptionType[] objectDescription = null;
                    // Descriptions are attached only for non-query types, and only when the first
                    // patient's SOP class object list exists and has an entry at i. Otherwise
                    // ParticipantObjectDescription is null.
                    if (!msgtype.Equals("Query") && sopClassArray[0] != null && sopClassArray[0][i] != null)
                    {
                        IDataObject sopLevelObject = null;
                        sopLevelObject = sopClassArray[0][i];
                        string[] tempSopClassUIDList = null;
                        string[] tempSopclassNumInst = null;
                        string[] tempMPPSUID = null;
                        string[] tempAccessNumInst = null;

                        DAIUtil.GetStringValue(sopLevelObject, DeleteTrailAttributes.DeletedStudyUIDs);
                        tempSopClassUIDList =
                            DAIUtil.GetStringArrayValue(sopLevelObject, QueryTrailAttributes.SOPClassUIDList);

                        // Per-SOP-class counts are preferred, with SopClassCount as the fallback.
                        // Per-study accession numbers are preferred the same way, with
                        // AccessionNumberList as the fallback.
                        if (sopLevelObject.HasAttribute(DeleteTrailAttributes.PerSOPclassInstancesCount))
                        {
                            tempSopclassNumInst = DAIUtil.GetStringArrayValue(
                                sopLevelObject, DeleteTrailAttributes.PerSOPclassInstancesCount);
                        }
                        else
                        {
                            tempSopclassNumInst = DAIUtil.GetStringArrayValue(
                                sopLevelObject, DeleteTrailAttributes.SopClassCount); 
                        }
                        

                        if (sopLevelObject.HasAttribute(DeleteTrailAttributes.PerStudyDeletedAccessionUID))
                        {
                            tempAccessNumInst =
                                DAIUtil.GetStringArrayValue(
                                    sopLevelObject, DeleteTrailAttributes.PerStudyDeletedAccessionUID);  
                        }
                        else
                        {
                            tempAccessNumInst =
                                DAIUtil.GetStringArrayValue(sopLevelObject, DeleteTrailAttributes.AccessionNumberList);
                        }

                        // MPPS UIDs have a single source attribute, with no fallback.
                        tempMPPSUID =
                            DAIUtil.GetStringArrayValue(sopLevelObject, DeleteTrailAttributes.MPPSUIDList);
                        {
                            // Each writer returns null for missing input, so a description can
                            // carry any subset of its SOP class, MPPS and accession parts.
                            objectDescription = new ParticipantObjectDescriptionType[1];
                            objectDescription[0] = new ParticipantObjectDescriptionType();
                            objectDescription[0].SOPClass = WriteCUIDDetails(tempSopClassUIDList, tempSopclassNumInst);
                            objectDescription[0].MPPS = WriteMPPSDetails(tempMPPSUID);
                            objectDescription[0].Accession = WriteAccDetails(tempAccessNumInst);
                        }
                    }
                    participantObjectIdentification[i].ParticipantObjectDescription = objectDescription;
                    #endregion
                }

                // Final slot: for a Security Alert type it holds the alert node. For other
                // non-query types it holds the first patient's details. Query arrays have no such
                // slot.
                if (msgtype.Equals("Security Alert"))
                {
                    participantObjectIdentification[lengthNeeded] = WriteSecurityAlertInformation(auditTrailRecord, tag);
                }
                else
                {
                    if (!msgtype.Equals("Query"))
                    {
                        // The empty object is kept when there are no patients, so for non-query
                        // types the trailing slot is never null.
                        participantObjectIdentification[lengthNeeded] = new ParticipantObjectIdentificationType();
                        if (nrOfElements > 0)
                        {
                            participantObjectIdentification[lengthNeeded] = WritePatientInformation(patientNames[0], patientIDs[0]);
                        }
                    }
                }
                #endregion
            }
            else
            {
                dataAttributeValue = DAIUtil.GetAttributeValue(localobj, DeleteTrailAttributes.DeletedPatients);
                if (dataAttributeValue != null)
                {
                    nrOfElements = dataAttributeValue.NrOfElements;
                    patientArray = new IDataObject[nrOfElements];
                    for (int i = 0; i < nrOfElements; i++)
                    {
                        patientArray[i] = ((IDataObjectArray)dataAttributeValue)[i];
                    }
                }

                // Multi-patient branch: per-patient gathering is the same as in the single-list
                // branch, but every patient's UID list is used, not only the first.
                instanceUIDArray = new string[nrOfElements][];
                patientIDs = new string[nrOfElements];
                patientNames = new string[nrOfElements];
                string[] tempStrArray = null;
                IDataObject[][] sopClassArray = new IDataObject[nrOfElements][];

                for (int i = 0; i < nrOfElements;i++)
                {
                    tempStrArray = null;
                    //Get DeleteTrailAttributes.StudyInstanceUIDs
                    if (patientArray[i].HasAttribute(DeleteTrailAttributes.DeletedStudyUIDs))
                    {
                        tempStrArray = DAIUtil.GetStringArrayValue(patientArray[i], DeleteTrailAttributes.DeletedStudyUIDs);
                    }
                    else if (localobj.HasAttribute(DeleteTrailAttributes.DeletedStudyUIDs))
                    {
                        tempStrArray = DAIUtil.GetStringArrayValue(localobj, DeleteTrailAttributes.DeletedStudyUIDs);
                    }
                    if (tempStrArray != null)
                    {
                        instanceUIDArray[i] = tempStrArray;
                    }

                    // Get Patient ID
                    patientIDs[i] = DAIUtil.GetStringValue(patientArray[i], DeleteTrailAttributes.DeletedPatientUID);

                    // Get Patient Name
                    patientNames[i] = DAIUtil.GetStringValue(patientArray[i], DeleteTrailAttributes.DeletedPatientName);

                    if (patientArray[i].HasAttribute(DeleteTrailAttributes.PerStudySOPClassUIDsInfo))
                    {
                        sopClassArray[i] = DAIUtil.GetDataObjectArrayValue(patientArray[i], DeleteTrailAttributes.PerStudySOPClassUIDsInfo);
                    }
                    else
                    {
                        sopClassArray[i] = DAIUtil.GetDataObjectArrayValue(patientArray[i], DeleteTrailAttributes.SOPClassUIDsInfo);
                    }
                }

                // totalLengthArray is the total UID count plus the number of patients.
                int totalLengthArray = 0;
                if (instanceUIDArray != null)
                {
                    arrayLength = instanceUIDArray.Length;
                    for (int i = 0; i < arrayLength; i++)
                    {
                        string[] internalArray = null;
                        internalArray = instanceUIDArray[i];
                        if (internalArray != null)
                        {
                            int internalarrayLength = instanceUIDArray[i].Length;
                            totalLengthArray += internalarrayLength;
                        }
                    }
                    totalLengthArray += arrayLength;
                }

                // The array is sized with nrOfElements added again. Example: patients with 2 and 3
                // UIDs give 5 + 2 = 7, an array of 9, of which the loop below fills indexes 0 to
                // 6.
                participantObjectIdentification = new ParticipantObjectIdentificationType[totalLengthArray + nrOfElements];
                
                #region Participantobject
                // participantCount walks the output. Each patient contributes its study entries
                // followed by its patient entry, so two patients with 2 and 3 UIDs yield S, S, P,
                // S, S, S, P.
                int participantCount = 0;
                for (int count = 0; count < nrOfElements; count++)
                {
                    string[] iterativeUID = instanceUIDArray[count];
                    int numOfUID = 0;
                    if (iterativeUID != null)
                    {
                        numOfUID = instanceUIDArray[count].Length;
                    }

                    for (int i = 0; i < numOfUID; i++)
                    {
                        participantObjectIdentification[participantCount] = new ParticipantObjectIdentificationType();
                        
                        string tempstr = instanceUIDArray[count][i];
                        participantObjectIdentification[participantCount].ParticipantObjectTypeCodeSpecified = true;
                        participantObjectIdentification[participantCount].ParticipantObjectID = tempstr;
                        participantObjectIdentification[participantCount].ParticipantObjectTypeCode = (byte)ATNADICOMCodeConstants.ParticipantType.System;
                        participantObjectIdentification[participantCount].ParticipantObjectTypeCodeRoleSpecified = true;
                        participantObjectIdentification[participantCount].ParticipantObjectTypeCodeRole = (byte)ATNADICOMCodeConstants.ParticipantTypeCodeRole.Report;
                        participantObjectIdentification[participantCount].ParticipantObjectDataLifeCycleSpecified = true;
                        // ImportCopy marks every study object in this branch, in contrast to
                        // OriginationCreation in the single-list branch.
                        participantObjectIdentification[participantCount].ParticipantObjectDataLifeCycle = (byte)LifeCycletype.ImportCopy;
                        ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode studyIdType = 
                            new ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode();
                        // Inside this loop the list has at least one element, so the display name
                        // is always Study Instance UID here.
                        if (instanceUIDArray[count].Length > 0)
                        {
                            studyIdType.displayName = "Study Instance UID";
                        }

                        if (ATNADICOMCodeConstants.ATNAConstIDMap.ContainsKey(studyIdType.displayName))
                        {
                            studyIdType.code = ATNADICOMCodeConstants.ATNAConstIDMap[studyIdType.displayName];
                        }
                        studyIdType.codeSystemName = "DCM";
                        participantObjectIdentification[participantCount].ParticipantObjectIDTypeCode = studyIdType;

                        // The description for study i comes from the same patient's SOP class
                        // object at index i, so the two lists must be aligned by study.
                        if (sopClassArray[count] != null && sopClassArray[count][i] != null)
                        {
                            ParticipantObjectDescriptionType[] objectDescription = new ParticipantObjectDescriptionType[1];
                            objectDescription[0] = new ParticipantObjectDescriptionType();
                            IDataObject sopLevelObject = sopClassArray[count][i];
                            string[] tempSopClassUIDList = null;
                            string[] tempSopclassNumInst = null;
                            string[] tempMPPSUID = null;
                            string[] tempAccessNumInst = null;

                            // Get each SOPCLass Array
                            tempSopClassUIDList =
                                DAIUtil.GetStringArrayValue(sopLevelObject, QueryTrailAttributes.SOPClassUIDList);

                            // Get each SOPCLass List instance number
                            if (sopLevelObject.HasAttribute(DeleteTrailAttributes.PerSOPclassInstancesCount))
                            {
                                tempSopclassNumInst = DAIUtil.GetStringArrayValue(sopLevelObject, DeleteTrailAttributes.PerSOPclassInstancesCount);
                            }
                            else
                            {
                                tempSopclassNumInst = DAIUtil.GetStringArrayValue(sopLevelObject, DeleteTrailAttributes.SopClassCount); 
                            }
                            if (sopLevelObject.HasAttribute(DeleteTrailAttributes.PerStudyDeletedAccessionUID))
                            {
                                tempAccessNumInst =
                                    DAIUtil.GetStringArrayValue(
                                        sopLevelObject, DeleteTrailAttributes.PerStudyDeletedAccessionUID);
                            }
                            else
                            {
                                tempAccessNumInst =
                                        DAIUtil.GetStringArrayValue(
                                            sopLevelObject, DeleteTrailAttributes.AccessionNumberList);
                            }
                            
                            // Get Each list onf MPPSUID
                            tempMPPSUID =
                                DAIUtil.GetStringArrayValue(sopLevelObject, DeleteTrailAttributes.MPPSUIDList);
                            
                            objectDescription[0].SOPClass = WriteCUIDDetails(
                                                            tempSopClassUIDList,tempSopclassNumInst);
                            objectDescription[0].MPPS = WriteMPPSDetails(tempMPPSUID);
                            objectDescription[0].Accession = WriteAccDetails(tempAccessNumInst);
                            participantObjectIdentification[participantCount].ParticipantObjectDescription = objectDescription; 
                        }
                        participantCount++;
                    }

                    // The patient entry always follows that patient's studies, even when the
                    // patient has no study UIDs.
                    participantObjectIdentification[participantCount] = new ParticipantObjectIdentificationType();
                    participantObjectIdentification[participantCount] = WritePatientInformation(
                                                    patientNames[count], 
                                                    patientIDs[count]);
                    participantCount++; 
                }
                #endregion
            }

            return participantObjectIdentification;
        }

         /// <summary>
        ///  Write security alert info
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <returns>Participant Object Identification Type</returns>
        private static ParticipantObjectIdentificationType WriteSecurityAlertInformation(IDataObject auditTrailRecord, uint tag)
        {
            IDataObject localobj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            ParticipantObjectIdentificationType participantObject = new ParticipantObjectIdentificationType();
            participantObject.ParticipantObjectTypeCodeRoleSpecified = true;
            participantObject.ParticipantObjectTypeCodeSpecified = true;
            participantObject.ParticipantObjectTypeCode = (byte)ATNADICOMCodeConstants.ParticipantType.System;
            participantObject.ParticipantObjectTypeCodeRole = (byte)ATNADICOMCodeConstants.ParticipantTypeCodeRole.SecurityResource;
            // The object ID type is fixed to the Node ID code in the DCM system, whatever the
            // alert subject.
            participantObject.ParticipantObjectIDTypeCode = new ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode()
                                                                {
                                                                    displayName = "Node ID",
                                                                    code = "110182",
                                                                    codeSystem = "DCM"
                                                                };
            // The actor type is kept only to build the detail text below, together with the
            // subject.
            string actortype = DAIUtil.GetStringValue(localobj, AlertMessageType.SubjectActor);
            string alertSubjectType = DAIUtil.GetStringValue(localobj, AlertMessageType.SubjectType);
            
            //For Backward Compatibility of Alerts
            if(localobj.Type.Equals("ActorConfigObject") || String.IsNullOrEmpty(alertSubjectType))
            {
                // Same fallback as in CreateSecurityAlertMessage, so the description text and the
                // event type code agree on the subject.
                alertSubjectType = DAIUtil.GetStringValue(localobj, AlertMessageType.AlertSubject);
            }

            // The node identity comes from ATNAMessageUtils.GetAlternateUserID, called for the
            // source side in process mode.
            participantObject.ParticipantObjectID =
                ATNAMessageUtils.GetAlternateUserID(auditTrailRecord, true, true, tag);

            TypeValuePairType[] typevaluepair = new TypeValuePairType[1];
            typevaluepair[0] = new TypeValuePairType();
            typevaluepair[0].type = "Alert Description";

            // The detail value is "subject : actor" as UTF-8 bytes. Example: subject Networking
            // and actor Service give the bytes of "Networking : Service".
            MemoryStream stream = new MemoryStream();
            StreamWriter tw = new StreamWriter(stream);
            tw.Write(alertSubjectType);
            tw.Write(" : ");
            tw.Write(actortype);
            tw.Flush();
            typevaluepair[0].value = stream.ToArray();
            participantObject.ParticipantObjectDetail = typevaluepair;
            return participantObject;
        }

        /// <summary>
        /// Creates a Study element, to be used within a Particpant Object
        /// Description of a Audit Message</summary>
        /// <param name="CUID">CUID of a study</param>
        /// <param name="numOfInst">The total number of instances in the study</param>
        /// <returns>
        /// The study element as a ParticipantObjectDescriptionTypeSOPClass structure</returns>
        private static ParticipantObjectDescriptionTypeSOPClass[] WriteCUIDDetails(string[] CUID, string[] numOfInst)
        {
            ParticipantObjectDescriptionTypeSOPClass[] studyArray = null;
            // Counts pair with UIDs by index, so both arrays must be non-empty and of equal
            // length. Example: UIDs [a, b] with counts [3, 5] give two entries, while counts [3]
            // give null.
            if (CUID != null && CUID.Length > 0 && numOfInst != null && numOfInst.Length > 0 && CUID.Length == numOfInst.Length)
            {
                studyArray = new ParticipantObjectDescriptionTypeSOPClass[CUID.Length];
                for (int count = 0; count < CUID.Length; count++)
                {
                    studyArray[count] = new ParticipantObjectDescriptionTypeSOPClass();
                    studyArray[count].UID = CUID[count];
                    // NumberOfInstances keeps the string read from the trail, with no numeric
                    // check.
                    studyArray[count].NumberOfInstances = numOfInst[count];
                }
            }
            else
            {
                string messageInfo = "FailException received by ATNA Audit Trail Component" +
                                                                    " No SOP Class UID present";
                // A mismatch or a missing list is logged as a fatal error but not thrown. The
                // caller stores the null result as the SOPClass part.
                Log.LogFatalError(LogEvent.auditRecordforATNA, "ATNA Audit Record: " + messageInfo);
            }
            return studyArray;
        }

        /// <summary>
        /// Creates a MPPS entry element, to be used within a Particpant Object
        /// Description of a Audit Message</summary>
        /// <param name="MPPSUID">MPPSUID of a study</param>
        /// <returns>
        /// The MPPSUID within a ParticipantObjectDescriptionTypeMPPS structure</returns>
        private static ParticipantObjectDescriptionTypeMPPS[] WriteMPPSDetails(string[] MPPSUID)
        {
            ParticipantObjectDescriptionTypeMPPS[] MPPSArray = null;
            // Null or empty input returns null rather than an empty array, so no MPPS element is
            // produced.
            if (MPPSUID != null && MPPSUID.Length > 0)
            {
                MPPSArray = new ParticipantObjectDescriptionTypeMPPS[MPPSUID.Length];
                for (int count = 0; count < MPPSUID.Length; count++)
                {
                    MPPSArray[count] = new ParticipantObjectDescriptionTypeMPPS();
                    MPPSArray[count].UID = MPPSUID[count];
                }
            }

            return MPPSArray;
        }
        /// <summary>
        /// Creates a Accession entry element, to be used within a Particpant Object
        /// Description of a Audit Message</summary>
        /// <param name="accessNumUID">Accession number of a study</param>
        /// <returns>
        /// The accessNumUID within a ParticipantObjectDescriptionTypeAccession structure</returns>
        private static ParticipantObjectDescriptionTypeAccession[] WriteAccDetails(string[] accessNumUID)
        {
            ParticipantObjectDescriptionTypeAccession[] accArray = null;
            // Null or empty input returns null, so no accession element is produced. Otherwise
            // there is one entry per number, in input order.
            if (accessNumUID != null && accessNumUID.Length > 0)
            {
                accArray = new ParticipantObjectDescriptionTypeAccession[accessNumUID.Length];
                for (int count = 0; count < accessNumUID.Length; count++)
                {
                    accArray[count] = new ParticipantObjectDescriptionTypeAccession();
                    accArray[count].Number = accessNumUID[count];
                }
            }
            return accArray;
        }

        /// <summary>
        /// Creates a Patient element, to be used within a Particpant Object
        /// Description of a Audit Message
        /// </summary>
        /// <param name="patientName">the name of the patient </param>
        /// <param name="patientID">the patient ID of the patient </param>
        /// <returns>
        /// The name and the patient ID of a patient within a ParticipantObjectIdentificationType structure</returns>
        private static ParticipantObjectIdentificationType WritePatientInformation(string patientName, string patientID)
        {
            ParticipantObjectIdentificationType participantObject = new ParticipantObjectIdentificationType();
            participantObject.ParticipantObjectTypeCodeRoleSpecified = true;
            participantObject.ParticipantObjectTypeCodeSpecified = true;
            participantObject.ParticipantObjectTypeCode = (byte)ATNADICOMCodeConstants.ParticipantType.PatientOrLegalParticipant;
            participantObject.ParticipantObjectTypeCodeRole = (byte)ATNADICOMCodeConstants.ParticipantTypeCodeRole.Patient;
            ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode patientCode = new ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode();
            // The {0:d} format writes the enum's numeric value, so the code is a decimal number
            // string rather than the member name.
            patientCode.code = string.Format("{0:d}", ATNADICOMCodeConstants.ParticipantObjectIDTypeCode.PatientNumber);
            participantObject.ParticipantObjectIDTypeCode = patientCode; 
            participantObject.ParticipantObjectID = patientID;
            ParticipantObjectDescriptionType[] objectDescription = new ParticipantObjectDescriptionType[1];
            objectDescription[0] = new ParticipantObjectDescriptionType();
            // The patient name is stored in the Item member, separate from the patient ID above. A
            // null name or ID is passed through unchanged.
            participantObject.Item = patientName;
            
            return participantObject;
        }

        /// <summary>
        /// Create a Event information element
        /// </summary>
        /// <param name="auditTrailRecord">IDataOjbect for audit data</param>
        /// <param name="tag">Tag for identification</param>
        /// <returns>Event Identification Type</returns>
        private static EventIdentificationType WriteEventIdentificationInformation(IDataObject auditTrailRecord, uint tag)
        {
            EventIdentificationType eventType = new EventIdentificationType();
            IDataObject localobject = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            string actionCode = DAIUtil.GetStringValue(localobject, IheCommonAttributes.EventType);
            // This lookup has no ContainsKey guard, so the trail type must be a key of the map.
            // The builders reach this point only after ConvertIHEMessageTypeToATNAMessageType
            // found the type there.
            string auditEventID = BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap[localobject.Type];
            string eventActionCode = "";
            // The per-message action code from the map takes precedence. The generic EventType
            // value is used only when the map gives no code.
            if (ATNAEventActionCodeMap.ATNAMsgToEventActionCodeMap.ContainsKey(auditEventID))
            {
                eventType.EventActionCodeSpecified = true;
                eventActionCode = ATNAEventActionCodeMap.ATNAMsgToEventActionCodeMap[auditEventID];

                // Set the ATNA action code based on role in the transaction
                // This is valid in the case of DICOM Instances Transfer transactions
                if (auditEventID == "DICOM Instances Transferred")
                {
                    // Example: an InstancesSentObject trail reports R (read) and an
                    // InstancesStoredObject trail reports C (create), overriding whatever the map
                    // holds for this type.
                    if (localobject.Type == "InstancesSentObject")
                    {
                        eventActionCode = "R";
                    }
                    else if (localobject.Type == "InstancesStoredObject")
                    {
                        eventActionCode = "C";
                    }
                }
          
                // A mapped code other than E, R, D or C sets EventActionCodeSpecified but leaves
                // EventActionCode at its default enum value.
                switch (eventActionCode)
                {
                    case "E":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.E;
                        break;
                    case "R":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.R;
                        break;
                    case "D":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.D;
                        break;
                    case "C":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.C;
                        break;
                }
            }
            
            // Fallback from the trail's EventType: Create gives C, Access gives R, Modify gives U,
            // Delete gives D. Any other non-empty value still marks the code as specified, with
            // its default value.
            if (string.IsNullOrEmpty(eventActionCode) && !string.IsNullOrEmpty(actionCode))
            {
                eventType.EventActionCodeSpecified = true;
                switch(actionCode)
                {
                    case "Create":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.C;
                        break;
                    case "Access":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.R;
                        break;
                    case "Modify":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.U;
                        break;
                    case "Delete":
                        eventType.EventActionCode = EventIdentificationTypeEventActionCode.D;
                        break;
                }
            }

            int eventStatus = 0;
            // A status on the record itself takes precedence over one on the trail object. With
            // neither present it stays 0.
            if (auditTrailRecord.HasAttribute(IheCommonAttributes.EventStatus))
            {
                eventStatus = DAIUtil.GetInt32Value(auditTrailRecord, IheCommonAttributes.EventStatus);
            }
            else
            {
                IDataObject eventObject = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
                if(eventObject != null)
                {
                    eventStatus = DAIUtil.GetInt32Value(eventObject, IheCommonAttributes.EventStatus);
                }
            }
            // Only 0, 4, 8 and 12 are recognised. Any other value, for example 5, is reported as
            // outcome 0.
            switch (eventStatus)
            {
                case 0:
                    eventType.EventOutcomeIndicator = EventIdentificationTypeEventOutcomeIndicator.Item0;
                    break;
                case 4:
                    eventType.EventOutcomeIndicator = EventIdentificationTypeEventOutcomeIndicator.Item4;
                    break;
                case 8:
                    eventType.EventOutcomeIndicator = EventIdentificationTypeEventOutcomeIndicator.Item8;
                    break;
                case 12:
                    eventType.EventOutcomeIndicator = EventIdentificationTypeEventOutcomeIndicator.Item12;
                    break;
                default:
                    // If unknown, it indicates success with no operations
                    eventType.EventOutcomeIndicator = EventIdentificationTypeEventOutcomeIndicator.Item0; 
                    break;
            }

            string eventDate = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.EventTime);

            try
            {
                // DateTime.Parse uses the current culture, so the stored time string must be in a
                // format that culture accepts. A null or unparsable value goes to the catch.
                eventType.EventDateTime = DateTime.Parse(eventDate);
            }
            catch (Exception e)
            {
                // The fallback is the local time at which the message is built, not the event
                // time, and the failure is logged only at info level.
                eventType.EventDateTime = DateTime.Now;
                string messageInfo = "FailException received by ATNA Audit Trail Component " + e.Message;
                Log.LogInfo(LogEvent.auditRecordforATNA, "ATNA Audit Record: " + messageInfo);
            }

            CodedValueType competencyCodedValue = new CodedValueType();
            // EventID stays a coded value with no fields set when the ATNA name has no entry in
            // ATNAConstIDMap.
            if (ATNADICOMCodeConstants.ATNAConstIDMap.ContainsKey(auditEventID))
            {
                competencyCodedValue.code = ATNADICOMCodeConstants.ATNAConstIDMap[auditEventID];
                competencyCodedValue.codeSystem = "DCM";
                competencyCodedValue.displayName = BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap[localobject.Type];
                // originalText keeps the raw trail type, for example InstancesSentObject, next to
                // the ATNA display name.
                competencyCodedValue.originalText = localobject.Type;
            }

            eventType.EventID = competencyCodedValue;
            
            return eventType;
        }

        /// <summary>
        /// write the active participant
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <param name="tag">Tag that can be used to extract the composed object from the application trail object</param>
        /// <param name="isSource">Boolean flag indicating whether we are setting the active participant for the Audit Message source or the destination</param>
        /// <param name="isProcess">Boolean flag indicating whether the active participant involved in this transaction is a process or a human requester/user</param>
        /// <returns>AuditMessageActiveParticipant</returns>
        private static AuditMessageActiveParticipant WriteActiveParticipantinformation(IDataObject auditTrailRecord, uint tag, bool isSource, bool isProcess)
        {
            AuditMessageActiveParticipant participant = new AuditMessageActiveParticipant();
            // isSource selects which side is described, and isProcess whether the ID is the
            // running process or a user. The type-specific cases below can override any of the
            // defaults set first.
            IDataObject trailObj = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
            if (isSource)
            {
                string pid = "";
                IDataObject sourceID = null;
                // Only user mode looks at the SourceID object. In process mode pid stays empty, so
                // the process ID is always used.
                if(!isProcess)
                {
                    sourceID = DAIUtil.GetDataObjectValue(trailObj, BasicSecurityObjectsTrailAttributes.SourceID);
                    if(sourceID != null)
                    {
                        pid = DAIUtil.GetStringValue(sourceID, UserIdTag);
                    }
                }
                // An empty or missing SourceID user falls back to ATNAMessageUtils: the user ID
                // for the source side, or the process ID.
                if (string.IsNullOrEmpty(pid))
                {
                    if(!isProcess)
                    {
                        participant.UserID = ATNAMessageUtils.GetUserID(auditTrailRecord, true, tag);
                    }
                    else
                    {
                        participant.UserID = ATNAMessageUtils.GetProcessID();
                    }
                }
                else
                {
                    participant.UserID = pid;
                }
                // The alternate ID depends on isProcess too, so the user and process participants
                // of one message can carry different alternate IDs.
                participant.AlternativeUserID = ATNAMessageUtils.GetAlternateUserID(auditTrailRecord, true, isProcess, tag);
                participant.NetworkAccessPointTypeCodeSpecified = true;
                string hostname = "";
                // OriginAddress takes precedence over the host name lookup for the access point,
                // which is always typed 1 here unless a case below changes it.
                hostname = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.OriginAddress);
                if(string.IsNullOrEmpty(hostname))
                {
                    participant.NetworkAccessPointID = ATNAMessageUtils.GetHostName(auditTrailRecord, true, tag);
                }
                else
                {
                    participant.NetworkAccessPointID = hostname;
                }
                participant.NetworkAccessPointTypeCode = 1;
                participant.UserIsRequestor = true;
                CodedValueType[] rolecode = new CodedValueType[1];
                rolecode[0] = new CodedValueType();
                string rolecodeSrc = "Source";
                // Unlisted trail types keep role Source and the defaults above.
                switch (trailObj.Type)
                {
                    case "ExportObject":
                        rolecodeSrc = "Source";
                        break;
                    case "ImportObject":
                        rolecodeSrc = "Source Media";
                        participant.UserIsRequestor = false;
                        string mediaID = DAIUtil.GetStringValue(trailObj, ImportObjectAttributes.MediaID);
                        if (!string.IsNullOrEmpty(mediaID))
                        {
                            participant.UserID = mediaID;
                        }
                        string serialNo = DAIUtil.GetStringValue(trailObj, ImportObjectAttributes.DeviceSerialNumber);
                        if (!string.IsNullOrEmpty(serialNo))
                        {
                            participant.AlternativeUserID = serialNo;
                            
                            // ParseMediaIdForIPAddress receives the participant by reference and
                            // can change its fields based on the serial number text.
                            ATNAMessageUtils.ParseMediaIdForIPAddress(serialNo , ref participant);
                        }
                        break;
                    case "DicomQueryObject":
                        rolecodeSrc = "Source";
                        break;
                    case "ActorStartStopObject":
                    case "ActorConfigObject":
                        rolecodeSrc = "Application Launcher";
                        break;
                    case "InstancesStoredObject":
                        rolecodeSrc = "Source";
                        IDataObject sourceMediaObj = null;
                        // Source media details override the defaults. The user name is used first,
                        // else the IP, as UserID. The AE title becomes "AETITLE=" plus the title.
                        // An IP also becomes the access point, with type code 2.
                        if (trailObj.HasAttribute(InstancesStoredAttributes.SourceMedia))
                        {
                            sourceMediaObj = DAIUtil.GetDataObjectValue(trailObj, InstancesStoredAttributes.SourceMedia);
                        }
                        string mediaAetitle = null;
                        string sourceIPAddress = null;
                        string sourceUserID = null;
                        if (sourceMediaObj != null)
                        {
                            mediaAetitle = DAIUtil.GetStringValue(sourceMediaObj, AETitleTag);
                            sourceUserID = DAIUtil.GetStringValue(sourceMediaObj, BasicSecurityObjectsTrailAttributes.UserName);
                            sourceIPAddress = DAIUtil.GetStringValue(sourceMediaObj, BasicSecurityObjectsTrailAttributes.IpAddress);
                            if (!string.IsNullOrEmpty(sourceUserID))
                            {
                                participant.UserID = sourceUserID;
                            }
                            else if (!string.IsNullOrEmpty(sourceIPAddress))
                            {
                                participant.UserID = sourceIPAddress;
                            }
                            if (!string.IsNullOrEmpty(mediaAetitle))
                            {
                                participant.AlternativeUserID = "AETITLE=" + mediaAetitle;
                            }
                            if (!string.IsNullOrEmpty(sourceIPAddress))
                            {
                                participant.NetworkAccessPointID = sourceIPAddress;
                                participant.NetworkAccessPointTypeCode = 2;
                            }
                        }
                        break;
                }

                // The role name must be a key of ATNAConstIDMap. Every value assigned above is one
                // of Source, Source Media or Application Launcher.
                rolecode[0].code = ATNADICOMCodeConstants.ATNAConstIDMap[rolecodeSrc];
                rolecode[0].codeSystemName = "DCM";
                rolecode[0].displayName = rolecodeSrc;
                rolecode[0].originalText = rolecodeSrc;
                participant.RoleIDCode = rolecode; 
            }
            else
            {
                string destinationUserId = "";
                IDataObject destinationID = null;
                // As on the source side, only user mode reads SourceID. Here it is also the last
                // place searched for SourceMedia destination details.
                if (!isProcess)
                {
                    destinationID = DAIUtil.GetDataObjectValue(trailObj, BasicSecurityObjectsTrailAttributes.SourceID);
                    if (destinationID != null)
                    {
                        destinationUserId = DAIUtil.GetStringValue(destinationID, UserIdTag);
                    }
                }
                string destinationAddress = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.OriginAddress);
                IDataObject destinationIpInfo = null;   
                // Destination details are searched in this order: DestinationHospitalEntity, then
                // DestinationIPAddress inside DestinationIPDetails, then SourceMedia under
                // SourceID, then QueryInitiatorInfo for DicomQueryObject trails. The first
                // non-null one supplies the AE title, user name and IP.
                if (trailObj.HasAttribute(BasicSecurityObjectsTrailAttributes.DestinationHospitalEntity))
                {
                    destinationIpInfo = DAIUtil.GetDataObjectValue(trailObj, BasicSecurityObjectsTrailAttributes.DestinationHospitalEntity);
                }
                else
                {
                    IDataObject destinationIpDO = DAIUtil.GetDataObjectValue(trailObj, InstancesSentAttributes.DestinationIPDetails);
                    if (destinationIpDO != null)
                    {
                        destinationIpInfo = DAIUtil.GetDataObjectValue(destinationIpDO, InstancesSentAttributes.DestinationIPAddress);
                    }
                }
                if (destinationIpInfo == null)
                {
                    if (destinationID != null && destinationID.HasAttribute(InstancesStoredAttributes.SourceMedia))
                    {
                        destinationIpInfo = DAIUtil.GetDataObjectValue(destinationID, InstancesStoredAttributes.SourceMedia);
                    }
                    else if (trailObj.Type.Equals("DicomQueryObject") && trailObj.HasAttribute(QueryTrailAttributes.QueryInitiatorInfo))
                    {
                        destinationIpInfo = DAIUtil.GetDataObjectValue(trailObj, QueryTrailAttributes.QueryInitiatorInfo);
                    }
                }
                string destinationAetitle = null;
                string destinationIp = null;
                string destinationUserName = null;
                if (destinationIpInfo != null)
                {
                    destinationAetitle = DAIUtil.GetStringValue(destinationIpInfo, AETitleTag);
                    destinationUserName = DAIUtil.GetStringValue(destinationIpInfo, BasicSecurityObjectsTrailAttributes.UserName);
                    destinationIp = DAIUtil.GetStringValue(destinationIpInfo, BasicSecurityObjectsTrailAttributes.IpAddress);
                }

                // A user from SourceID takes precedence. Otherwise the process ID or the
                // destination user ID from ATNAMessageUtils is used, by mode.
                if (string.IsNullOrEmpty(destinationUserId))
                {
                    if (isProcess)
                    {
                        participant.UserID = ATNAMessageUtils.GetProcessID();
                    }
                    else
                    {
                        participant.UserID = ATNAMessageUtils.GetUserID(auditTrailRecord, false, tag);
                    }
                }
                else
                {
                    participant.UserID = destinationUserId;
                }
                // An AE title from the destination details replaces the alternate ID from
                // ATNAMessageUtils, written as "AETITLE=" followed by the title.
                if (string.IsNullOrEmpty(destinationAetitle))
                {
                    participant.AlternativeUserID = ATNAMessageUtils.GetAlternateUserID(auditTrailRecord, false, isProcess, tag);
                }
                else
                {
                    participant.AlternativeUserID = "AETITLE=" + destinationAetitle;
                }
                participant.NetworkAccessPointTypeCodeSpecified = true;
                // With a destination IP, that IP is used with type 2. Otherwise OriginAddress, or
                // failing that the destination host name, is used with type 1.
                if (string.IsNullOrEmpty(destinationIp))
                {
                    if (string.IsNullOrEmpty(destinationAddress))
                    {
                        participant.NetworkAccessPointID = ATNAMessageUtils.GetHostName(auditTrailRecord, false, tag);
                    }
                    else
                    {
                        participant.NetworkAccessPointID = destinationAddress;
                    }
                    participant.NetworkAccessPointTypeCode = 1;
                }
                else
                {
                    participant.NetworkAccessPointID = destinationIp;
                    participant.NetworkAccessPointTypeCode = 2;
                }
                // The destination defaults to not being the requestor. Only the ImportObject case
                // below sets it back to true.
                participant.UserIsRequestor = false;
                CodedValueType[] rolecode = new CodedValueType[1];
                rolecode[0] = new CodedValueType();
                string rolecodeDest = "Destination";

                switch (trailObj.Type)
                {
                    case "ExportObject":
                        rolecodeDest = "Destination Media";
                        participant.UserIsRequestor = false;
                        string mediaID = DAIUtil.GetStringValue(trailObj, ImportObjectAttributes.MediaID);
                        if (!string.IsNullOrEmpty(mediaID))
                        {
                            participant.UserID = mediaID;
                        }
                        string serialNo = DAIUtil.GetStringValue(trailObj, ImportObjectAttributes.DeviceSerialNumber);
                        if (!string.IsNullOrEmpty(serialNo))
                        {
                            participant.AlternativeUserID = serialNo;
                            // The serial number is parsed for an address only when no destination
                            // IP was found, so an explicit IP is not replaced.
                            if (string.IsNullOrEmpty(destinationIp))
                            {
                                ATNAMessageUtils.ParseMediaIdForIPAddress(serialNo, ref participant);
                            }
                        }
                        break;
                    case "ImportObject":
                        rolecodeDest = "Destination";
                        participant.UserIsRequestor = true;
                        break;
                    case "ActorStartStopObject":
                    case "ActorConfigObject":
                        rolecodeDest = "Application";
                        break;
                    case "DicomQueryObject":
                        IDataObject queryInfo = DAIUtil.GetDataObjectValue(trailObj, QueryTrailAttributes.QueryInitiatorInfo);
                        if(queryInfo != null)
                        {
                            string userName = DAIUtil.GetStringValue(queryInfo, BasicSecurityObjectsTrailAttributes.UserName);
                            string ipAddress = DAIUtil.GetStringValue(queryInfo, BasicSecurityObjectsTrailAttributes.IpAddress);
                            // Example: user name u and IP a give UserID "User ID u IP:a". The same
                            // IP becomes the access point, with type 2, replacing whatever was
                            // chosen above.
                            participant.UserID = "User ID " + userName + " IP:" + ipAddress;
                            participant.NetworkAccessPointID = ipAddress;
                            participant.NetworkAccessPointTypeCode = 2; // Set network address type to 2 as it is not union type
                        }
                        break;
                    case "BeginStoringInstancesObject":
                        // The user name is preferred over the IP. With neither, UserID keeps the
                        // value chosen above.
                        if (!string.IsNullOrEmpty(destinationUserName))
                        {
                            participant.UserID = destinationUserName;
                        }
                        else if(!String.IsNullOrEmpty(destinationIp))
                        {
                            participant.UserID = destinationIp;
                        }
                        break;
                    case "InstancesSentObject":
                        if (!string.IsNullOrEmpty(destinationUserName))
                        {
                            participant.UserID = destinationUserName;
                        }
                        else if (!String.IsNullOrEmpty(destinationIp))
                        {
                            participant.UserID = destinationIp;
                        }
                        break;
                    case "InstancesStoredObject":
                        rolecodeDest = "Destination";
                        // Recomputes AlternativeUserID, replacing any AETITLE value set above, and
                        // re-derives the access point with type code 1 even when a destination IP
                        // was found.
                        participant.AlternativeUserID = ATNAMessageUtils.GetAlternateUserID(auditTrailRecord, false, isProcess, tag);
                        if (string.IsNullOrEmpty(destinationAddress))
                        {
                            // destinationAddress came from this same OriginAddress attribute, so
                            // when it is empty this read is empty too and the local machine name
                            // is used.
                            string tempHost = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.OriginAddress);
                            if (string.IsNullOrEmpty(tempHost))
                            {
                                tempHost = Environment.MachineName;
                            }
                            participant.NetworkAccessPointID = tempHost;
                        }
                        else
                        {
                            participant.NetworkAccessPointID = destinationAddress;
                        }
                        participant.NetworkAccessPointTypeCode = 1;
                        break;
                }

                // The role name must be a key of ATNAConstIDMap. The values assigned above are
                // Destination, Destination Media or Application.
                rolecode[0].code = ATNADICOMCodeConstants.ATNAConstIDMap[rolecodeDest];
                rolecode[0].codeSystemName = "DCM";
                rolecode[0].displayName = rolecodeDest;
                rolecode[0].originalText = rolecodeDest;
                participant.RoleIDCode = rolecode;
            }
            return participant;
        }

        /// <summary>
        /// Write audit source identification information.
        /// </summary>
        /// <param name="auditTrailRecord">IDataObject of audit data</param>
        /// <returns>AuditSourceIdentificationType Array</returns>
        private static AuditSourceIdentificationType[] WriteAuditSourceIdentificationRecord(IDataObject auditTrailRecord)
        {
            
            AuditSourceIdentificationType[] auditsourceIdentification = new AuditSourceIdentificationType[1];
            auditsourceIdentification[0] = new AuditSourceIdentificationType();
            string hostname = "";
            // OriginAddress takes precedence. The host name lookup here uses the overload that
            // takes only the record, unlike the participant writers.
            hostname = DAIUtil.GetStringValue(auditTrailRecord, AuditTrailAttributes.OriginAddress);
            if(string.IsNullOrEmpty(hostname))
            {
                hostname = ATNAMessageUtils.GetHostName(auditTrailRecord);
            }
			// The site ID comes from the SiteName configured for the local system, so it is the
			// same for every message built on this system.
			ConfigurationAccessLayer configAccess = Factory.ConfigurationAccessLayer;
			IDataObject localSystem = configAccess.LocalSystem;
			auditsourceIdentification[0].AuditEnterpriseSiteID = DAIUtil.GetStringValue(localSystem, SystemConfigurationAttributes.SiteName);
            auditsourceIdentification[0].AuditSourceID = hostname;
            AuditSourceIdentificationTypeAuditSourceTypeCode[] sourceTypeCode = new AuditSourceIdentificationTypeAuditSourceTypeCode[1];
            sourceTypeCode[0] = new AuditSourceIdentificationTypeAuditSourceTypeCode();
            // The source type code is the enum's numeric value written as a decimal string, not
            // its name.
            sourceTypeCode[0].code = ((int)ATNADICOMCodeConstants.AuditSourceTypeCode.SystemApplicationHost)
                                                        .ToString();
            auditsourceIdentification[0].AuditSourceTypeCode = sourceTypeCode;
            return auditsourceIdentification;
        }
    }
}

/*
 * XmlSerializer mapping of the IHE Year-4 audit root: one event element in Item, named by
 * ItemElementName, then Host and TimeStamp. Item and ItemElementName must be set together.
 */
using System;
using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Root of the IHE Year-4 audit message: one event element chosen by ItemElementName, then
    /// Host and TimeStamp.
    /// </summary>
    [XmlRoot("IHEYr4")]
    public class IHEYr4
    {
        /// <summary>
        /// InstancesAction appears under three element names, so its type cannot choose the name;
        /// XmlChoiceIdentifier makes the serializer use ItemElementName, e.g. an InstancesAction
        /// plus StudyDeleted gives a StudyDeleted element.
        /// </summary>
        [XmlElement("ActorConfig", typeof(IHEYr4ActorConfig))]
        [XmlElement("ActorStartStop", typeof(IHEYr4ActorStartStop))]
        [XmlElement("AuditLogUsed", typeof(IHEYr4AuditLogUsed))]
        [XmlElement("BeginStoringInstances", typeof(IHEYr4BeginStoringInstances))]
        [XmlElement("DicomInstancesDeleted", typeof(InstancesAction))]
        [XmlElement("DicomInstancesUsed", typeof(InstancesAction))]
        [XmlElement("DicomQuery", typeof(IHEYr4DicomQuery))]
        [XmlElement("Export", typeof(IHEYr4Export))]
        [XmlElement("Import", typeof(IHEYr4Import))]
        [XmlElement("InstancesSent", typeof(IHEYr4InstancesSent))]
        [XmlElement("InstancesStored", typeof(IHEYr4InstancesStored))]
        [XmlElement("NetworkEntry", typeof(IHEYr4NetworkEntry))]
        [XmlElement("OrderRecord", typeof(IHEYr4OrderRecord))]
        [XmlElement("PatientRecord", typeof(IHEYr4PatientRecord))]
        [XmlElement("ProcedureRecord", typeof(IHEYr4ProcedureRecord))]
        [XmlElement("SecurityAlert", typeof(IHEYr4SecurityAlert))]
        [XmlElement("StudyDeleted", typeof(InstancesAction))]
        [XmlElement("UserAuthenticated", typeof(IHEYr4UserAuthenticated))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        /// <summary>
        /// Not written as an element of its own; filled from the event element's name when
        /// deserializing.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;

        [XmlElement("Host")]
        public string Host;

        /// <summary>
        /// DateTime is a value type, so TimeStamp is always written.
        /// </summary>
        [XmlElement("TimeStamp")]
        public DateTime TimeStamp;
    }
}

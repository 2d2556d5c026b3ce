using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Root of the DICOM audit message (PS3.15 A.5.1): one event, its active participants, the
    /// audit source and the participant objects, in schema order.
    /// </summary>
    [XmlRoot("AuditMessage")]
    public class AuditMessage
    {
        [XmlElement("EventIdentification")]
        public EventIdentificationType EventIdentification;

        [XmlElement("ActiveParticipant")]
        public AuditMessageActiveParticipant[] ActiveParticipant;

        [XmlElement("AuditSourceIdentification")]
        public AuditSourceIdentificationType[] AuditSourceIdentification;

        [XmlElement("ParticipantObjectIdentification")]
        public ParticipantObjectIdentificationType[] ParticipantObjectIdentification;
    }
}

using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ActiveParticipant of a DICOM audit message: RoleIDCode elements and the user and network
    /// access point attributes. NetworkAccessPointTypeCode is 1 for a machine name, 2 for an IP
    /// address, and is written only when NetworkAccessPointTypeCodeSpecified is true.
    /// </summary>
    public class AuditMessageActiveParticipant
    {
        [XmlElement("RoleIDCode")]
        public CodedValueType[] RoleIDCode;

        [XmlAttribute("UserID")]
        public string UserID;

        [XmlAttribute("AlternativeUserID")]
        public string AlternativeUserID;

        [XmlAttribute("UserIsRequestor")]
        public bool UserIsRequestor;

        [XmlAttribute("NetworkAccessPointID")]
        public string NetworkAccessPointID;

        [XmlAttribute("NetworkAccessPointTypeCode")]
        public byte NetworkAccessPointTypeCode;

        [XmlIgnore]
        public bool NetworkAccessPointTypeCodeSpecified;
    }
}

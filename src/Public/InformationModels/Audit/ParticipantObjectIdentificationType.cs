using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ParticipantObjectIdentification of a DICOM audit message. Item is either the
    /// ParticipantObjectName (a string) or the ParticipantObjectQuery (bytes, written as base64).
    /// The three byte attributes are written only when their Specified flag is true.
    /// </summary>
    public class ParticipantObjectIdentificationType
    {
        [XmlElement("ParticipantObjectIDTypeCode")]
        public ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode ParticipantObjectIDTypeCode;

        [XmlElement("ParticipantObjectName", typeof(string))]
        [XmlElement("ParticipantObjectQuery", typeof(byte[]), DataType = "base64Binary")]
        public object Item;

        [XmlElement("ParticipantObjectDetail")]
        public TypeValuePairType[] ParticipantObjectDetail;

        [XmlElement("ParticipantObjectDescription")]
        public ParticipantObjectDescriptionType[] ParticipantObjectDescription;

        [XmlAttribute("ParticipantObjectID")]
        public string ParticipantObjectID;

        [XmlAttribute("ParticipantObjectTypeCode")]
        public byte ParticipantObjectTypeCode;

        [XmlIgnore]
        public bool ParticipantObjectTypeCodeSpecified;

        [XmlAttribute("ParticipantObjectTypeCodeRole")]
        public byte ParticipantObjectTypeCodeRole;

        [XmlIgnore]
        public bool ParticipantObjectTypeCodeRoleSpecified;

        [XmlAttribute("ParticipantObjectDataLifeCycle")]
        public byte ParticipantObjectDataLifeCycle;

        [XmlIgnore]
        public bool ParticipantObjectDataLifeCycleSpecified;
    }
}

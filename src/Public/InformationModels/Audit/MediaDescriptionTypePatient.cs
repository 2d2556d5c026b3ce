using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A patient on exported or imported media: ID, name and study instance UIDs.
    /// </summary>
    public class MediaDescriptionTypePatient
    {
        [XmlElement("PatientID")]
        public string PatientID;

        [XmlElement("PatientName")]
        public string PatientName;

        [XmlElement("SUID")]
        public string[] SUID;
    }
}

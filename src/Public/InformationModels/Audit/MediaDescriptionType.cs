using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// The media description shared by the Export and Import events.
    /// </summary>
    public class MediaDescriptionType
    {
        [XmlElement("MediaID")]
        public string MediaID;

        [XmlElement("MediaType")]
        public string MediaType;

        [XmlElement("Destination")]
        public PrinterType Destination;

        [XmlElement("Patient")]
        public MediaDescriptionTypePatient[] Patient;

        [XmlElement("User")]
        public UserType User;
    }
}

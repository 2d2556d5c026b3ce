using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// SecurityAlert event: the kind of alert, the user and a description.
    /// </summary>
    public class IHEYr4SecurityAlert
    {
        [XmlElement("AlertType")]
        public string AlertType;

        [XmlElement("User")]
        public UserType User;

        [XmlElement("Description")]
        public string Description;
    }
}

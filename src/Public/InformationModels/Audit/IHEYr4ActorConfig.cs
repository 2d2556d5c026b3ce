using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ActorConfig event: a configuration change of an actor.
    /// </summary>
    public class IHEYr4ActorConfig
    {
        [XmlElement("Description")]
        public string Description;

        [XmlElement("User")]
        public UserType User;

        [XmlElement("ConfigType")]
        public string ConfigType;
    }
}

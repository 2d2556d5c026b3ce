using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ActorStartStop event: an actor (application) started or stopped.
    /// </summary>
    public class IHEYr4ActorStartStop
    {
        [XmlElement("ActorName")]
        public string ActorName;

        [XmlElement("ApplicationAction")]
        public IHEYr4ActorStartStopApplicationAction ApplicationAction;

        [XmlElement("User")]
        public UserType User;
    }
}

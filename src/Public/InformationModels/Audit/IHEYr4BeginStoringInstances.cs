using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// BeginStoringInstances event: the start of sending instances to a remote node.
    /// </summary>
    public class IHEYr4BeginStoringInstances
    {
        [XmlElement("RNode")]
        public RemoteNodeType RNode;

        [XmlElement("InstanceActionDescription")]
        public InstancesAction InstanceActionDescription;
    }
}

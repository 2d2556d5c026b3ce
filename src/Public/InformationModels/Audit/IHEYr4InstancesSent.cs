using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// InstancesSent event: instances sent to a remote node.
    /// </summary>
    public class IHEYr4InstancesSent
    {
        [XmlElement("RNode")]
        public RemoteNodeType RNode;

        [XmlElement("InstanceActionDescription")]
        public InstancesAction InstanceActionDescription;
    }
}

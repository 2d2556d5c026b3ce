using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// InstancesStored event: instances received from a remote node and stored.
    /// </summary>
    public class IHEYr4InstancesStored
    {
        [XmlElement("RemoteNode")]
        public RemoteNodeType RemoteNode;

        [XmlElement("InstanceActionDescription")]
        public InstancesAction InstanceActionDescription;
    }
}

using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A user: Item is a local user name (string) or the remote node the user works at.
    /// </summary>
    public class UserType
    {
        [XmlElement("LocalUser", typeof(string))]
        [XmlElement("RemoteNode", typeof(RemoteNodeType))]
        public object Item;
    }
}

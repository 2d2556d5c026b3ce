using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A remote node: IP address, host name and AE title, each written only when set.
    /// </summary>
    public class RemoteNodeType
    {
        [XmlElement("IP")]
        public string IP;

        [XmlElement("Hname")]
        public string Hname;

        [XmlElement("AET")]
        public string AET;
    }
}

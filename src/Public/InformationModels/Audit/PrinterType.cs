using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A media destination: Item is a local printer name (string) or a remote node.
    /// </summary>
    public class PrinterType
    {
        [XmlElement("LocalPrinter", typeof(string))]
        [XmlElement("RemoteNode", typeof(RemoteNodeType))]
        public object Item;
    }
}

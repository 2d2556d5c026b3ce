using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// DicomQuery event: the query keys (written as base64), the requesting node, the SOP class
    /// UID and the transfer syntax UID.
    /// </summary>
    public class IHEYr4DicomQuery
    {
        [XmlElement("Keys", DataType = "base64Binary")]
        public byte[] Keys;

        [XmlElement("Requestor")]
        public RemoteNodeType Requestor;

        [XmlElement("CUID")]
        public string CUID;

        [XmlElement("SyntaxUID")]
        public string SyntaxUID;
    }
}

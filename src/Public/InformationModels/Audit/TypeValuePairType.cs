using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A type/value pair (ParticipantObjectDetail); the value is written as base64.
    /// </summary>
    public class TypeValuePairType
    {
        [XmlAttribute("type")]
        public string type;

        [XmlAttribute("value", DataType = "base64Binary")]
        public byte[] value;
    }
}

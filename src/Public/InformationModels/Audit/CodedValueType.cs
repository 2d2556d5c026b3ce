using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A coded value (EventID, EventTypeCode, RoleIDCode ...), written as attributes: the code as
    /// csd-code, then codeSystem, codeSystemName, displayName and originalText when set.
    /// </summary>
    public class CodedValueType
    {
        [XmlAttribute("csd-code")]
        public string code;

        [XmlAttribute("codeSystem")]
        public string codeSystem;

        [XmlAttribute("codeSystemName")]
        public string codeSystemName;

        [XmlAttribute("displayName")]
        public string displayName;

        [XmlAttribute("originalText")]
        public string originalText;
    }
}

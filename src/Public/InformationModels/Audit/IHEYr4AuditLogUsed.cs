using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// AuditLogUsed event: the audit log was accessed.
    /// </summary>
    public class IHEYr4AuditLogUsed
    {
        [XmlElement("Usage")]
        public string Usage;

        [XmlElement("User")]
        public UserType User;
    }
}

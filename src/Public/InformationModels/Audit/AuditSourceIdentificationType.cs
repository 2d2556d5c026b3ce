/*
 * Holds the AuditSourceIdentification part of an audit message for XmlSerializer: each
 * AuditSourceTypeCode entry is written as its own child element, and the two IDs as attributes.
 */
using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// AuditSourceIdentification of a DICOM audit message.
    /// </summary>
    public class AuditSourceIdentificationType
    {
        /// <summary>
        /// With no wrapper element, a null array writes no AuditSourceTypeCode at all.
        /// </summary>
        [XmlElement("AuditSourceTypeCode")]
        public AuditSourceIdentificationTypeAuditSourceTypeCode[] AuditSourceTypeCode;

        [XmlAttribute("AuditEnterpriseSiteID")]
        public string AuditEnterpriseSiteID;

        [XmlAttribute("AuditSourceID")]
        public string AuditSourceID;
    }
}

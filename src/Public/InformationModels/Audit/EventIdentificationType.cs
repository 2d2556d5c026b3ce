using System;
using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// EventIdentification of a DICOM audit message: EventID and EventTypeCode elements, and the
    /// EventActionCode, EventDateTime and EventOutcomeIndicator attributes.
    /// </summary>
    public class EventIdentificationType
    {
        [XmlElement("EventID")]
        public CodedValueType EventID;

        [XmlElement("EventTypeCode")]
        public CodedValueType[] EventTypeCode;

        [XmlAttribute("EventActionCode")]
        public EventIdentificationTypeEventActionCode EventActionCode;

        /// <summary>EventActionCode is written only when this is true.</summary>
        [XmlIgnore]
        public bool EventActionCodeSpecified;

        [XmlAttribute("EventDateTime")]
        public DateTime EventDateTime;

        [XmlAttribute("EventOutcomeIndicator")]
        public EventIdentificationTypeEventOutcomeIndicator EventOutcomeIndicator;
    }
}

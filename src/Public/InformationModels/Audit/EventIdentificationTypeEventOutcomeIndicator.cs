using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// EventOutcomeIndicator values: 0 success, 4 minor failure, 8 serious failure, 12 major failure.
    /// </summary>
    public enum EventIdentificationTypeEventOutcomeIndicator
    {
        [XmlEnum("0")]
        Item0,
        [XmlEnum("4")]
        Item4,
        [XmlEnum("8")]
        Item8,
        [XmlEnum("12")]
        Item12,
    }
}

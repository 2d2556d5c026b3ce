using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// MPPS entry: the UID of a modality performed procedure step.
    /// </summary>
    public class ParticipantObjectDescriptionTypeMPPS
    {
        [XmlAttribute("UID")]
        public string UID;
    }
}

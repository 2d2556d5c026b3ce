using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// SOPClass entry: a SOP class UID and the number of its instances.
    /// </summary>
    public class ParticipantObjectDescriptionTypeSOPClass
    {
        [XmlAttribute("UID")]
        public string UID;

        [XmlAttribute("NumberOfInstances")]
        public string NumberOfInstances;
    }
}

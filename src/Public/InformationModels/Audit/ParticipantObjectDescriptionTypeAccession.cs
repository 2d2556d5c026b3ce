using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Accession entry: an accession number.
    /// </summary>
    public class ParticipantObjectDescriptionTypeAccession
    {
        [XmlAttribute("Number")]
        public string Number;
    }
}

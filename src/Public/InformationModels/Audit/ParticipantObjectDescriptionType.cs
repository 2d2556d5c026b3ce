using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// DICOM ParticipantObjectDescription: MPPS, Accession and SOPClass entries of a study.
    /// </summary>
    public class ParticipantObjectDescriptionType
    {
        [XmlElement("MPPS")]
        public ParticipantObjectDescriptionTypeMPPS[] MPPS;

        [XmlElement("Accession")]
        public ParticipantObjectDescriptionTypeAccession[] Accession;

        [XmlElement("SOPClass")]
        public ParticipantObjectDescriptionTypeSOPClass[] SOPClass;
    }
}

using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// A patient: ID and name.
    /// </summary>
    public class PatientType
    {
        [XmlElement("PatientID")]
        public string PatientID;

        [XmlElement("PatientName")]
        public string PatientName;
    }
}

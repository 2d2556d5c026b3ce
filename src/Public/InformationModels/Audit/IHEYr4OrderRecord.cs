using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// OrderRecord event: the action on the record, its patient and the user.
    /// </summary>
    public class IHEYr4OrderRecord
    {
        [XmlElement("ObjectAction")]
        public IHEYr4OrderRecordObjectAction ObjectAction;

        [XmlElement("Patient")]
        public PatientType Patient;

        [XmlElement("User")]
        public UserType User;
    }
}

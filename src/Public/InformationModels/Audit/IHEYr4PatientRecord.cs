using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// PatientRecord event: the action on the record, its patient and the user.
    /// </summary>
    public class IHEYr4PatientRecord
    {
        [XmlElement("ObjectAction")]
        public IHEYr4PatientRecordObjectAction ObjectAction;

        [XmlElement("Patient")]
        public PatientType Patient;

        [XmlElement("User")]
        public UserType User;
    }
}

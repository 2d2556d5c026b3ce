using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ProcedureRecord event: the action on the record, its patient and the user.
    /// </summary>
    public class IHEYr4ProcedureRecord
    {
        [XmlElement("ObjectAction")]
        public IHEYr4ProcedureRecordObjectAction ObjectAction;

        [XmlElement("Patient")]
        public PatientType Patient;

        [XmlElement("User")]
        public UserType User;
    }
}

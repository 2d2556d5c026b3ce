using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Description of an action on DICOM instances (the StudyDeleted, DicomInstancesUsed and
    /// DicomInstancesDeleted events, and the instance part of the store and send events).
    /// </summary>
    public class InstancesAction
    {
        [XmlElement("ObjectAction")]
        public InstancesActionObjectAction ObjectAction;

        [XmlElement("AccessionNumber")]
        public string AccessionNumber;

        [XmlElement("SUID")]
        public string[] SUID;

        [XmlElement("Patient")]
        public PatientType Patient;

        [XmlElement("User")]
        public UserType User;

        [XmlElement("CUID")]
        public string[] CUID;

        [XmlElement("NumberOfInstances")]
        public string NumberOfInstances;

        [XmlElement("MPPSUID")]
        public string[] MPPSUID;
    }
}

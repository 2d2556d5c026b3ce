using System.Collections.Generic;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags under which an audit trail record ("IHEYr4") holds its one nested IHE object, one tag
    /// per object type.
    /// </summary>
    public static class BasicSecurityObjectToTagMap
    {
        public static readonly IList<uint> IheObjTagList = new List<uint>
        {
            0x30016041, // ActorConfigObject
            0x30016042, // ActorStartStopObject
            0x30016043, // AuditLogUsedObject
            0x30016044, // BeginStoringInstancesObject
            0x30016045, // DicomInstancesDeletedObject
            0x30016046, // DicomInstancesUsedObject
            0x30016047, // DicomQueryObject
            0x30016048, // ExportObject
            0x30016049, // ImportObject
            0x30016050, // InstancesSentObject
            0x30016051, // InstancesStoredObject
            0x30016052, // NetworkEntryObject
            0x30016053, // OrderRecordObject
            0x30016054, // PatientRecordObject
            0x30016055, // ProcedureRecordObject
            0x30016056, // SecurityAlertObject
            0x30016057, // StudyDeletedObject
            0x30016058, // UserAuthenticatedObject
        }.AsReadOnly();
    }
}

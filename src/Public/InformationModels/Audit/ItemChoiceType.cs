/*
 * Each member must match an XmlElement name on IHEYr4.Item, as XmlChoiceIdentifier requires;
 * IncludeInSchema false omits it from generated schemas.
 */
using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Names the event element held in IHEYr4.Item.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        ActorConfig,
        ActorStartStop,
        AuditLogUsed,
        BeginStoringInstances,
        /// <summary>
        /// DicomInstancesDeleted, DicomInstancesUsed and StudyDeleted all hold an InstancesAction
        /// in Item.
        /// </summary>
        DicomInstancesDeleted,
        DicomInstancesUsed,
        DicomQuery,
        Export,
        Import,
        InstancesSent,
        InstancesStored,
        NetworkEntry,
        OrderRecord,
        PatientRecord,
        ProcedureRecord,
        SecurityAlert,
        StudyDeleted,
        UserAuthenticated,
    }
}

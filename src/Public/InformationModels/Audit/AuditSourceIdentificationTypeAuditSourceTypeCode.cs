namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// AuditSourceTypeCode element: a coded value whose code is the source type 1-9.
    /// </summary>
    public class AuditSourceIdentificationTypeAuditSourceTypeCode : CodedValueType
    {
    }
}

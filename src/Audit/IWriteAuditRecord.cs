namespace Zentevik.EvvaVex.Private.Base.Audit;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

/// <summary>
/// Internal interface for accessing String and XML serializers
/// </summary>
public interface IWriteAuditRecord
{
    /// <summary>
    /// Returns a string produced from the given audit record.
    /// </summary>
    string WriteAuditRecord(IDataObject auditRecord);
}

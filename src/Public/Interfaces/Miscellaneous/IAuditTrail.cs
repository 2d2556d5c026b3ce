using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
  /// <summary>
  /// The audit trail: sends audit records (data objects of type "IHEYr4") to the central audit
  /// repository, filling what a record leaves out from the default context.
  /// </summary>
  public interface IAuditTrail
  {
    /// <summary>The default audit record whose attributes stand in for those a record lacks.</summary>
    IDataObjectReadAccess Context { get; set; }

    /// <summary>Audits the record; does nothing while auditing is off.</summary>
    void Audit(IDataObjectReadAccess auditRecord);

    /// <summary>Whether auditing is switched on.</summary>
    bool IsAuditEnabled { get; }
  }
}

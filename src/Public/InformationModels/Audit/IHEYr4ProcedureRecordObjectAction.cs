/*
 * ObjectAction of a ProcedureRecord event; serialized by member name, e.g. "Create".
 */
namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ObjectAction values.
    /// </summary>
    public enum IHEYr4ProcedureRecordObjectAction
    {
        Query,
        Create,
        Read,
        Update,
    }
}

/*
 * ObjectAction of a PatientRecord event; serialized by member name, e.g. "Read".
 */
namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ObjectAction values.
    /// </summary>
    public enum IHEYr4PatientRecordObjectAction
    {
        Query,
        Create,
        Read,
        Update,
    }
}

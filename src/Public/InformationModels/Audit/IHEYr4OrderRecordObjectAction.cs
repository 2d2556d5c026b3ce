/*
 * ObjectAction of an OrderRecord event; serialized by member name, e.g. "Update".
 */
namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ObjectAction values.
    /// </summary>
    public enum IHEYr4OrderRecordObjectAction
    {
        Query,
        Create,
        Read,
        Update,
    }
}

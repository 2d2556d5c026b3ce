/*
 * ObjectAction of an InstancesAction; serialized by member name, e.g. "Query".
 */
namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ObjectAction values.
    /// </summary>
    public enum InstancesActionObjectAction
    {
        Query,
        Create,
        Read,
        Update,
    }
}

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// Marks a wrapper around a store of another process or component; the query controller then
    /// takes its results one at a time (IIntermediateQueryResult).
    /// </summary>
    public interface IComWrapper
    {
    }
}

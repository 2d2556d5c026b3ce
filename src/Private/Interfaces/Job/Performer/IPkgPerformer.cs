namespace Zentevik.EvvaVex.Private.Interfaces.Job.Performer
{
    /// <summary>
    /// Marks the platform's own performer base class (Performer) among IPerformer implementations.
    /// </summary>
    public interface IPkgPerformer
    {
    }
}

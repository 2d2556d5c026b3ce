namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Metrics
{
    /// <summary>A source of run-time statistics for the service cockpit.</summary>
    public interface ICockpitInfoProvider
    {
        string ShortName { get; }
    }
}

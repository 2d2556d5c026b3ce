namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Start or stop.
    /// </summary>
    public enum IHEYr4NetworkEntryMachineAction
    {
        Start,
        Stop,
    }
}

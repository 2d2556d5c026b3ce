namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// A performer's state changed: its status and whether it hangs.
    /// </summary>
    public delegate void PerformerEventHandler(IPerformer performer, PerformerStatus status, bool hanging);
}

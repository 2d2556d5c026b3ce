namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the ActorStartStopObject read by the ATNA message.
    /// </summary>
    public static class AppTrailAttributes
    {
        /// <summary>String "Start" or "Stop" (the IHE ApplicationAction).</summary>
        public const uint AppEventType = 0x30016010;
    }
}

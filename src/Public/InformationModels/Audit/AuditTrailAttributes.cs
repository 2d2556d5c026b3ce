namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the audit trail record ("IHEYr4") itself.
    /// </summary>
    public static class AuditTrailAttributes
    {
        /// <summary>String: event time stamp, "yyyy-MM-dd'T'HH:mm:ss'Z'".</summary>
        public const uint EventTime = 0x30016037;

        /// <summary>String: address or name of the machine where the event happened.</summary>
        public const uint OriginAddress = 0x30016060;
    }
}

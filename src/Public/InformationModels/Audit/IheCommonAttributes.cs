namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags that any IHE object, or the audit trail record itself, may carry.
    /// </summary>
    public static class IheCommonAttributes
    {
        /// <summary>String "Create", "Access", "Modify" or "Delete".</summary>
        public const uint EventType = 0x30016061;

        /// <summary>Int: event outcome 0, 4, 8 or 12.</summary>
        public const uint EventStatus = 0x30016062;
    }
}

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// How well a bulk supports a format in format negotiation; 0 means not at all.
    /// </summary>
    public enum BulkDataInteroperabilityLevel
    {
        /// <summary>The format is not supported.</summary>
        Inoperable = 0,

        /// <summary>The bytes are passed through unchanged in exactly that format.</summary>
        CanPassThroughStrict = 1
    }
}

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the local system configuration record.
    /// </summary>
    public static class SystemConfigurationAttributes
    {
        /// <summary>String: site name, used as the audit enterprise site ID.</summary>
        public const uint SiteName = 0x300110B8;
    }
}

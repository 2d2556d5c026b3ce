namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the ImportObject and ExportObject media.
    /// </summary>
    public static class ImportObjectAttributes
    {
        /// <summary>String: media ID (the IHE MediaID).</summary>
        public const uint MediaID = 0x30016029;

        /// <summary>String: serial number of the media device, optionally "ip#serial".</summary>
        public const uint DeviceSerialNumber = 0x30016063;
    }
}

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the DicomQueryObject (the SOP class UID list also of SOP class information objects).
    /// </summary>
    public static class QueryTrailAttributes
    {
        /// <summary>String array: SOP class UIDs (the IHE CUID).</summary>
        public const uint SOPClassUIDList = 0x30016006;

        /// <summary>String: the query keys (the IHE Keys).</summary>
        public const uint DBQuery = 0x30016004;

        /// <summary>String: transfer syntax UID (the IHE SyntaxUID).</summary>
        public const uint DicomTSUID = 0x30016059;

        /// <summary>Nested object: the querying node (the IHE Requestor).</summary>
        public const uint QueryInitiatorInfo = 0x30016005;
    }
}

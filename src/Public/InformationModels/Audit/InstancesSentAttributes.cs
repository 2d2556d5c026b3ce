namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the InstancesSentObject.
    /// </summary>
    public static class InstancesSentAttributes
    {
        /// <summary>Nested object: the destination (the IHE RNode).</summary>
        public const uint DestinationIPDetails = 0x30016023;

        /// <summary>Nested object inside DestinationIPDetails: the destination node (AE title, user name, IP address).</summary>
        public const uint DestinationIPAddress = 0x30016035;
    }
}

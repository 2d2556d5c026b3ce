namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags shared by the IHE objects and by their user and node objects.
    /// </summary>
    public static class BasicSecurityObjectsTrailAttributes
    {
        /// <summary>Nested object: the user (user name, or the user's node).</summary>
        public const uint SourceID = 0x30016011;

        /// <summary>String: user name (in a user object or a node object).</summary>
        public const uint UserName = 0x30016012;

        /// <summary>String: IP address of a node.</summary>
        public const uint IpAddress = 0x30016003;

        /// <summary>Nested object: the destination node (AE title, user name, IP address).</summary>
        public const uint DestinationHospitalEntity = 0x30016034;
    }
}

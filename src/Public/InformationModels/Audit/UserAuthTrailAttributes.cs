namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the UserAuthenticatedObject read by the ATNA message.
    /// </summary>
    public static class UserAuthTrailAttributes
    {
        /// <summary>String: the local user name (the IHE LocalUsername).</summary>
        public const uint UserID = 0x30016007;

        /// <summary>String "Login", "Logout" or "Failure" (the IHE Action).</summary>
        public const uint UserActionCode = 0x30016008;
    }
}

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the SecurityAlertObject and ActorConfigObject that name the alert subject.
    /// </summary>
    public static class AlertMessageType
    {
        /// <summary>String: kind of actor raising the alert, e.g. "Service" or "Application".</summary>
        public const uint SubjectActor = 0x30016024;

        /// <summary>String: alert subject, e.g. "NodeAuthenticationFailure" (the IHE AlertType).</summary>
        public const uint SubjectType = 0x30016028;

        /// <summary>String: configuration subject, e.g. "Networking" (the IHE ConfigType).</summary>
        public const uint AlertSubject = 0x30016027;
    }
}

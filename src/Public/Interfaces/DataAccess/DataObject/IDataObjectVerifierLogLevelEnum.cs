namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Values of IDataObjectVerifier.LogLevel.</summary>
    public static class IDataObjectVerifierLogLevelEnum
    {
        /// <summary>Failures are logged per attribute, with the information lines (Log.ATTRIBUTE).</summary>
        public const int warningsLogged_infoLogged = 3;
    }
}

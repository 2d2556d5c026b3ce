namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Values of IDataObjectVerifier.InformationModelVerifyMode.</summary>
    public static class IDataObjectVerifierInformationModelVerificationModeEnum
    {
        /// <summary>
        /// Values are not checked by the representation verifiers of the platform's information
        /// model (any mode but InformationModelMode.EvvaVex).
        /// </summary>
        public const int doNotVerifyDataObjectAgainstInformationModel = 1;
    }
}

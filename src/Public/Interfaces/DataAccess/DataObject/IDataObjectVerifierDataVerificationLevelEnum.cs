namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Values of IDataObjectVerifier.DataObjectCheckLevel.</summary>
    public static class IDataObjectVerifierDataVerificationLevelEnum
    {
        /// <summary>Every attribute is checked, besides the object type and the mandatory attributes.</summary>
        public const int allDataObjectAttributesVerified = 1;
    }
}

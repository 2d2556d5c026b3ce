namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Verifies the value of one attribute (per tag or per representation).
    /// </summary>
    public interface IDataAttributeVerifier
    {
        /// <summary>The reason the last verified value was rejected.</summary>
        string LastErrorMessage { get; }

        /// <summary>True when the value is valid.</summary>
        bool VerifyValue(IDataAttributeValue attributeValue);
    }
}

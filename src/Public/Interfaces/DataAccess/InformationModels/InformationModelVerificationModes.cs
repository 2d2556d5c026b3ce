namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
  /// <summary>Modes of IDataObjectVerifier.InformationModelVerifyMode.</summary>
  public static class InformationModelVerificationModes
  {
    /// <summary>Verify against the platform's own information model.</summary>
    public const int Verify = InformationModelMode.EvvaVex;
  }
}

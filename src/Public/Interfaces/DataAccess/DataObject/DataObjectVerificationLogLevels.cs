namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
  /// <summary>Log levels of IDataObjectVerifier.LogLevel.</summary>
  public static class DataObjectVerificationLogLevels
  {
    /// <summary>One line per invalid object.</summary>
    public const int Brief = 2;
  }
}

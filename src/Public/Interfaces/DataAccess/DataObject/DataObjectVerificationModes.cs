namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
  /// <summary>Check levels of IDataObjectVerifier.DataObjectCheckLevel.</summary>
  public static class DataObjectVerificationModes
  {
    /// <summary>The checks for an object about to be inserted: object type, mandatory
    /// attributes and every attribute's representation, multiplicity and value.</summary>
    public const int Insert = 1;
  }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
  /// <summary>DORLELIO representations (IDataAttributeDefinition.Representation) by kind.</summary>
  public static class DataAttributeRepresentations
  {
    /// <summary>A nested data object (IDataObject).</summary>
    public const int DAObject = (int)DorlelioRepresentation.IDATAOBJECT;
  }
}

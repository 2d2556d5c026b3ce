namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// What a search for an attribute in an object type's hierarchy finds
    /// (DAIDictionaryUtil.SearchAttributeInHierarchy gives the object type that defines it);
    /// every IDataAttributeDefinition and IDataObjectTypeDefinition is one.
    /// </summary>
    public interface IDataObjectAttributeDefinition
    {
    }
}

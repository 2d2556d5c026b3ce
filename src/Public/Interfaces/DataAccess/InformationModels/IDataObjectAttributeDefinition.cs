namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// An attribute definition as found among the attributes of an object type's hierarchy
    /// (DAIDictionaryUtil.SearchAttributeInHierarchy); every IDataAttributeDefinition is one.
    /// </summary>
    public interface IDataObjectAttributeDefinition
    {
    }
}

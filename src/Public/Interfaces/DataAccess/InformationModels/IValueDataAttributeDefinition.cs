using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// An attribute definition that carries a default value, used to fill in a missing mandatory
    /// attribute.
    /// </summary>
    public interface IValueDataAttributeDefinition : IDataAttributeDefinition
    {
        /// <summary>The default value, or null when the definition has none.</summary>
        IDataAttributeValue DefaultValue { get; }
    }
}

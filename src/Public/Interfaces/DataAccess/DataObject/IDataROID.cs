namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one an object reference (ROID).
    /// </summary>
    public interface IDataROID : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        string Value { get; set; }
    }
}

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a 16-bit integer.
    /// </summary>
    public interface IInt16 : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        short Value { get; set; }
    }
}

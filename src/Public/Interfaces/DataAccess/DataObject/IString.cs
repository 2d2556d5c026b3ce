namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a string.
    /// </summary>
    public interface IString : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        string Value { get; set; }
    }
}
